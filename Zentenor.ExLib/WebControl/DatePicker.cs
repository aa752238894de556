/*
 * Renders a date-picker button. exDatePicker writes an input button whose click calls the page
 * function ZentenorShowDateSelector with ControlName and the click event. The designer shows the
 * same button without the script at design time. ControlName defaults to txtDate and is kept
 * across postbacks through view state.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI.Design;

namespace Zentenor.ExLib.WebControl
{
	public class exDatePickerDesign : ControlDesigner
	{
		public override String GetDesignTimeHtml()
		{
			return "<input name type=\"button\" style=\"Background-Color:#fcfcfc;Border:1Px Solid #3D4D81;\" Class=\"DatePicker_Button\" />";
		}
	}

	[Designer("Zentenor.ExLib.WebControl.exDatePickerDesign")]
	public class exDatePicker : System.Web.UI.WebControls.WebControl
	{
		protected string _strControlName;

		public string ControlName
		{
			get {return _strControlName;}
			set 
			{
				_strControlName = value == null ? "" : value.Trim();
			}
		}

		public exDatePicker() : base()
		{
			_strControlName = "txtDate";
		}			
	
		protected override void Render(HtmlTextWriter writer)
		{
			string strImage = "";

			// An empty ControlName, including a null one set through the property, makes the
			// control render nothing.
			if (_strControlName != "")
			{
				strImage = "<input name type=\"button\" style=\"Background-Color:#fcfcfc;Border:1Px Solid #3D4D81;\" Class=\"DatePicker_Button\" AutoPostBack=\"False\" onClick=\"ZentenorShowDateSelector('" + _strControlName + "',event);this.blur();\" />";
			}
			writer.Write(strImage);
		}

		// 必须重写SaveViewState函数
		protected override object SaveViewState()
		{
			// 必须显式分配，以确保SaveViewState正确地保存私有内容
			object[] all = new object[2];
			all[0] = _strControlName;
			all[1] = base.SaveViewState();

			return all;		//一次性保存控件的属性
		}

		// 重写LoadViewState函数
		protected override void LoadViewState(object savedState)
			// 装入保存的控件属性
		{
			// Expects the two-element array built by SaveViewState, with the control name in slot
			// 0 and the base state in slot 1.
			object[] all = (object[])savedState;
			_strControlName = (string)all[0];
			base.LoadViewState(all[1]);
		}
	}
}
