/*
 * Shows a fixed list of Windows optional features in a list view, checks the state of each on a
 * background worker when the form loads, and collects every feature whose state equals "Disabled".
 * If any are disabled, the user can enable them. Enabling runs one background worker per feature
 * in turn, and each worker's completion handler advances processedFeatures and starts the next
 * one. The fields WindowsFeaturesDisabled and processedFeatures carry progress between these
 * handlers. activationCompleted decides whether closing needs confirmation, and a confirmed early
 * close sets an install-failure exit code.
 */
using Cysaren.WebAccess.Mvc.CustomSetup.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public class ActivateWindowsFeatures : BaseForm
    {
        /// <summary>
        /// Features are checked and enabled in this order. The first argument is the name stored in
        /// each row's Tag and passed to EnableFeature; the other two fill the display columns.
        /// </summary>
        private static List<DismFeature> WindowsFeatures = new List<DismFeature>()
        {
            new DismFeature("IIS-WebServerRole", "Internet Information Services", "Internet Information Services provides support for Web and FTP servers, along with support for ASP.NET web sites, dynamic content such as Classic ASP and CGI, and local and remote management."),
            new DismFeature("IIS-WebServer", "World Wide Web Services", "Installs the IIS 8.5 World Wide Web Services. Provides support for HTML web sites and optional support for ASP.NET, Classic ASP, and web server extensions."),
            new DismFeature("IIS-CommonHttpFeatures", "Common HTTP Features", "Installs support for Web server content such as HTML and image files."),
            new DismFeature("IIS-StaticContent", "Static Content", "Serve .htm, .html, and image files from a Web site."),
            new DismFeature("IIS-WebServerManagementTools", "Web Management Tools", "Install Web management console and tools."),
            new DismFeature("IIS-ManagementConsole", "IIS Management Console", "Install Web server Management Console which supports management of local and remote Web servers."),
            new DismFeature("IIS-ApplicationDevelopment", "Application Development Features", "Install Web server application development features."),
            new DismFeature("NetFx4Extended-ASPNET45", "ASP.NET 4.5", ".NET Framework ASP.NET 4.5."),
            new DismFeature("IIS-NetFxExtensibility45", ".NET Extensibility 4.5", "Enable your Web server to host .NET Framework v4.5 applications."),
            new DismFeature("IIS-ISAPIFilter", "ISAPI Filters", "Allow ISAPI filters to modify Web server behavior."),
            new DismFeature("IIS-ISAPIExtensions", "ISAPI Extensions", "Allow ISAPI extensions to handle client requests."),
            new DismFeature("IIS-ASPNET45", "ASP.NET 4.5", "Enable your Web server to host ASP.NET v4.5 applications.")
        };

        /// <summary>
        /// Set only when the check finds nothing disabled or the last disabled feature has been
        /// enabled. ShowFailure never sets it, so closing after a failure still asks.
        /// </summary>
        private bool activationCompleted;
        /// <summary>
        /// Index into WindowsFeaturesDisabled of the feature being enabled; it equals the list
        /// count once all are done.
        /// </summary>
        private int processedFeatures;
        /// <summary>
        /// Filled by the check worker on a background thread, then read on the UI thread by the
        /// completion handler and the enable chain.
        /// </summary>
        private List<DismFeature> WindowsFeaturesDisabled = new List<DismFeature>();
        /// <summary>
        /// Exact, case-sensitive match against the synced state; any other state value means the
        /// feature is left alone.
        /// </summary>
        private string disabledState = "Disabled";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox HourGlass;
        private System.Windows.Forms.Label TextState;
        private System.Windows.Forms.Button bttnEnable;
        private System.Windows.Forms.Button bttnCancel;
        private System.Windows.Forms.ListView ListOfFeatures;
        private System.Windows.Forms.ColumnHeader FeatureName;
        private System.Windows.Forms.ColumnHeader Description;
        private System.Windows.Forms.ColumnHeader State;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button bttnOK;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;

        public ActivateWindowsFeatures()
        {
            this.InitializeComponent();
        }

        private void ActivateWindowsFeatures_Load(object sender, EventArgs e)
        {
            // Shows the form from inside its own Load handler, passing through Minimized to
            // Normal, before the state check begins.
            this.WindowState = FormWindowState.Minimized;
            this.Show();
            this.WindowState = FormWindowState.Normal;
            // Buttons stay hidden until the check finishes, so Enable cannot run before
            // WindowsFeaturesDisabled is filled.
            this.HideButtons();
            this.HourGlass.Show();
            this.TextState.Text =
                $@"{Resources.Setup.pe()}{Resources.Setup.ow()}{Resources.Setup.sh()}";
            // Rows must exist before the worker starts, because DisplayListViewInfo finds rows by
            // Tag and does nothing when none matches.
            this.InitializeListOfFeatures();
            using (BackgroundWorker qw = new BackgroundWorker())
            {
                qw.DoWork += this.OnBackgroundWorkerDoWork;
                qw.RunWorkerCompleted += this.OnBackgroundWorkerCompleted;
                // RunWorkerAsync returns at once; the completion handler later runs on the UI
                // thread, where it sets controls directly.
                qw.RunWorkerAsync();
            }
        }

        private void HideButtons()
        {
            this.bttnCancel.Hide();
            this.bttnEnable.Hide();
            this.bttnOK.Hide();
        }

        /// <summary>
        /// Each row starts with Resources.Setup.pd() in the State column until a sync or enable
        /// step replaces it. The feature name goes in Tag for lookup.
        /// </summary>
        private void InitializeListOfFeatures()
        {
            foreach (DismFeature feature in WindowsFeatures)
            {
                var item = new ListViewItem(Resources.Setup.pd());
                item.Tag = feature.GetFeatureName();
                item.SubItems.Add(feature.GetDisplayName());
                item.SubItems.Add(feature.GetDescription());

                // Load calls this on the UI thread, so the direct Add is the branch taken there.
                if (this.ListOfFeatures.InvokeRequired)
                {
                    this.ListOfFeatures.Invoke((MethodInvoker)delegate
                    {
                        this.ListOfFeatures.Items.Add(item);
                    });
                }
                else
                {
                    this.ListOfFeatures.Items.Add(item);
                }
            }
        }

        #region Thread Methods
        /// <summary>
        /// Runs on a worker thread and walks the catalogue in order. Each state update goes through
        /// the blocking Invoke in DisplayListViewInfo. An exception stops the loop and reaches the
        /// completion handler as e.Error.
        /// </summary>
        private void OnBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            foreach (DismFeature wfi in WindowsFeatures)
            {
                // The feature returned here, not the catalogue entry, is the one stored and later
                // enabled.
                DismFeature feature = DismFeature.SyncStateFrom(wfi);
                DisplayListViewInfo(feature);
                if (feature.GetState() == this.disabledState)
                {
                    this.WindowsFeaturesDisabled.Add(feature);
                }
            }
        }

        /// <summary>
        /// Example: with three disabled features, the status shows Resources.Setup.sa() formatted
        /// with 3, and Cancel and Enable appear. With none, activationCompleted is set and only OK
        /// appears.
        /// </summary>
        private void OnBackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.ShowFailure(e.Error);
                return;
            }

            // event handler for thread complete.
            int listCount = this.WindowsFeaturesDisabled.Count;
            int featureNumber = 0;
            if (listCount > featureNumber)
            {
                this.TextState.Text = string.Format(CultureInfo.InvariantCulture,
                                   Resources.Setup.sa(), this.WindowsFeaturesDisabled.Count);
            }
            else
            {
                this.activationCompleted = true;
                this.TextState.Text = Resources.Setup.oi();
            }
            this.HourGlass.Hide();

            // True exactly when the else branch above ran.
            this.DisplayBttnCancelOrOKDependingOnFeatureState(this.WindowsFeaturesDisabled.Count == 0);
        }
        #endregion Thread Methods

        #region Button Events
        /// <summary>
        /// Starts the enable chain. Buttons stay hidden until a failure shows Cancel or the last
        /// feature closes the form.
        /// </summary>
        private void btnEnable_Click(object sender, EventArgs e)
        {
            this.HideButtons();
            this.HourGlass.Show();

            this.TextState.Text = string.Format(CultureInfo.InvariantCulture, Resources.Setup.qf(), this.WindowsFeaturesDisabled.Count) + Resources.Setup.sh();

            this.ActivateFeatures();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion Button Events

        #region Helpers
        /// <summary>
        /// As we run multiple threads we need to have one complete before we activate the next feature.
        /// </summary>
        private void ActivateFeatures()
        {
            // Also ends the chain at once for an empty list, though Enable is only shown when at
            // least one feature is disabled.
            if (this.WindowsFeaturesDisabled.Count == this.processedFeatures)
            {
                this.ActivateFeaturesCompleted();
                return;
            }

            // The row shows the Resources.Setup.qe() state while its worker runs.
            this.WindowsFeaturesDisabled[this.processedFeatures].SetState(Resources.Setup.qe());
            this.DisplayListViewInfo(this.WindowsFeaturesDisabled[this.processedFeatures]);

            // BackgroundWorker is used to enable the feature, its completion triggers the next one.
            using (BackgroundWorker backgroundWorker = new BackgroundWorker())
            {
                backgroundWorker.DoWork += this.backgroundWorkerActivateWindowsFeature;
                backgroundWorker.RunWorkerCompleted += this.activateFeaturesComplete;
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread. processedFeatures cannot change until this worker's completion
        /// handler runs, so both reads name the same feature.
        /// </summary>
        private void backgroundWorkerActivateWindowsFeature(object sender, DoWorkEventArgs e)
        {
            DismFeature.EnableFeature(this.WindowsFeaturesDisabled[this.processedFeatures].GetFeatureName());
            e.Result = this.WindowsFeaturesDisabled[this.processedFeatures];
        }

        private void activateFeaturesComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed enable ends the chain; the feature is not marked done.
            if (e.Error != null)
            {
                this.ShowFailure(e.Error);
                return;
            }

            // The row is marked before the index advances. Example: with two disabled features,
            // indices 0 then 1 are enabled, processedFeatures reaches 2, and ActivateFeatures then
            // calls ActivateFeaturesCompleted.
            this.WindowsFeaturesDisabled[this.processedFeatures].SetState(Resources.Setup.qd());
            this.DisplayListViewInfo(this.WindowsFeaturesDisabled[this.processedFeatures]);
            this.processedFeatures++;
            this.ActivateFeatures();
        }

        private void ActivateFeaturesCompleted()
        {
            // Set before Close so FormClosing lets the form close without asking.
            this.activationCompleted = true;
            this.Close();
        }

        /// <summary>
        /// Thread safe update of the state shown for the feature in the list view.
        /// </summary>
        /// <param name="feature"></param>
        private void DisplayListViewInfo(DismFeature feature)
        {
            // Invoke blocks the calling worker until the UI thread has run the delegate. When
            // called on the UI thread itself, it runs the delegate directly.
            this.ListOfFeatures.Invoke((MethodInvoker)delegate
            {
                for (int item = 0; item < this.ListOfFeatures.Items.Count; item++)
                {
                    // Only the first row whose Tag matches the feature name is updated; the return
                    // ends the scan.
                    if (this.ListOfFeatures.Items[item].Tag.ToString() == feature.GetFeatureName())
                    {
                        this.ListOfFeatures.Items[item].SubItems[0].Text = feature.GetState();
                        return;
                    }
                }
            });
        }

        /// <summary>
        /// A failed state check or enable is logged and shown with Cancel alone, so the activation
        /// cannot end as complete.
        /// </summary>
        private void ShowFailure(Exception error)
        {
            // Cancel alone is shown, so leaving goes through the FormClosing confirmation.
            Cysaren.WebAccessMvc.Classes.EventLogger.WriteException(error);
            this.TextState.Text = error.Message;
            this.HourGlass.Hide();
            this.bttnCancel.Show();
        }

        /// <summary>
        /// true shows only OK; false shows Cancel and Enable.
        /// </summary>
        private void DisplayBttnCancelOrOKDependingOnFeatureState(bool state = false)
        {
            if (state)
            {
                this.bttnOK.Show();
            }
            else
            {
                this.bttnCancel.Show();
                this.bttnEnable.Show();
            }
        }
        #endregion Helpers

        #region Close of Form
        private void ActivateWindowsFeatures_FormClosing(object sender, FormClosingEventArgs e)
        {
            // closing before activation has completed needs to be confirmed
            if (!this.activationCompleted)
            {
                // No is the default button. Yes lets the close proceed with the MSI
                // install-failure exit code, and No cancels it. This also covers Cancel clicks and
                // closes after a failure.
                if (MessageBox.Show(Resources.Setup.qb(), Resources.Setup.oz(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
                    == DialogResult.Yes)
                {
                    Environment.ExitCode = MsiExitCodes.cErrorInstallFailure;
                }
                else
                {
                    e.Cancel = true;
                }
           }
        }

        /// <summary>
        /// OK is only shown when the check found nothing disabled, so activationCompleted is
        /// already true and no prompt appears.
        /// </summary>
        private void OkClicked(object sender, EventArgs e)
        {
            // user has ok'd close of the dialog
            this.Close();
        }
        #endregion Close of Form

        #region Interface
        /// <summary>
        /// Disposes the component container, if one was created, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Interfaces

        #region Form Designer
        /// <summary>
        /// Columns are added in the order State, FeatureName, Description, which puts the state
        /// text in SubItems[0] as the row code expects. It also wires Load, FormClosing and the
        /// three button handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivateWindowsFeatures));
            this.HourGlass = new System.Windows.Forms.PictureBox();
            this.TextState = new System.Windows.Forms.Label();
            this.bttnEnable = new System.Windows.Forms.Button();
            this.bttnCancel = new System.Windows.Forms.Button();
            this.ListOfFeatures = new System.Windows.Forms.ListView();
            this.State = new System.Windows.Forms.ColumnHeader();
            this.FeatureName = new System.Windows.Forms.ColumnHeader();
            this.Description = new System.Windows.Forms.ColumnHeader();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.bttnOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.HourGlass)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // HourGlass
            // 
            resources.ApplyResources(this.HourGlass, "HourGlass");
            this.HourGlass.Name = "HourGlass";
            this.HourGlass.TabStop = false;
            // 
            // TextState
            // 
            resources.ApplyResources(this.TextState, "TextState");
            this.TextState.Name = "TextState";
            // 
            // bttnEnable
            // 
            resources.ApplyResources(this.bttnEnable, "bttnEnable");
            this.bttnEnable.Name = "bttnEnable";
            this.bttnEnable.UseVisualStyleBackColor = true;
            this.bttnEnable.Click += new System.EventHandler(this.btnEnable_Click);
            // 
            // bttnCancel
            // 
            resources.ApplyResources(this.bttnCancel, "bttnCancel");
            this.bttnCancel.Name = "bttnCancel";
            this.bttnCancel.UseVisualStyleBackColor = true;
            this.bttnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // ListOfFeatures
            // 
            resources.ApplyResources(this.ListOfFeatures, "ListOfFeatures");
            this.ListOfFeatures.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.State,
            this.FeatureName,
            this.Description});
            this.ListOfFeatures.HideSelection = false;
            this.ListOfFeatures.Name = "ListOfFeatures";
            this.ListOfFeatures.UseCompatibleStateImageBehavior = false;
            this.ListOfFeatures.View = System.Windows.Forms.View.Details;
            // 
            // State
            // 
            resources.ApplyResources(this.State, "State");
            // 
            // FeatureName
            // 
            resources.ApplyResources(this.FeatureName, "FeatureName");
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Name = "panel2";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.bttnOK);
            this.groupBox1.Controls.Add(this.HourGlass);
            this.groupBox1.Controls.Add(this.bttnEnable);
            this.groupBox1.Controls.Add(this.bttnCancel);
            this.groupBox1.Controls.Add(this.TextState);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // bttnOK
            // 
            resources.ApplyResources(this.bttnOK, "bttnOK");
            this.bttnOK.Name = "bttnOK";
            this.bttnOK.UseVisualStyleBackColor = true;
            this.bttnOK.Click += new System.EventHandler(this.OkClicked);
            // 
            // label1
            // 
            this.label1.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.ListOfFeatures);
            this.panel1.Name = "panel1";
            // 
            // ActivateWindowsFeatures
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.KeyPreview = true;
            this.Name = "ActivateWindowsFeatures";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ActivateWindowsFeatures_FormClosing);
            this.Load += new System.EventHandler(this.ActivateWindowsFeatures_Load);
            ((System.ComponentModel.ISupportInitialize)(this.HourGlass)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Form Designer
    }
}
