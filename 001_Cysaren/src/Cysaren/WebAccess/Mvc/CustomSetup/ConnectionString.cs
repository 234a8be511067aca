/*
 * A Windows form for trying out a database connection string against an OleService instance. The
 * service is created lazily by InstantiateOle, from either the create button or the apply button,
 * and every handler shares the one field that holds it. Applying assigns the text box contents to
 * DbConnectionString and logs the result of CheckDatabaseConnection. The dispose button releases
 * the service and clears the field, so a later click builds a new one. The form's own Dispose
 * releases any instance still held.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;
using Cysaren.WebAccessMvc.Service;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public class ConnectionString : Form
    {
        /// <summary>
        /// Null until the first create or apply click, and null again after the dispose button.
        /// </summary>
        private OleService oleService;
        private System.ComponentModel.IContainer components;
        private TextBox textBoxConnectionString;
        private Button buttonApply;
        private TextBox textBoxLog;
        private Button buttonCreateOleInstance;
        private Button buttonDisposeOleInstance;

        public ConnectionString()
        {
            InitializeComponent();
            // Pre-fills an example connection string so the form can be tried without typing one.
            textBoxConnectionString.Text = "Provider=SQLOLEDB.1;Data Source=dbserver.example;" +
                     "Initial Catalog=SpaceObServerUnitTests;" +
                     "User ID=sqluser;" +
                     "password=<password>;" +
                     "Persist Security Info=True";
        }

        private void ConnectionString_Load(object sender, EventArgs e)
        {
        }

        private void TextBoxConnectionString_TextChanged(object sender,
            EventArgs e)
        {
        }

        private void BttnApply_Click(object sender, EventArgs e)
        {
            // Ensures a service exists before its DbConnectionString is set; repeated applies
            // reuse the same instance.
            InstantiateOle();
            LogText(
                "Assigning connectistring " +
                textBoxConnectionString.Text);
            oleService.DbConnectionString = textBoxConnectionString.Text;
            LogText(
                "Connected: " +
                oleService.CheckDatabaseConnection().
                    ToString(CultureInfo.InvariantCulture));
        }

        private void InstantiateOle()
        {
            if (this.oleService == null)
            {
                LogText("Start create an Ole Instance");
                this.oleService = new OleService();
                LogText("End create an Ole Instance");
            }
        }

        private void LogText(string s)
        {
            // The line break comes first, so the log starts with a blank line and each message
            // sits on its own line.
            textBoxLog.AppendText("\r\n" + s);
        }

        private void CreateOleInstance_Click(object sender, EventArgs e)
        {
            InstantiateOle();
        }

        private void DisposeOleInstance_Click(object sender, EventArgs e)
        {
            DisposeOle();
        }

        private void DisposeOle()
        {
            LogText("Dispose Ole");
            if (oleService != null)
            {
                oleService.Dispose();
                oleService = null;
            }
            LogText("End");
        }

        protected override void Dispose(bool disposing)
        {
            OleService oleService = this.oleService;
            if (disposing && oleService != null)
            {
                this.oleService.Dispose();
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            textBoxConnectionString = new TextBox();
            buttonApply = new Button();
            textBoxLog = new TextBox();
            buttonCreateOleInstance = new Button();
            buttonDisposeOleInstance = new Button();
            SuspendLayout();
            textBoxConnectionString.Location = new System.Drawing.Point(13, 45);
            textBoxConnectionString.Name = "TextBoxConnectionString";
            textBoxConnectionString.Size = new System.Drawing.Size(402, 20);
            textBoxConnectionString.TabIndex = 0;
            textBoxConnectionString.TextChanged +=
                TextBoxConnectionString_TextChanged;
            buttonApply.Location = new System.Drawing.Point(421, 45);
            buttonApply.Name = "BttnApply";
            buttonApply.Size = new System.Drawing.Size(75, 23);
            buttonApply.TabIndex = 1;
            buttonApply.Text = Setup.pf();
            buttonApply.UseVisualStyleBackColor = true;
            buttonApply.Click += BttnApply_Click;
            textBoxLog.Location = new System.Drawing.Point(13, 74);
            textBoxLog.Multiline = true;
            textBoxLog.Name = "TextBoxLog";
            textBoxLog.Size = new System.Drawing.Size(483, 206);
            textBoxLog.TabIndex = 2;
            buttonCreateOleInstance.Location = new System.Drawing.Point(12, 12);
            buttonCreateOleInstance.Name = "BttnCreateOleInstance";
            buttonCreateOleInstance.Size = new System.Drawing.Size(119, 23);
            buttonCreateOleInstance.TabIndex = 3;
            buttonCreateOleInstance.Text = Setup.qf();
            buttonCreateOleInstance.UseVisualStyleBackColor = true;
            buttonCreateOleInstance.Click += CreateOleInstance_Click;
            buttonDisposeOleInstance.Location = new System.Drawing.Point(137, 12);
            buttonDisposeOleInstance.Name = "ButtonDisposeOleInstance";
            buttonDisposeOleInstance.Size = new System.Drawing.Size(131, 23);
            buttonDisposeOleInstance.TabIndex = 4;
            buttonDisposeOleInstance.Text = Setup.qk();
            buttonDisposeOleInstance.UseVisualStyleBackColor = true;
            buttonDisposeOleInstance.Click += DisposeOleInstance_Click;
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(508, 292);
            Controls.Add(buttonDisposeOleInstance);
            Controls.Add(buttonCreateOleInstance);
            Controls.Add(textBoxLog);
            Controls.Add(buttonApply);
            Controls.Add(textBoxConnectionString);
            Name = "ConnectionString";
            Text = Setup.pw();
            Load += ConnectionString_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
