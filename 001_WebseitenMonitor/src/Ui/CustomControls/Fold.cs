/*
 * An image button whose click swaps its Text with its AlternateText and flips Icon between "Solid"
 * and "Hollow". Both values live in ViewState, so each click's toggle carries into the next
 * render. Render draws the image input, then the text, then a right-hand image, with both image
 * files picked by Icon.
 */
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebseitenMonitor.Ui.CustomControls {
	public class Fold : ImageButton {
		
		public string Text {
			get { return ViewState["Text"] == null? "": (string)ViewState["Text"]; }
			set { ViewState["Text"] = value; }
		}
	
		public string Icon {
			get { return ViewState["Icon"] == null? "Solid": (string)ViewState["Icon"]; }
			set { ViewState["Icon"] = value; }
		}	
		
		public Fold()
		{
			Click += new ImageClickEventHandler(FoldClick);
		}

		private void FoldClick(object sender, ImageClickEventArgs e)
		{
			string tempText = Text;
			Text = this.AlternateText;
			this.AlternateText = tempText;
			if (Icon == "Solid") Icon = "Hollow";
			else Icon = "Solid";
		}
		
		protected override void Render(HtmlTextWriter w)
		{
			// The input's name must be UniqueID so the posted click maps back to this control and
			// raises Click.
			w.Write("<input type=\"image\" name=\"" + this.UniqueID + "\"");
			w.Write(" src=\"../img/"+Icon+"Left.gif\" border=\"0\" />");
			w.Write(Text);
			w.Write("<img src=\"../img/"+Icon+"Right.gif\" >");
		}
	}
 
}
