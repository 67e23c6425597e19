/*
 * Drives the real window end to end. A device file is created before Open, the events that
 * BeginInvoke posts are pumped until the list shows the device, and then Write, Read and the
 * detach are checked through the controls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Pelrevan.USBDriver.Tests
{
  /// <summary>
  /// Needs a display (DISPLAY, e.g. Xvfb).
  /// </summary>
  public class frmMainTests
  {
    private static void WaitFor(Func<bool> condition)
    {
      Stopwatch sw = Stopwatch.StartNew();

      // DoEvents runs the BeginInvoke calls waiting for the UI thread, because without it the list
      // would never change. The loop waits up to 10 seconds.
      while (!condition() && sw.ElapsedMilliseconds < 10000)
      {
        Application.DoEvents();
        Thread.Sleep(50);
      }

      // The condition is checked again, so a timeout fails the test.
      Assert.True(condition());
    }

    [Fact]
    public void WindowListsTheDeviceWritesAndReadsItsReply()
    {
      string strFolder = USBTests.NewDevicesFolder();

      USBTests.AttachDevice(strFolder, 7, "4000", USBTests.m_kstrIdentification);

      using (frmMain form = new frmMain())
      {
        form.Show();

        form.m_txtProductID.Text = "4000";
        form.m_btnOpen.PerformClick();
        WaitFor(() => form.m_lbDevices.Items.Count == 1);
        Assert.Equal("PM-100 SN1001", form.m_lbDevices.Items[0]);

        form.m_lbDevices.SelectedIndex = 0;
        form.m_txtCommand.Text = "*IDN?";
        form.m_btnWrite.PerformClick();
        // The click runs the handler at once, so the status label is already set when the
        // assertion runs.
        Assert.Equal("Write status = 0", form.m_lblStatus.Text);

        form.m_btnRead.PerformClick();
        Assert.Equal(USBTests.m_kstrIdentification, form.m_txtReply.Text);
        Assert.Equal("Read status = 0", form.m_lblStatus.Text);

        File.Delete(Path.Combine(strFolder, "7"));
        // The detach reaches the list only through the UI thread, so the test waits for it as
        // well.
        WaitFor(() => form.m_lbDevices.Items.Count == 0);

        form.Close();
      }
    }
  }
}
