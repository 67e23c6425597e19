/*
 * Runs one USB object for the whole life of the window and lets the user work with the devices of
 * one product id. Open parses the id and calls EventInit. The driver then raises
 * DeviceStateChanged on its own thread for each device that attaches or detaches.
 * OnDeviceStateChanged passes each event to the UI thread, where UpdateDeviceList adds or removes
 * the device key in the list. Write and Read turn the selected key into a handle with
 * GetDeviceHandle and show the driver's integer status, where 0 means success. The Close button
 * and closing the form both go through CloseDevices.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Pelrevan.USBDriver
{
  /// <summary>
  /// The main window: opens the driver for one product id, lists the attached devices, writes a
  /// command to the selected device and reads its reply.
  /// </summary>
  public partial class frmMain : Form
  {
    /// <summary>
    /// Created with the form, so a driver that cannot be loaded stops the form from being made.
    /// </summary>
    private USB m_USB = new USB();


    /////////////////////////////////////////////////////////////////////////////////
    //
    // Constructor.
    //
    /////////////////////////////////////////////////////////////////////////////////
    public frmMain()
    {
      InitializeComponent();

      Text = Program.m_kstrAppCaption;
      // The handler only passes the event on; the list is changed in UpdateDeviceList on the UI
      // thread, because a ListBox must not be touched from the driver's thread.
      m_USB.DeviceStateChanged += new USB.DeviceStateChangedDelegate(OnDeviceStateChanged);
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // OnDeviceStateChanged.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private void OnDeviceStateChanged(string deviceKey, USB.eDeviceState state)
    {
      // Raised on the driver's thread. BeginInvoke does not wait for the UI thread, which may
      // itself be waiting for the driver's thread while it closes the devices.
      BeginInvoke(new USB.DeviceStateChangedDelegate(UpdateDeviceList), deviceKey, state);
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // UpdateDeviceList.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private void UpdateDeviceList(string deviceKey, USB.eDeviceState state)
    {
      // Any state other than Attached removes the key. Remove does nothing when the key is not in
      // the list, so a detach that arrives after the list was cleared is harmless.
      if (state == USB.eDeviceState.Attached)
      {
        m_lbDevices.Items.Add(deviceKey);
      }
      else
      {
        m_lbDevices.Items.Remove(deviceKey);
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // GetSelectedDeviceHandle.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private bool GetSelectedDeviceHandle(ref int handle)
    {
      // With nothing selected the user gets a warning, the handle is left as the caller set it,
      // and false makes the caller skip the driver call.
      if (m_lbDevices.SelectedItem == null)
      {
        MessageBox.Show("Select a device in the list.", Program.m_kstrAppCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        return false;
      }

      // The list text is the device key itself. For a key the driver no longer knows,
      // GetDeviceHandle gives USB.m_knIOError, and the caller's Write or Read then shows a nonzero
      // status.
      handle = m_USB.GetDeviceHandle(m_lbDevices.SelectedItem.ToString());

      return true;
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // CloseDevices.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private void CloseDevices()
    {
      // The driver is closed before the list is cleared, so it reports no further devices that
      // would fill the list again.
      m_USB.CloseDevices();
      m_lbDevices.Items.Clear();
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // m_btnOpen_Click.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private void m_btnOpen_Click(object sender, EventArgs e)
    {
      int nProductID;

      // HexNumber takes plain hex digits with no "0x" prefix, so "4000" gives 0x4000 = 16384.
      // Empty text, "0x4000" and non-hex text all fail here, and the driver is not touched.
      if (!int.TryParse(m_txtProductID.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out nProductID))
      {
        MessageBox.Show("Enter the product id in hexadecimal.", Program.m_kstrAppCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        return;
      }

      // EventInit starts with empty device tables, and the driver reports the attached devices anew.
      m_lbDevices.Items.Clear();

      // On failure the list stays empty, because it was cleared above.
      if (!m_USB.EventInit(nProductID))
      {
        MessageBox.Show("Could not open the USB driver for product id " + m_txtProductID.Text + ".", Program.m_kstrAppCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // m_btnWrite_Click.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private void m_btnWrite_Click(object sender, EventArgs e)
    {
      // m_knIOError is only a start value. GetSelectedDeviceHandle overwrites it when a device is
      // selected and returns false when none is, so it never reaches the driver.
      int nHandle = USB.m_knIOError;

      if (GetSelectedDeviceHandle(ref nHandle))
      {
        int nStatus = m_USB.Write(nHandle, m_txtCommand.Text);

        m_lblStatus.Text = String.Format("Write status = {0}", nStatus);
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // m_btnRead_Click.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private void m_btnRead_Click(object sender, EventArgs e)
    {
      int nHandle = USB.m_knIOError;

      if (GetSelectedDeviceHandle(ref nHandle))
      {
        // Room for one reply line.
        StringBuilder sbReply = new StringBuilder(256);

        // On a failed read the buffer stays empty, so the old reply is replaced by an empty box.
        int nStatus = m_USB.Read(nHandle, sbReply);

        m_txtReply.Text = sbReply.ToString();
        m_lblStatus.Text = String.Format("Read status = {0}", nStatus);
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // m_btnClose_Click.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private void m_btnClose_Click(object sender, EventArgs e)
    {
      // Open can be clicked again afterwards, because EventInit starts from empty device tables.
      CloseDevices();
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // frmMain_FormClosing.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Closing the driver here stops it from raising events for a window that is going away.
      CloseDevices();
    }
  }
}
