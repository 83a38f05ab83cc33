/*
 * Shows one settings window, for the NAV web service URL and the e-mail-details flag, and runs an
 * OutlookHandler from the window's Load event until its FormClosed event. The constructor loads
 * both settings into the controls and into the handler. It also hands the handler a callback that
 * reports each sent mail to the DocOutputMailLog web service. Every close passes through
 * FormClosing, which asks about saving only while the controls differ from the saved settings.
 * After a successful save the settings match the controls, so the Save button's own Close passes
 * FormClosing without a question.
 */
namespace Dalrodex.DocumentOutput.Monitor
{
    using Dalrodex.DocumentOutput.Monitor.Localization;
    using Dalrodex.DocumentOutput.Monitor.NAVWebService;
    using Dalrodex.DocumentOutput.Monitor.Properties;
    using Microsoft.Office.Interop.Outlook;
    using System;
    using System.Windows.Forms;
    using System.Xml.Linq;

    /// <summary>
    /// The monitor's one window: it edits the settings and runs the OutlookHandler while it is open.
    /// </summary>
    partial class MainForm : Form
    {
        private readonly OutlookHandler outlookHandler;

        public MainForm()
        {
            InitializeComponent();

            this.webServiceUrlTextBox.Text = Settings.Default.Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog;
            this.logEmailDetailsCheckBox.Checked = Settings.Default.LogEmailDetails;

            this.outlookHandler = new OutlookHandler();
            // The handler reads the flag only here, so a saved change takes effect at the next
            // start; each successful save in this form also closes it.
            this.outlookHandler.LogEmailDetails = Settings.Default.LogEmailDetails;
            // The returned bool tells the handler whether NAV accepted the entry; the callback
            // touches no controls and writes only through Logger, whose writes are locked.
            this.outlookHandler.DidSendCDOEmail = this.CreateEMailLogEntry;
        }

        private bool HasUnsavedEdits
        {
            get
            {
                // Compares against the stored values, so an edit that is typed back to the saved
                // value no longer counts as unsaved.
                return this.webServiceUrlTextBox.Text != Settings.Default.Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog
                    || this.logEmailDetailsCheckBox.Checked != Settings.Default.LogEmailDetails;
            }
        }

        /// <summary>
        /// Reports an e-mail sent by a NAV document output to NAV's DocOutputMailLog codeunit.
        /// </summary>
        private bool CreateEMailLogEntry(MailItem mailItem)
        {
            try
            {
                // For a mail with BillingInformation "B", To "T" and Subject "S", this builds
                // <EMailLog><BillingInformation>B</BillingInformation><To>T</To><Subject>S</Subject></EMailLog>;
                // a null value gives an empty element, and markup in values is escaped.
                XElement emailLog = new XElement("EMailLog",
                    new XElement("BillingInformation", mailItem.BillingInformation),
                    new XElement("To", mailItem.To),
                    new XElement("Subject", mailItem.Subject));

                using (DocOutputMailLog docOutputMailLog = new DocOutputMailLog())
                {
                    // NAV's Windows login; the generated constructor sets this for localhost only.
                    docOutputMailLog.UseDefaultCredentials = true;
                    docOutputMailLog.CreateEMailLogEntry(emailLog.ToString());
                }

                Logger.AddToMonitorLog($"E-mail log entry created in NAV (Subject: {mailItem.Subject}).");
                return true;
            }
            catch (System.Exception e)
            {
                // Any failure, whether building the XML, calling the service or a SOAP fault, is
                // logged and turned into false rather than thrown back into the handler.
                Logger.AddToMonitorLog($"E-mail log entry could not be created in NAV: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Saves the settings and tells the user; the caller closes the program when this returns true.
        /// </summary>
        private bool SaveSettings()
        {
            try
            {
                Settings.Default.Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog = this.webServiceUrlTextBox.Text;
                Settings.Default.LogEmailDetails = this.logEmailDetailsCheckBox.Checked;
                Settings.Default.Save();
            }
            catch (System.Exception e)
            {
                Console.WriteLine($"[MainForm][ERROR] {e.Message}");
                MessageBox.Show(this, Strings.SettingsNotSavedMessage, Strings.SettingsNotSavedCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            MessageBox.Show(this, Strings.SettingsSavedMessage, Strings.SettingsSavedCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return true;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            this.outlookHandler.Start();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (SaveSettings())
            {
                Close();
            }
        }

        private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!HasUnsavedEdits)
            {
                return;
            }

            DialogResult answer = MessageBox.Show(this, Strings.CloseApplicationMessage, Strings.CloseApplicationCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Yes)
            {
                // Yes closes only if the save succeeded; No falls through and closes without
                // saving.
                e.Cancel = !SaveSettings();
            }
            else if (answer == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs only for a close that FormClosing did not cancel, so cancelling keeps the
            // handler running.
            this.outlookHandler.Stop();
        }
    }
}
