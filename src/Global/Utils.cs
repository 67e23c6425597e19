/*
 * Static helpers for locating the running program on disk, testing whether the process is one of a
 * few named development hosts, and reading or changing single bits of a 32-bit status word. The
 * path helpers turn an assembly's file URI into a backslash path. The folder variants cut that
 * path after its last backslash, so the result keeps its trailing separator, which the log folder
 * setup relies on when it appends "Log\". Path helpers return an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Pelrevan.Global
{
  class Utils
  {
    static Utils() { }

    /////////////////////////////////////////////////////////////////////////////////
    //
    // GetEntryPath.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal static string GetEntryPath()
    {
      try
      {
        string strPath = Assembly.GetEntryAssembly().CodeBase;

        if (strPath.StartsWith(@"file:///"))
        {
          return strPath.Remove(0, 8).Replace("/", @"\");
        }
        else
        {
          return strPath.Remove(0, 5).Replace("/", @"\");
        }
      }
      catch
      {
        // This is also reached when there is no entry assembly, since the null result is
        // dereferenced.
        return String.Empty;
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // GetEntryFolder.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal static string GetEntryFolder()
    {
      string strPath = GetEntryPath();

      if (strPath == String.Empty)
      {
        return String.Empty;
      }

      int nLastIndex = strPath.LastIndexOf('\\');

      // The trailing backslash is kept: "C:\App\app.exe" gives "C:\App\". With no backslash the
      // index is -1, which gives an empty string.
      return strPath.Remove(nLastIndex + 1);
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // GetExePath.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal static string GetExePath()
    {
      try
      {
        // This is the assembly holding this class, which can differ from the entry assembly when
        // this code is loaded as a library.
        string strPath = Assembly.GetExecutingAssembly().CodeBase;

        if (strPath.StartsWith(@"file:///"))
        {
          return strPath.Remove(0, 8).Replace("/", @"\");
        }
        else
        {
          return strPath.Remove(0, 5).Replace("/", @"\");
        }
      }
      catch
      {
        return String.Empty;
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // GetExeFolder.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal static string GetExeFolder()
    {
      string strPath = GetExePath();

      if (strPath == String.Empty)
      {
        return String.Empty;
      }

      int nLastIndex = strPath.LastIndexOf('\\');

      return strPath.Remove(nLastIndex + 1);
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // GetParentFolder.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal static string GetParentFolder(string path)
    {
      try
      {
        int idx = path.Length - 1;

        // A trailing backslash is skipped, so "C:\a\b\" and "C:\a\b" both give "C:\a\". An empty
        // string fails the index and a null path throws; both end in the catch.
        if (path[idx] == '\\')
        {
          --idx;
        }

        idx = path.LastIndexOf("\\", idx);

        return path.Remove(idx + 1);
      }
      catch
      {
        return String.Empty;
      }
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // InDesignMode.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal static bool InDesignMode()
    {
      bool boolDesignMode = false;

      List<string> lDebugModeExeNames = new List<string>();

      lDebugModeExeNames.Add("devenv");             // MicroSoft Visual Studio
      lDebugModeExeNames.Add("vcsexpress");         // MicroSoft Visual C# Express
      lDebugModeExeNames.Add("vbexpress");          // MicroSoft Visual Basic Express
      lDebugModeExeNames.Add("vcexpress");          // MicroSoft Visual C++ Express
      lDebugModeExeNames.Add("sharpdevelop");       // SharpDevelop

      using (Process process = Process.GetCurrentProcess())
      {
        // ProcessName carries no extension, and lowering it lets the case-sensitive list lookup
        // match names in any case.
        string strCurProcessName = process.ProcessName.ToLower();

        boolDesignMode = lDebugModeExeNames.Contains(strCurProcessName);
      }

      return boolDesignMode;
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // GetStatusBit.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal static bool GetStatusBit(uint statusWord, int bitNumber)
    {
      // C# masks the shift count to 0–31, so bitNumber 32 tests bit 0. Example: with statusWord
      // 0x0A, bit 1 gives mask 2 and true, while bit 2 gives false.
      uint mask = (uint)(1 << bitNumber);

      return ((statusWord & mask) != 0);
    }


    /////////////////////////////////////////////////////////////////////////////////
    //
    // SetStatusBit.
    //
    /////////////////////////////////////////////////////////////////////////////////
    internal static uint SetStatusBit(uint statusWord, int bitNumber, bool setToOne)
    {
      // The changed copy is returned and the caller must store it. Example: 0x0A with bit 0 set
      // gives 0x0B; 0x0A with bit 3 cleared gives 0x02.
      uint mask = (uint)(1 << bitNumber);

      if (setToOne)
      {
        statusWord |= mask;
      }
      else
      {
        statusWord &= ~mask;
      }

      return statusWord;
    }
  }
}
