/*
 * Wraps a native USB library that reports device attach and detach and exchanges ASCII text with
 * devices by integer handle. After construction, EventInit registers OnDeviceStateChanged with the
 * library for one product ID. On attach the handler queries the device's identity and turns the
 * reply into a text key. It registers that key with the library and in two tables, then raises
 * DeviceStateChanged. On detach it asks the library for the key, removes it and raises the event.
 * Callers map a key to a handle with GetDeviceHandle and talk through Write and Read, which share
 * one lock with the identity query. CloseDevices clears the tables and shuts the library down.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Pelrevan.Global;
using Pelrevan.USBDriver.Properties;

namespace Pelrevan.USBDriver
{
  class USB
  {
    //*******************************************************************************
    // Constants.
    //*******************************************************************************
    public const int m_knIOError = -1;


    //*******************************************************************************
    // Enum eDeviceState.
    //*******************************************************************************
    public enum eDeviceState
    {
      /// <summary>
      /// Attached is 1; the handler treats state 1 as attach and every other value as detach.
      /// </summary>
      Detached,
      Attached
    }


    //*******************************************************************************
    // Callback.
    //*******************************************************************************
    private delegate void DeviceStateChangedCB(int handle, int state);


    //*******************************************************************************
    // Delegate DeviceStateChangedDelegate.
    //*******************************************************************************
    public delegate void DeviceStateChangedDelegate(string deviceKey, eDeviceState state);

    /// <summary>
    /// Raised synchronously inside OnDeviceStateChanged after both tables have been updated.
    /// </summary>
    public event DeviceStateChangedDelegate DeviceStateChanged;


    //*******************************************************************************
    // Private
    //*******************************************************************************
    private DeviceStateChangedCB m_DeviceStateChanged = null;

    private Hashtable m_htDeviceTable = null;           // Key = Device Key, Data = Handle.
    private Hashtable m_htCopyOfDeviceTable = null;     // Key = Device Key, Data = Handle.  Used when attempting to close the device.

    private bool m_bOpen = false;
    /// <summary>
    /// This guards detail logging only; exceptions are logged whatever its value.
    /// </summary>
    private bool m_bLogging = false;

    /// <summary>
    /// Shared by Read, Write and CreateDeviceKey. The monitor is re-entrant, so CreateDeviceKey can
    /// call Write and Read while holding it.
    /// </summary>
    private object m_SyncRoot = new object();


    //*******************************************************************************
    // USB DLL Commands.
    //*******************************************************************************
    [DllImport("usbdll.dll", EntryPoint = "newp_usb_SetTraceLog")]
    private static extern int newp_usb_SetTraceLog(bool value);

    [DllImport("usbdll.dll", EntryPoint = "newp_usb_event_init")]
    private static extern int newp_usb_event_init(int productId, DeviceStateChangedCB OnDeviceStateChanged);

    [DllImport("usbdll.dll", EntryPoint = "newp_usb_event_assign_key")]
    private static extern int newp_usb_event_assign_key(String deviceKey, int handle);

    [DllImport("usbdll.dll", EntryPoint = "newp_usb_event_remove_key")]
    private static extern int newp_usb_event_remove_key(String deviceKey);

    /// <summary>
    /// Fills the caller's StringBuilder up to its capacity; the call site allocates 64 characters.
    /// </summary>
    [DllImport("usbdll.dll", EntryPoint = "newp_usb_event_get_key_from_handle")]
    private static extern int newp_usb_event_get_key_from_handle(int handle, StringBuilder deviceKey);

    [DllImport("usbdll.dll", EntryPoint = "newp_usb_uninit_system")]
    private static extern void newp_usb_uninit_system();

    [DllImport("usbdll.dll", EntryPoint = "newp_usb_get_ascii")]
    private static extern int newp_usb_get_ascii(int deviceID, StringBuilder buffer, int bufSize, ref uint bytesRead);

    [DllImport("usbdll.dll", EntryPoint = "newp_usb_send_ascii")]
    private static extern int newp_usb_send_ascii(int deviceID, String cmd, int length);



    /////////////////////////////////////////////////////////////////////////////////
    //
    // Constructor.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal USB()
    {
      // Native tracing is turned on for every instance, independent of m_bLogging.
      newp_usb_SetTraceLog(true);

      // Kept in a field so the delegate handed to the library stays reachable for this object's
      // lifetime. A delegate built only for the call could be collected while native code still
      // calls it.
      m_DeviceStateChanged = new DeviceStateChangedCB(OnDeviceStateChanged);
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // EventInit.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal bool EventInit(int productID)
    {
      try
      {
        // Each call starts with empty tables, dropping keys from any earlier session.
        m_htDeviceTable = new Hashtable();
        m_htCopyOfDeviceTable = new Hashtable();

        if (m_bLogging)
        {
          LogFile.WriteLine("EventInit:  ProductID = '{0}' (0x{1})", productID, productID.ToString("X"));
        }

        // The wrapper counts as open only when the library accepts the registration with status 0;
        // CloseDevices does nothing unless this is true.
        m_bOpen = (newp_usb_event_init(productID, m_DeviceStateChanged) == 0);

        return m_bOpen;
      }
      catch (Exception ex)
      {
        LogFile.WriteLine("EventInit exception.  {0}", ex.Message);
      }

      return false;
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // OnDeviceStateChanged.
    //
    /////////////////////////////////////////////////////////////////////////////////
    private void OnDeviceStateChanged(int handle, int state)
    {
      try
      {
        string deviceKey;

        if (state == (int)eDeviceState.Attached)
        {
          deviceKey = String.Empty;

          // In the base implementation this blocks for at least half a second and performs device
          // I/O inside the native callback.
          if (CreateDeviceKey(handle, ref deviceKey))
          {
            if (m_bLogging)
            {
              LogFile.WriteLine("OnDeviceStateChanged:  Attach DeviceKey = {0}, Handle = {1}", deviceKey, handle);
            }

            // The key is registered with the library before the tables, so a later detach can map
            // the handle back to it. If the key is already in a table, Add throws, the catch logs
            // it and no event is raised.
            newp_usb_event_assign_key(deviceKey, handle);

            m_htDeviceTable.Add(deviceKey, handle);
            m_htCopyOfDeviceTable.Add(deviceKey, handle);

            if (DeviceStateChanged != null)
            {
              DeviceStateChanged(deviceKey, eDeviceState.Attached);
            }
          }
          else
          {
            if (m_bLogging)
            {
              LogFile.WriteLine("OnDeviceStateChanged:  Attach Failed.  Could not create DeviceKey from Handle '{0}'.", handle);
            }
          }
        }
        else
        {
          // Detach supplies only the handle, so the key is recovered from the library into a
          // 64-character buffer.
          StringBuilder sbDeviceKey = new StringBuilder(64);

          if (newp_usb_event_get_key_from_handle(handle, sbDeviceKey) == 0)
          {
            if (m_bLogging)
            {
              LogFile.WriteLine("OnDeviceStateChanged:  Detach DeviceKey = {0}, Handle = {1}", sbDeviceKey, handle);
            }

            // Tables and subscribers change only when the library agrees to drop the key; removing
            // a key that is absent from a Hashtable does nothing.
            if (newp_usb_event_remove_key(sbDeviceKey.ToString()) == 0)
            {
              m_htDeviceTable.Remove(sbDeviceKey.ToString());
              m_htCopyOfDeviceTable.Remove(sbDeviceKey.ToString());

              if (DeviceStateChanged != null)
              {
                DeviceStateChanged(sbDeviceKey.ToString(), eDeviceState.Detached);
              }
            }
            else
            {
              if (m_bLogging)
              {
                LogFile.WriteLine("OnDeviceStateChanged:  Detach Failed.  Could not remove DeviceKey '{0}'.", sbDeviceKey);
              }
            }
          }
          else
          {
            if (m_bLogging)
            {
              LogFile.WriteLine("OnDeviceStateChanged:  Detach Failed.  Could not get DeviceKey from Handle '{0}'.", handle);
            }
          }
        }
      }
      catch (Exception ex)
      {
        LogFile.WriteLine("OnDeviceStateChanged exception.  {0}", ex.Message);
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // CreateDeviceKey.
    //
    /////////////////////////////////////////////////////////////////////////////////
    protected virtual bool CreateDeviceKey(int handle, ref string deviceKey)
    {
      lock (m_SyncRoot)
      {
        // Waits before the first query while holding the lock, so any other Read or Write on this
        // object waits as well.
        Thread.Sleep(500);

        // Sends the identity query and reads one reply line; a non-zero status from either step
        // returns false and leaves deviceKey unchanged.
        int nStatus = Write(handle, "*IDN?");

        if (nStatus == 0)
        {
          StringBuilder sbIdnResp = new StringBuilder(64);

          nStatus = Read(handle, sbIdnResp);

          if (nStatus == 0)
          {
            return ParseDeviceKey(sbIdnResp.ToString(), ref deviceKey);
          }
        }

        return (nStatus == 0);
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // CloseDevices.
    //
    /////////////////////////////////////////////////////////////////////////////////
    public void CloseDevices()
    {
      if (m_bOpen)
      {
        // Cleared first, so repeated calls after one successful EventInit do nothing.
        m_bOpen = false;

        try
        {
          if (m_htDeviceTable != null)
          {
            m_htDeviceTable.Clear();
          }

          if (m_htCopyOfDeviceTable != null)
          {
            m_htCopyOfDeviceTable.Clear();
          }

          // Library shutdown follows the table clear; a new session needs EventInit again.
          newp_usb_uninit_system();

          if (m_bLogging)
          {
            LogFile.WriteLine("CloseDevices:  Success");
          }
        }
        catch (Exception ex)
        {
          LogFile.WriteLine("CloseDevices exception.  {0}", ex.Message);
        }
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // GetDeviceHandle.
    //
    /////////////////////////////////////////////////////////////////////////////////
    public int GetDeviceHandle(string deviceKey)
    {
      // The table exists only after EventInit; an unknown key gives m_knIOError.
      if (m_htDeviceTable == null || !m_htDeviceTable.ContainsKey(deviceKey))
      {
        return m_knIOError;
      }

      // OnDeviceStateChanged added the values as boxed ints, so this unbox matches them.
      return (int)m_htDeviceTable[deviceKey];
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // ParseDeviceKey.  Parse into Model Number + ' ' + Serial Number.
    //
    /////////////////////////////////////////////////////////////////////////////////
    public virtual bool ParseDeviceKey(string ID, ref string deviceKey)
    {
      // Splits on single spaces, so consecutive spaces yield empty tokens that still count toward
      // the five.
      string[] tokens = ID.Split(' ');

      if (tokens.Length >= 5)
      {
        StringBuilder sbKey = new StringBuilder(ID.Length);

        sbKey.Append(tokens[4]);

        for (int i = 5; i < tokens.Length; i++)
        {
          sbKey.AppendFormat(" {0}", tokens[i]);
        }

        // The key is token 1, a space, then tokens 4 onward joined by spaces: "A B C D E F" gives
        // "B E F". Tokens 0, 2 and 3 are dropped.
        sbKey.Insert(0, " ");
        sbKey.Insert(0, tokens[1]);

        deviceKey = sbKey.ToString();

        return true;
      }
      else
      {
        if (m_bLogging)
        {
          LogFile.WriteLine("ParseDeviceKey:  Number of tokens '{0}' is less than the required minimum '{1}'.", tokens.Length, 5);
        }

        return false;
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // Read.
    //
    /////////////////////////////////////////////////////////////////////////////////
    public int Read(int deviceID, StringBuilder buffer)
    {
      try
      {
        lock (m_SyncRoot)
        {
          uint nByteRead = 0;
          // The library fills the buffer up to its capacity and reports a byte count. Its status
          // is returned even when non-zero, after the trimming below.
          int nStatus = newp_usb_get_ascii(deviceID, buffer, buffer.Capacity, ref nByteRead);

          // The reply is cut at the first CR or LF, so "ABC\r\n" becomes "ABC". With no terminator
          // it is cut at the byte count, and a count beyond the buffer's length throws, which
          // returns m_knIOError.
          int nIdx = buffer.ToString().IndexOfAny(new char[] { '\r', '\n' });

          if (nIdx < 0)
          {
            nIdx = (int)nByteRead;
          }

          buffer.Remove(nIdx, buffer.Length - nIdx);

          if (m_bLogging)
          {
            LogFile.WriteLine("Read:  Status = {0}, Bytes read = {1}, Response length = {2}, Response = '{3}'",
              nStatus, nByteRead, buffer.Length, buffer);
          }

          return nStatus;
        }
      }
      catch (Exception ex)
      {
        LogFile.WriteLine("Read exception (DeviceID = {0}).  {1}", deviceID, ex.Message);
      }

      return m_knIOError;
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // Write.
    //
    /////////////////////////////////////////////////////////////////////////////////
    public int Write(int deviceID, string cmd)
    {
      try
      {
        lock (m_SyncRoot)
        {
          if (m_bLogging)
          {
            LogFile.WriteLine("Write:  Cmd = '{0}'", cmd);
          }

          // The length passed is the string's character count; the library's status is returned
          // unchanged.
          return newp_usb_send_ascii(deviceID, cmd, cmd.Length);
        }
      }
      catch (Exception ex)
      {
        LogFile.WriteLine("Write exception (DeviceID = {0}, Cmd = '{1}').  {2}", deviceID, cmd, ex.Message);
      }

      return m_knIOError;
    }
  }
}
