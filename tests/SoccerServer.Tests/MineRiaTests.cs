/*
 * Exercises the MineRia helpers without any engine: preferences kept in the settings INI file, XML
 * round trips of team data, ordinal suffixes, reading a league's top-lines file, and the error log
 * format. The tests share the static Globals and the real settings and log files in the system
 * data folder, so each test sets the globals it reads. Log assertions go through Server.Logged,
 * which returns only the text appended while its action ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MineRia;
using Xunit;

namespace SoccerServer.Tests
{
    public class MineRiaTests
    {
        /// <summary>
        /// Resolved once per run; the preferences test deletes and rewrites this file in place
        /// rather than working on a copy.
        /// </summary>
        private static readonly string SettingsPath = Utils.SystemDataFolder() + Globals.SettingsFile;

        [Fact]
        public void Preferences_RoundTripThroughSettingsIni()
        {
            // With no file present, ReadPreferences has nothing to read, and the assertion below
            // shows it writes the current in-memory Port out.
            File.Delete(SettingsPath);
            Globals.Port = 1234;
            Globals.ReadPreferences();
            Assert.Contains("Port=1234", File.ReadAllText(SettingsPath));

            // A value written outside Globals must replace the in-memory 1234 on the next read.
            new IniFile(SettingsPath).WriteValue("Network", "Port", 4321);
            Globals.ReadPreferences();
            Assert.Equal(4321, Globals.Port);

            // Lower-case section and key names check that lookup ignores case. After the read, the
            // file must gain missing keys such as LayerOthers. It must still hold exactly one
            // XPression section, matched in any case, so keys are added to the existing upper-case
            // section rather than to a new one.
            File.WriteAllText(SettingsPath, "[network]\nport=5000\n[XPRESSION]\nLoadProject=False\nShowXpressionUI=False\n");
            Globals.ReadPreferences();
            Assert.Equal(5000, Globals.Port);
            Assert.False(Globals.LoadProject);
            Assert.False(Globals.ShowUIOnConnect);
            string strText = File.ReadAllText(SettingsPath);
            Assert.Contains("LayerOthers=" + Globals.LayerOthers, strText);
            Assert.Single(strText.Split('\n'), strLine => strLine.Trim().Equals("[XPression]", StringComparison.OrdinalIgnoreCase));
            // Globals is static and shared with later tests, so the two flags this file turned off
            // are set back on.
            Globals.ShowUIOnConnect = Globals.LoadProject = true;
        }

        [Fact]
        public void TeamTransInfo_RoundTripsAsXml()
        {
            TeamTransInfo info = new TeamTransInfo(new TeamInfo("Arsenal FC", "ARS", "Arsenal", "London", "Gunners", "ctl"));
            info.Score = "2";
            TeamTransInfo copy = TeamTransInfo.ObjectFromXMLString(info.ToXMLString());
            // The constructor's first argument becomes Longname and its third becomes Name, so the
            // expected order here catches any swapped field.
            Assert.Equal(new[] { "Arsenal", "ARS", "London", "Gunners", "Arsenal FC", "2" },
                new[] { copy.Name, copy.Code, copy.City, copy.Nickname, copy.Longname, copy.Score });

            // Elements missing from the XML come back as empty strings, not null.
            TeamTransInfo partial = TeamTransInfo.ObjectFromXMLString("<TeamTransInfo><Code>CHE</Code></TeamTransInfo>");
            Assert.Equal("CHE", partial.Code);
            Assert.Equal("", partial.Name);

            // Truncated XML makes ObjectFromXMLString return null and log the failure instead of
            // throwing.
            Assert.Contains("Unable to decode TeamTransInfo", Server.Logged(() => Assert.Null(TeamTransInfo.ObjectFromXMLString("<TeamTransInfo>"))));
        }

        /// <summary>
        /// The values 11 to 13 take th although they end in 1 to 3, and 21 and 111 show that only
        /// the last two digits decide the suffix.
        /// </summary>
        [Theory]
        [InlineData(1, "1st")]
        [InlineData(2, "2nd")]
        [InlineData(3, "3rd")]
        [InlineData(11, "11th")]
        [InlineData(12, "12th")]
        [InlineData(13, "13th")]
        [InlineData(21, "21st")]
        [InlineData(111, "111th")]
        public void NumberTh_GivesTheOrdinal(int nNum, string strOrdinal)
        {
            Assert.Equal(strOrdinal, Utils.NumberTh(nNum, false));
        }

        [Fact]
        public void GetLeagueTopLines_TrimsAndDropsBlankLines()
        {
            // A fresh folder with a trailing separator, in the same form Defaults gives it.
            Globals.LeaguesFolder = Server.NewFolder() + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Globals.LeaguesFolder + "EPL");
            File.WriteAllText(Path.Combine(Globals.LeaguesFolder + "EPL", "TeamTopLines.txt"), "  St. \n\n Real  \n");
            // The list starts with an entry, so the assertion also proves the list is cleared
            // before new lines are added.
            List<string> lstLines = new List<string> { "old" };
            Utils.GetLeagueTopLines("EPL", lstLines);
            Assert.Equal(new[] { "St.", "Real" }, lstLines);

            // A league with no folder or file leaves the list empty instead of keeping the
            // previous lines.
            Utils.GetLeagueTopLines("None", lstLines);
            Assert.Empty(lstLines);
        }

        [Fact]
        public void ErrorLog_WritesDatedLinesWithTheirType()
        {
            // A unique marker, so the match cannot come from an earlier log entry.
            string strMarker = Guid.NewGuid().ToString();
            string strLogged = Server.Logged(() => ErrorLog.Log(ErrorLogType.Warning, strMarker));
            // Each entry starts with the local date as yyyy-MM-dd, followed by the type in
            // brackets and then the message.
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), strLogged);
            Assert.Contains("[Warning] " + strMarker, strLogged);
        }
    }
}
