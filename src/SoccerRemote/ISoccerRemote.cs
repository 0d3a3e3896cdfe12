/*
 * Defines the calls and properties a client makes on the single object the server publishes under
 * this interface. A client holds a proxy typed as ISoccerRemote, and every method call and every
 * property get or set crosses the TCP channel as its own synchronous round trip. Arguments travel
 * by value, so the ArrayList parameters and everything they hold must be serializable. The ref
 * string of Open is copied back to the caller when the call returns.
 */
using System.Collections;

namespace SoccerRemote
{
    /// <summary>
    /// The contract that the Soccer Bug Server publishes over .NET Remoting and that Soccer Bug
    /// Clients reference. The "Old functions" are retired calls kept as no-ops.
    /// </summary>
    public interface ISoccerRemote
    {
        /// <summary>
        /// The bool result and strErrMsg come back together in one remote call. The caller's
        /// starting string is sent to the server, and it is replaced with whatever the server
        /// leaves in it.
        /// </summary>
        bool Open(string strClientID, ref string strErrMsg);
        bool Open(int nVersion, string strClientID, ref string strErrMsg);
        bool Close(string strClientID);
        bool IsOpened(string strClientID);
        bool BugIsOnline { get; }
        bool IsTrialVersion { get; }
        int TrialVersionDuration { get; }
        /// <summary>
        /// The one read-write property in this group. Setting it from a client changes it on the
        /// shared server object, so every client sees the change.
        /// </summary>
        bool LinkBugOnAndBigScore { get; set; }
        int FramebufferScorebar { get; }
        int FramebufferOthers { get; }
        int LayerScorebar { get; }
        int LayerOthers { get; }
        bool IsProjectActive { get; }
        void Init();

        #region Public functions
        /// <summary>
        /// These calls return nothing, yet a client still waits for the server to finish each one,
        /// since remoting calls are synchronous unless called asynchronously.
        /// </summary>
        void BugOn(bool bFade);
        void BugOff(bool bFade);
        void Refresh();
        void MsgOn(string strMsg);
        void MsgOff();
        void BugSponsorOn(string strSponsor);
        void BugSponsorOff();
        void BigScoreOn(string strTitle, bool bFade);
        void BigScoreOff(bool bFade);
        void GoalOn(string strTeamCode, string strNum, string strPlayer, string strInfo, bool bFade);
        void GoalOff(bool bFade);
        void HeroOn(string strTeamCode, string strNum, string strPlayer, string strInfo, bool bFade);
        void HeroOff(bool bFade);
        void CardOn(string strTeamCode, string strNum, string strPlayer, string strInfo, string strCard, bool bFade);
        void CardOff(bool bFade);
        void SubsOn(string strTeamCode, string strNumIn, string strPlayerIn, string strNumOut, string strPlayerOut, bool bFade);
        void SubsFlip();
        void SubsOff(bool bFade);
        #endregion

        #region Old functions
        void LineupOn(string strTitle, string strTeam, string strCoach, string strFormation, ArrayList alsPlayers, bool bWait);
        void LineupOff();
        void Name1On(string strName, bool bWait);
        void Names2On(string strName1, string strName2, bool bWait);
        void Names1Plus1On(string strTitle, string strLogo, string strName1, string strInfo1, string strName2, string strInfo2, bool bWait);
        void NamesOff();
        void CreditsOn(string strTitle, string strCredit1, string strCredit2, string strCredit3, bool bWait);
        void CreditsOff();
        void LocatorOn(string strLocation, string strTitle, string strLogo, bool bWait);
        void LocatorOff();
        void OfficialsOn(string strTitle, ArrayList alsOfficials, bool bWait);
        void OfficialsOff();
        void ComingUpOn(string strTitle, string strEvent, string strLogo, bool bUseTextInfo, string strTextInfo, string strVisitorLogo, string strHomeLogo, bool bWait);
        void ComingUpOff();
        void FullPageListOn(string strTitle, string strLogo, ArrayList alsFullPageList, bool bWait);
        void FullPageListOff();
        void GenSlateOn(string strBackLogo, ArrayList alsLines, bool bWait);
        void GenSlateOff();
        void SlateOn(ArrayList alsSlateInfo);
        void SlateOff();
        void StandingsOn(string strTitle, string strLogo, ArrayList alsStandings, ArrayList alsTeamInfo, bool bWait);
        void StandingsOff();
        #endregion

        #region Properties
        void ClearAll();
        void HideLower3rd();
        /// <summary>
        /// Each of these is a remote property, so reading or setting one is a network call; a
        /// client updating the score, clock and period makes one call per value. Values live on the
        /// shared server object, so every client reads the last value any client wrote.
        /// </summary>
        string vteam { get; set; }
        string vteamFull { get; set; }
        string vteamCity { get; set; }
        string vteamName { get; set; }
        string vteamNickname { get; set; }
        string hteam { get; set; }
        string hteamFull { get; set; }
        string hteamCity { get; set; }
        string hteamName { get; set; }
        string hteamNickname { get; set; }
        int vscore { get; set; }
        int hscore { get; set; }
        string clock { get; set; }
        int period { get; set; }
        bool firstHalf { get; set; }
        bool clockStopped { get; set; }
        bool extraTime { get; set; }
        int minutesExtraTime { get; set; }
        int minutesHalf { get; set; }
        bool onAddedTime { get; set; }
        int addedTime { get; set; }
        string periodDesc { get; set; }
        string bugTitle { get; set; }
        string bugSponsor { get; set; }
        string bigScoreSponsor { get; set; }
        string location { get; set; }
        string league { get; set; }
        string leagueLogo { get; set; }
        string network { get; set; }
        bool animateOn { get; set; }
        bool animateOff { get; set; }
        #endregion
    }
}
