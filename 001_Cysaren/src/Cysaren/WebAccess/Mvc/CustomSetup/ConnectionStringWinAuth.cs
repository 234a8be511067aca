/*
 * Shown when SpaceObServer's database uses Windows authentication: the application pool's account then needs access to
 * that database.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;
using Cysaren.WebAccessMvc.Classes;
using Microsoft.Web.Administration;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public partial class ConnectionStringWinAuth : BaseForm
    {
        private readonly Label labelText = new Label { Location = new Point(12, 12), Size = new Size(460, 60) };
        private readonly TextBox textAccount = new TextBox { Location = new Point(12, 78), Size = new Size(460, 22), ReadOnly = true };
        private readonly Button bttnApply = new Button { Location = new Point(316, 114), Size = new Size(75, 25) };
        private readonly Button bttnCancel = new Button { Location = new Point(397, 114), Size = new Size(75, 25) };

        /// <summary>
        /// Shows the account the pool runs as, taken from the stored setup, so it can be given
        /// access to the database.
        /// </summary>
        public ConnectionStringWinAuth()
        {
            Text = Setup.GetConnectionstring();
            ClientSize = new Size(484, 151);
            StartPosition = FormStartPosition.CenterScreen;
            labelText.Text = Setup.GetAskUserToApplyApplicationPoolIdentity();
            bttnApply.Text = Setup.GetApply();
            bttnCancel.Text = Setup.GetCancel();
            Controls.AddRange(new Control[] { labelText, textAccount, bttnApply, bttnCancel });
            AcceptButton = bttnApply;
            // Escape closes the dialog through the cancel button, as its click handler does.
            CancelButton = bttnCancel;
            // Loads the stored setup so AppPoolUser below names the stored pool; the result is
            // ignored, and without a file the setup's own pool name shows.
            StoredSetup.ReadXmlFile();
            textAccount.Text = ConfigWebSite.AppPoolUser;
            bttnApply.Click += BttnApply_Click;
            // Cancel closes without changing the pool.
            bttnCancel.Click += (pSender, pArgs) => Close();
        }

        /// <summary>Lets the pool run as its own account, the one shown, which the database's administrator admits.</summary>
        private void BttnApply_Click(object pSender, EventArgs pArgs)
        {
            try
            {
                // Works on the stored pool, whose account is the one shown;
                // ApplicationPoolIdentity makes the pool run as exactly that account.
                ConfigWebSite.EnsureAppPoolIdentity(ConfigWebSite.AppPool, ProcessModelIdentityType.ApplicationPoolIdentity);
                // Closes only when the change succeeded.
                Close();
            }
            catch (Exception lException)
            {
                // On failure the error is logged and shown, and the dialog stays open to retry or
                // cancel.
                EventLogger.WriteException(lException, Setup.GetErrorOccuredApplyAppPool());
                MessageBox.Show(Setup.GetCouldNotUpdateTheApplicationPoolIdentity(), Setup.GetErrorOccuredApplyAppPool(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
