/*
 * Holds the default CSS class names that the extended web controls assign to CssClass, as
 * exRadioButton does in its constructor. The fields are public static and not readonly, so
 * changing one changes the class given to every control created afterward.
 */
namespace Zentenor.ExLib.WebControl
{
	public class CssStyle
	{
		public CssStyle(){}

		public static string TextBoxStyle = "STDTEXTBOX";

		public static string DropDownListStyle = "STDDROPDOWNLIST";

		public static string ImageButtonStyle = "STDIMAGEBUTTON";

		public static string ImageLinkStyle = "STDIMAGELINK";

		public static string ImageStyle = "STDIMAGE";

		public static string CheckBoxStyle = "STDCHECKBOX";

		public static string RadioButtonStyle = "STDRADIOBUTTON";

		public static string ListBoxStyle = "STDLISTBOX";


		public static string DataGridStyle = "STDGRID";

		public static string DataGridItemStyle = "STDGRIDITEM";

		public static string DataGridAItemStyle = "STDGRIDAITEM";

		public static string DataGridSItemStyle = "STDGRIDSITEM";

		public static string DataGridHeaderStyle = "STDGRIDHEADER";

		public static string DataGridPagerStyle = "STDGRIDPAGER";

	}
}
