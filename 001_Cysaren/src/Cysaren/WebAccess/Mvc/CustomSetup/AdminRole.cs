/*
 * A Windows Forms setup dialog that chooses the Windows accounts making up the built-in
 * Administrator role. On load it reads the accounts already linked to that role into the static
 * Accounts list, which bindingSource shows in DataGridAccounts. A search runs AdHandler.Find on a
 * BackgroundWorker and fills searchResultList through Invoke. Applying a result adds it to
 * Accounts, refreshes the grid and starts a second worker that warns when the logged-on user is
 * neither one of the accounts nor a member of one. Save writes every account and the role
 * association before closing. Cancel sets Environment.ExitCode to
 * MsiExitCodes.cErrorInstallFailure before closing.
 */
using Cysaren.WebAccess.Mvc.CustomSetup.Classes;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public partial class AdminRole : BaseForm
    {
        #region Constants

        /// <summary>
        /// Well-known SID of the local built-in Administrators group. BttnApplySelected_Click
        /// refuses to add an account with this SID.
        /// </summary>
        private const string cWindowsBuildInUserAdmin = "S-1-5-32-544";

        #endregion

        #region Fields

        /// <summary>
        /// Only read by InitializeDynamicValues, where it changes the Save button caption.
        /// </summary>
        private bool _ContextIsStartmenuOrInstallationFolder;
        /// <summary>
        /// Wraps the static Accounts list for the grid. It is disposed in Dispose together with the
        /// designer components.
        /// </summary>
        private BindingSource bindingSource = new BindingSource();
        #endregion

        #region Constructor
        public AdminRole(bool pContextIsStartMenuOrInstallationFolder)
        {
            _ContextIsStartmenuOrInstallationFolder = pContextIsStartMenuOrInstallationFolder;
            // InitializeDynamicValues must run after this call, because btnSave does not exist
            // until InitializeComponent creates it.
            InitializeComponent();
            InitializeDynamicValues();
        }

        #endregion

        #region Private methods

        private void InitializeDynamicValues()
        {
            if (_ContextIsStartmenuOrInstallationFolder == true)
            {
                btnSave.Text = Resources.Setup.InitializeDynamicValues_btnOpenInBrowser;
            }
        }

        private void AdminRole_LoadAsync(object sender, EventArgs e)
        {

            // The form is shown minimized and then restored before the account load starts.
            WindowState = FormWindowState.Minimized;

            Show();
            WindowState = FormWindowState.Normal;

            // Not awaited, so Load returns at once and the grid fills later. Started on the UI
            // thread, the load resumes there after its await, so the grid is changed on its own
            // thread; a failed load is logged and shown.
            LoadAssociatedAccountsAsync(new FirebirdWrapper()).ContinueWith(pTask =>
            {
                // The faulted task's Exception is an AggregateException. GetBaseException unwraps
                // it to the innermost error before logging.
                EventLogger.WriteException(pTask.Exception.GetBaseException());
                MessageBox.Show(Resources.Setup.GetAnErrorOccured());
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());

            txtBoxSearch.Focus();
        }

        /// <summary>
        /// List&lt;T&gt; raises no change events, so after Accounts changes the grid only shows the
        /// new rows once this is called. Passing false keeps the column layout set in
        /// LoadAssociatedAccountsAsync.
        /// </summary>
        private void BindRolesWithDataGrid()
        {
            bindingSource.ResetBindings(false);
        }

        /// <summary>
        /// Attached only once, when LoadAssociatedAccountsAsync adds the delete button column.
        /// Clicks on other columns are ignored. A header click has RowIndex -1 and is skipped by
        /// the row check.
        /// </summary>
        private void DataGridAccounts_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewButtonColumn senderCasted = ((DataGridView)sender).Columns[e.ColumnIndex] as DataGridViewButtonColumn;

            if (senderCasted != null)
            {
                int iRow = e.RowIndex;

                if (iRow >= 0)
                {
                    var currentDataBoundItem = DataGridAccounts.Rows[iRow].DataBoundItem as AdAccount;

                    Accounts.Remove(currentDataBoundItem);
                    
                    BindRolesWithDataGrid();
                }                               
            }
        }
        
        private void BtnSave_Click(object sender, EventArgs e)
        {
            // The role must keep at least one member, so an empty list stops the save with a
            // message and the form stays open.
            if (Accounts.Count == 0)
            {
                MessageBox.Show(Resources.Setup.SetDefaultSystemAdministrator_atLeastOneAdmin);
                return;
            }

            FirebirdWrapper db = new FirebirdWrapper();

            //Get admin role
            IRole roleAdmin = db.GetRoleByName(FirebirdWrapper.BuildInRoles.Administrator);

            // Each account is inserted or updated on its own, while the association is written
            // once after the loop. For example, two accounts give two InsertOrUpdateAdAccount
            // calls and one InsertOrUpdateRoleAdAccountsAssoc call.
            foreach (AdAccount account in Accounts)
            {
                db.InsertOrUpdateAdAccount(account);
                roleAdmin.AdAccounts.Add(account);
            }
            db.InsertOrUpdateRoleAdAccountsAssoc(roleAdmin);

            //Cleanup
            Close();
        }

        /// <summary>
        /// Wired to TextChanged, so once the user types, the Enter key runs the search.
        /// </summary>
        private void TxtBoxSearch_Enter(object sender, EventArgs e)
        {
            AcceptButton = BttnSearch;
        }


        private void BttnSearch_Click(object sender, EventArgs e)
        {
            searchResultMessage.Text = Resources.Setup.BttnSearch_Click_Searching;
            // Re-enabled in Search_WorkCompleted, so only one search can run at a time.
            BttnSearch.Enabled = false;

            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.DoWork += Search_WorkStarted;
                worker.RunWorkerCompleted += Search_WorkCompleted;
                worker.RunWorkerAsync(txtBoxSearch.Text.Trim());
            }
        }

        /// <summary>
        /// Runs on the worker thread, so every change to the list box goes through Invoke. An
        /// ArgumentException from AdHandler.Find counts as an invalid search string. Any other
        /// exception ends the work and reaches Search_WorkCompleted as e.Error.
        /// </summary>
        private void Search_WorkStarted(object sender, DoWorkEventArgs e)
        {
            if (searchResultList.InvokeRequired)
            {
                searchResultList.Invoke((MethodInvoker)delegate
                {
                    searchResultList.Items.Clear();
                    searchResultList.DisplayMember = "NetBiosNameAndSamAccountName";
                });
            }

            // Read on the UI thread when the search starts. An empty string still goes to
            // AdHandler.Find.
            string searchString = (string)e.Argument;
            bool searchTaskIsFaulted = false;
            List<IAdAccount> searchResults = new List<IAdAccount>();

            try
            {
                searchResults.AddRange(AdHandler.Find(searchString));
            }
            catch (ArgumentException)
            {
                searchTaskIsFaulted = true;
            }

            // When the search faulted, AddRange never ran, so the list is empty and this branch
            // also handles the invalid-string case.
            if (searchResults.Count == 0)
            {
                if (searchTaskIsFaulted == true)
                {
                    ShowMsg(Resources.Setup.Search_GetSearchResult_InvalidSearchString);
                    return;
                }

                ShowMsg(Resources.Setup.Search_GetSearchResult_NothingFound);
            }
            else
            {
                //Found accounts
                if (searchResultList.InvokeRequired)
                {
                    searchResultList.Invoke((MethodInvoker)delegate
                    {
                        foreach (IAdAccount account in searchResults)
                        {
                            searchResultList.Items.Add(account);
                        }
                        // Selecting the first hit raises SelectedIndexChanged, which makes
                        // BttnApplySelected the accept button.
                        searchResultList.SelectedIndex = 0;
                    });
                }

                ShowMsg(string.Empty);
            }
        }


        /// <summary>
        /// Re-enables the search button on whichever thread owns it. Errors other than the handled
        /// ArgumentException are shown to the user and logged.
        /// </summary>
        public void Search_WorkCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (BttnSearch.InvokeRequired)
            {
                BttnSearch.Invoke((MethodInvoker)delegate
                {
                    BttnSearch.Enabled = true;
                });
            }
            else
            {
                BttnSearch.Enabled = true;
            }

            if (e.Error != null)
            {
                System.Windows.Forms.MessageBox.Show(Resources.Setup.BttnSearch_Click_ErrorOccured);
                EventLogger.WriteException(e.Error);
            }
        }

        /// <summary>
        /// Writes the label only through Invoke, which matches its callers in Search_WorkStarted on
        /// the worker thread.
        /// </summary>
        private void ShowMsg(string pMessage)
        {
            if (searchResultMessage.InvokeRequired)
            {
                searchResultMessage.Invoke((MethodInvoker)delegate
                {
                    searchResultMessage.Text = pMessage;       
                });
            }    
        }


        /// <summary>
        /// Accounts are matched by SID. A duplicate is dropped silently and only the search is
        /// reset. The built-in Administrators group is refused with a warning. Any other account is
        /// appended, the grid is refreshed, and the membership check is run again over the whole
        /// list.
        /// </summary>
        private void BttnApplySelected_Click(object sender, EventArgs e)
        {
            AdAccount account = searchResultList.SelectedItem as AdAccount;

            if (account != null)
            {
                if (Accounts.Any(x => x.Sid == account.Sid))
                {
                    RemoveSelected();
                    return;
                }

                if (account.Sid == cWindowsBuildInUserAdmin)
                {
                    System.Windows.Forms.MessageBox.Show(Resources.Setup.BuildInAdminIsNotAllowed, Resources.Setup.Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    RemoveSelected();
                    return;
                }

                Accounts.Add(account);
                BindRolesWithDataGrid();
                RemoveSelected();
                CheckIfCurrentUserIsMemberOfSelectedAccount();
            }
        }

        /// <summary>
        /// Resets the search area for the next lookup; Accounts is not touched.
        /// </summary>
        private void RemoveSelected()
        {
            txtBoxSearch.Clear();
            searchResultList.Items.Clear();
            txtBoxSearch.Focus();
        }

        private void CheckIfCurrentUserIsMemberOfSelectedAccount()
        {
            // Cleared first, so a warning left from an earlier check disappears while the new
            // check runs.
            lblWarningUserNotCurrentWindowsUser.Text = string.Empty;
            using (BackgroundWorker checkIfCurrentUserIsMemberOf = new BackgroundWorker())
            {
                checkIfCurrentUserIsMemberOf.WorkerSupportsCancellation = true;
                checkIfCurrentUserIsMemberOf.DoWork += CheckIfCurrentUserIsMemberOf_DoWorkAsync;
                checkIfCurrentUserIsMemberOf.RunWorkerCompleted += CheckIfCurrentUserIsMemberOf_RunWorkerCompleted;
                // The worker checks a copy of the list, which the user may change meanwhile.
                checkIfCurrentUserIsMemberOf.RunWorkerAsync(Accounts.ToList());
            }
        }

        /// <summary>
        /// Finds the logged-on user through WMI, falling back to Environment.UserName when
        /// Win32_ComputerSystem has no UserName. The login is split into a SAM account name and a
        /// domain by AdHandler. The warning label is set only when no account in the copied list
        /// matches the user's SID and the user is in none of them as a group. If the user cannot be
        /// found at all, a warning is logged instead.
        /// </summary>
        private void CheckIfCurrentUserIsMemberOf_DoWorkAsync(object sender, DoWorkEventArgs e)
        {
            string fullDomainLogin = null;
            string domain = null;
            string user = null;

            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
            {
                fullDomainLogin = (string)mos.Get().Cast<ManagementBaseObject>().First()["UserName"];
            }

            fullDomainLogin = (fullDomainLogin == null) ? Environment.UserName : fullDomainLogin;

            user = AdHandler.GetSamAccountNameFromLogin(fullDomainLogin);
            domain = AdHandler.GetDomainFromLogin(fullDomainLogin);

            // The domain directory is tried first. The local machine is searched only when that
            // finds nobody. Both are waited for here, so an error reaches RunWorkerCompleted and
            // completion follows the check.
            IAdUser currentLogonUser = AdHandler.FindUserInAd(user, IdentityType.SamAccountName, domain, true).GetAwaiter().GetResult();
            if (currentLogonUser == null)
            {
                currentLogonUser = AdHandler.FindUserOnLocalMachine(user, IdentityType.SamAccountName, pAttachGroups: true).GetAwaiter().GetResult();
            }
            if (currentLogonUser != null)
            {
                foreach (IAdAccount account in (List<AdAccount>)e.Argument)
                {
                    if (string.Compare(currentLogonUser.Sid, account.Sid, StringComparison.OrdinalIgnoreCase) == 0)
                        return; //break out, accounts are equal

                    // The double negation reduces to "UserIsMemberOfGroup returned true". For
                    // example, with the list holding a group the user belongs to, the method
                    // returns here and no warning appears.
                    if (!AdHandler.UserIsMemberOfGroup(account.Sid, currentLogonUser) == false)
                        return; //break out, nothing to do
                }
                
                lblWarningUserNotCurrentWindowsUser.Invoke((MethodInvoker)delegate
                {
                    lblWarningUserNotCurrentWindowsUser.Text = string.Format(CultureInfo.InvariantCulture, Cysaren.WebAccess.Mvc.CustomSetup.Resources.Setup.Label_Warning_IsUserMemberOfInDomain, domain + "\\" + user);
                });
            }
            else
            {
                EventLogger.Write(Resources.Setup.CheckIfCurrentUserIsMemberOf_CurrentUserNotFound, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Receives errors from the WMI query or the directory lookups, which are only logged and
        /// never shown.
        /// </summary>
        private void CheckIfCurrentUserIsMemberOf_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                EventLogger.WriteException(e.Error);
            }
        }


        /// <summary>
        /// Static, so it is shared by every instance of the form and outlives a closed form.
        /// LoadAssociatedAccountsAsync clears and refills it on each load.
        /// </summary>
        private static List<AdAccount> Accounts = new List<AdAccount>();

        private void SearchResultsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // After a result is picked, the Enter key applies it instead of searching again.
            AcceptButton = BttnApplySelected;
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // The default button is No, so pressing Enter keeps setup running. Only Yes sets the
            // exit code and closes the form.
            DialogResult result = MessageBox.Show(Resources.Setup.ButtonCancel_Click_CancelSetup, Resources.Setup.ButtonCancel_Click_Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

            if (result == DialogResult.Yes)
            {
                Environment.ExitCode = MsiExitCodes.cErrorInstallFailure;
                Close();
            }
        }

        private void LinkLabelRoleSystemDescription_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabelRoleSystemDescription.LinkVisited = true;
            Process.Start(AppModel.cPathToOnlineHelpRoleSystem);
        }

        #endregion

        private async Task LoadAssociatedAccountsAsync(IFirebirdWrapper pWrapper)
        {
            // The role's Id selects which associated accounts are loaded into Accounts.
            IRole adminRole = pWrapper.GetRoleByName(FirebirdWrapper.BuildInRoles.Administrator);

            //Cleanup
            Accounts.Clear();

            //Get all assoc admin accounts and add to accounts
            Accounts.AddRange(await pWrapper.GetAdAccountsRoleAssoc(adminRole.Id));

            //Bind ds to datagrid
            bindingSource.DataSource = Accounts;
            DataGridAccounts.DataSource = bindingSource;

            //Hide not required columns
            for (int i = 0; i < DataGridAccounts.Columns.Count; i++)
            {
                DataGridAccounts.Columns[i].Visible = false;
            }

            var netBiosName = DataGridAccounts.Columns["NetBiosNameAndSamAccountName"];
            var netBiosType = DataGridAccounts.Columns["AdAccountType"];

            if (netBiosName != null)
            {
                netBiosName.Visible = true;
                netBiosName.HeaderText = Resources.Setup.NetBiosColumnName;
            }

            if (netBiosType != null)
            {
                netBiosType.Visible = true;
                netBiosType.HeaderText = Resources.Setup.TypeColumnName;
            }

            var buttonDeleteAccount = DataGridAccounts.Columns["BttnDeleteAccount"];
            // The lookup by name keeps a reload from adding a second delete column or attaching
            // the click handler twice.
            if (buttonDeleteAccount == null)
            {
                using (DataGridViewButtonColumn buttonCell = new System.Windows.Forms.DataGridViewButtonColumn())
                {
                    buttonCell.UseColumnTextForButtonValue = true;
                    buttonCell.HeaderText = string.Empty;
                    buttonCell.Name = "BttnDeleteAccount";
                    buttonCell.Text = Resources.Setup.DeleteSelected;
                    // Inserting at ColumnCount appends the delete button as the last column.
                    DataGridAccounts.Columns.Insert(DataGridAccounts.ColumnCount, buttonCell);
                }
                this.DataGridAccounts.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridAccounts_CellContentClick);
            }
        }

    }
}
