/*
 * Checks three helpers from Pelrevan.Global: the daily log file, the bits of a status word, and
 * the parent folder of a path.
 */
using System;
using System.IO;
using Pelrevan.Global;
using Xunit;

namespace Pelrevan.USBDriver.Tests
{
  public class GlobalTests
  {
    [Fact]
    public void LogFileAppendsTimestampedLinesToTheDailyFile()
    {
      // The folder path needs a trailing separator because the log file name is appended to
      // LogFilePath.
      string strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
      Directory.CreateDirectory(strFolder);

      LogFile.LogFilePath = strFolder;
      LogFile.WriteLine("first {0}", 1);
      LogFile.WriteLine("second");

      // The expected name is "Log", then the local date as yyyy-MM-dd, then ".txt".
      string[] lines = File.ReadAllLines(Path.Combine(strFolder, DateTime.Now.ToString("'Log'yyyy-MM-dd'.txt'")));

      Assert.Equal(2, lines.Length);
      // Each line holds a millisecond timestamp, two integer fields and then the formatted
      // message.
      Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}, \d+, \d+, first 1$", lines[0]);
      Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}, \d+, \d+, second$", lines[1]);
    }

    [Fact]
    public void StatusBitsChangeOnlyTheirOwnBit()
    {
      // 0x81 | 0x08 = 0x89.
      uint nWord = Utils.SetStatusBit(0x81u, 3, true);

      Assert.Equal(0x89u, nWord);
      Assert.True(Utils.GetStatusBit(nWord, 3));
      Assert.False(Utils.GetStatusBit(nWord, 2));
      // Clearing bit 7 leaves 0x89 & ~0x80 = 0x09, and setting bit 3 again does not change the
      // word.
      Assert.Equal(0x09u, Utils.SetStatusBit(nWord, 7, false));
      Assert.Equal(0x89u, Utils.SetStatusBit(nWord, 3, true));
    }

    [Fact]
    public void GetParentFolderGivesTheFolderAboveOrEmpty()
    {
      // A trailing backslash marks a folder, so its parent is given. For a file name, the folder
      // that holds it is given.
      Assert.Equal(@"C:\App\", Utils.GetParentFolder(@"C:\App\Log\"));
      Assert.Equal(@"C:\App\", Utils.GetParentFolder(@"C:\App\Log.txt"));
      Assert.Equal(String.Empty, Utils.GetParentFolder("Log.txt"));
    }
  }
}
