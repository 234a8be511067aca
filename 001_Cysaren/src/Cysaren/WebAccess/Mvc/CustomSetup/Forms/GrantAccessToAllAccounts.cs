/*
 * Asks who may log in to the web access portal and, when all users are chosen, stores the built-in
 * Users group as an account and links it to the Administrator role in the database.
 * ButtonNext_Click does the whole lookup and database write on the UI thread. It blocks on each
 * async call, then closes the form whatever the outcome. If the group or the role is missing, it
 * shows a warning and closes without writing anything. Cancelling and confirming sets the
 * installer's exit code to a failure value before closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;
using FirebirdWrapper = Cysaren.WebAccessMvc.Classes.FirebirdWrapper;
using Cysaren.WebAccess.Mvc.CustomSetup.Classes;

namespace Cysaren.WebAccess.Mvc.CustomSetup.Forms
{
    /// <summary>
    ///     Form class
    /// </summary>
    public class GrantAccessToAllAccounts : Form
    {
        /// <summary>
        /// The group is found by the well-known SID of the built-in Users group, not by its name,
        /// so the lookup does not depend on the group's localized name.
        /// </summary>
        private static SecurityIdentifier usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

        /// <summary>
        ///     Constructor
        /// </summary>
        public GrantAccessToAllAccounts()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Form is shown
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Any optional event arguments</param>
        private void GrantAccessToAllAccounts_Load(object sender, EventArgs e)
        {
            // This handler is wired to Load, not Shown, so it runs before the form first appears.
            WindowState = FormWindowState.Minimized;
            Show();
            WindowState = FormWindowState.Normal;
            // Administrators-only is the preselected choice, so pressing Next without changing
            // anything writes nothing to the database.
            radioButtonGrantAccessAdmins.Checked = true;
            buttonNext.Focus();
        }

        /// <summary>
        ///     Next button is clicked
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Any optional event arguments</param>
        private void ButtonNext_Click(object sender, EventArgs e)
        {
            // When the administrators option stays checked, the whole block is skipped and the
            // form just closes.
            var allAccountsChecked = radioButtonGrantAccessAll.Checked;

            if (allAccountsChecked)
            {
                // The wrapper and the domain are read once here and reused for every database and
                // directory call below.
                var arguments = new
                {
                    firebirdWrapper = new FirebirdWrapper(),
                    domain = AdHandler.ComputerDomain
                };

                AdGroup usersGroup;

                // A null domain means the machine is not treated as domain-joined, so the group is
                // searched on the local computer only.
                if (arguments.domain is null)
                {
                    // Task.Run moves the async lookup to the thread pool, so blocking the UI
                    // thread on Result does not wait on the UI thread itself.
                    usersGroup = Task.Run(async () => await AdHandler.FindGroupOnLocalComputer(
                        usersSid.ToString(),
                        IdentityType.Sid)).Result;
                }
                else
                {
                    usersGroup = Task.Run(async () => await AdHandler.FindGroupInAd(
                        usersSid.ToString(),
                        IdentityType.Sid,
                        arguments.domain)).Result;
                }

                // A failed lookup shows a warning and leaves the exit code unchanged, so setup
                // continues with no users granted access.
                if (usersGroup is null)
                {
                    MessageBox.Show(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            @"{0}{1}{2}",
                            Setup.GetAnErrorOccured(),
                            Setup.GetBlank(),
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Setup.GetPleaseUseTheAdministratorBackendToConfigureTheAccess(),
                                "SpaceObServer Web Access")),
                        Setup.GetWarning(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.DefaultDesktopOnly);

                    Close();

                    return;
                }

                // This block uses the same warning and early close as a missing group, again
                // without touching the database.
                var administratorRole = arguments.firebirdWrapper.GetRoleByName(FirebirdWrapper.BuildInRoles.Administrator);

                if (administratorRole is null)
                {
                    MessageBox.Show(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            @"{0}{1}{2}",
                            Setup.GetAnErrorOccured(),
                            Setup.GetBlank(),
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Setup.GetPleaseUseTheAdministratorBackendToConfigureTheAccess(),
                                "SpaceObServer Web Access")),
                        Setup.GetWarning(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.DefaultDesktopOnly);

                    Close();

                    return;
                }

                // The group is saved as an account before any role link refers to it.
                arguments.firebirdWrapper.InsertOrUpdateAdAccount(usersGroup);

                // All accounts already linked to the role are loaded into its list, so the write
                // below keeps them. For example, a role with two linked accounts is written with
                // three.
                foreach (var item in Task.Run(async () => await arguments.firebirdWrapper
                    .GetAdAccountsRoleAssoc(administratorRole.Id)).Result)
                {
                    administratorRole.AdAccounts.Add(item);
                }

                // The Users group is appended after the existing links.
                administratorRole.AdAccounts.Add((AdAccount) usersGroup);

                // The whole role, with its full account list, is written back in one call.
                arguments.firebirdWrapper.InsertOrUpdateRoleAdAccountsAssoc(administratorRole);
            }

            // Reached both after a successful grant and when only administrators were chosen.
            Close();
        }

        /// <summary>
        ///     Cancel button is clicked
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Any optional event arguments</param>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // No is the default button, so pressing Enter keeps the setup running.
            var result =
                MessageBox.Show(
                    Setup.GetDoYouWantToCancelTheSetup(),
                    Setup.GetCancelSetup(),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2);

            if (result == DialogResult.Yes)
            {
                // Only a confirmed cancel sets a failure exit code, which the installer reads
                // after the form closes.
                Environment.ExitCode = MsiExitCodes.cErrorInstallFailure;
                Close();
            }
        }

        /// <summary>
        ///     Forms clean up
        /// </summary>
        /// <param name="disposing">Bool</param>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit Dispose, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Initializing the Form
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(GrantAccessToAllAccounts));
            this.groupBoxGrantAccessToAllAccounts = new System.Windows.Forms.GroupBox();
            this.radioButtonGrantAccessAll = new System.Windows.Forms.RadioButton();
            this.radioButtonGrantAccessAdmins = new System.Windows.Forms.RadioButton();
            this.labelGrantLoginAllDescription = new System.Windows.Forms.Label();
            this.labelGrantLoginAdministrators = new System.Windows.Forms.Label();
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxGrantAccessToAllAccounts.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxGrantAccessToAllAccounts
            // 
            this.groupBoxGrantAccessToAllAccounts.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxGrantAccessToAllAccounts.Controls.Add(this.labelGrantLoginAllDescription);
            this.groupBoxGrantAccessToAllAccounts.Controls.Add(this.labelGrantLoginAdministrators);
            this.groupBoxGrantAccessToAllAccounts.Controls.Add(this.radioButtonGrantAccessAll);
            this.groupBoxGrantAccessToAllAccounts.Controls.Add(this.radioButtonGrantAccessAdmins);
            this.groupBoxGrantAccessToAllAccounts.Location = new System.Drawing.Point(13, 13);
            this.groupBoxGrantAccessToAllAccounts.Name = "groupBoxGrantAccessToAllAccounts";
            this.groupBoxGrantAccessToAllAccounts.Size = new System.Drawing.Size(430, 212);
            this.groupBoxGrantAccessToAllAccounts.TabIndex = 0;
            this.groupBoxGrantAccessToAllAccounts.TabStop = false;
            this.groupBoxGrantAccessToAllAccounts.Text = "Grant Login for User Accounts";
            // 
            // radioButtonGrantAccessAll
            // 
            this.radioButtonGrantAccessAll.AutoSize = true;
            this.radioButtonGrantAccessAll.Location = new System.Drawing.Point(6, 128);
            this.radioButtonGrantAccessAll.Name = "radioButtonGrantAccessAll";
            this.radioButtonGrantAccessAll.Size = new System.Drawing.Size(66, 17);
            this.radioButtonGrantAccessAll.TabIndex = 1;
            this.radioButtonGrantAccessAll.TabStop = true;
            this.radioButtonGrantAccessAll.Text = Setup.GetAllUsers();
            this.radioButtonGrantAccessAll.UseVisualStyleBackColor = true;
            // 
            // radioButtonGrantAccessAdmins
            // 
            this.radioButtonGrantAccessAdmins.AutoSize = true;
            this.radioButtonGrantAccessAdmins.Location = new System.Drawing.Point(6, 36);
            this.radioButtonGrantAccessAdmins.Name = "radioButtonGrantAccessAdmins";
            this.radioButtonGrantAccessAdmins.Size = new System.Drawing.Size(196, 17);
            this.radioButtonGrantAccessAdmins.TabIndex = 0;
            this.radioButtonGrantAccessAdmins.TabStop = true;
            this.radioButtonGrantAccessAdmins.Text = "Members of the \"Administrator\"-Role";
            this.radioButtonGrantAccessAdmins.UseVisualStyleBackColor = true;
            // 
            // labelGrantLoginAllDescription
            // 
            this.labelGrantLoginAllDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelGrantLoginAllDescription.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelGrantLoginAllDescription.Location = new System.Drawing.Point(23, 148);
            this.labelGrantLoginAllDescription.Name = "labelGrantLoginAllDescription";
            this.labelGrantLoginAllDescription.Size = new System.Drawing.Size(401, 44);
            this.labelGrantLoginAllDescription.TabIndex = 3;
            this.labelGrantLoginAllDescription.Text = resources.GetString("labelGrantLoginAllDescription.Text");
            // 
            // labelGrantLoginAdministrators
            // 
            this.labelGrantLoginAdministrators.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelGrantLoginAdministrators.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelGrantLoginAdministrators.Location = new System.Drawing.Point(23, 56);
            this.labelGrantLoginAdministrators.Name = "labelGrantLoginAdministrators";
            this.labelGrantLoginAdministrators.Size = new System.Drawing.Size(401, 58);
            this.labelGrantLoginAdministrators.TabIndex = 2;
            this.labelGrantLoginAdministrators.Text = resources.GetString("labelGrantLoginAdministrators.Text");
            // 
            // buttonNext
            // 
            this.buttonNext.Location = new System.Drawing.Point(287, 240);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(75, 23);
            this.buttonNext.TabIndex = 1;
            this.buttonNext.Text = "Next";
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new System.EventHandler(this.ButtonNext_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(368, 240);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // GrantAccessToAllAccounts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(455, 275);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.groupBoxGrantAccessToAllAccounts);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GrantAccessToAllAccounts";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SpaceObServer Web Access - Setup";
            this.Load += new System.EventHandler(this.GrantAccessToAllAccounts_Load);
            this.groupBoxGrantAccessToAllAccounts.ResumeLayout(false);
            this.groupBoxGrantAccessToAllAccounts.PerformLayout();
            this.ResumeLayout(false);
        }

        private IContainer components;
        private System.Windows.Forms.GroupBox groupBoxGrantAccessToAllAccounts;
        /// <summary>
        /// Both radio buttons sit in the same group box, so checking one unchecks the other.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButtonGrantAccessAll;
        private System.Windows.Forms.RadioButton radioButtonGrantAccessAdmins;
        private System.Windows.Forms.Label labelGrantLoginAllDescription;
        private System.Windows.Forms.Label labelGrantLoginAdministrators;
        private System.Windows.Forms.Button buttonNext;
        private System.Windows.Forms.Button buttonCancel;

        #endregion
    }
}
