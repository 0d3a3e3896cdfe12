/*
 * Helpers for the program's data folder, English ordinal suffixes, and reading a league's top-line
 * text file. SystemDataFolder builds on BaseCommonAppPath, which creates the folder on each call.
 * GetLeagueTopLines builds its path from Globals.LeaguesFolder and Globals.TopLineFile and fills a
 * list that the caller supplies.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace MineRia
{
  public class Utils
  {
      /// <summary>
      /// Adds a trailing backslash so callers can append a bare file name such as
      /// Globals.SettingsFile.
      /// </summary>
      public static string SystemDataFolder()
      {
          return BaseCommonAppPath() + @"\";
      }

      //
      // The program's own folder under the machine-wide application data folder, created when
      // missing, without a trailing separator.
      //
      public static string BaseCommonAppPath()
      {
          string strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SoccerServer");
          // CreateDirectory does nothing when the folder already exists, so this call is repeated
          // on every lookup.
          Directory.CreateDirectory(strPath);
          return strPath;
      }

      //
      // Returns number with TH suffix - e.g. 1st, 11th, 22nd
      //
      public static string NumberTh(int nNum, bool bPostfixOnly)
      {
          int num = nNum;

          // Only the last two digits decide the suffix: 112 becomes 12 and gives "th", 122 becomes
          // 22 and gives "nd".
          if (num > 99)
              num %= 100;

          int fDigit = num % 10;
          string str = @"th";

          // The last-digit rule applies only above 20, so 11, 12 and 13 fall through to "th".
          // Negative input never matches and also gets "th".
          if ((num == 1) || ((num > 20) && (fDigit == 1)))
              str = @"st";
          else
          if ((num == 2) || ((num > 20) && (fDigit == 2)))
              str = @"nd";
          else
          if ((num == 3) || ((num > 20) && (fDigit == 3)))
              str = @"rd";

          if (bPostfixOnly)
              return str;
          else
              return nNum.ToString() + str;
      }

      //
      // Get LEAGUE TOP Lines
      //
      public static void GetLeagueTopLines(string strLeague, List<string> lstTopLines)
      {
          string strFile = (Globals.LeaguesFolder + strLeague + Globals.TopLineFile);
          string strLine = string.Empty;

          // The list is cleared first, so a missing file leaves it empty rather than holding old
          // lines.
          lstTopLines.Clear();

          if (File.Exists(strFile))
          {
              using (StreamReader stream = new StreamReader(strFile))
              {
                  while (stream.EndOfStream == false)
                  {
                      // Lines are trimmed, and lines that are empty after trimming are skipped.
                      strLine = stream.ReadLine().Trim();
                      if (strLine.Length > 0)
                          lstTopLines.Add(strLine);
                  }
              }
          }
      }
  }
}
