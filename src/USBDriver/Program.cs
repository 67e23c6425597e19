/*
 * Starts the main form as a single instance, using a named mutex whose name is the application
 * caption as the guard across processes.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Pelrevan.Global;
using Pelrevan.USBDriver;
using Pelrevan.USBDriver.Properties; 


namespace Pelrevan.USBDriver
{
  static class Program
  {
    internal const string m_kstrAppCaption = "Test USB Application";

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      Mutex mutexAppInstance = null;
      bool boolInstanceCreatedNew = false;

      try
      {
        mutexAppInstance = new Mutex(true, m_kstrAppCaption, out boolInstanceCreatedNew);

        // Another process already holds the name, so this one shows a message and exits without
        // running the form.
        if (!boolInstanceCreatedNew)
        {
          StringBuilder sbMsg = new StringBuilder(256);
          sbMsg.AppendFormat("Only one instance of the {0} is allowed.", Program.m_kstrAppCaption);

          MessageBox.Show(sbMsg.ToString(), Program.m_kstrAppCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        else
        {
          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);
          Application.Run(new frmMain());
        }
      }
      catch (Exception ex)
      {
        // Any exception escaping startup or the form's message loop ends up here and is shown with
        // its message.
        StringBuilder sbMsg = new StringBuilder(256);
        sbMsg.AppendFormat("Could not run the {0}.\n{1}", Program.m_kstrAppCaption, ex.Message);

        MessageBox.Show(sbMsg.ToString(), Program.m_kstrAppCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      finally
      {
        if (mutexAppInstance != null)
        {
          // Only the instance that created the mutex owns it, and releasing an unowned mutex
          // throws; hence the check and the empty catch.
          if (boolInstanceCreatedNew)
          {
            try
            {
              mutexAppInstance.ReleaseMutex();
            }
            catch { }
          }
        }
      }
    }
  }
}
