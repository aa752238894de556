/*
 * Gives RadioButton a default CssClass from CssStyle.RadioButtonStyle at construction; callers may
 * reassign it afterward.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;

namespace Zentenor.ExLib.WebControl
{
	/// <summary>
	/// 扩展的RadioButton控件
	/// </summary>
	public class exRadioButton: RadioButton
	{
		public exRadioButton()
		{
			// 控件的默认样式
			this.CssClass = CssStyle.RadioButtonStyle;
		}
	}
}
