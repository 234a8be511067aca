/*
 * The last setup dialog: it requests the web access once so the site is compiled, and shows its address.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;
using Cysaren.WebAccessMvc.Classes;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public partial class StartWebsite : BaseForm
    {
        private readonly Label labelState = new Label { Location = new Point(12, 12), Size = new Size(460, 20) };
        private readonly LinkLabel linkUrl = new LinkLabel { Location = new Point(12, 38), Size = new Size(460, 20) };
        private readonly Button bttnCopy = new Button { Location = new Point(12, 72), Size = new Size(160, 25), Enabled = false };
        private readonly Button bttnOK = new Button { Location = new Point(397, 72), Size = new Size(75, 25) };
        /// <summary>
        /// Set in OnShown from the stored IIS configuration and read by the copy button and link
        /// handlers.
        /// </summary>
        private Uri url;

        public StartWebsite()
        {
            Text = Setup.GetSetupTitle();
            ClientSize = new Size(484, 110);
            StartPosition = FormStartPosition.CenterScreen;
            labelState.Text = Setup.GetPleaseWaitDotted();
            bttnCopy.Text = Setup.GetCopyUrlToClipboard();
            bttnOK.Text = Setup.GetOK();
            Controls.AddRange(new Control[] { labelState, linkUrl, bttnCopy, bttnOK });
            AcceptButton = bttnOK;
            bttnOK.Click += (pSender, pArgs) => Close();
            // Can only run after the warm-up, because the copy button starts disabled and is
            // enabled when the worker completes.
            bttnCopy.Click += (pSender, pArgs) => Clipboard.SetText(url.ToString());
            // Hands the address to the shell, which opens it with the default handler for its
            // scheme.
            linkUrl.LinkClicked += (pSender, pArgs) => System.Diagnostics.Process.Start(url.ToString());
            // Work waits for Shown so the window is already visible with its please-wait text.
            Shown += OnShown;
        }

        private void OnShown(object pSender, EventArgs pArgs)
        {
            // Loads the stored setup so that Cached holds the current configuration.
            StoredSetup.ReadXmlFile();
            url = StoredSetup.Cached.ConfigIIS.GetUri();
            linkUrl.Text = url.ToString();
            using (var lWorker = new BackgroundWorker())
            {
                lWorker.DoWork += (pWorker, pWork) => pWork.Result = Warmup(new Uri(url, "Warmup"));
                // Started from the UI thread, the completion handler runs on it, so it may change
                // the controls.
                lWorker.RunWorkerCompleted += (pWorker, pDone) =>
                {
                    labelState.Text = (bool)pDone.Result ? Setup.GetTheWebAccessIsAccessibleViaTheFollowingUrl() : Setup.GetCouldNotWarmupApp();
                    bttnCopy.Enabled = true;
                };
                lWorker.RunWorkerAsync();
            }
        }

        /// <summary>Requests the site up to <see cref="Program.cWarmupTrials"/> times, <see cref="Program.cWarmupInterval"/> ms apart.</summary>
        public static bool Warmup(Uri pUrl)
        {
            for (int lTrial = 0; lTrial < Program.cWarmupTrials; lTrial++)
            {
                // No wait before the first try, so all trials take at most cWarmupTrials - 1
                // pauses.
                if (lTrial > 0)
                {
                    Thread.Sleep(Program.cWarmupInterval);
                }

                try
                {
                    using (var lClient = new WebClient())
                    {
                        // DownloadString throws a WebException on an error status, so reaching
                        // return means the site answered successfully.
                        lClient.DownloadString(pUrl);
                        return true;
                    }
                }
                catch (WebException lException)
                {
                    // Each failed trial is logged before the next one.
                    EventLogger.WriteException(lException);
                }
            }

            // Reached after every trial failed, or at once when cWarmupTrials is 0 or less.
            return false;
        }
    }
}
