/*
 * Exports Active Directory users, computers, groups or contacts to a delimited text file from a
 * Windows Forms window. The Export button collects domain details and an output path on the UI
 * thread, then runs SaveSearchResult asynchronously through a delegate's BeginInvoke. That worker
 * fetches the objects from ADManager and saves them, and ADManager calls back through
 * IEventsHandler.onADItemSaved for each item. Every progress report and the final report are
 * marshalled with Invoke to ProcessSaveResult, which updates the status strip and re-enables the
 * controls only on the final report. m_ADManager and m_maxRows are shared between the UI thread
 * and the worker.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace BulkADManager
{		
	public class ADToolForm : BaseApplication.BaseApplicationForm, IEventsHandler
	{
        /// <summary>
        /// Static, so it is shared by every instance of the form; the constructor attaches a Tick
        /// handler and starts it.
        /// </summary>
        static System.Windows.Forms.Timer m_myTimer = new System.Windows.Forms.Timer();

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RadioButton ComputersRBtn;
		private System.Windows.Forms.RadioButton ContactsRBtn;
		private System.Windows.Forms.RadioButton GroupsRBtn;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton UsersRBtn;
		private System.Windows.Forms.Button CloseBtn;
		private System.Windows.Forms.LinkLabel RalderoLinkLabel;
		private System.Windows.Forms.CheckBox openFolder_CheckBox;
		private System.Windows.Forms.LinkLabel DomainLinkLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ToolTip DomainLinkToolTip;
		private System.Windows.Forms.ToolTip SiteLinkToolTip;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem registerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripProgressBar progressBar1;
		private System.Windows.Forms.Button PurchaseBtn;
		private System.Windows.Forms.Button ExportBtn;
		private System.Windows.Forms.LinkLabel feedbackLink;

		/// <summary>
		/// Object count from the latest per-item progress report. It is reset to 0 before each
		/// export and becomes the progress bar maximum on the final report.
		/// </summary>
		private int m_maxRows;
		/// <summary>
		/// Kept for the form's lifetime, so the domain details entered in it are still there the
		/// next time it is shown.
		/// </summary>
		private DomainInfoForm m_domainInfoForm;
		/// <summary>
		/// Null until the first export or a successful domain change; the export worker reads it
		/// from a background thread.
		/// </summary>
		private ADManager m_ADManager;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADToolForm));
			this.ComputersRBtn = new System.Windows.Forms.RadioButton();
			this.ContactsRBtn = new System.Windows.Forms.RadioButton();
			this.GroupsRBtn = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.DomainLinkLabel = new System.Windows.Forms.LinkLabel();
			this.label1 = new System.Windows.Forms.Label();
			this.openFolder_CheckBox = new System.Windows.Forms.CheckBox();
			this.UsersRBtn = new System.Windows.Forms.RadioButton();
			this.CloseBtn = new System.Windows.Forms.Button();
			this.RalderoLinkLabel = new System.Windows.Forms.LinkLabel();
			this.DomainLinkToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SiteLinkToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.feedbackLink = new System.Windows.Forms.LinkLabel();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.registerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.progressBar1 = new System.Windows.Forms.ToolStripProgressBar();
			this.PurchaseBtn = new System.Windows.Forms.Button();
			this.ExportBtn = new System.Windows.Forms.Button();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.groupBox1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ComputersRBtn
			// 
			this.ComputersRBtn.AutoSize = true;
			this.ComputersRBtn.Checked = true;
			this.ComputersRBtn.Location = new System.Drawing.Point(6, 40);
			this.ComputersRBtn.Name = "ComputersRBtn";
			this.ComputersRBtn.Size = new System.Drawing.Size(75, 17);
			this.ComputersRBtn.TabIndex = 1;
			this.ComputersRBtn.TabStop = true;
			this.ComputersRBtn.Text = "Computers";
			this.ComputersRBtn.UseVisualStyleBackColor = true;
			// 
			// ContactsRBtn
			// 
			this.ContactsRBtn.AutoSize = true;
			this.ContactsRBtn.Location = new System.Drawing.Point(6, 80);
			this.ContactsRBtn.Name = "ContactsRBtn";
			this.ContactsRBtn.Size = new System.Drawing.Size(67, 17);
			this.ContactsRBtn.TabIndex = 3;
			this.ContactsRBtn.TabStop = true;
			this.ContactsRBtn.Text = "Contacts";
			this.ContactsRBtn.UseVisualStyleBackColor = true;
			// 
			// GroupsRBtn
			// 
			this.GroupsRBtn.AutoSize = true;
			this.GroupsRBtn.Location = new System.Drawing.Point(6, 60);
			this.GroupsRBtn.Name = "GroupsRBtn";
			this.GroupsRBtn.Size = new System.Drawing.Size(59, 17);
			this.GroupsRBtn.TabIndex = 2;
			this.GroupsRBtn.TabStop = true;
			this.GroupsRBtn.Text = "Groups";
			this.GroupsRBtn.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.DomainLinkLabel);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.openFolder_CheckBox);
			this.groupBox1.Controls.Add(this.UsersRBtn);
			this.groupBox1.Controls.Add(this.ContactsRBtn);
			this.groupBox1.Controls.Add(this.GroupsRBtn);
			this.groupBox1.Controls.Add(this.ComputersRBtn);
			this.groupBox1.Location = new System.Drawing.Point(12, 31);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(375, 109);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Select Active Directory Objects";
			// 
			// DomainLinkLabel
			// 
			this.DomainLinkLabel.AutoSize = true;
			this.DomainLinkLabel.Location = new System.Drawing.Point(201, 44);
			this.DomainLinkLabel.Name = "DomainLinkLabel";
			this.DomainLinkLabel.Size = new System.Drawing.Size(56, 13);
			this.DomainLinkLabel.TabIndex = 8;
			this.DomainLinkLabel.TabStop = true;
			this.DomainLinkLabel.Text = "no domain";
			this.DomainLinkToolTip.SetToolTip(this.DomainLinkLabel, "Click to change the current domain.");
			this.DomainLinkLabel.Click += new System.EventHandler(this.DomainLinkLabel_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(156, 44);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(46, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Domain:";
			// 
			// openFolder_CheckBox
			// 
			this.openFolder_CheckBox.AutoSize = true;
			this.openFolder_CheckBox.Checked = true;
			this.openFolder_CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.openFolder_CheckBox.Location = new System.Drawing.Point(159, 19);
			this.openFolder_CheckBox.Name = "openFolder_CheckBox";
			this.openFolder_CheckBox.Size = new System.Drawing.Size(163, 17);
			this.openFolder_CheckBox.TabIndex = 5;
			this.openFolder_CheckBox.Text = "Open folder with export result";
			this.openFolder_CheckBox.UseVisualStyleBackColor = true;
			// 
			// UsersRBtn
			// 
			this.UsersRBtn.AutoSize = true;
			this.UsersRBtn.Location = new System.Drawing.Point(6, 19);
			this.UsersRBtn.Name = "UsersRBtn";
			this.UsersRBtn.Size = new System.Drawing.Size(52, 17);
			this.UsersRBtn.TabIndex = 0;
			this.UsersRBtn.TabStop = true;
			this.UsersRBtn.Text = "Users";
			this.UsersRBtn.UseVisualStyleBackColor = true;
			// 
			// CloseBtn
			// 
			this.CloseBtn.Location = new System.Drawing.Point(221, 148);
			this.CloseBtn.Name = "CloseBtn";
			this.CloseBtn.Size = new System.Drawing.Size(75, 23);
			this.CloseBtn.TabIndex = 6;
			this.CloseBtn.Text = "Close";
			this.CloseBtn.UseVisualStyleBackColor = true;
			this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
			// 
			// RalderoLinkLabel
			// 
			this.RalderoLinkLabel.AutoSize = true;
			this.RalderoLinkLabel.Location = new System.Drawing.Point(336, 158);
			this.RalderoLinkLabel.Name = "RalderoLinkLabel";
			this.RalderoLinkLabel.Size = new System.Drawing.Size(51, 13);
			this.RalderoLinkLabel.TabIndex = 7;
			this.RalderoLinkLabel.TabStop = true;
			this.RalderoLinkLabel.Text = "Raldero";
			this.SiteLinkToolTip.SetToolTip(this.RalderoLinkLabel, "Click to open the product page.");
			this.RalderoLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.RalderoLinkLabel_LinkClicked);
			// 
			// DomainLinkToolTip
			// 
			this.DomainLinkToolTip.IsBalloon = true;
			// 
			// SiteLinkToolTip
			// 
			this.SiteLinkToolTip.IsBalloon = true;
			// 
			// feedbackLink
			// 
			this.feedbackLink.AutoSize = true;
			this.feedbackLink.Location = new System.Drawing.Point(9, 158);
			this.feedbackLink.Name = "feedbackLink";
			this.feedbackLink.Size = new System.Drawing.Size(55, 13);
			this.feedbackLink.TabIndex = 12;
			this.feedbackLink.TabStop = true;
			this.feedbackLink.Text = "Feedback";
			this.SiteLinkToolTip.SetToolTip(this.feedbackLink, "Click to open the product page.");
			this.feedbackLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.feedbackLink_LinkClicked);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(399, 24);
			this.menuStrip1.TabIndex = 8;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.closeToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// closeToolStripMenuItem
			// 
			this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
			this.closeToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
			this.closeToolStripMenuItem.Text = "Close";
			this.closeToolStripMenuItem.Click += new System.EventHandler(this.CloseBtn_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.registerToolStripMenuItem,
            this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// registerToolStripMenuItem
			// 
			this.registerToolStripMenuItem.Name = "registerToolStripMenuItem";
			this.registerToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
			this.registerToolStripMenuItem.Text = "Register Product";
			this.registerToolStripMenuItem.Click += new System.EventHandler(this.registerToolStripMenuItem_Click);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.AboutMenuItem_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.progressBar1,
            this.toolStripStatusLabel1});
			this.statusStrip1.Location = new System.Drawing.Point(0, 178);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(399, 22);
			this.statusStrip1.SizingGrip = false;
			this.statusStrip1.Stretch = false;
			this.statusStrip1.TabIndex = 9;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// progressBar1
			// 
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(100, 16);
			// 
			// PurchaseBtn
			// 
			this.PurchaseBtn.Location = new System.Drawing.Point(109, 148);
			this.PurchaseBtn.Name = "PurchaseBtn";
			this.PurchaseBtn.Size = new System.Drawing.Size(75, 23);
			this.PurchaseBtn.TabIndex = 10;
			this.PurchaseBtn.Text = "Purchase";
			this.PurchaseBtn.UseVisualStyleBackColor = true;
			this.PurchaseBtn.Visible = false;
			this.PurchaseBtn.Click += new System.EventHandler(this.PurchaseBtn_Click);
			// 
			// ExportBtn
			// 
			this.ExportBtn.Location = new System.Drawing.Point(102, 148);
			this.ExportBtn.Name = "ExportBtn";
			this.ExportBtn.Size = new System.Drawing.Size(75, 23);
			this.ExportBtn.TabIndex = 11;
			this.ExportBtn.Text = "Export";
			this.ExportBtn.UseVisualStyleBackColor = true;
			this.ExportBtn.Click += new System.EventHandler(this.ExportBtn_Click);
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(28, 17);
			this.toolStripStatusLabel1.Text = "       ";
			// 
			// ADToolForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(399, 200);
			this.Controls.Add(this.feedbackLink);
			this.Controls.Add(this.ExportBtn);
			this.Controls.Add(this.PurchaseBtn);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.RalderoLinkLabel);
			this.Controls.Add(this.CloseBtn);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.menuStrip1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ADToolForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Bulk Export for AD - Raldero";
			this.Shown += new System.EventHandler(this.ADToolForm_Shown);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

        /// <summary>
        /// Stopping and then re-enabling the timer restarts its 15-second interval, so it keeps
        /// firing.
        /// </summary>
        private static void TimerEventProcessor(Object myObject,
                                                EventArgs myEventArgs)
        {
            // Restarts the timer.
            m_myTimer.Stop();

            m_myTimer.Enabled = true;
        }

		#endregion

		/// <summary>
		/// The product GUID and purchase link must be assigned before the registration manager is
		/// constructed, because it receives them as arguments.
		/// </summary>
		public ADToolForm()
		{
			InitializeComponent();

			m_productGuid		= "{E41CA951-D85F-4ea9-B405-EFFA0D8D2AE5}";
			m_purchaseLink		= "https://www.plimus.com/jsp/buynow.jsp?contractId=YOUR_CONTRACT_ID";
			m_feedbackLink		= "http://www.raldero.example/raldero_bulk_export_for_active_directory/feedback.html";

            m_domainInfoForm    = new DomainInfoForm();

            m_logger			= new SystemUtilities.Logger("ADTool");
			m_productRegCodes	= new ADExportToolRegCodes();
            m_registrationManager		= new SystemUtilities.RegistrationManager(m_productGuid, 
				m_purchaseLink);

            m_logger.DumpAssemblyInformation();
            SystemUtilities.SystemInfo.DumpSystemInfo(m_logger);

            // Each new form adds another handler to the static timer.
            m_myTimer.Tick	+= new EventHandler(TimerEventProcessor);
            m_myTimer.Interval = 15000; 	// 15 seconds
            m_myTimer.Start();
		}

		/// <summary>
		/// Get the dialog title for save file. For example: 'computers', etc.
		/// </summary>
		private string GetSaveDialogTitle()
		{
			// Checks run in the same order as GetCheckedADType, so the suggested file name matches
			// the exported object type; Users is the fallback when no other button is checked.
			if (ComputersRBtn.Checked)
				return "computers";
			
			if (ContactsRBtn.Checked)
				return "contacts";
			
			if (GroupsRBtn.Checked)
				return "groups";

			return "users";
		}

		/// <summary>
		/// Process the user press event on Export button
		/// </summary>
		private void ExportBtn_Click(object sender, System.EventArgs e)
		{
            // A false result cancels the export before any dialog is shown.
            if (!CheckProductRestriction())			// Check the trial version restrictions
				return;

            m_logger.WriteToLog(SystemUtilities.LogLevel.DEBUG, "Begin the export procedure...");

            // When domain details are needed, cancelling the dialog ends the export; otherwise a
            // new ADManager is built from the entered controller address, domain and credentials.
            // Without that flag, the first export creates a default ADManager and later exports
            // reuse it.
            if (m_domainInfoForm.needAskDomainInfo)
            {
                m_logger.WriteToLog(SystemUtilities.LogLevel.DEBUG, "Need ask the domain info.");
                if (m_domainInfoForm.ShowDialog(this) != DialogResult.OK)
                    return;

                if (m_domainInfoForm.DomainName.Length != 0)
                    DomainLinkLabel.Text = m_domainInfoForm.DomainName;

                m_ADManager = new ADManager(m_domainInfoForm.DCAddress,
                                            m_domainInfoForm.DomainName,
                                            m_domainInfoForm.DomainUserName,
                                            m_domainInfoForm.DomainUserPassword);
                
            }
            else if (m_ADManager == null)
                m_ADManager = new ADManager();

            // If still not valid then ...
            if (m_ADManager == null)
                return;

			// Ask for the output file
			SaveFileDialog file	= new SaveFileDialog();

			// The filter order matters: FilterIndex is 1-based and selects the separator and
			// encoding below.
			file.Filter			= "CSV for Excel (*.csv) tab separator|*.csv|CSV files (*.csv) separator ',' |*.csv|CSV files (*.csv) separator ';' |*.csv|All files (*.*)|*.*";
			file.FilterIndex	= 1;			
			file.Title			= "Save Active Directory " + GetSaveDialogTitle();
			file.FileName		= GetSaveDialogTitle();
			file.RestoreDirectory =true ;


			if(file.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
                try
                {
                    // Tab and windows-1251 are the defaults. FilterIndex 1 gives tab with Unicode,
                    // 2 gives comma, 3 gives semicolon, and 4 (All files) keeps tab with
                    // windows-1251.
                    string separator = "\t";
                    System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("windows-1251");
                    if (file.FilterIndex == 2)
                    {
                        separator = ",";
                    }
                    else if (file.FilterIndex == 3)
                    {
                        separator = ";";
                    }
                    else if (file.FilterIndex == 1)
                    {
                        encoding = System.Text.Encoding.Unicode;	// CSV for Excel
                    }

                    // Controls stay disabled until ProcessSaveResult handles the final report, so
                    // a second export cannot start while one is running.
                    EnableControls(false);

                    progressBar1.Style = ProgressBarStyle.Marquee;
                    toolStripStatusLabel1.Text = "Prepare the exporting ...";
                    // Reset so that the final count and the bar maximum reflect only this export.
                    m_maxRows = 0;

				
                    SaveSearchResultDelegate searchResultSaver = 
                        new SaveSearchResultDelegate(SaveSearchResult);
                    // Runs SaveSearchResult on a thread-pool thread and returns at once. EndInvoke
                    // is never called, so errors from the export itself are reported by
                    // SaveSearchResult and are not caught here.
                    searchResultSaver.BeginInvoke(file.FileName, separator, encoding, 
                        false, null /* callback */, null /* object*/);
                }
                catch (Exception ex)
                {
                    m_logger.WriteToLog(SystemUtilities.LogLevel.ERROR,
                                        "Something is wrong. Maybe the machine is not in domain. ", ex);
                    Console.WriteLine(ex.Message);
                    MessageBox.Show(this, ex.Message + " Make sure the current machine is in some domain.", 
                                    "Error!!!", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    // After a setup failure, the next export asks for domain details again and
                    // builds a fresh ADManager.
                    m_domainInfoForm.needAskDomainInfo = true;
                    m_ADManager = null;
                }
			}
		}

        /// <summary>
        /// Shared by progress and final reports: a progress report has a non-negative index and a
        /// null path, and a final report has index -1 and the file path.
        /// </summary>
        private delegate void ProcessSaveResultDelegate(int savedItemIndex, string filePath, bool isSaveSuccess,
            string statusMessage);

        private void ProcessSaveResult(int savedItemIndex, string filePath, bool isSaveSuccess,
            string statusMessage)
        {
            // Acts only on the UI thread. Every caller marshals through Invoke, so a direct call
            // from another thread is ignored.
            if (InvokeRequired)
                return;

            try
            {
                progressBar1.Style = ProgressBarStyle.Marquee;
                // Progress report with a zero-based index: index 4 sets m_maxRows to 5 and shows
                // "5 objects exported." It returns before EnableControls, so the controls stay
                // disabled.
                if ((savedItemIndex != -1)&&(filePath == null))
                {
                    m_maxRows = savedItemIndex + 1;
                    toolStripStatusLabel1.Text = string.Format("{0} objects exported.", m_maxRows);
                    return;
                }
                else
                {
                    progressBar1.Style = ProgressBarStyle.Continuous;
                    // The bar maximum is set from the last progress count. When no item was
                    // reported, m_maxRows is still 0.
                    progressBar1.Maximum = m_maxRows;

                    if (isSaveSuccess)
                    {
                        toolStripStatusLabel1.Text = string.Format("{0} objects were exported.", m_maxRows);
                        m_logger.WriteToLog(SystemUtilities.LogLevel.DEBUG, "The export result was successfully saved.");

                        if (openFolder_CheckBox.Checked)
                        {
                            // Explorer's /select switch opens the containing folder with the saved
                            // file highlighted; the quotes keep paths with spaces intact.
                            string argument = @"/select,""" + filePath + @"""";
                            System.Diagnostics.Process.Start("explorer.exe", argument);
                        }
                        else
                            MessageBox.Show(this, "The Active Directory objects were successfully saved.", "Success",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // statusMessage is either a pointer to the log files or an exception
                        // message from SaveSearchResult.
                        m_logger.WriteToLog(SystemUtilities.LogLevel.NORMAL, "Error! Could save the search result!!! " + statusMessage);
                        MessageBox.Show(this, "The Active Directory objects could not be saved.\n" + statusMessage, "Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.WriteToLog(SystemUtilities.LogLevel.ERROR, "Error during the process of save result. ", ex);
            }
            // Reached after either final outcome, including when the block above throws, so the
            // form becomes usable again.
            EnableControls(true);
        }

        private void ADToolForm_EmptyEvent(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// isSaveSuccess is passed as false by the caller and is not read by SaveSearchResult.
        /// </summary>
        private delegate void SaveSearchResultDelegate(string filePath, string separator, System.Text.Encoding encoding,
            bool isSaveSuccess);
        
        private void SaveSearchResult(string filePath, string separator, System.Text.Encoding encoding,
            bool isSaveSuccess)
        {
            // The body runs only off the UI thread, as when started through BeginInvoke; called on
            // the UI thread, the method does nothing.
            if (InvokeRequired)
            {
                ADObjectCollection adResults = null;
                try
                {
                    m_logger.WriteToLog(SystemUtilities.LogLevel.DEBUG, "Begin the results saving from Active Directory.");

                    if (m_limitedFunctionality)
                        m_logger.WriteToLog(SystemUtilities.LogLevel.INFO,
                            string.Format("The product has the limited functionality. Maximum rows = {0}",
                            m_rowsFromAD_RegLimit));

                    // A null collection or a null searchResult is turned into an exception, so the
                    // user sees the "nothing to save" message through the failure report.
                    adResults = m_ADManager.GetADObjects(GetCheckedADType(), "", "");
                    if ((adResults == null) || (adResults.searchResult == null))
                        throw new Exception("Sorry, but there is nothing to save.");

					// Hands the registration row limit to the save step together with the results.
					adResults.licenseLimit = m_rowsFromAD_RegLimit;

					// Passes this form as the events handler, so the save can report each item
					// through onADItemSaved.
					bool isSaved = m_ADManager.SaveADObjects(adResults, filePath, separator, encoding, this);

                    // The search results are released and nulled before the final report, so the
                    // finally block does not dispose them again.
                    if (adResults.searchResult != null)
                    {
                        adResults.searchResult.Dispose();
                        adResults.searchResult = null;
                    }

                    ProcessSaveResultDelegate saveResultChecker = 
                        new ProcessSaveResultDelegate(ProcessSaveResult);

                    // Invoke waits until ProcessSaveResult has finished on the UI thread,
                    // including any message box it shows.
                    Invoke(saveResultChecker, new object[] { -1, filePath, isSaved,
                        isSaved ? "success" : "For additional information look at the log files." });
                }
                catch (Exception ex)
                {
                    if ((adResults != null) && (adResults.searchResult != null))
                    {
                        adResults.searchResult.Dispose();
                        adResults.searchResult = null;
                    }

                    ProcessSaveResultDelegate saveResultChecker = 
                        new ProcessSaveResultDelegate(ProcessSaveResult);
                    // Reports failure with the exception text, which ProcessSaveResult shows to
                    // the user before it re-enables the controls.
                    Invoke(saveResultChecker, new object[] { -1, filePath, false, ex.Message });

                    // The label is cleared on the UI thread, after the final report.
                    Invoke(new MethodInvoker(delegate { toolStripStatusLabel1.Text = ""; }));
                    m_logger.WriteToLog(SystemUtilities.LogLevel.NORMAL, "An error was occurred! ", ex);
                    Console.WriteLine(ex.Message);
                }
				finally {
					if ((adResults != null) && (adResults.searchResult != null))
					{
						adResults.searchResult.Dispose();
					}
				}

            }
        }

        /// <summary>
        /// The Close button, the menus and the open-folder checkbox stay enabled while an export
        /// runs.
        /// </summary>
        private void EnableControls(bool enable)
        {
            // Enable or disable all radiobuttons, export button and domain link
            UsersRBtn.Enabled = enable;
            ComputersRBtn.Enabled = enable;
            GroupsRBtn.Enabled = enable;
            ContactsRBtn.Enabled = enable;
            ExportBtn.Enabled = enable;
            DomainLinkLabel.Enabled = enable;		
        }

        /// <summary>
        /// Uses the same precedence as GetSaveDialogTitle and falls back to Users when none of the
        /// other three is checked.
        /// </summary>
        private ADObjectsType GetCheckedADType()
        {
            if (ComputersRBtn.Checked)
            {
                return ADObjectsType.AD_COMPUTERS;
            }
            else if (ContactsRBtn.Checked)
            {
                return ADObjectsType.AD_CONTACTS;
            }
            else if (GroupsRBtn.Checked)
            {
                return ADObjectsType.AD_GROUPS;
            }
            return ADObjectsType.AD_USERS;
        }

		/// <summary>
		/// Process user close event.
		/// </summary>
		private void CloseBtn_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Process user press on link label - open the product page.
		/// </summary>
		private void RalderoLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.raldero.example/raldero_bulk_export_for_active_directory/");	
		}

		/// <summary>
		/// Runs when the form is first shown; a NOT_VALID registration status closes the form
		/// immediately.
		/// </summary>
		private void ADToolForm_Shown(object sender, System.EventArgs e)
		{
			SystemUtilities.REGISTRATION_STATUS regStatus = 
				m_registrationManager.CheckRegistrationStatus(this, m_productRegCodes, 
				"The trial version substitutes some fields with auto-generated values.\nPlease register the product.");

			if (regStatus == SystemUtilities.REGISTRATION_STATUS.NOT_VALID)
			{
				Close();
				return;
			}

			CheckProductRestriction();		// Check the registration resultions			

            // Shows the domain name already held by the domain dialog, if it has one.
            if (m_domainInfoForm.DomainName.Length != 0)
                DomainLinkLabel.Text = m_domainInfoForm.DomainName;
		}

		private void DomainLinkLabel_Click(object sender, System.EventArgs e)
		{			
			if (m_domainInfoForm.ShowDialog(this) != DialogResult.OK)
				return;

            m_logger.WriteToLog(SystemUtilities.LogLevel.DEBUG, string.Format(
                "User wants to change the domain. AD address: '{0}', Domain name: '{1}', User name: '{2}'",
                m_domainInfoForm.DCAddress, m_domainInfoForm.DomainName, m_domainInfoForm.DomainUserName ));

            // The previous manager is kept so that a failed connection leaves the last working
            // domain in place.
            ADManager backupManager = m_ADManager;
            try
            {
                m_ADManager = new ADManager(m_domainInfoForm.DCAddress,
                    m_domainInfoForm.DomainName,
                    m_domainInfoForm.DomainUserName,
                    m_domainInfoForm.DomainUserPassword);
                                
                // A manager that is constructed but fails IsValid also counts as a failure, so the
                // label changes only for a domain that passes the check.
                if (!m_ADManager.IsValid())
                {
                    throw (new Exception("Some error has occurred. You have entered the invalid domain name or user name or password. For additional information look at the log files."));
                }

                DomainLinkLabel.Text = m_domainInfoForm.DomainName;
            }
            catch (Exception ex)
            {
                m_logger.WriteToLog(SystemUtilities.LogLevel.ERROR,
                                    "Could not change the domain.", ex);
                m_ADManager = backupManager;
                System.Windows.Forms.MessageBox.Show(ex.Message, "Domain could not be changed.");
            }
		}

		private void AboutMenuItem_Click(object sender, System.EventArgs e)
		{
			AboutBox		aboutForm	= new AboutBox();
			aboutForm.ShowDialog();
		}

		/// <summary>
		/// The Register menu item and the Purchase button route to the same registration handler.
		/// </summary>
		private void registerToolStripMenuItem_Click(object sender, EventArgs e)
		{
            ProcessRegisterToolStripMenuItemClick(sender, e);
		}

		private void PurchaseBtn_Click(object sender, EventArgs e)
		{
            ProcessRegisterToolStripMenuItemClick(sender, e);
		}

		private void feedbackLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			m_logger.WriteToLog(SystemUtilities.LogLevel.DEBUG, "User has clicked on the feedback link.");
            // Opens the feedback page set in the constructor with the system's default handler.
            System.Diagnostics.Process.Start(m_feedbackLink);
		}

        /// <summary>
        /// Called for each saved item on the worker thread. Invoke blocks the worker until the UI
        /// shows the count, and the method always returns true.
        /// </summary>
        bool IEventsHandler.onADItemSaved(int index)
        {
            ProcessSaveResultDelegate saveResultChecker =
                new ProcessSaveResultDelegate(ProcessSaveResult);
            Invoke(saveResultChecker, new object[] { index, null, false, "" });

            return true;
        }
	}
}
