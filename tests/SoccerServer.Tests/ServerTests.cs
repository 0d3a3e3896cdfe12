/*
 * Drives XPrs against the XPression engine and checks what ends up on air. The tests cover startup
 * over remoting and the lockout date, the rules for opening and closing clients, and each
 * graphic's scenes, tag texts, visibility and animation controller positions. Every test begins
 * with Server.Open or Server.Defaults, which reset the shared Globals, and reads results back
 * through the Server extension methods. Many assertions depend on property setters pushing changes
 * to a scene that is already online, so the order of setting fields and calling BugOn or
 * BigScoreOn matters.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MineRia;
using SoccerRemote;
using Xunit;

namespace SoccerServer.Tests
{
    public class ServerTests
    {
        [Fact]
        public void Start_PublishesXPrsOverTcpAndRefusesPastTheLockoutDate()
        {
            Server.Defaults();
            Globals.EnableLockout = true;
            // A lockout date of yesterday makes Start refuse; the lockout is switched off again
            // before the real start.
            Globals.LockoutDate = DateTime.Now.AddDays(-1);
            Assert.False(Program.Start());
            Globals.EnableLockout = false;

            // Binding to port 0 lets the OS choose a free port, which is released and written to
            // preferences.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Globals.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Globals.WritePreferences();
            // Zeroing the in-memory port means the connection below only works if Start loads the
            // port back from the settings file.
            Globals.Port = 0;

            Assert.True(Program.Start());
            // Activator.GetObject returns a .NET Remoting proxy, whose calls go over TCP to the
            // object published under Program.RemoteUri.
            ISoccerRemote remote = (ISoccerRemote)Activator.GetObject(typeof(ISoccerRemote), "tcp://localhost:" + Globals.Port + "/" + Program.RemoteUri);
            string strMsg = string.Empty;
            Assert.True(remote.Open(5, "remote", ref strMsg), strMsg);
            remote.BugOn(false);
            // Reading BugIsOnline back through the proxy confirms that BugOn reached the same
            // server-side instance.
            Assert.True(remote.BugIsOnline);
            Assert.True(remote.Close("remote"));
        }

        [Fact]
        public void Open_ChecksVersionAndClientsAndLoadsTheProject()
        {
            Server.Defaults();
            Globals.ProjectFile = Path.Combine(Server.NewFolder(), "Missing.xpf");
            // Closes any project an earlier test left loaded in the engine, so the failure comes
            // only from the missing file.
            new XPression.xpEngine().CloseProject();
            XPrs xprs = new XPrs();
            string strMsg = string.Empty;
            Assert.False(xprs.Open(5, "client", ref strMsg));
            // A failed open registers no client.
            Assert.False(xprs.IsOpened("client"));

            Globals.ProjectFile = Server.ProjectFile;
            Assert.True(xprs.Open(5, "client", ref strMsg), strMsg);
            Assert.True(xprs.IsOpened("client"));
            Assert.True(xprs.IsProjectActive);
            Assert.NotNull(xprs.Engine.GetScene("Substitutions"));

            // Three refusals: the overload without a version, version 4, and a second client while
            // multiple clients are off.
            Assert.False(xprs.Open("other", ref strMsg));
            Assert.False(xprs.Open(4, "other", ref strMsg));
            Assert.False(xprs.Open(5, "other", ref strMsg));
            Assert.False(xprs.IsOpened("other"));

            Globals.AllowMultiClients = true;
            // With multiple clients allowed the second client is accepted, and the message carries
            // a warning instead of being empty.
            Assert.True(xprs.Open(5, "other", ref strMsg));
            Assert.StartsWith("Warning!", strMsg);
        }

        [Fact]
        public void Open_AddsTheProjectPreloadsItsScenesAndRestoresTheActiveProject()
        {
            // Another project is made active in the engine first, so the test can show that Open
            // adds the soccer project without replacing it.
            string strOperator = Path.Combine(Server.NewFolder(), "Operator.xpf");
            File.WriteAllText(strOperator, "<project />");
            new XPression.xpEngine().LoadProject(strOperator);

            Server.Defaults();
            // With LoadProject false, Open adds the project next to the active one instead of
            // making it active.
            Globals.LoadProject = false;
            XPrs xprs = new XPrs();
            string strMsg = string.Empty;
            Assert.True(xprs.Open(5, "client", ref strMsg), strMsg);

            Assert.Equal(strOperator, xprs.Engine.ActiveProject.FileName);
            Assert.False(xprs.IsProjectActive);
            Assert.NotNull(xprs.Engine.GetProject(Globals.ProjectFile));
            // Scenes still play from the added project even though it is not the active one.
            xprs.GoalOn("ARS", "9", "Player", "Info", false);
            Assert.True(xprs.Online("GoalScorer"));
        }

        [Fact]
        public void Close_OfTheLastClientTakesEveryGraphicOffAir()
        {
            XPrs xprs = Server.Open();
            xprs.BugOn(false);
            xprs.GoalOn("ARS", "9", "Player", "Info", false);
            // An unknown client id is refused and takes nothing off air.
            Assert.False(xprs.Close("nobody"));
            // Closing the only registered client takes the bar, the goal scorer and the bug state
            // off.
            Assert.True(xprs.Close("client"));
            Assert.False(xprs.IsOpened("client"));
            Assert.False(xprs.Online("SCORE BAR"));
            Assert.False(xprs.Online("GoalScorer"));
            Assert.False(xprs.BugIsOnline);
        }

        [Fact]
        public void Close_OfOneOfSeveralClientsLeavesTheGraphicsOn()
        {
            XPrs xprs = Server.Open();
            // Set after Open, because Open calls Defaults, which turns multiple clients off.
            Globals.AllowMultiClients = true;
            string strMsg = string.Empty;
            xprs.Open(5, "other", ref strMsg);
            xprs.BugOn(false);
            Assert.True(xprs.Close("other"));
            // The first client is still open, so the bar stays on air.
            Assert.True(xprs.Online("SCORE BAR"));
        }

        [Fact]
        public void BugOn_FillsTheBarAndBugOffTakesItOff()
        {
            XPrs xprs = Server.Open();
            xprs.vteam = "ARS";
            xprs.vteamFull = "Arsenal";
            xprs.hteamFull = "Chelsea";
            xprs.vscore = 2;
            xprs.hscore = 1;
            xprs.bugTitle = "FA CUP";
            xprs.clock = "12:34";
            // The fields set before BugOn are written into the bar's tags as it goes on: vteamFull
            // to ^TEAM 1, vteam to ^CODE TEAM 1, and a non-empty title makes ^SHOW TITLE visible.
            xprs.BugOn(false);

            Assert.True(xprs.Online("SCORE BAR"));
            Assert.Equal("Arsenal", xprs.Text("SCORE BAR", "^TEAM 1"));
            Assert.Equal("ARS", xprs.Text("SCORE BAR", "^CODE TEAM 1"));
            Assert.Equal("Chelsea", xprs.Text("SCORE BAR", "^TEAM 2"));
            Assert.Equal("2", xprs.Text("SCORE BAR", "^SCORE TEAM 1"));
            Assert.Equal("1", xprs.Text("SCORE BAR", "^SCORE TEAM 2 A"));
            Assert.Equal("FA CUP", xprs.Text("SCORE BAR", "^TITLE"));
            Assert.True(xprs.Visible("SCORE BAR", "^SHOW TITLE"));
            // With the period left at its starting value, the tag reads 1st HALF.
            Assert.Equal("1st HALF", xprs.Text("SCORE BAR", "^PERIOD"));
            Assert.Equal("12:34", xprs.Text("SCORE BAR", "^TIME"));

            xprs.clock = "20:00";
            // Refresh rewrites the tags of a bar already on air from the current field values.
            xprs.Refresh();
            Assert.Equal("20:00", xprs.Text("SCORE BAR", "^TIME"));

            xprs.BugOff(false);
            Assert.False(xprs.Online("SCORE BAR"));
            Assert.False(xprs.BugIsOnline);
        }

        /// <summary>
        /// With 45-minute halves, period 1 at 47:30 caps ^TIME at 45:00 and shows the 2:30 past it;
        /// addedTime 3 labels it ADDED TIME 3:00, while 0 leaves plain ADDED TIME. Period 2 caps at
        /// 90:00. In extra time the caps are 105:00 and 120:00 (90 plus 15 and 30), so 107:10
        /// overflows by 2:10. A clock exactly on the cap shows no overflow and no label.
        /// </summary>
        [Theory]
        [InlineData(1, "47:30", false, 3, "45:00", "2:30", "ADDED TIME 3:00")]
        [InlineData(1, "45:00", false, 0, "45:00", "", "")]
        [InlineData(2, "93:05", false, 0, "90:00", "3:05", "ADDED TIME")]
        [InlineData(1, "107:10", true, 0, "105:00", "2:10", "ADDED TIME")]
        [InlineData(2, "121:30", true, 0, "120:00", "1:30", "ADDED TIME")]
        public void BugOn_CapsTheClockAtTheEndOfTheHalf(int nPeriod, string strClock, bool bExtraTime, int nAddedTime, string strTime, string strOverflow, string strLabel)
        {
            XPrs xprs = Server.Open();
            xprs.minutesHalf = 45;
            xprs.minutesExtraTime = 15;
            xprs.clockStopped = false;
            xprs.period = nPeriod;
            xprs.clock = strClock;
            xprs.extraTime = bExtraTime;
            xprs.addedTime = nAddedTime;
            xprs.BugOn(false);

            Assert.Equal(strTime, xprs.Text("SCORE BAR", "^TIME"));
            Assert.Equal(strOverflow, xprs.Text("SCORE BAR", "^TIME ADDED"));
            Assert.Equal(strLabel, xprs.Text("SCORE BAR", "^TIME EXT"));
        }

        [Fact]
        public void BugOn_WithTheClockStoppedPlaysThePanelsOutAndEmptiesThem()
        {
            XPrs xprs = Server.Open();
            xprs.minutesHalf = 45;
            xprs.clockStopped = false;
            xprs.clock = "47:30";
            xprs.BugOn(false);
            // With the clock 2:30 past the half, the ^TIME ADDED panel plays in to position 10.
            Assert.Equal(10, xprs.Position("SCORE BAR", "^TIME ADDED"));

            // Once the clock is stopped, Refresh plays both added-time panels back to 0 and
            // empties their text.
            xprs.clockStopped = true;
            xprs.Refresh();
            Assert.Equal(0, xprs.Position("SCORE BAR", "^TIME ADDED"));
            Assert.Equal(0, xprs.Position("SCORE BAR", "^TIME EXT"));
            Assert.Equal("", xprs.Text("SCORE BAR", "^TIME ADDED"));
            Assert.Equal("", xprs.Text("SCORE BAR", "^TIME EXT"));
        }

        /// <summary>
        /// Period 3 without extra time reads FINAL, short form F; extra time turns period 1 into
        /// 1st PERIOD OF EXTRA TIME, short form 1ET.
        /// </summary>
        [Theory]
        [InlineData(1, false, "1st HALF", "1st")]
        [InlineData(1, true, "1st PERIOD OF EXTRA TIME", "1ET")]
        [InlineData(3, false, "FINAL", "F")]
        public void Period_TagsFollowThePeriodAndExtraTime(int nPeriod, bool bExtraTime, string strPeriod, string strPrd)
        {
            XPrs xprs = Server.Open();
            xprs.extraTime = bExtraTime;
            xprs.BugOn(false);
            // Set after BugOn, so these rows also check that the period setter updates a bar
            // already on air.
            xprs.period = nPeriod;
            Assert.Equal(strPeriod, xprs.Text("SCORE BAR", "^PERIOD"));
            Assert.Equal(strPrd, xprs.Text("SCORE BAR", "^PRD"));
        }

        [Fact]
        public void LiveUpdates_ReachTheBarWhileItIsOnAir()
        {
            XPrs xprs = Server.Open();
            xprs.league = "EPL";
            xprs.BugOn(false);
            // The first score change plays ^UPDATE SCORE TEAM 1 to 20.
            xprs.vscore = 1;
            Assert.Equal(20, xprs.Position("SCORE BAR", "^UPDATE SCORE TEAM 1"));
            // The second change prints "played 0 to 20", so the update animation starts again from
            // 0 instead of staying at 20, and the new score reaches both the A and B tags.
            string strOutput = Server.Output(() => xprs.vscore = 2);
            Assert.Contains("SCORE BAR: ^UPDATE SCORE TEAM 1 played 0 to 20", strOutput);
            Assert.Equal("2", xprs.Text("SCORE BAR", "^SCORE TEAM 1 A"));
            Assert.Equal("2", xprs.Text("SCORE BAR", "^SCORE TEAM 1 B"));

            xprs.hscore = 4;
            Assert.Equal("4", xprs.Text("SCORE BAR", "^SCORE TEAM 2"));
            xprs.period = 2;
            Assert.Equal("2nd HALF", xprs.Text("SCORE BAR", "^PERIOD"));
            // An empty title hides ^SHOW TITLE.
            xprs.bugTitle = string.Empty;
            Assert.False(xprs.Visible("SCORE BAR", "^SHOW TITLE"));

            // The sponsor image is looked up as <league>/Sponsors/<name>.png, so league must be
            // set before bugSponsor.
            Server.WriteFile(Path.Combine(Globals.LeaguesFolder, "EPL", "Sponsors"), "Acme.png");
            xprs.bugSponsor = "Acme";
            Assert.EndsWith("Sponsors/Acme.png", xprs.Scene("SCORE BAR").ShaderFile("^LOGO SPONSOR", "Texture2D"));
            Assert.True(xprs.Visible("SCORE BAR", "^LOGO SPONSOR"));
        }

        [Fact]
        public void Msg_PlaysTheMessageInAndOut()
        {
            XPrs xprs = Server.Open();
            xprs.BugOn(false);
            xprs.MsgOn("GOAL!");
            Assert.Equal("GOAL!", xprs.Text("SCORE BAR", "^MSG"));
            Assert.Equal(20, xprs.Position("SCORE BAR", "^MSG"));
            xprs.MsgOff();
            Assert.Equal(0, xprs.Position("SCORE BAR", "^MSG"));
        }

        [Fact]
        public void BugSponsor_PlaysInAndOutAndBugOffForgetsIt()
        {
            XPrs xprs = Server.Open();
            xprs.league = "EPL";
            Server.WriteFile(Path.Combine(Globals.LeaguesFolder, "EPL", "Sponsors"), "Acme.png");
            xprs.BugOn(false);
            xprs.BugSponsorOn("Acme");
            // BugSponsorOn plays ^SPONSOR in to 15 and shows its group; BugSponsorOff plays it
            // back to 0.
            Assert.Equal(15, xprs.Position("SCORE BAR", "^SPONSOR"));
            Assert.True(xprs.Visible("SCORE BAR", "^SHOW SPONSOR"));
            xprs.BugSponsorOff();
            Assert.Equal(0, xprs.Position("SCORE BAR", "^SPONSOR"));

            xprs.BugSponsorOn("Acme");
            xprs.bugSponsor = "Acme";
            // BugOff also plays the sponsor panel out and clears bugSponsor, so the next BugOn
            // starts without a sponsor.
            xprs.BugOff(false);
            Assert.Equal(0, xprs.Position("SCORE BAR", "^SPONSOR"));
            Assert.Equal("", xprs.bugSponsor);
        }

        [Fact]
        public void BigScore_FillsTheSummaryAndTakesTheLinkedBarOff()
        {
            XPrs xprs = Server.Open();
            xprs.location = "Wembley";
            // <Current> in periodDesc is replaced by the current period text, which gives END OF
            // 1st HALF.
            xprs.periodDesc = "END OF <Current>";
            xprs.clock = "45:00";
            xprs.BugOn(false);
            // With LinkBugOnAndBigScore left at its default, bringing the summary on takes the bar
            // off.
            xprs.BigScoreOn("FULL TIME", false);

            Assert.True(xprs.Online("SCORE SUMMARY"));
            Assert.False(xprs.Online("SCORE BAR"));
            Assert.Equal("FULL TIME", xprs.Text("SCORE SUMMARY", "^TITLE"));
            Assert.Equal("Wembley", xprs.Text("SCORE SUMMARY", "^LOCATION"));
            Assert.Equal("END OF 1st HALF", xprs.Text("SCORE SUMMARY", "^PERIOD DESCRIPTION"));
            Assert.Equal("1st HALF", xprs.Text("SCORE SUMMARY", "^PERIOD"));

            // The link works both ways: BugOn takes the summary off.
            xprs.BugOn(false);
            Assert.False(xprs.Online("SCORE SUMMARY"));
            xprs.BigScoreOn("FULL TIME", false);
            xprs.BigScoreOff(false);
            Assert.False(xprs.Online("SCORE SUMMARY"));
        }

        [Fact]
        public void BigScore_LeavesTheBarOnWhenUnlinkedOnAnotherLayer()
        {
            XPrs xprs = Server.Open();
            // Unlinked, and with the summary on layer 1 and the bar on layer 0 from Defaults, both
            // graphics stay on air.
            xprs.LinkBugOnAndBigScore = false;
            xprs.periodDesc = "HALF TIME";
            xprs.BugOn(false);
            xprs.BigScoreOn("", false);
            Assert.True(xprs.Online("SCORE BAR"));
            Assert.Equal("HALF TIME", xprs.Text("SCORE SUMMARY", "^PERIOD"));
            Assert.Equal("HALF TIME", xprs.Text("SCORE SUMMARY", "^PERIOD DESCRIPTION"));

            xprs.BigScoreOff(false);
            // Putting both graphics on the same layer makes the summary replace the bar even while
            // they are unlinked.
            Globals.LayerOthers = Globals.LayerScorebar;
            xprs.BigScoreOn("", false);
            Assert.False(xprs.Online("SCORE BAR"));
        }

        [Fact]
        public void BigScoreSponsor_PlaysTheSponsorOnTheSummary()
        {
            XPrs xprs = Server.Open();
            xprs.league = "EPL";
            Server.WriteFile(Path.Combine(Globals.LeaguesFolder, "EPL", "Sponsors"), "Acme.png");
            xprs.BigScoreOn("", false);
            // Set after BigScoreOn, so the setter plays the summary's sponsor in to 15 live; an
            // empty name plays it back to 0.
            xprs.bigScoreSponsor = "Acme";
            Assert.Equal(15, xprs.Position("SCORE SUMMARY", "^SPONSOR"));
            xprs.bigScoreSponsor = "";
            Assert.Equal(0, xprs.Position("SCORE SUMMARY", "^SPONSOR"));
        }

        [Fact]
        public void Goal_ShowsTheScorerAndHidesIt()
        {
            XPrs xprs = Server.Open();
            xprs.vteam = "ARS";
            xprs.vteamFull = "Arsenal";
            // The scorer's team tag shows Arsenal, the full name set in vteamFull for the matching
            // code ARS.
            xprs.GoalOn("ARS", "9", "Henry", "23'", false);
            Assert.True(xprs.Online("GoalScorer"));
            Assert.Equal("Henry", xprs.Text("GoalScorer", "^PLAYER"));
            Assert.Equal("9", xprs.Text("GoalScorer", "^NUM PLAYER"));
            Assert.Equal("Arsenal", xprs.Text("GoalScorer", "^TEAM PLAYER"));
            xprs.GoalOff(false);
            Assert.False(xprs.Online("GoalScorer"));
        }

        [Fact]
        public void Hero_ShowsThePlayerAndHidesIt()
        {
            XPrs xprs = Server.Open();
            // The fourth argument fills ^INFO PLAYER.
            xprs.HeroOn("ARS", "14", "Henry", "Man of the match", true);
            Assert.True(xprs.Online("Player Hero"));
            Assert.Equal("Man of the match", xprs.Text("Player Hero", "^INFO PLAYER"));
            xprs.HeroOff(true);
            Assert.False(xprs.Online("Player Hero"));
        }

        [Fact]
        public void Card_ShowsRedOrYellowInAnyCaseAndNothingElse()
        {
            XPrs xprs = Server.Open();
            // "rED" matches regardless of case and selects the Red Card scene.
            xprs.CardOn("ARS", "4", "Vieira", "", "rED", false);
            Assert.True(xprs.Online("Red Card"));
            Assert.Equal("Vieira", xprs.Text("Red Card", "^PLAYER"));
            xprs.CardOff(false);
            Assert.False(xprs.Online("Red Card"));

            xprs.CardOn("ARS", "4", "Vieira", "", "Yellow", false);
            Assert.True(xprs.Online("Yellow Card"));
            xprs.CardOff(false);

            // An unknown colour produces no engine output at all, so no card scene is touched.
            string strOutput = Server.Output(() =>
            {
                xprs.CardOn("ARS", "4", "Vieira", "", "Green", false);
                xprs.CardOff(false);
            });
            Assert.Equal("", strOutput);
        }

        [Fact]
        public void Subs_ShowFlipAndHide()
        {
            XPrs xprs = Server.Open();
            xprs.SubsOn("ARS", "10", "Bergkamp", "14", "Henry", false);
            Assert.True(xprs.Online("Substitutions"));
            Assert.Equal("Bergkamp", xprs.Text("Substitutions", "^PLAYER 1"));
            Assert.Equal("14", xprs.Text("Substitutions", "^NUM PLAYER 2"));
            // ^FLIP starts at 0, and SubsFlip plays it to 15.
            Assert.Equal(0, xprs.Position("Substitutions", "^FLIP"));
            xprs.SubsFlip();
            Assert.Equal(15, xprs.Position("Substitutions", "^FLIP"));
            xprs.SubsOff(false);
            Assert.False(xprs.Online("Substitutions"));
        }

        [Fact]
        public void Clearing_TakesTheLowerThirdsOrEverythingOff()
        {
            XPrs xprs = Server.Open();
            xprs.BugOn(false);
            xprs.GoalOn("ARS", "9", "Henry", "", false);
            xprs.CardOn("ARS", "4", "Vieira", "", "Red", false);
            xprs.SubsOn("ARS", "10", "Bergkamp", "14", "Henry", false);
            // HideLower3rd takes off the goal, card and substitution graphics but leaves the bar
            // on.
            xprs.HideLower3rd();
            Assert.False(xprs.Online("GoalScorer"));
            Assert.False(xprs.Online("Red Card"));
            Assert.False(xprs.Online("Substitutions"));
            Assert.True(xprs.Online("SCORE BAR"));

            xprs.HeroOn("ARS", "9", "Henry", "", false);
            // ClearAll also takes off the bar and the hero, and resets BugIsOnline.
            xprs.ClearAll();
            Assert.False(xprs.Online("SCORE BAR"));
            Assert.False(xprs.Online("Player Hero"));
            Assert.False(xprs.BugIsOnline);
        }

        [Fact]
        public void League_IsCheckedAndItsLogosAreAppliedAtTheNextBugOn()
        {
            XPrs xprs = Server.Open();
            string strLeague = Path.Combine(Globals.LeaguesFolder, "EPL");
            // Names containing ".." or a path separator are refused and logged, and league stays
            // empty.
            Assert.Contains("Invalid league name", Server.Logged(() => xprs.league = ".."));
            Assert.Contains("Invalid league name", Server.Logged(() => xprs.league = "a/b"));
            Assert.Equal("", xprs.league);

            xprs.league = "EPL";
            // Setting network creates the Logos/Network folder under the league folder.
            xprs.network = "BBC";
            Assert.True(Directory.Exists(Path.Combine(strLeague, "Logos", "Network")));

            // These files are applied when BugOn runs: each Logos/<code> folder supplies LOGO.png
            // to a Texture2D shader and VIDEO.mp4 to a Video shader.
            Server.WriteFile(Path.Combine(strLeague, "Logos", "EPL"), "LOGO.png");
            Server.WriteFile(Path.Combine(strLeague, "Logos", "EPL"), "VIDEO.mp4");
            Server.WriteFile(Path.Combine(strLeague, "Logos", "ARS"), "LOGO.png");
            xprs.vteam = "ARS";
            xprs.BugOn(false);
            Assert.EndsWith("EPL/LOGO.png", xprs.Scene("SCORE BAR").ShaderFile("^LOGO LEAGUE", "Texture2D"));
            Assert.EndsWith("EPL/VIDEO.mp4", xprs.Scene("SCORE BAR").ShaderFile("^VIDEO LEAGUE", "Video"));
            Assert.EndsWith("ARS/LOGO.png", xprs.Scene("SCORE BAR").ShaderFile("^LOGO TEAM 1", "Texture2D"));
            // The home team has no logo folder, so its logo tag is hidden.
            Assert.False(xprs.Visible("SCORE BAR", "^LOGO TEAM 2"));
        }

        [Fact]
        public void LeagueLogo_IsFoundInTheLeaguesLogoFolder()
        {
            XPrs xprs = Server.Open();
            xprs.league = "EPL";
            Server.WriteFile(Path.Combine(Globals.LeaguesFolder, "EPL", "Logos", "EPL"), "EPL.png");
            // League logos are looked up as Logos/<name>/<name>.png under the league folder; a
            // missing logo is logged with its name.
            Assert.DoesNotContain("Unable to locate the logo file", Server.Logged(() => xprs.leagueLogo = "EPL"));
            Assert.Contains("Unable to locate the logo file 'NoSuch'", Server.Logged(() => xprs.leagueLogo = "NoSuch"));
        }

        [Fact]
        public void AnimationSettings_ChooseBetweenPlayingAndJumping()
        {
            XPrs xprs = Server.Open();
            // With animateOn false, BugOn jumps controllers straight to their end position; with
            // animateOff true, BugOff plays them back. The console lines "position" and "played"
            // tell the two cases apart.
            xprs.animateOn = false;
            xprs.animateOff = true;
            xprs.minutesHalf = 45;
            xprs.clockStopped = false;
            xprs.clock = "46:00";
            string strOutput = Server.Output(() => xprs.BugOn(false));
            Assert.Contains("SCORE BAR: ^TIME ADDED position 10", strOutput);
            Assert.DoesNotContain("^TIME ADDED played", strOutput);

            strOutput = Server.Output(() => xprs.BugOff(false));
            Assert.Contains("SCORE BAR: ^TIME ADDED played 10 to 0", strOutput);
        }
    }
}
