/*
 * Installs the database and the configuration for a web application from a single Windows Forms
 * dialog. The user enters SQL Server connection data, optional separate credentials for the
 * running application, a log file name, a log level and a URL base. Checkbox and radio handlers
 * show only the fields that apply to the current choices. On the install button,
 * CommitButton_Click validates the input and builds an installation connection string.
 * setUpDatabase then creates or clears the database and tables, seeds an admin row and can add an
 * application login. adaptConfigFiles writes the resulting settings into Web.config. A failing
 * step shows a message box and stops the sequence, leaving the form open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.Xml;

namespace WebseitenMonitorInstaller
{
	/// <summary>
	/// Holds every input control and runs the whole install on the UI thread. Each step reads its
	/// values directly from the controls rather than from copies, so a step sees whatever the
	/// controls hold at the moment it runs.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel WelcomePanel;
		private System.Windows.Forms.Label WelcomeLabel;
		private System.Windows.Forms.GroupBox MainGroup;
		/// <summary>
		/// Decides whether the tables go into an existing database named by DbNameTextBox or into a
		/// newly created one. It changes both the installation connection string and the branch
		/// taken in setUpDatabase.
		/// </summary>
		private System.Windows.Forms.CheckBox UseExistingDb;
		private System.Windows.Forms.ToolTip UseExistingDbToolTip;
		private System.Windows.Forms.Label DBNameLabel;
		private System.Windows.Forms.TextBox DbNameTextBox;
		/// <summary>
		/// When checked, setUpDatabase first drops the database or the tables left over from an
		/// earlier run.
		/// </summary>
		private System.Windows.Forms.CheckBox ClearExisting;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox InstUserIdTextBox;
		private System.Windows.Forms.TextBox InstPasswdTextBox;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox InstPasswdRepTextBox;
		/// <summary>
		/// When checked, the application reuses the installation authentication, and the App*
		/// credential fields are hidden and ignored.
		/// </summary>
		private System.Windows.Forms.CheckBox UseInstCredentialsForApp;
		private System.Windows.Forms.RadioButton AppSqlServerAuth;
		private System.Windows.Forms.RadioButton AppWinAuth;
		private System.Windows.Forms.TextBox AppUserIdTextBox;
		private System.Windows.Forms.TextBox AppPasswdTextBox;
		private System.Windows.Forms.TextBox AppPasswdRepTextBox;
		private System.Windows.Forms.Label AppUserIdLabel;
		private System.Windows.Forms.Label AppPasswdLabel;
		private System.Windows.Forms.Label AppPasswdRepLabel;
		private System.Windows.Forms.Label InstUserIdLabel;
		private System.Windows.Forms.Label InstPasswdLabel;
		private System.Windows.Forms.Label InstPasswdRepLabel;
		private System.Windows.Forms.Button CommitButton;
		private System.Windows.Forms.ProgressBar ProgressBar;
		private System.Windows.Forms.Label ProgressLabel;
		private System.Windows.Forms.RadioButton InstSqlServerAuth;
		private System.Windows.Forms.RadioButton InstWinAuth;
		private System.Windows.Forms.TextBox DataSourceTextBox;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox LogFileNameTextBox;
		private System.Windows.Forms.ComboBox LogLevelComboBox;
		private System.Windows.Forms.TextBox AppUrlBaseTextBox;
		private System.Windows.Forms.Label label5;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Seeded into Users by setUpDatabase. "Administrator" is 13 characters, which fits
		/// LoginName nvarchar(15).
		/// </summary>
		const string AdministratorDefaultUserId = "Administrator";
		const string AdministratorDefaultPasswd = "admin4wsm";
		/// <summary>
		/// "admins" fits the Role column's nvarchar(15), replacing its default of users.
		/// </summary>
		const string AdministratorDefaultRole = "admins";

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.UseExistingDbToolTip.SetToolTip(this.UseExistingDb, "Wählen Sie diese Option, falls die erforderlichen Datenbanktabellen " +
				"in einer vorhandene Datenbank angelegt werden sollen.\nAndernfalls wird eine neue Datenbank erzeugt.");
			// These handlers are wired here, after InitializeComponent, so the designer's initial
			// Checked values do not trigger them during construction.
			this.UseExistingDb.CheckedChanged += new EventHandler(UseExistingDb_CheckedChanged);
			this.InstWinAuth.CheckedChanged += new EventHandler(InstWinAuth_CheckedChanged);
			this.AppWinAuth.CheckedChanged += new EventHandler(AppWinAuth_CheckedChanged);
			this.UseInstCredentialsForApp.CheckedChanged +=new EventHandler(UseInstCredentialsForApp_CheckedChanged);
			this.CommitButton.Click +=new EventHandler(CommitButton_Click);

			// DropDownList restricts the log level to the listed values. Setting Text to "INFO"
			// then selects that item.
			this.LogLevelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.LogLevelComboBox.Items.AddRange(new string[] { "ALL", "DEBUG", "INFO", "WARN", "ERROR", "FATAL", "OFF" });
			this.LogLevelComboBox.Text = "INFO";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed children are released only on an explicit Dispose, not from the finalizer
			// path.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.WelcomePanel = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.WelcomeLabel = new System.Windows.Forms.Label();
			this.MainGroup = new System.Windows.Forms.GroupBox();
			this.AppUrlBaseTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.LogLevelComboBox = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.LogFileNameTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.AppPasswdRepTextBox = new System.Windows.Forms.TextBox();
			this.AppPasswdTextBox = new System.Windows.Forms.TextBox();
			this.AppUserIdTextBox = new System.Windows.Forms.TextBox();
			this.AppPasswdRepLabel = new System.Windows.Forms.Label();
			this.AppPasswdLabel = new System.Windows.Forms.Label();
			this.AppUserIdLabel = new System.Windows.Forms.Label();
			this.AppWinAuth = new System.Windows.Forms.RadioButton();
			this.AppSqlServerAuth = new System.Windows.Forms.RadioButton();
			this.UseInstCredentialsForApp = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.InstPasswdRepLabel = new System.Windows.Forms.Label();
			this.InstPasswdRepTextBox = new System.Windows.Forms.TextBox();
			this.InstPasswdTextBox = new System.Windows.Forms.TextBox();
			this.InstPasswdLabel = new System.Windows.Forms.Label();
			this.InstUserIdTextBox = new System.Windows.Forms.TextBox();
			this.InstUserIdLabel = new System.Windows.Forms.Label();
			this.DataSourceTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.InstWinAuth = new System.Windows.Forms.RadioButton();
			this.InstSqlServerAuth = new System.Windows.Forms.RadioButton();
			this.ClearExisting = new System.Windows.Forms.CheckBox();
			this.DbNameTextBox = new System.Windows.Forms.TextBox();
			this.DBNameLabel = new System.Windows.Forms.Label();
			this.UseExistingDb = new System.Windows.Forms.CheckBox();
			this.UseExistingDbToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.CommitButton = new System.Windows.Forms.Button();
			this.ProgressBar = new System.Windows.Forms.ProgressBar();
			this.ProgressLabel = new System.Windows.Forms.Label();
			this.WelcomePanel.SuspendLayout();
			this.MainGroup.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// WelcomePanel
			// 
			this.WelcomePanel.Controls.Add(this.label5);
			this.WelcomePanel.Controls.Add(this.WelcomeLabel);
			this.WelcomePanel.Location = new System.Drawing.Point(8, 0);
			this.WelcomePanel.Name = "WelcomePanel";
			this.WelcomePanel.Size = new System.Drawing.Size(472, 56);
			this.WelcomePanel.TabIndex = 0;
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.ForeColor = System.Drawing.Color.Red;
			this.label5.Location = new System.Drawing.Point(8, 32);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(448, 16);
			this.label5.TabIndex = 1;
			this.label5.Text = "Bitte lesen Sie vor der Installation die Hinweise auf der Downloadseite!";
			// 
			// WelcomeLabel
			// 
			this.WelcomeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.WelcomeLabel.Location = new System.Drawing.Point(8, 8);
			this.WelcomeLabel.Name = "WelcomeLabel";
			this.WelcomeLabel.Size = new System.Drawing.Size(448, 20);
			this.WelcomeLabel.TabIndex = 0;
			this.WelcomeLabel.Text = "Willkommen zur Installation der Webseiten-Monitor Applikation!";
			this.WelcomeLabel.Click += new System.EventHandler(this.WelcomeLabel_Click);
			// 
			// MainGroup
			// 
			this.MainGroup.Controls.Add(this.AppUrlBaseTextBox);
			this.MainGroup.Controls.Add(this.label4);
			this.MainGroup.Controls.Add(this.groupBox3);
			this.MainGroup.Controls.Add(this.groupBox2);
			this.MainGroup.Controls.Add(this.groupBox1);
			this.MainGroup.Controls.Add(this.ClearExisting);
			this.MainGroup.Controls.Add(this.DbNameTextBox);
			this.MainGroup.Controls.Add(this.DBNameLabel);
			this.MainGroup.Controls.Add(this.UseExistingDb);
			this.MainGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.MainGroup.Location = new System.Drawing.Point(8, 56);
			this.MainGroup.Name = "MainGroup";
			this.MainGroup.Size = new System.Drawing.Size(472, 520);
			this.MainGroup.TabIndex = 1;
			this.MainGroup.TabStop = false;
			this.MainGroup.Text = "Daten zur Ausführung des Installationsprozesses";
			// 
			// AppUrlBaseTextBox
			// 
			this.AppUrlBaseTextBox.Location = new System.Drawing.Point(136, 488);
			this.AppUrlBaseTextBox.Name = "AppUrlBaseTextBox";
			this.AppUrlBaseTextBox.Size = new System.Drawing.Size(312, 20);
			this.AppUrlBaseTextBox.TabIndex = 8;
			this.AppUrlBaseTextBox.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(12, 492);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(132, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Url-Basis der Applikation: ";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.LogLevelComboBox);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.LogFileNameTextBox);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Location = new System.Drawing.Point(8, 408);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(456, 72);
			this.groupBox3.TabIndex = 6;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Logging";
			this.groupBox3.Enter += new System.EventHandler(this.groupBox3_Enter);
			// 
			// LogLevelComboBox
			// 
			this.LogLevelComboBox.Location = new System.Drawing.Point(176, 40);
			this.LogLevelComboBox.Name = "LogLevelComboBox";
			this.LogLevelComboBox.Size = new System.Drawing.Size(120, 21);
			this.LogLevelComboBox.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 44);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Logging Level: ";
			// 
			// LogFileNameTextBox
			// 
			this.LogFileNameTextBox.Location = new System.Drawing.Point(176, 16);
			this.LogFileNameTextBox.Name = "LogFileNameTextBox";
			this.LogFileNameTextBox.Size = new System.Drawing.Size(264, 20);
			this.LogFileNameTextBox.TabIndex = 1;
			this.LogFileNameTextBox.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 20);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(176, 16);
			this.label2.TabIndex = 0;
			this.label2.Text = "Dateiname für Logging-Ausgabe: ";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.AppPasswdRepTextBox);
			this.groupBox2.Controls.Add(this.AppPasswdTextBox);
			this.groupBox2.Controls.Add(this.AppUserIdTextBox);
			this.groupBox2.Controls.Add(this.AppPasswdRepLabel);
			this.groupBox2.Controls.Add(this.AppPasswdLabel);
			this.groupBox2.Controls.Add(this.AppUserIdLabel);
			this.groupBox2.Controls.Add(this.AppWinAuth);
			this.groupBox2.Controls.Add(this.AppSqlServerAuth);
			this.groupBox2.Controls.Add(this.UseInstCredentialsForApp);
			this.groupBox2.Location = new System.Drawing.Point(8, 248);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(456, 152);
			this.groupBox2.TabIndex = 5;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Datenbank-Authentifikationsdaten für die Webseiten-Monitor Applikation";
			// 
			// AppPasswdRepTextBox
			// 
			this.AppPasswdRepTextBox.Location = new System.Drawing.Point(176, 112);
			this.AppPasswdRepTextBox.Name = "AppPasswdRepTextBox";
			this.AppPasswdRepTextBox.PasswordChar = '*';
			this.AppPasswdRepTextBox.Size = new System.Drawing.Size(144, 20);
			this.AppPasswdRepTextBox.TabIndex = 8;
			this.AppPasswdRepTextBox.Text = "";
			// 
			// AppPasswdTextBox
			// 
			this.AppPasswdTextBox.Location = new System.Drawing.Point(176, 88);
			this.AppPasswdTextBox.Name = "AppPasswdTextBox";
			this.AppPasswdTextBox.PasswordChar = '*';
			this.AppPasswdTextBox.Size = new System.Drawing.Size(144, 20);
			this.AppPasswdTextBox.TabIndex = 7;
			this.AppPasswdTextBox.Text = "";
			// 
			// AppUserIdTextBox
			// 
			this.AppUserIdTextBox.Location = new System.Drawing.Point(176, 64);
			this.AppUserIdTextBox.Name = "AppUserIdTextBox";
			this.AppUserIdTextBox.Size = new System.Drawing.Size(144, 20);
			this.AppUserIdTextBox.TabIndex = 6;
			this.AppUserIdTextBox.Text = "";
			// 
			// AppPasswdRepLabel
			// 
			this.AppPasswdRepLabel.Location = new System.Drawing.Point(32, 116);
			this.AppPasswdRepLabel.Name = "AppPasswdRepLabel";
			this.AppPasswdRepLabel.Size = new System.Drawing.Size(128, 20);
			this.AppPasswdRepLabel.TabIndex = 5;
			this.AppPasswdRepLabel.Text = "Passwort Wiederholung: ";
			// 
			// AppPasswdLabel
			// 
			this.AppPasswdLabel.Location = new System.Drawing.Point(32, 92);
			this.AppPasswdLabel.Name = "AppPasswdLabel";
			this.AppPasswdLabel.Size = new System.Drawing.Size(68, 16);
			this.AppPasswdLabel.TabIndex = 4;
			this.AppPasswdLabel.Text = "Passwort: ";
			// 
			// AppUserIdLabel
			// 
			this.AppUserIdLabel.Location = new System.Drawing.Point(32, 68);
			this.AppUserIdLabel.Name = "AppUserIdLabel";
			this.AppUserIdLabel.Size = new System.Drawing.Size(64, 16);
			this.AppUserIdLabel.TabIndex = 3;
			this.AppUserIdLabel.Text = "User ID: ";
			// 
			// AppWinAuth
			// 
			this.AppWinAuth.Location = new System.Drawing.Point(176, 40);
			this.AppWinAuth.Name = "AppWinAuth";
			this.AppWinAuth.Size = new System.Drawing.Size(224, 24);
			this.AppWinAuth.TabIndex = 2;
			this.AppWinAuth.Text = "Integrierte Windows Authentifikation";
			// 
			// AppSqlServerAuth
			// 
			this.AppSqlServerAuth.Checked = true;
			this.AppSqlServerAuth.Location = new System.Drawing.Point(8, 40);
			this.AppSqlServerAuth.Name = "AppSqlServerAuth";
			this.AppSqlServerAuth.Size = new System.Drawing.Size(168, 24);
			this.AppSqlServerAuth.TabIndex = 1;
			this.AppSqlServerAuth.TabStop = true;
			this.AppSqlServerAuth.Text = "SqlServer Authentifikation";
			// 
			// UseInstCredentialsForApp
			// 
			this.UseInstCredentialsForApp.Location = new System.Drawing.Point(8, 16);
			this.UseInstCredentialsForApp.Name = "UseInstCredentialsForApp";
			this.UseInstCredentialsForApp.Size = new System.Drawing.Size(432, 16);
			this.UseInstCredentialsForApp.TabIndex = 0;
			this.UseInstCredentialsForApp.Text = "Gleiche Authentifikationsdaten wie für Installationsprozess verwenden";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.InstPasswdRepLabel);
			this.groupBox1.Controls.Add(this.InstPasswdRepTextBox);
			this.groupBox1.Controls.Add(this.InstPasswdTextBox);
			this.groupBox1.Controls.Add(this.InstPasswdLabel);
			this.groupBox1.Controls.Add(this.InstUserIdTextBox);
			this.groupBox1.Controls.Add(this.InstUserIdLabel);
			this.groupBox1.Controls.Add(this.DataSourceTextBox);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.InstWinAuth);
			this.groupBox1.Controls.Add(this.InstSqlServerAuth);
			this.groupBox1.Location = new System.Drawing.Point(8, 88);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(456, 152);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Datenbank-Verbindungsdaten für den Installationsprozess";
			this.groupBox1.Enter += new System.EventHandler(this.groupBox1_Enter);
			// 
			// InstPasswdRepLabel
			// 
			this.InstPasswdRepLabel.Location = new System.Drawing.Point(32, 116);
			this.InstPasswdRepLabel.Name = "InstPasswdRepLabel";
			this.InstPasswdRepLabel.Size = new System.Drawing.Size(128, 16);
			this.InstPasswdRepLabel.TabIndex = 9;
			this.InstPasswdRepLabel.Text = "Passwort Wiederholung:";
			// 
			// InstPasswdRepTextBox
			// 
			this.InstPasswdRepTextBox.Location = new System.Drawing.Point(176, 112);
			this.InstPasswdRepTextBox.Name = "InstPasswdRepTextBox";
			this.InstPasswdRepTextBox.PasswordChar = '*';
			this.InstPasswdRepTextBox.Size = new System.Drawing.Size(144, 20);
			this.InstPasswdRepTextBox.TabIndex = 8;
			this.InstPasswdRepTextBox.Text = "";
			// 
			// InstPasswdTextBox
			// 
			this.InstPasswdTextBox.CausesValidation = false;
			this.InstPasswdTextBox.Location = new System.Drawing.Point(176, 88);
			this.InstPasswdTextBox.Name = "InstPasswdTextBox";
			this.InstPasswdTextBox.PasswordChar = '*';
			this.InstPasswdTextBox.Size = new System.Drawing.Size(144, 20);
			this.InstPasswdTextBox.TabIndex = 7;
			this.InstPasswdTextBox.Text = "";
			// 
			// InstPasswdLabel
			// 
			this.InstPasswdLabel.Location = new System.Drawing.Point(32, 92);
			this.InstPasswdLabel.Name = "InstPasswdLabel";
			this.InstPasswdLabel.Size = new System.Drawing.Size(64, 16);
			this.InstPasswdLabel.TabIndex = 6;
			this.InstPasswdLabel.Text = "Passwort: ";
			// 
			// InstUserIdTextBox
			// 
			this.InstUserIdTextBox.Location = new System.Drawing.Point(176, 64);
			this.InstUserIdTextBox.Name = "InstUserIdTextBox";
			this.InstUserIdTextBox.Size = new System.Drawing.Size(144, 20);
			this.InstUserIdTextBox.TabIndex = 5;
			this.InstUserIdTextBox.Text = "";
			// 
			// InstUserIdLabel
			// 
			this.InstUserIdLabel.Location = new System.Drawing.Point(32, 68);
			this.InstUserIdLabel.Name = "InstUserIdLabel";
			this.InstUserIdLabel.Size = new System.Drawing.Size(64, 16);
			this.InstUserIdLabel.TabIndex = 4;
			this.InstUserIdLabel.Text = "User ID: ";
			// 
			// DataSourceTextBox
			// 
			this.DataSourceTextBox.Location = new System.Drawing.Point(112, 16);
			this.DataSourceTextBox.Name = "DataSourceTextBox";
			this.DataSourceTextBox.Size = new System.Drawing.Size(208, 20);
			this.DataSourceTextBox.TabIndex = 3;
			this.DataSourceTextBox.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "SqlServer Instanz: ";
			// 
			// InstWinAuth
			// 
			this.InstWinAuth.Location = new System.Drawing.Point(176, 40);
			this.InstWinAuth.Name = "InstWinAuth";
			this.InstWinAuth.Size = new System.Drawing.Size(216, 24);
			this.InstWinAuth.TabIndex = 1;
			this.InstWinAuth.Text = "Integrierte Windows Authentifikation";
			// 
			// InstSqlServerAuth
			// 
			this.InstSqlServerAuth.Checked = true;
			this.InstSqlServerAuth.Location = new System.Drawing.Point(8, 40);
			this.InstSqlServerAuth.Name = "InstSqlServerAuth";
			this.InstSqlServerAuth.Size = new System.Drawing.Size(168, 24);
			this.InstSqlServerAuth.TabIndex = 0;
			this.InstSqlServerAuth.TabStop = true;
			this.InstSqlServerAuth.Text = "SqlServer Authentifikation";
			// 
			// ClearExisting
			// 
			this.ClearExisting.Checked = true;
			this.ClearExisting.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ClearExisting.Location = new System.Drawing.Point(8, 64);
			this.ClearExisting.Name = "ClearExisting";
			this.ClearExisting.Size = new System.Drawing.Size(416, 24);
			this.ClearExisting.TabIndex = 3;
			this.ClearExisting.Text = "Vorhandene, kollidierende Datenbankelemente vor der Installation löschen";
			// 
			// DbNameTextBox
			// 
			this.DbNameTextBox.Location = new System.Drawing.Point(128, 40);
			this.DbNameTextBox.Name = "DbNameTextBox";
			this.DbNameTextBox.Size = new System.Drawing.Size(176, 20);
			this.DbNameTextBox.TabIndex = 2;
			this.DbNameTextBox.Text = "WEBSEITENMONITOR";
			// 
			// DBNameLabel
			// 
			this.DBNameLabel.Location = new System.Drawing.Point(8, 44);
			this.DBNameLabel.Name = "DBNameLabel";
			this.DBNameLabel.Size = new System.Drawing.Size(120, 16);
			this.DBNameLabel.TabIndex = 1;
			this.DBNameLabel.Text = "Name der Datenbank: ";
			// 
			// UseExistingDb
			// 
			this.UseExistingDb.Location = new System.Drawing.Point(8, 16);
			this.UseExistingDb.Name = "UseExistingDb";
			this.UseExistingDb.Size = new System.Drawing.Size(272, 24);
			this.UseExistingDb.TabIndex = 0;
			this.UseExistingDb.Text = "Tabellen in vorhandener Datenbank anlegen";
			// 
			// UseExistingDbToolTip
			// 
			this.UseExistingDbToolTip.AutoPopDelay = 50000;
			this.UseExistingDbToolTip.InitialDelay = 500;
			this.UseExistingDbToolTip.ReshowDelay = 100;
			// 
			// CommitButton
			// 
			this.CommitButton.Location = new System.Drawing.Point(168, 640);
			this.CommitButton.Name = "CommitButton";
			this.CommitButton.Size = new System.Drawing.Size(128, 24);
			this.CommitButton.TabIndex = 2;
			this.CommitButton.Text = "Installieren";
			// 
			// ProgressBar
			// 
			this.ProgressBar.Location = new System.Drawing.Point(8, 608);
			this.ProgressBar.Name = "ProgressBar";
			this.ProgressBar.Size = new System.Drawing.Size(472, 24);
			this.ProgressBar.TabIndex = 3;
			this.ProgressBar.Visible = false;
			// 
			// ProgressLabel
			// 
			this.ProgressLabel.Location = new System.Drawing.Point(8, 584);
			this.ProgressLabel.Name = "ProgressLabel";
			this.ProgressLabel.Size = new System.Drawing.Size(472, 16);
			this.ProgressLabel.TabIndex = 4;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 668);
			this.Controls.Add(this.ProgressLabel);
			this.Controls.Add(this.ProgressBar);
			this.Controls.Add(this.CommitButton);
			this.Controls.Add(this.MainGroup);
			this.Controls.Add(this.WelcomePanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "MainForm";
			this.Text = "WebseitenMonitorInstaller";
			this.WelcomePanel.ResumeLayout(false);
			this.MainGroup.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Blocks until the form closes. The form closes itself after a successful install.
			Application.Run(new MainForm());
		}

        /// <summary>
        /// Wired in InitializeComponent but empty, so clicking the welcome text does nothing.
        /// </summary>
        private void WelcomeLabel_Click(object sender, System.EventArgs e)
        {
        
        }

        /// <summary>
        /// Unchecking restores the default database name. Checking leaves the text for the user to
        /// replace with an existing database's name.
        /// </summary>
        private void UseExistingDb_CheckedChanged(object sender, System.EventArgs e)
        {
            if(!UseExistingDb.Checked)
			{
				DbNameTextBox.Text = "WEBSEITENMONITOR";
			}
        }

        /// <summary>
        /// Wired in InitializeComponent; entering the group runs no code.
        /// </summary>
        private void groupBox1_Enter(object sender, System.EventArgs e)
        {
        
        }

		/// <summary>
		/// Fires both when InstWinAuth becomes checked and when it is unchecked, because selecting
		/// InstSqlServerAuth unchecks it. Each state therefore has its own branch.
		/// </summary>
		private void InstWinAuth_CheckedChanged(object sender, EventArgs e)
		{
			if(InstWinAuth.Checked)
			{
				this.InstUserIdLabel.Visible = false;
				this.InstPasswdLabel.Visible = false;
				this.InstPasswdRepLabel.Visible =  false;
				this.InstUserIdTextBox.Visible = false;
				this.InstPasswdTextBox.Visible = false;
				this.InstPasswdRepTextBox.Visible = false;
			}
			else
			{
				this.InstUserIdLabel.Visible = true;
				this.InstPasswdLabel.Visible = true;
				this.InstPasswdRepLabel.Visible =  true;
				this.InstUserIdTextBox.Visible = true;
				this.InstPasswdTextBox.Visible = true;
				this.InstPasswdRepTextBox.Visible = true;
			}
		}

		/// <summary>
		/// Hides the app user ID and password fields for Windows authentication and shows them
		/// otherwise. UseInstCredentialsForApp_CheckedChanged can hide them again.
		/// </summary>
		private void AppWinAuth_CheckedChanged(object sender, EventArgs e)
		{
			if(AppWinAuth.Checked)
			{
				this.AppUserIdLabel.Visible = false;
				this.AppPasswdLabel.Visible = false;
				this.AppPasswdRepLabel.Visible =  false;
				this.AppUserIdTextBox.Visible = false;
				this.AppPasswdTextBox.Visible = false;
				this.AppPasswdRepTextBox.Visible = false;
			}
			else
			{
				this.AppUserIdLabel.Visible = true;
				this.AppPasswdLabel.Visible = true;
				this.AppPasswdRepLabel.Visible =  true;
				this.AppUserIdTextBox.Visible = true;
				this.AppPasswdTextBox.Visible = true;
				this.AppPasswdRepTextBox.Visible = true;
			}
		}

		/// <summary>
		/// Applies on top of the auth-radio state. When unchecking, the credential fields reappear
		/// only if SqlServer authentication is selected, so with Windows authentication they stay
		/// hidden.
		/// </summary>
		private void UseInstCredentialsForApp_CheckedChanged(object sender, EventArgs e)
		{
			if(UseInstCredentialsForApp.Checked)
			{
				this.AppSqlServerAuth.Visible = false;
				this.AppWinAuth.Visible = false;
				this.AppUserIdTextBox.Visible = false;
				this.AppPasswdTextBox.Visible = false;
				this.AppPasswdRepTextBox.Visible = false;
				this.AppUserIdLabel.Visible = false;
				this.AppPasswdLabel.Visible = false;
				this.AppPasswdRepLabel.Visible = false;
			}
			else
			{
				this.AppSqlServerAuth.Visible = true;
				this.AppWinAuth.Visible = true;

				if(this.AppSqlServerAuth.Checked)
				{
					this.AppUserIdTextBox.Visible = true;
					this.AppPasswdTextBox.Visible = true;
					this.AppPasswdRepTextBox.Visible = true;
					this.AppUserIdLabel.Visible = true;
					this.AppPasswdLabel.Visible = true;
					this.AppPasswdRepLabel.Visible = true;
				}
			}
		}

		/// <summary>
		/// Runs the steps in order: validate, build connection string, set up database, adapt
		/// Web.config. The first step that returns false hides the progress display and returns,
		/// leaving the form open for corrections.
		/// </summary>
		private void CommitButton_Click(object sender, EventArgs e)
		{
			this.ProgressBar.Visible = true;
			this.ProgressBar.Minimum = 0;
			// The bar runs from 0 to 4 and advances one step at a time.
			this.ProgressBar.Maximum = 4;
			this.ProgressBar.Value = 0;
			this.ProgressBar.Step = 1;
			this.ProgressLabel.Text = "Benutzereingaben werden validiert ..." ;

			if(!validateUserInput())
			{
				this.ProgressLabel.Text = "";
				this.ProgressBar.Visible = false;
				return;
			}
			else
			{
				this.ProgressLabel.Text = "Benutzereingaben erfolgreich validiert!";
			}
			
			this.ProgressBar.PerformStep();
			this.ProgressLabel.Text = "Db-Connectionstring für Installation bestimmen ..." ;
			string connString = createInstConnString();
			this.ProgressLabel.Text = "";
			this.ProgressBar.PerformStep();
			
			this.ProgressLabel.Text = "Datenbank wird aufgesetzt ..." ;
			// The work below runs synchronously on the UI thread. Refresh repaints the label
			// before the blocking database calls start.
			this.Refresh();
			if(!setUpDatabase(connString))
			{
				this.ProgressLabel.Text = "";
				this.ProgressBar.Visible = false;
				return;
			}

			this.ProgressLabel.Text = "Konfigurationsdateien werden angepasst ..." ;
			this.Refresh();

			// Main application has to be configured to use the uri base name entered by the user.
			// Remove superfluous slashes to enforce uniformity.
			string appUriPathBase = this.AppUrlBaseTextBox.Text;
			if(appUriPathBase != null && appUriPathBase.Length > 0 &&
				appUriPathBase[appUriPathBase.Length - 1] == '/')
			{
				appUriPathBase = appUriPathBase.Substring(0,appUriPathBase.Length - 1);
			}

			if(!adaptConfigFiles(this.LogFileNameTextBox.Text,this.LogLevelComboBox.Text,
				createAppConnString(), appUriPathBase))
			{
				this.ProgressLabel.Text = "";
				this.ProgressBar.Visible = false;
				return;
			}

			this.ProgressLabel.Text = "";
			this.ProgressBar.Visible = false;
			MessageBox.Show(this,"Installation war erfolgreich!\n Richten Sie nun bitte den ASP.NET Webserver entsprechend ein.",
				"Erfolgreich",MessageBoxButtons.OK);
			// Closing the only form ends Application.Run and with it the program.
			this.Close();
		}

		/// <summary>
		/// Example with Windows auth, existing database WSM and source srv: "Persist Security
		/// Info=false;Data Source=srv;Integrated Security=SSPI;Initial Catalog=WSM;". For a new
		/// database, Initial Catalog is left out, because the database does not exist yet.
		/// setUpDatabase then switches to it with USE.
		/// </summary>
		private string createInstConnString()
		{
			// User ID and password are quoted (quoteConnValue), so a semicolon or quote in them
			// stays part of the value.
			StringBuilder csb = new StringBuilder("Persist Security Info=false;");
			
			csb.Append("Data Source=" + this.DataSourceTextBox.Text + ";");

			if(InstWinAuth.Checked)
			{
				csb.Append("Integrated Security=SSPI;");
			}
			else
			{
				csb.Append("Integrated Security=false;");
				csb.Append("User ID=" + quoteConnValue(this.InstUserIdTextBox.Text) + ";");
				csb.Append("Password=" + quoteConnValue(this.InstPasswdTextBox.Text) + ";");
			}

			if(this.UseExistingDb.Checked)
			{
				csb.Append("Initial Catalog=" + this.DbNameTextBox.Text + ";");
			}

			return csb.ToString();
		}

		/// <summary>
		/// Used only for Web.config. It picks either the installation or the application
		/// credentials by the same rules setUpDatabase uses to decide whether to create an
		/// application login.
		/// </summary>
		private string createAppConnString()
		{
			StringBuilder csb = new StringBuilder("Persist Security Info=false;");
			
			csb.Append("Data Source=" + this.DataSourceTextBox.Text + ";");

			if(UseInstCredentialsForApp.Checked)
			{
				// Use same credentials to install and run application.
				if(InstWinAuth.Checked)
				{
					csb.Append("Integrated Security=SSPI;");
				}
				else
				{
					csb.Append("Integrated Security=false;");
					csb.Append("User ID=" + quoteConnValue(this.InstUserIdTextBox.Text) + ";");
					csb.Append("Password=" + quoteConnValue(this.InstPasswdTextBox.Text) + ";");
				}
			}
			else
			{	
				// Use different credentials to install and run application.
				if(AppWinAuth.Checked)
				{
					csb.Append("Integrated Security=SSPI;");
				}
				else
				{
					csb.Append("Integrated Security=false;");
					csb.Append("User ID=" + quoteConnValue(this.AppUserIdTextBox.Text) + ";");
					csb.Append("Password=" + quoteConnValue(this.AppPasswdTextBox.Text) + ";");
				}
			}
			
			// This looks different then the corresponding code for createInstConnString(), because
			// since we don't know whether we have created a new db or we reference an existing one, we
			// can't rely on this.UseExistingDb.Checked
			csb.Append("Initial Catalog=" + this.DbNameTextBox.Text + ";");

			return csb.ToString();
		}

		/// <summary>
		/// Returns false after showing a message at the first inconsistency. Password pairs are
		/// compared only where SqlServer authentication applies, so hidden fields are never
		/// checked.
		/// </summary>
		private bool validateUserInput()
		{
			if(this.InstSqlServerAuth.Checked && this.InstPasswdTextBox.Text != this.InstPasswdRepTextBox.Text)
			{
				MessageBox.Show(this,"Datenbank-Passwort für Installationsprozess wurde nicht übereinstimmend wiederholt.",
					"Eingabeinkonsistenz",MessageBoxButtons.OK);
				return false;
			}
			
			if(!this.UseInstCredentialsForApp.Checked && this.AppSqlServerAuth.Checked 
				&& this.AppPasswdTextBox.Text != this.AppPasswdRepTextBox.Text)
			{
				MessageBox.Show(this,"Datenbank-Passwort für Webseiten-Monitor Applikation wurde nicht übereinstimmend wiederholt.",
					"Eingabeinkonsistenz",MessageBoxButtons.OK);
				return false;
			}

			try
			{
				// The FileInfo constructor throws for an empty or malformed path, so an empty log
				// file name fails here. The file itself is neither created nor required to exist.
				System.IO.FileInfo logFile = new System.IO.FileInfo(this.LogFileNameTextBox.Text);
			}
			catch(Exception) 
			{
				MessageBox.Show(this,"Der Dateiname für das Logfile entspricht keinem zulässigen Dateinamen.",
					"Eingabefehler",MessageBoxButtons.OK);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Brackets a SQL identifier and doubles any closing bracket. For example, a]b becomes
		/// [a]]b]. Null becomes [].
		/// </summary>
		private static string quoteIdentifier(string name)
		{
			return "[" + (name == null ? "" : name.Replace("]", "]]")) + "]";
		}
		
		private static string quoteConnValue(string value)
		{
			// Wraps a connection-string value in double quotes, doubling any quote in it.
			// Example: a;b"c becomes "a;b""c".
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Chooses one of four paths from ClearExisting and UseExistingDb. Clear with a new
		/// database drops, creates and USEs it. Clear with an existing database drops the six
		/// tables. No clear with a new database creates and USEs it. No clear with an existing
		/// database relies on the Initial Catalog in connString. All later commands share this
		/// connection, so the USE sets the database for every CREATE TABLE that follows.
		/// </summary>
		private bool setUpDatabase(string connString)
		{
			// Included in the error message, so a failure names the last step entered. "0 " means
			// the connection could not be opened.
			string stepIndicator = "0 ";			// Responsible for indicating location of db acess errors
			IDbConnection conn = null;
			try
			{
				conn = new System.Data.SqlClient.SqlConnection(connString);
				conn.Open();
				
				IDbCommand cmd = null;

				if(this.ClearExisting.Checked)
				{
					// It's assumed that we're running this installer for the (possibly second) time, so we don't
					// keep any of the database structures existing, even if the user chose to create the tables
					// in an existing database ...
					if(!this.UseExistingDb.Checked)
					{
						// Database will be newly created, so delete it first ...
						cmd = conn.CreateCommand();
						stepIndicator = " [1] ";
						cmd.CommandText = "USE master";
						cmd.ExecuteNonQuery();
						cmd = conn.CreateCommand();
						stepIndicator = " [2] ";
						cmd.CommandText = "DROP DATABASE " + quoteIdentifier(this.DbNameTextBox.Text);
						// Errors are ignored, so a database that does not exist yet does not stop
						// a re-run.
						try{ cmd.ExecuteNonQuery();}catch(System.Data.SqlClient.SqlException){}
						cmd = conn.CreateCommand();
						stepIndicator = " [3] ";
						cmd.CommandText = "CREATE DATABASE " + quoteIdentifier(this.DbNameTextBox.Text);
						cmd.ExecuteNonQuery();
						cmd = conn.CreateCommand();
						stepIndicator = " [4] ";
						cmd.CommandText = "USE " + quoteIdentifier(this.DbNameTextBox.Text);
						cmd.ExecuteNonQuery();
					}
					else
					{
						// Tables have to be dropped ...
						cmd = conn.CreateCommand();
						stepIndicator = " [5] ";
						// Tables are dropped child first, the reverse of the creation order below.
						// A table still referenced by a foreign key cannot be dropped.
						cmd.CommandText = "DROP TABLE UserDefinedMessageObservations";
						try{ cmd.ExecuteNonQuery();}catch(System.Data.SqlClient.SqlException){}

						cmd = conn.CreateCommand();
						stepIndicator = " [6] ";
						cmd.CommandText = "DROP TABLE ObservedDocuments";
						try{ cmd.ExecuteNonQuery();}catch(System.Data.SqlClient.SqlException){}

						cmd = conn.CreateCommand();
						stepIndicator = " [7] ";
						cmd.CommandText = "DROP TABLE ChangeObservations";
						try{ cmd.ExecuteNonQuery();}catch(System.Data.SqlClient.SqlException){}

						cmd = conn.CreateCommand();
						stepIndicator = " [8] ";
						cmd.CommandText = "DROP TABLE Observations";
						try{ cmd.ExecuteNonQuery();}catch(System.Data.SqlClient.SqlException){}

						cmd = conn.CreateCommand();
						stepIndicator = " [9] ";
						cmd.CommandText = "DROP TABLE Categories";
						try{ cmd.ExecuteNonQuery();}catch(System.Data.SqlClient.SqlException){}

						cmd = conn.CreateCommand();
						stepIndicator = " [10] ";
						cmd.CommandText = "DROP TABLE Users";
						try{ cmd.ExecuteNonQuery();}catch(System.Data.SqlClient.SqlException){}
					}
				}
				else
				{
					// It's a first time installation ....
					if(!this.UseExistingDb.Checked)
					{
						// Database will be newly created ...
						cmd = conn.CreateCommand();
						stepIndicator = " [11] ";
						cmd.CommandText = "USE master";
						cmd.ExecuteNonQuery();
						cmd = conn.CreateCommand();
						stepIndicator = " [12] ";
						cmd.CommandText = "CREATE DATABASE " + quoteIdentifier(this.DbNameTextBox.Text);
						cmd.ExecuteNonQuery();
						cmd = conn.CreateCommand();
						stepIndicator = " [13] ";
						cmd.CommandText = "USE " + quoteIdentifier(this.DbNameTextBox.Text);
						cmd.ExecuteNonQuery();
					}
				}
				
				// Regardlesss of clearExisting, we're creating the table structure from scratch now ...
				cmd = conn.CreateCommand();
				stepIndicator = " [14] ";
				cmd.CommandText = @"
CREATE TABLE Users
(
	Id int IDENTITY(1,1) PRIMARY KEY,
	LoginName nvarchar(15) NOT NULL,
	PwdHash nvarchar(50) NULL,
	Role nvarchar(15) NULL DEFAULT (N'users'),
	CheckCounter int NOT NULL DEFAULT (0)
)";
				cmd.ExecuteNonQuery();

				cmd = conn.CreateCommand();
				stepIndicator = " [15] ";
				cmd.CommandText = @"
CREATE TABLE Categories
(
	Id int IDENTITY(1,1) PRIMARY KEY,
	CategoryName nvarchar(30) NOT NULL,
	Fk_ParentCategory int NULL DEFAULT (null) FOREIGN KEY REFERENCES Categories(Id),
	Fk_Users int NOT NULL FOREIGN KEY REFERENCES Users(Id) ON DELETE CASCADE
)";
				cmd.ExecuteNonQuery();
				
				cmd = conn.CreateCommand();
				stepIndicator = " [16] ";
				cmd.CommandText = @"
CREATE TABLE Observations
(
	Id int IDENTITY(1,1) PRIMARY KEY,
	Kind int NOT NULL,
	Name nvarchar(50) NOT NULL,
	Url ntext NOT NULL,
	Date datetime NULL DEFAULT (null),
	CheckCounterTimeStamp int NULL DEFAULT (null),
	ChangeState int NOT NULL,
	Fk_Categories int NOT NULL FOREIGN KEY REFERENCES Categories(Id) ON DELETE CASCADE
)";
				cmd.ExecuteNonQuery();

				cmd = conn.CreateCommand();
				stepIndicator = " [17] ";
				cmd.CommandText = @"
CREATE TABLE ChangeObservations
(
	Id int PRIMARY KEY FOREIGN KEY REFERENCES Observations(Id) ON DELETE CASCADE,
	Depth int NOT NULL,
	RootDocument int NULL DEFAULT (null)
)";
				cmd.ExecuteNonQuery();

				cmd = conn.CreateCommand();
				stepIndicator = " [18] ";
				cmd.CommandText = @"
CREATE TABLE ObservedDocuments
(
	Id int IDENTITY(1,1) PRIMARY KEY,
	Kind int NOT NULL,
	State int NOT NULL,
	Title ntext NULL,
	Url ntext NOT NULL,
	HashValue varbinary(100) NULL,
	Fk_DelegateFor int NULL FOREIGN KEY REFERENCES ObservedDocuments(Id),
	Fk_ParentDocument int NULL FOREIGN KEY REFERENCES ObservedDocuments(Id),
	Fk_ChangeObservation int NOT NULL FOREIGN KEY REFERENCES ChangeObservations(Id) ON DELETE CASCADE ON UPDATE CASCADE
)";
				cmd.ExecuteNonQuery();

				cmd = conn.CreateCommand();
				stepIndicator = " [19] ";
				cmd.CommandText = @"
CREATE TABLE UserDefinedMessageObservations
(
	Id int PRIMARY KEY FOREIGN KEY REFERENCES Observations(Id) ON DELETE CASCADE,
	SearchPatternEnabled bit NOT NULL,
	SearchPattern ntext NULL,
	MessageTemplate ntext NULL,
	SelectedElementsPositionDescriptor ntext NULL,
	ResultState int NOT NULL,
	ResultText ntext NULL
)";
				cmd.ExecuteNonQuery();

				cmd = conn.CreateCommand();
				stepIndicator = " [20] ";
				// Seeds the default administrator. PwdHash holds "salt:hash" in base64, a random salt
				// and PBKDF2 (HMAC-SHA256) as the site's PasswordUtils writes and checks it; its 49
				// characters fit nvarchar(50). Role must fit nvarchar(15).
				cmd.CommandText = "INSERT INTO Users (LoginName, PwdHash, Role) VALUES(@LoginName,@PwdHash,@Role);";
				cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LoginName",AdministratorDefaultUserId));
				byte[] salt = new byte[16];
				// The salt is 16 random bytes, and the derived key is 18 bytes. Both lengths are
				// multiples of 3, so each base64 part is exactly 24 characters with no padding.
				new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(salt);
				cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PwdHash", Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(
					new System.Security.Cryptography.Rfc2898DeriveBytes(AdministratorDefaultPasswd, salt, 100000, System.Security.Cryptography.HashAlgorithmName.SHA256).GetBytes(18))));
				cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Role",AdministratorDefaultRole));
				cmd.ExecuteNonQuery();

				// Runs only when the application has its own SqlServer credentials. The login and
				// user are created in the database now current on this connection.
				if(!UseInstCredentialsForApp.Checked && this.AppSqlServerAuth.Checked)
				{
					// eigene Datenbankbenutzer anlegen
					cmd = conn.CreateCommand();
					stepIndicator = " [21] ";
					cmd.CommandText = "EXEC sp_addlogin @LoginName, @Passwd, @DefDb";
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LoginName",this.AppUserIdTextBox.Text));
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Passwd",this.AppPasswdTextBox.Text));
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DefDb",this.DbNameTextBox.Text));
					// sp_addlogin and sp_adduser errors are swallowed so that a login or database user
					// left over from an earlier run does not abort the install. Any other error of
					// theirs is hidden too, and then surfaces at sp_changeobjectowner.
					try
					{
						cmd.ExecuteNonQuery();
					}
					catch(System.Data.SqlClient.SqlException)
					{}
					cmd = conn.CreateCommand();
					stepIndicator = " [22] ";
					cmd.CommandText = "EXEC sp_adduser @LoginName";
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LoginName",this.AppUserIdTextBox.Text));
					try{ cmd.ExecuteNonQuery();}catch(System.Data.SqlClient.SqlException){}

					cmd = conn.CreateCommand();
					stepIndicator = " [23] ";
					// Makes the application user the owner of each of the six tables. Unlike the
					// two calls before it, failures here are not caught locally, so they abort the
					// install through the outer catch.
					cmd.CommandText = "EXEC sp_changeobjectowner 'Users', @Owner";
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Owner",this.AppUserIdTextBox.Text));
					cmd.ExecuteNonQuery();
					cmd = conn.CreateCommand();
					stepIndicator = " [24] ";
					cmd.CommandText = "EXEC sp_changeobjectowner 'Categories', @Owner";
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Owner",this.AppUserIdTextBox.Text));
					cmd.ExecuteNonQuery();
					cmd = conn.CreateCommand();
					stepIndicator = " [25] ";
					cmd.CommandText = "EXEC sp_changeobjectowner 'Observations', @Owner";
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Owner",this.AppUserIdTextBox.Text));
					cmd.ExecuteNonQuery();
					cmd = conn.CreateCommand();
					stepIndicator = " [26] ";
					cmd.CommandText = "EXEC sp_changeobjectowner 'ChangeObservations', @Owner";
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Owner",this.AppUserIdTextBox.Text));
					cmd.ExecuteNonQuery();
					cmd = conn.CreateCommand();
					stepIndicator = " [27] ";
					cmd.CommandText = "EXEC sp_changeobjectowner 'ObservedDocuments', @Owner";
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Owner",this.AppUserIdTextBox.Text));
					cmd.ExecuteNonQuery();
					cmd = conn.CreateCommand();
					stepIndicator = " [28] ";
					cmd.CommandText = "EXEC sp_changeobjectowner 'UserDefinedMessageObservations', @Owner";
					cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Owner",this.AppUserIdTextBox.Text));
					cmd.ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				// Any failure, whether opening the connection, a non-ignored statement or the
				// hashing, ends here. The method returns false and CommitButton_Click stops before
				// touching Web.config.
				MessageBox.Show("Es ist ein Fehler beim Datenbankzugriff aufgetreten!" + stepIndicator + "\n\n" + ex.Message,
					"Fehler", MessageBoxButtons.OK);
				return false;
			}
			finally
			{
				// Close errors are swallowed, so they cannot replace the result already chosen by
				// the try or the catch.
				try{ if(conn != null) conn.Close();}catch(Exception){}
			}

			return true;
		}
		
		/// <summary>
		/// Edits five attribute values in the Web.config under ./WebseitenMonitor relative to the
		/// working directory, then saves once at the end. A missing node makes nd null and throws
		/// on nd.Attributes. The catch then reports the error, and the file is left unsaved.
		/// </summary>
		private bool adaptConfigFiles(string logFileName, string logLevel, string dbConnString, string appUriPrefix)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, the loader does not fetch external DTDs or entities that the
				// file references.
				doc.XmlResolver = null;
				doc.Load("./WebseitenMonitor/Web.config");
				XmlNode nd =  doc.SelectSingleNode("/configuration/log4net/appender/param[@name=\"File\"]");
				foreach(XmlAttribute attr in nd.Attributes)
					if(attr.LocalName == "value")
						attr.Value = logFileName;
			
				nd =  doc.SelectSingleNode("/configuration/log4net/root/level");
				foreach(XmlAttribute attr in nd.Attributes)
					if(attr.LocalName == "value")
						attr.Value = logLevel;

				// The same application connection string goes into both keys, so authentication
				// and data access use one database and one identity.
				nd =  doc.SelectSingleNode("/configuration/appSettings/add[@key=\"AuthenticationDbConnectionString\"]");
				foreach(XmlAttribute attr in nd.Attributes)
					if(attr.LocalName == "value")
						attr.Value = dbConnString;

				nd =  doc.SelectSingleNode("/configuration/appSettings/add[@key=\"DbConnectionString\"]");
				foreach(XmlAttribute attr in nd.Attributes)
					if(attr.LocalName == "value")
						attr.Value = dbConnString;

				nd =  doc.SelectSingleNode("/configuration/appSettings/add[@key=\"myAppUriAbsolutePathPrefix\"]");
				foreach(XmlAttribute attr in nd.Attributes)
					if(attr.LocalName == "value")
						attr.Value = appUriPrefix;

				// Saving only after all edits succeed means the file is either fully updated or
				// left as it was.
				doc.Save("./WebseitenMonitor/Web.config");
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,"Beim Anpassen der Konfigurationsdatei ist ein Fehler aufgetreten!\n\n" + ex.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Wired in InitializeComponent; entering the logging group runs no code.
		/// </summary>
		private void groupBox3_Enter(object sender, EventArgs e)
		{
		
		}
	}
}
