/*
 * Tests the USB class against a devices folder named in USBDLL_DEVICES. Each file in the folder is
 * named by its handle and holds a hex product id line and an identification line. Creating a file
 * attaches a device and deleting it detaches the device, which the driver reports through
 * DeviceStateChanged from its polling thread. The tests cover how keys are built, the attach,
 * write, read and detach cycle, the closed state, and EventInit failing without the folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Xunit;

// The tests share the driver's stand-in, its one polling thread and the USBDLL_DEVICES variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelrevan.USBDriver.Tests
{
  public class USBTests
  {
    internal const string m_kstrIdentification = "PELREVAN PM-100 v1.0 01/01/20 SN1001";

    /// <summary>
    /// Makes an empty devices folder and points the driver's stand-in at it.
    /// </summary>
    internal static string NewDevicesFolder()
    {
      // The "N" format gives 32 hex digits without hyphens, so each test gets its own empty
      // folder.
      string strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

      Directory.CreateDirectory(strFolder);
      // The variable belongs to the whole process, so it is set before the test creates its USB
      // object.
      Environment.SetEnvironmentVariable("USBDLL_DEVICES", strFolder);

      return strFolder;
    }

    internal static void AttachDevice(string folder, int handle, string productID, string identification)
    {
      File.WriteAllText(Path.Combine(folder, handle.ToString()), productID + "\n" + identification + "\n");
    }

    private static string NextEvent(BlockingCollection<string> events)
    {
      string strEvent;

      // Events come from the polling thread, so the test waits up to 10 seconds and fails with a
      // message on timeout.
      Assert.True(events.TryTake(out strEvent, 10000), "no device event");

      return strEvent;
    }

    [Fact]
    public void ParseDeviceKeyGivesModelThenSerialAndTheFieldsAfterIt()
    {
      USB usb = new USB();
      string strKey = null;

      // The key is the second field followed by the fifth: "PM-100" and "SN1001".
      Assert.True(usb.ParseDeviceKey(m_kstrIdentification, ref strKey));
      Assert.Equal("PM-100 SN1001", strKey);

      // Every field after the fifth is appended as well, so "A B C D E F" gives "B E F".
      Assert.True(usb.ParseDeviceKey("A B C D E F", ref strKey));
      Assert.Equal("B E F", strKey);

      strKey = null;
      // With only four fields there is no serial, so the call gives false and leaves the key as it
      // was.
      Assert.False(usb.ParseDeviceKey("PELREVAN PM-100 v1.0 01/01/20", ref strKey));
      Assert.Null(strKey);
    }

    [Fact]
    public void DeviceAttachesAnswersAndDetaches()
    {
      string strFolder = NewDevicesFolder();
      USB usb = new USB();
      BlockingCollection<string> events = new BlockingCollection<string>();

      // Each event is recorded as "state key", for example "Attached PM-100 SN1001".
      usb.DeviceStateChanged += (key, state) => events.Add(state + " " + key);

      // Neither another product id nor an identification without a serial is reported.
      AttachDevice(strFolder, 8, "5000", "PELREVAN PM-200 v1.0 01/01/20 SN2002");
      AttachDevice(strFolder, 9, "4000", "PELREVAN PM-100 v1.0");

      // 0x4000 matches the "4000" line, so only devices with that product id count.
      Assert.True(usb.EventInit(0x4000));

      try
      {
        AttachDevice(strFolder, 7, "4000", m_kstrIdentification);
        Assert.Equal("Attached PM-100 SN1001", NextEvent(events));

        int nHandle = usb.GetDeviceHandle("PM-100 SN1001");
        StringBuilder sbReply = new StringBuilder(256);

        // The device answers "*IDN?" with its identification.
        Assert.Equal(0, usb.Write(nHandle, "*IDN?"));
        Assert.Equal(0, usb.Read(nHandle, sbReply));
        Assert.Equal(m_kstrIdentification, sbReply.ToString());

        sbReply = new StringBuilder(256);
        // "VOLT 1.5" stores a value that "VOLT?" then reads back as "1.5".
        Assert.Equal(0, usb.Write(nHandle, "VOLT 1.5"));
        Assert.Equal(0, usb.Write(nHandle, "VOLT?"));
        Assert.Equal(0, usb.Read(nHandle, sbReply));
        Assert.Equal("1.5", sbReply.ToString());

        // An unknown name queues no reply, so the read fails and leaves the buffer empty.
        sbReply = new StringBuilder(256);
        Assert.Equal(0, usb.Write(nHandle, "CURR?"));
        Assert.NotEqual(0, usb.Read(nHandle, sbReply));
        Assert.Equal(String.Empty, sbReply.ToString());

        File.Delete(Path.Combine(strFolder, "7"));
        Assert.Equal("Detached PM-100 SN1001", NextEvent(events));
        // After the detach the key is unknown, and the old handle fails too.
        Assert.Equal(USB.m_knIOError, usb.GetDeviceHandle("PM-100 SN1001"));
        Assert.NotEqual(0, usb.Write(nHandle, "*IDN?"));

        string strEvent;
        // No further event may come within a second. This shows that devices 8 and 9 were never
        // reported, and any unexpected event appears in the failure message.
        Assert.False(events.TryTake(out strEvent, 1000), strEvent);
      }
      finally
      {
        // The finally block stops the polling even when an assertion fails.
        usb.CloseDevices();
      }

      // Closed: a device that attaches now is not reported.
      AttachDevice(strFolder, 7, "4000", m_kstrIdentification);
      Assert.False(events.TryTake(out _, 1000));
    }

    [Fact]
    public void EventInitFailsWithoutTheDevicesFolder()
    {
      // Setting the variable to null removes it.
      Environment.SetEnvironmentVariable("USBDLL_DEVICES", null);

      Assert.False(new USB().EventInit(0x4000));
    }
  }
}
