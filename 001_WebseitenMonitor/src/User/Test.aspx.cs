/*
 * A test page with three separate forms for trying out observation settings. Page_Load puts
 * example values into the text boxes on the first request only. The first two handlers both call
 * UserDefinedMessageObservation.GetPreview and show its result in a label. The first previews a
 * regex and message template, and the second previews a selection path. The third handler sets up
 * an HttpDataSource from a URL and writes the fetched page text to the debug log. Each form reads
 * only its own controls, so the forms do not affect each other.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using log4net;
using WebseitenMonitor.DomainObjects.Behaviour;

namespace WebseitenMonitor.User
{
	/// <summary>
	/// Exists to be viewed manually. Nothing here writes to the database or the session.
	/// </summary>
	public class Test : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label urlLabel;
		protected System.Web.UI.WebControls.TextBox urlTextBox;
		protected System.Web.UI.WebControls.Label regexLabel;
		protected System.Web.UI.WebControls.TextBox regexTextBox;
		protected System.Web.UI.WebControls.Label messageTemplateLabel;
		protected System.Web.UI.WebControls.TextBox messageTemplateTextBox;
		protected System.Web.UI.WebControls.Button retrieveButton;
		
		protected System.Web.UI.WebControls.Label urlUserSelectLabel;
		protected System.Web.UI.WebControls.TextBox urlUserSelectTextBox;
		protected System.Web.UI.WebControls.Label selectionPathLabel;
		protected System.Web.UI.WebControls.TextBox selectionPathTextBox;
		protected System.Web.UI.WebControls.Button selectButton;

		protected System.Web.UI.WebControls.Label selectionResultLabel;
		protected System.Web.UI.WebControls.Label resultLabel;
		
		protected System.Web.UI.WebControls.Label logPageLabel;
		protected System.Web.UI.WebControls.TextBox logPageTextBox;
		protected System.Web.UI.WebControls.Button logButton;

		/// <summary>
		/// Used only by logRetrievedWebPage, and only at debug level. Its output appears only if
		/// log4net enables debug for this logger.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(Test));

		/// <summary>
		/// Fills defaults only when IsPostBack is false, so text the user typed before a button
		/// click survives the postback.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if (!IsPostBack) {
				urlTextBox.Text = "http://www.university.example/Teaching/Lectures/PWG/0405/index.html";
				// The named group param1 is what the default template below inserts through
				// ${param1}.
				regexTextBox.Text = "<p>(.*?)(?<param1><b>Thema 5:.*?)</p>";
				messageTemplateTextBox.Text = "Ergebnis: <br>${param1}";
				
				urlUserSelectTextBox.Text = "http://www.sourceforge.net";
				selectionPathTextBox.Text = "0;14;table,b,3,0;tbody,b,0,0;tr,b,0,0;td,b,1,1;table,b,1,0;tbody,b,0,0;tr,b,0,0;td,b,0,1;p,b,0,0;table,b,4,0;tbody,b,0,0;tr,b,2,0;td,b,0,0;p,b,0,1;>";

				logPageTextBox.Text = "http://www.university.example/Teaching/Lectures/PWG/0405/index.html";
			}
		}

		protected void retrieveUserDefinedMessage(object sender, System.EventArgs e)
		{
			string htmlPart, scanPart;
			// Passing true selects the regex-and-template preview. In that mode "-" goes in the
			// selection-path argument.
			UserDefinedMessageObservation.PreviewResult res = UserDefinedMessageObservation.GetPreview(urlTextBox.Text, true,
				regexTextBox.Text, messageTemplateTextBox.Text, "-", out htmlPart, out scanPart);
			// If res is not Ok, the concatenation shows the enum member's name after "Fehler: ".
			resultLabel.Text = (res == UserDefinedMessageObservation.PreviewResult.Ok ? WebseitenMonitor.Ui.ObservedHtml.Frame(htmlPart) : "Fehler: " + res);
		}

		protected void selectUserSelectedElements(object sender, System.EventArgs e)
		{
			string htmlPart, scanPart;
			// Passing false selects the selection-path preview. The regex and template arguments
			// are null here.
			UserDefinedMessageObservation.PreviewResult res = UserDefinedMessageObservation.GetPreview(urlUserSelectTextBox.Text, false,
				null, null, selectionPathTextBox.Text, out htmlPart, out scanPart);
			selectionResultLabel.Text = (res == UserDefinedMessageObservation.PreviewResult.Ok ? WebseitenMonitor.Ui.ObservedHtml.Frame(htmlPart) : "Fehler: " + res);
		}

		protected void logRetrievedWebPage(object sender, System.EventArgs e){
			// The source is set up in a fixed order: URL, then encoding, then reader. The first
			// step that fails logs its errorMessage and stops the handler without any output on
			// the page.
			DomainObjects.DataSource.DataSource source = new DomainObjects.DataSource.HttpDataSource();
			string errorMessage = "";

			// setting sourceUrl
			if(!source.SetSourceURL(logPageTextBox.Text, out errorMessage)) {
				log.Debug("Error during attempt to set SourceUrl: " + errorMessage);
				return;
			}
			// setting sourceEncoding
			if(!source.SetSourceEncoding("iso-8859-1", out errorMessage)) {
				log.Debug("Error during attempt to set sourceEncoding: " + errorMessage);
				return;
			}
			// retrieving sourceReader
			System.IO.TextReader webPageReader;
			DomainObjects.DataSource.DataSource.GetSourceReaderResult getSrcReaderResult = source.GetSourceReader(out webPageReader, out errorMessage);
			if(getSrcReaderResult != DomainObjects.DataSource.DataSource.GetSourceReaderResult.Ok){
				log.Debug("Error during attempt to get sourceReader: " + errorMessage);
				return;
			}
			
			// Reads the whole response into one string before closing the reader. The complete
			// page body then becomes one debug log entry.
			string content = webPageReader.ReadToEnd();
			webPageReader.Close();
		
			log.Debug(content);
		}


		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load to Load before base.OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
