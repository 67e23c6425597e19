/*
 * Keeps one dated text log file for the process and appends timestamped lines to it. The static
 * constructor picks a Log folder beside the entry assembly, or under the user's documents folder
 * when that cannot be created, and fixes the file name from the current date. Every later write
 * goes to that path. Failures while creating the folder or writing are swallowed, so logging never
 * throws to its callers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Pelrevan.Global
{
  class LogFile
  {
	/// <summary>
	/// Full log file path: a folder ending in a backslash plus the dated file name. It is also the
	/// object that writes lock on.
	/// </summary>
	static private StringBuilder m_sbPath = null;


	/////////////////////////////////////////////////////////////////////////////////
	//
	// StaticConstructor.
	//
	/////////////////////////////////////////////////////////////////////////////////
	  static LogFile()
	  {
		string strPath = LogFile.CreateLogFolder();
		LogFile.SetLogFilePath(strPath);
	  }


	/////////////////////////////////////////////////////////////////////////////////
	//
	// CreateLogFolder.
	//
	/////////////////////////////////////////////////////////////////////////////////
	  private static string CreateLogFolder()
	  {
		string strPath = null;

		try
		{
		  StringBuilder sbLogFileFolder = new StringBuilder(128);
		  string strDocFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

		  // The default is Documents\Log\. It is stored in strPath before anything else can throw,
		  // so the outer catch still returns this path.
		  sbLogFileFolder.AppendFormat(@"{0}\Log\", strDocFolder);
		  strPath = sbLogFileFolder.ToString();

		  string strEntryFolder = Utils.GetEntryFolder();

		  // The entry folder already ends in a backslash, so "C:\App\" becomes "C:\App\Log\".
		  if (strEntryFolder != String.Empty)
		  {
			sbLogFileFolder.Remove(0, sbLogFileFolder.Length);
			sbLogFileFolder.AppendFormat(@"{0}Log\", strEntryFolder);
		  }

		  if (!Directory.Exists(sbLogFileFolder.ToString()))
		  {
			try
			{
			  Directory.CreateDirectory(sbLogFileFolder.ToString());
			}
			catch
			{
			  // The fallback keeps the path below the drive and re-roots it under Documents. For
			  // "C:\App\Log\" the first backslash at or after index 2 is at index 2, so
			  // "\App\Log\" remains and is appended to the documents folder.
			  int idx = sbLogFileFolder.ToString().IndexOf('\\', 2);

			  sbLogFileFolder = sbLogFileFolder.Remove(0, idx);
			  sbLogFileFolder = sbLogFileFolder.Insert(0, strDocFolder);

			  if (!Directory.Exists(sbLogFileFolder.ToString()))
			  {
				Directory.CreateDirectory(sbLogFileFolder.ToString());
			  }
			}
		  }

		  strPath = sbLogFileFolder.ToString();
		}
		catch
		{
		}

		return strPath;
	  }


	/////////////////////////////////////////////////////////////////////////////////
	//
	// SetLogFilePath.
	//
	/////////////////////////////////////////////////////////////////////////////////
	  static void SetLogFilePath(string logFileFolder)
	  {
		m_sbPath = new StringBuilder(logFileFolder);
		DateTime dt = DateTime.Now;
		// The date is read once, so a process running past midnight keeps writing to the earlier
		// day's file. The name is Log followed by year, month and day joined by hyphens, with
		// month and day zero-padded.
		m_sbPath.AppendFormat("Log{0}-{1}-{2}.txt", dt.ToString("yyyy"), dt.ToString("MM"), dt.ToString("dd"));
	  }



	////////////////////////////////////////////////////////////////////////////////
	//
	// LogFilePath.
	//
	/////////////////////////////////////////////////////////////////////////////////
	  static internal string LogFilePath
	  {
		get
		{
		  return m_sbPath.ToString();
		}
		set
		{
		  // Setting recomputes the dated name, so callers pass a folder ending in a backslash, not
		  // a full file path.
		  SetLogFilePath(value);
		}
	  }

	/////////////////////////////////////////////////////////////////////////////////
	//
	// Prefix.
	//
	/////////////////////////////////////////////////////////////////////////////////
	  static internal string Prefix()
	  {
		StringBuilder sb = new StringBuilder(100);

		DateTime dt = DateTime.Now;

		// Each prefix has local 24-hour time to the millisecond, then the process ID and the
		// managed thread ID, each followed by a comma.
		sb.AppendFormat("{0}-{1}-{2} {3}:{4}:{5}.{6}, {7}, {8}, ",
		  dt.ToString("yyyy"), dt.ToString("MM"), dt.ToString("dd"),
		  dt.ToString("HH"), dt.ToString("mm"), dt.ToString("ss"), dt.ToString("fff"),
		  Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId);

		return sb.ToString();
	  }


	/////////////////////////////////////////////////////////////////////////////////
	//
	// WriteLine.
	//
	/////////////////////////////////////////////////////////////////////////////////
	static internal void WriteLine(BooleanSwitch swDebug, string format, params object[] args)
	  {
		// The switch is read outside any try, so a null switch throws here; when the switch is
		// disabled nothing is formatted.
		if (swDebug.Enabled)
		{
		  LogFile.WriteLine(format, args);
		}
	  }


	/////////////////////////////////////////////////////////////////////////////////
	//
	// WriteLine.
	//
	/////////////////////////////////////////////////////////////////////////////////
	  static internal void WriteLine(string format, params object[] args)
	  {
		try
		{
		  lock (m_sbPath)
		  {
			// The file is opened in append mode and closed for each line, so it is not held open
			// between writes; a format error from mismatched args is caught along with I/O errors.
			using (StreamWriter sw = new StreamWriter(m_sbPath.ToString(), true))
			{
			  sw.Write(LogFile.Prefix());
			  sw.WriteLine(format, args);

			  sw.Flush();
			  sw.Close();
			}
		  }
		}
		catch
		{
		}
	  }
  }
}
