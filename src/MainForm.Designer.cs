namespace Dalrodex.DocumentOutput.Monitor
{
    partial class MainForm
    {
        private System.Windows.Forms.MenuStrip mainMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Label webServiceUrlLabel;
        private System.Windows.Forms.TextBox webServiceUrlTextBox;
        private System.Windows.Forms.CheckBox logEmailDetailsCheckBox;
        private System.Windows.Forms.Button saveButton;

        private void InitializeComponent()
        {
            this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.webServiceUrlLabel = new System.Windows.Forms.Label();
            this.webServiceUrlTextBox = new System.Windows.Forms.TextBox();
            this.logEmailDetailsCheckBox = new System.Windows.Forms.CheckBox();
            this.saveButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.exitToolStripMenuItem });
            this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.mainMenuStrip.Size = new System.Drawing.Size(484, 24);
            this.exitToolStripMenuItem.Text = Localization.Strings.MenuExit;
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitToolStripMenuItem_Click);
            this.webServiceUrlLabel.AutoSize = true;
            this.webServiceUrlLabel.Location = new System.Drawing.Point(12, 40);
            this.webServiceUrlLabel.Text = "NAV web service URL:";
            this.webServiceUrlTextBox.Location = new System.Drawing.Point(12, 60);
            this.webServiceUrlTextBox.Size = new System.Drawing.Size(460, 20);
            this.logEmailDetailsCheckBox.AutoSize = true;
            this.logEmailDetailsCheckBox.Location = new System.Drawing.Point(12, 92);
            this.logEmailDetailsCheckBox.Text = "Log e-mail details";
            this.saveButton.Location = new System.Drawing.Point(397, 120);
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.Text = "Save";
            this.saveButton.Click += new System.EventHandler(this.SaveButton_Click);
            this.ClientSize = new System.Drawing.Size(484, 155);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.logEmailDetailsCheckBox);
            this.Controls.Add(this.webServiceUrlTextBox);
            this.Controls.Add(this.webServiceUrlLabel);
            this.Controls.Add(this.mainMenuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.mainMenuStrip;
            this.MaximizeBox = false;
            this.Text = "Document Output Monitor";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
