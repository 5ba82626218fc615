/*
 * Runs the tool as a single instance. The first process to take a named mutex shows the settings
 * wizard as a modal dialog, while the monitor form is already created but hidden. If the wizard
 * returns OK, the monitor is shown and receives the wizard's result; otherwise the monitor is
 * closed. The message loop runs only while the monitor is not disposed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace Sitecore.DALSALIA.UI
{
	internal static class Program
	{
		/// <summary>
		/// A named mutex is visible to every process on the machine, so a second launch finds it
		/// held; this process creates it without owning it.
		/// </summary>
		private static readonly Mutex appSingleton = new Mutex(false, "Sitecore DB Vendor Change Tool - {0FE3123F-EABB-4bc5-8FF5-3E1F1EB93680}");

		/// <summary>
		/// Mono keeps a named mutex inside one process, so a lock on a file in the temp folder, which
		/// both runtimes hold across processes, tells a second launch too. It is held until the
		/// process ends.
		/// </summary>
		private static FileStream instanceLock;

	    /// <summary>
        /// Start the application.
	    /// </summary>
        [STAThread]
		private static void Main()
        {
            // A zero timeout returns at once, giving false when another instance owns the mutex.
            if (appSingleton.WaitOne(TimeSpan.Zero, true) && LockInstance()) 
		    {
		        Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                DcMonitor monitorer = new DcMonitor();
                monitorer.Hide();

                // The context makes the monitor the main form, so closing it ends Application.Run.
                ApplicationContext context = new ApplicationContext(monitorer);

                DCWizard wizard = new DCWizard();
                DialogResult dr = wizard.ShowDialog();
                if (dr==DialogResult.OK)
                {
                    monitorer.Show();
                    monitorer.ProcessWizardResult(wizard);
                }
                else
                {
                    monitorer.Close();
                }

			    if (!monitorer.IsDisposed)
			    {
                    try
                    {
                        Application.Run(context);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.ToString(), "Data Migration Monitor", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
			    }

                // This is reached only after the message loop ends, freeing the mutex for the next
                // launch.
                appSingleton.ReleaseMutex();
            }
			else 
            {
				// alert the user
			    MessageBox.Show("The application is already opened.", "Data Migration Monitor", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		private static bool LockInstance()
		{
			instanceLock = new FileStream(Path.Combine(Path.GetTempPath(), "{0FE3123F-EABB-4bc5-8FF5-3E1F1EB93680}.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			try
			{
				instanceLock.Lock(0, 1);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

	}
}
