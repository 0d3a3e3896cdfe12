/*
 * Drives on-air soccer graphics in an XPression engine on behalf of remote clients. One XPrs
 * instance holds the match state (teams, scores, clock, period, league, network and sponsor names)
 * and turns client calls into tag updates and animations on engine scenes. Open creates the
 * RallaTixEngine, loads or adds the project and preloads the main scenes through Init, and every
 * graphic call depends on that setup. Close clears the graphics when the last client, or the only
 * allowed one, leaves. Showing the score bar takes the score summary off, and the summary takes
 * the bar off when the two are linked; goal, hero, card and substitution scenes are fetched from
 * the engine wrapper on each call. Property setters store values and push score, period, title and
 * sponsor changes to scenes already on air, while logos, sponsors and headshots are resolved as
 * files under the current league folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Threading;

using SoccerRemote;
using XPression;
using MineRia;
using SolvaNex;

namespace SoccerServer
{
    /// <summary>
    /// Clients reach this object through remoting. The set of connected client IDs lives in
    /// Globals.LstClientIDs, and Open and Close keep that list current.
    /// </summary>
    public class XPrs : MarshalByRefObject, ISoccerRemote
    {
        /// <summary>
        /// Interface version a client must pass to Open(int, ...); any other number is rejected
        /// with the mismatch message.
        /// </summary>
        private const int INTF_VERSION = 5;
        /// <summary>
        /// These names serve both as text tags and as animation controller names in the score bar.
        /// For example, MsgOn fills the ^MSG text, and BugOn plays the controller of the same name.
        /// </summary>
        private const string XPR_SPONSOR = "^SPONSOR";
        private const string XPR_MSG = "^MSG";
        private const string XPR_EXTRA_TIME = "^TIME EXTRA";
        private const string XPR_ADDED_TIME = "^TIME ADDED";
        private const string XPR_TIME_EXT = "^TIME EXT";

        /// <summary>
        /// Cache entry holding an xpScene for m_dctScenes; Scene is null when the engine could not
        /// supply the named scene.
        /// </summary>
        private class SceneObj
        {
            public xpScene Scene;
            public SceneObj(xpScene objScene)
            {
                Scene = objScene;
            }
            /// <summary>
            /// Looks the scene up by name in the engine. A false return or an exception is logged
            /// and leaves Scene null instead of reaching the caller.
            /// </summary>
            public SceneObj(string name, xpEngine engine)
            {
                try
                {
                    if (!engine.GetSceneByName(name, ref Scene, true))
                    {
                        ErrorLog.Log(ErrorLogType.Error, "Unable to load Scene '" + name + "' from the Xpf project");
                        Scene = null;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log(ErrorLogType.Error, "Unable to load Scene '" + name + "' from the Xpf project. Reason: " + ex.Message);
                    Scene = null;
                }
            }
        }

        /// <summary>
        /// When true, BigScoreOn takes the score bar off before showing the summary;
        /// isBugOnLinkedToOthers also treats a shared framebuffer and layer as linked.
        /// </summary>
        bool m_bLinkBugOnAndBigScore = true;
        /// <summary>
        /// Scene name of the card shown last by CardOn, so CardOff knows which of the two card
        /// scenes to take off; empty when no card is recorded.
        /// </summary>
        string m_strLastCardSceneOn = string.Empty;

        string m_league = string.Empty;
        /// <summary>
        /// League folder under Globals.LeaguesFolder, ending in a backslash; logo, sponsor and
        /// headshot paths are built by appending to it.
        /// </summary>
        string m_leaguePath = string.Empty;

        string m_network = string.Empty;
        /// <summary>
        /// Network logo folder; set by both the league and network setters and emptied when the
        /// network name is cleared.
        /// </summary>
        string m_networkPath = string.Empty;
        /// <summary>
        /// Time of the last league or network change. Scenes compare it with their LastUpdated
        /// before coming on air, so while it stays at MinValue no theme update runs.
        /// </summary>
        DateTime m_leagueOrNetworkChanged = DateTime.MinValue;

        string m_vteam = string.Empty;
		string m_vteamFull = string.Empty;
        string m_vteamCity = string.Empty;
        string m_vteamName = string.Empty;
        string m_vteamNickname = string.Empty;

        string m_hteam = string.Empty;
		string m_hteamFull = string.Empty;
        string m_hteamCity = string.Empty;
        string m_hteamName = string.Empty;
        string m_hteamNickname = string.Empty;

        int m_vscore = 0;
        int m_hscore = 0;
        /// <summary>
        /// Announced added minutes, appended to the added-time label in BugOn; zero shows the label
        /// alone.
        /// </summary>
        int m_addedTime = 0;
        /// <summary>
        /// When set, BugOn works out the overrun even while the clock is stopped.
        /// </summary>
        bool m_bOnAddedTime = false;

        bool m_extraTime = false;
        /// <summary>
        /// Minutes per half; BugOn caps the displayed clock at the end of the first and second half
        /// computed from this.
        /// </summary>
        int m_minutesHalf = 0;
        /// <summary>
        /// Minutes per extra-time half, used by BugOn to find where each extra-time half ends.
        /// </summary>
        int m_minutesExtraTime = 0;

        /// <summary>
        /// Clock text in minutes:seconds form; BugOn splits it on ':' and reads both parts.
        /// </summary>
        string m_clock = "0:00";
        bool m_firstHalf = true;
        bool m_clockStopped = true;
        /// <summary>
        /// 1 and 2 are the halves (regular or extra time); any value above 2 is shown as FINAL by
        /// setPeriodTags.
        /// </summary>
        int m_period = 1;
        /// <summary>
        /// While set, the score, period, title and sponsor setters only store their value; Open
        /// clears it.
        /// </summary>
        bool m_bClosing = false;
        /// <summary>
        /// Whether the score bar was requested on air. BugOn sets it only after m_sceneBug is
        /// found, so code that sees it true can use m_sceneBug.
        /// </summary>
        bool m_bBugOn = false;
        bool m_bBugMsgOn = false;
        bool m_bBugSponsorOn = false;
        bool m_bBigScoreOn = false;

        string m_strBugTitle = string.Empty;
        string m_strBugSponsor = string.Empty;
        string m_strBigScoreSponsor = string.Empty;
        string m_strLocation = string.Empty;

        /// <summary>
        /// Score bar and score summary scenes, fetched once and kept in these fields. Init, BugOn
        /// and BigScoreOn fill them when still null, and later calls reuse them.
        /// </summary>
        RallaTixScene m_sceneBug = null;
        RallaTixScene m_sceneBigScore = null;

        /// <summary>
        /// Period text for the score summary. setPeriodTags uses a value without &lt;Current&gt; in
        /// place of the computed text.
        /// </summary>
        string m_periodDesc = string.Empty;

        /// <summary>
        /// Prefixes that splitTeamName keeps together on the top line.
        /// </summary>
        List<string> m_lstTopLines = new List<string>();

        /// <summary>
        /// True when the project was added next to others instead of loaded; IsProjectActive then
        /// compares against m_xpProject's file name.
        /// </summary>
        bool m_bAddProject = false;
        xpProject m_xpProject = null;
        /// <summary>
        /// Per-name xpScene cache for the low-level helpers near the end of the class. It stays
        /// null until Open sets the project up, so its null state also tells Open that setup has
        /// not run.
        /// </summary>
        Dictionary<string, SceneObj> m_dctScenes;
        RallaTixEngine m_xpEngine = null;
        /// <summary>
        /// Set when Open found no XPression process running before it created the engine.
        /// </summary>
        bool m_bLaunchedGUI = false;
        /// <summary>
        /// Fade transitions built in Open by GetFadeTransition. The first is used when scenes are
        /// forced off; the second is used by setSceneOffline when off-animations are disabled.
        /// </summary>
        xpTransition m_xpTransFade = null;
        xpTransition m_xpTransFadeMain = null;
        /// <summary>
        /// Makes the API version check run once per instance, however many clients open.
        /// </summary>
        bool m_bXPrVersionTested = false;

        /// <summary>
        /// League logo name stored by the leagueLogo setter and used as the fallback image in
        /// setMatSponsorLogo.
        /// </summary>
        string m_strLeagueLogoFile = string.Empty;

        /// <summary>
        /// Returning null gives the remoted object an infinite lease, so remoting does not
        /// disconnect it when idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Overload without an interface version. It rejects every caller with the version-mismatch
        /// message.
        /// </summary>
        public bool Open(string strClientID, ref string strErrMsg)
        {
            strErrMsg = "The versions of Soccer Bug Client and Soccer Bug Server are mismatched. Please check the installation instructions.";
            ErrorLog.Log(ErrorLogType.Error, "Connection attempt rejected. The Soccer Bug Server and Client versions are mismatched");
            return false;
        }

        /// <summary>
        /// Accepts a client after checking the interface version and the single-client rule. It
        /// then creates the engine and sets up the project if that has not been done yet. A true
        /// return may still carry a warning in strErrMsg when another client is connected and
        /// multiple clients are allowed.
        /// </summary>
        public bool Open(int nVersion, string strClientID, ref string strErrMsg)
        {
            if (nVersion != INTF_VERSION)
            {
                strErrMsg = "The versions of Soccer Bug Client and Soccer Bug Server are mismatched. Please check the installation instructions.";
                ErrorLog.Log(ErrorLogType.Error, "Connection attempt rejected. The Soccer Bug Server and Client versions are mismatched");
                return false;
            }

            // Example: client A is connected and B calls. With AllowMultiClients false, B is
            // rejected; with it true, B continues and the message gets a 'Warning! ' prefix. A
            // client reconnecting with its own ID passes this check.
            if (Globals.LstClientIDs.Count > 0 && Globals.LstClientIDs.IndexOf(strClientID) < 0)
            {
                strErrMsg = "Another Soccer Bug Client is already connected";
                if (!Globals.AllowMultiClients)
                {
                    ErrorLog.Log(ErrorLogType.Error, "Connection attempt rejected. Soccer Bug Server already has an existing Soccer Bug Client");
                    return false;
                }

                strErrMsg = "Warning! " + strErrMsg;
            }

            bool bCreateTempData = (m_dctScenes == null);
            try
            {
                // The engine is made on the first Open, and the project is set up by every Open
                // until one succeeds. Later clients reuse them and skip Init.
                if (m_xpEngine == null)
                {
                    bCreateTempData = true;

                    // Check if the Xpression app is running
                    bool bAppRunning = false;
                    // Scans the process list for a running XPression instance. A name matches
                    // either exactly or by an 'Xpress~' prefix, and both tests ignore case.
                    Process[] lstProcs = Process.GetProcesses();
                    if (lstProcs.Length > 0)
                    {
                        for (int i = 0; i < lstProcs.Length; i++)
                        {
                            if (lstProcs[i].ProcessName.Length > 0)
                            {
                                string strProcessName = lstProcs[i].ProcessName;

                                if (String.Compare(strProcessName, "Xpression", true) == 0)
                                {
                                    bAppRunning = true;
                                    break;
                                }

                                if (strProcessName.StartsWith("Xpress~", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    bAppRunning = true;
                                    break;
                                }
                            }
                        }
                    }

                    m_xpEngine = new RallaTixEngine();

                    // Only the flag is recorded; the engine is created the same way whether or not
                    // the application was already running.
                    if (!bAppRunning)
                    {
                        m_bLaunchedGUI = true;
                    }
                    
                    // Whether the XPression UI is shown on connect comes from
                    // Globals.ShowUIOnConnect.
                    m_xpEngine.Engine.ShowGUI(Globals.ShowUIOnConnect);

                    // Verify the XPr API
                    if (!m_bXPrVersionTested)
                    {
                        // Marked as tested before the query runs, so a failing query is not
                        // retried on later opens.
                        m_bXPrVersionTested = true;

                        int nMajor = 0;
                        int nMinor = 0;
                        int nRevision = 0;
                        string strBuild = string.Empty;

                        bool bRet = false;
                        try
                        {
                            // An exception from the query is swallowed and counts as missing
                            // version information.
                            bRet = m_xpEngine.Engine.GetVersionInformation(out nMajor, out nMinor, out nRevision, out strBuild);
                        }
                        catch
                        {
                        }

                        int nExpectedMajor = 5;
                        int nExpectedMinor = 5;
                        int nExpectedRevision = 2700;

                        string strExpected = string.Format("{0}.{1}.{2}", nExpectedMajor, nExpectedMinor, nExpectedRevision);
                        string strVersionMismatchMsg = string.Empty;

                        // Any difference in major, minor or revision produces a warning only; the
                        // connection still goes ahead.
                        if (bRet)
                        {
                            if (nMajor != nExpectedMajor || nMinor != nExpectedMinor || nRevision != nExpectedRevision)
                            {
                                strVersionMismatchMsg = "Expecting XPression " + strExpected + " but found " + nMajor + "." + nMinor + "." + nRevision + " instead.";
                            }
                        }
                        else
                        {
                            strVersionMismatchMsg = "Expecting XPression " + strExpected + " but version information could not be acquired.";
                        }

                        if (!string.IsNullOrEmpty(strVersionMismatchMsg))
                        {
                            ErrorLog.Log(ErrorLogType.Warning, strVersionMismatchMsg);
                            // DefaultDesktopOnly shows the box on the active desktop. The modal
                            // call blocks this Open until the box is dismissed.
                            MessageBox.Show("Warning! " + strVersionMismatchMsg + "\n\nThe application may not work correctly if the XPression API is different.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If the engine was built before the exception, it is kept. m_dctScenes is still
                // null, so the next Open redoes the project setup.
                ErrorLog.Log(ErrorLogType.Error, "Unable to create XpEngine. Reason: " + ex.Message);
                strErrMsg = "Unable to create XpEngine. Reason: " + ex.Message;
                return false;
            }

            m_bClosing = false;

            try
            {
                if (bCreateTempData)
                {
                    // Loading replaces the engine's current project. Adding keeps other projects
                    // open and reuses the file if it is already among them.
                    if (Globals.LoadProject)
                    {
                        m_bAddProject = false;

                        if (!m_xpEngine.Engine.LoadProject(Globals.ProjectFile))
                        {
                            strErrMsg = "Unable to load XPression Project File. Reason: <Unknown>";
                            ErrorLog.Log(ErrorLogType.Error, strErrMsg);
                            return false;
                        }
                    }
                    else
                    {
                        m_bAddProject = true;

                        // Remembered so that the previously active project can be made active
                        // again after this project's scenes are preloaded.
                        xpProject objActiveProject = m_xpEngine.Engine.ActiveProject;

                        if (m_xpEngine.Engine.ProjectCount > 0)
                        {
                            // An existing project with this file name means the file is not added
                            // a second time.
                            xpProject objProject = m_xpEngine.GetProject(Globals.ProjectFile);
                            if (objProject != null)
                            {
                                m_bAddProject = false;
                            }
                        }

                        if (m_bAddProject)
                        {
                            if (!m_xpEngine.Engine.AddProject(Globals.ProjectFile, true))
                            {
                                strErrMsg = "Unable to add XPression Project File. Reason: <Unknown>";
                                ErrorLog.Log(ErrorLogType.Error, strErrMsg);
                                return false;
                            }
                        }
                        // m_xpProject is looked up again whether the file was just added or was
                        // already open.
                        m_xpProject = m_xpEngine.GetProject(Globals.ProjectFile);
                        if (m_xpProject == null)
                        {
                            strErrMsg = "Failed to add XPression file. Reason: Unable to find project in XPression eventhough XPF was added successfully";
                            ErrorLog.Log(ErrorLogType.Error, strErrMsg);
                            return false;
                        }

                        // SceneCount and GetSceneName are read after this project becomes active,
                        // and each scene is fetched once through the engine wrapper under the
                        // action name 'Open'.
                        m_xpEngine.Engine.SetActiveProject(m_xpProject);
                        for (int i = 0; i < m_xpEngine.Engine.SceneCount; i++)
                        {
                            string strSceneName = m_xpEngine.Engine.GetSceneName(i);
                            m_xpEngine.GetScene(strSceneName, "Open");
                        }

                        // The earlier project is made active again only if it had a file name and
                        // differs from the one now active.
                        if (objActiveProject != null && 
                            objActiveProject.FileName != null &&
                            m_xpEngine.Engine.ActiveProject != null && 
                            objActiveProject.FileName != m_xpEngine.Engine.ActiveProject.FileName)
                        {
                            m_xpEngine.Engine.SetActiveProject(objActiveProject);
                        }

                    }

                    // The transitions and the scene cache are created before Init, so the scene
                    // work that follows can use them.
                    m_xpTransFade = m_xpEngine.GetFadeTransition(10);
                    m_xpTransFadeMain = m_xpEngine.GetFadeTransition(3);

                    m_dctScenes = new Dictionary<string, SceneObj>();
                    
                    Init();
                }

                // An ID is added only once, so a reconnecting client keeps a single entry that
                // Close can remove completely.
                if (Globals.LstClientIDs.IndexOf(strClientID) < 0)
                {
                    Globals.LstClientIDs.Add(strClientID);
                }

                return true;
            }
            catch (Exception ex)
            {
                strErrMsg = "Unable to load Xpression Project File. Reason: " + ex.Message;
                ErrorLog.Log(ErrorLogType.Error, strErrMsg);
            }

            return false;
        }

        /// <summary>
        /// Removes the client and returns false for an unknown ID. Graphics are cleared when only
        /// single-client use is allowed or when no clients remain. The sleeps delay the return by
        /// 1.5 s after a clear and by 0.5 s otherwise.
        /// </summary>
        public bool Close(string strClientID)
        {
            try
            {
                int nNdxClient = Globals.LstClientIDs.IndexOf(strClientID);
                if (nNdxClient < 0)
                {
                    return false;
                }

                Globals.LstClientIDs.RemoveAt(nNdxClient);

                if (!Globals.AllowMultiClients || Globals.LstClientIDs.Count < 1)
                {
                    ClearAll();
                    Thread.Sleep(1000);
                }

                Thread.Sleep(500);

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ex.Message);
            }
            return false;
        }

        public bool IsOpened(string strClientID)
        {
            return Globals.LstClientIDs.IndexOf(strClientID) >= 0;
        }

        public bool BugIsOnline
        {
            get { return m_bBugOn; }
        }

        public RallaTixEngine Engine
        {
            get { return m_xpEngine; }
        }

        public bool IsTrialVersion
        {
            get { return Globals.EnableTrialShutdown; }
        }

        public int TrialVersionDuration
        {
            get { return Globals.TrialDuration; }
        }

        public bool LinkBugOnAndBigScore
        {
            get { return m_bLinkBugOnAndBigScore; }
            set { m_bLinkBugOnAndBigScore = value; }
        }

        public int FramebufferScorebar
        {
            get { return Globals.FramebufferScorebar; }
        }

        public int FramebufferOthers
        {
            get { return Globals.FramebufferOthers; }
        }

        public int LayerScorebar
        {
            get { return Globals.LayerScorebar; }
        }

        public int LayerOthers
        {
            get { return Globals.LayerOthers; }
        }

        /// <summary>
        /// Tells whether the engine's active project is still this one, comparing file names
        /// ignoring case. An added project is compared with m_xpProject's file name, and a loaded
        /// one with Globals.ProjectFile. When the engine reports no name, the result is false.
        /// </summary>
        public bool IsProjectActive
        {
            get
            {
                // Check if it still active
                if (m_bAddProject)
                {
                    if (m_xpProject != null && m_xpEngine.Engine.ActiveProject != null)
                    {
                        string strActiveProjectFileName = m_xpEngine.Engine.ActiveProject.FileName;
                        if (strActiveProjectFileName != null && String.Compare(m_xpProject.FileName, strActiveProjectFileName, true) == 0)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (m_xpEngine.Engine.ProjectFileName != null &&
                        string.Compare(m_xpEngine.Engine.ProjectFileName, Globals.ProjectFile, true) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Preloads the score bar and score summary into their fields and prepares the lower-third
        /// scenes. A missing score bar or summary ends the method early, so the later scenes are
        /// not prepared; a missing lower-third scene is simply skipped.
        /// </summary>
        public void Init()
        {
            try
            {
                string strScenePath = string.Empty;
                if (m_sceneBug == null)
                {
                    strScenePath = "SCORE BAR";
                    m_sceneBug = m_xpEngine.GetScene(strScenePath, "Init", Globals.FramebufferScorebar, Globals.LayerScorebar);
                    if (m_sceneBug == null)
                    {
                        return;
                    }
                    m_sceneBug.InitActiveObjectsList();
                    m_sceneBug.InitActiveTrackAnimClips();
                }

                if (m_sceneBigScore == null)
                {
                    strScenePath = "SCORE SUMMARY";
                    m_sceneBigScore = m_xpEngine.GetScene(strScenePath, "Init", Globals.FramebufferOthers, Globals.LayerOthers);
                    if (m_sceneBigScore == null)
                    {
                        return;
                    }
                    m_sceneBigScore.InitActiveObjectsList();
                    m_sceneBigScore.InitActiveTrackAnimClips();
                }

                // The lower-third scenes are not kept in fields; GoalOn, CardOn and the other
                // on/off methods fetch them again from the engine wrapper on each call.
                string[] arrNames = { "Yellow Card", "Red Card", "GoalScorer", "Player Hero", "Substitutions" };
                foreach (string strScene in arrNames)
                {
                    RallaTixScene objMiscScene = m_xpEngine.GetScene(strScene, "Init", Globals.FramebufferOthers, Globals.LayerOthers);
                    if (objMiscScene != null)
                    {
                        objMiscScene.InitActiveObjectsList();
                        objMiscScene.InitActiveTrackAnimClips();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "XPr Init failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Example: with the link off, if the score bar and the other scenes both use framebuffer 1
        /// and layer 0, the result is true. Any difference in framebuffer or layer gives false.
        /// </summary>
        private bool isBugOnLinkedToOthers()
        {
            return m_bLinkBugOnAndBigScore || 
                ((Globals.FramebufferScorebar == Globals.FramebufferOthers) &&
                 (Globals.LayerScorebar == Globals.LayerOthers));
        }

        #region Public functions

        /// <summary>
        /// Shows or updates the score bar. An offline bar is refilled and animated in, or faded in
        /// when bFade is set. An online bar keeps its content and only gets new clock text and
        /// sub-animation changes, which is how Refresh, MsgOn and MsgOff update it. The score
        /// summary is taken off first in every case.
        /// </summary>
        public void BugOn(bool bFade)
        {
            // GetScene
            if (m_sceneBug == null)
            {
                string strScenePath = "SCORE BAR";
                // If the scene cannot be fetched, m_bBugOn stays false and the method returns
                // quietly.
                m_sceneBug = m_xpEngine.GetScene(strScenePath, "Bug On", Globals.FramebufferScorebar, Globals.LayerScorebar);
                if (m_sceneBug == null)
                {
                    return;
                }
                m_sceneBug.InitActiveObjectsList();
                m_sceneBug.InitActiveTrackAnimClips();
            }

            // Check if League/Network changed
            if (!m_sceneBug.IsOnline && m_leagueOrNetworkChanged > m_sceneBug.LastUpdated)
            {
                // Themes are refreshed only while the bar is off air, and only once per league or
                // network change; LastUpdated then moves past the change time.
                updateLeagueNetworkThemes(m_sceneBug);
                m_sceneBug.LastUpdated = System.DateTime.Now;
            }

            // Make sure BIG SCORE is OFF
            if (m_bBigScoreOn)
            {
                // The summary is faded off directly, without BigScoreOff. A failure there is
                // logged as a warning, and the bar still comes on.
                m_bBigScoreOn = false;
                if (m_sceneBigScore != null)
                {
                    try
                    {
                        m_sceneBigScore.SetOffline(m_xpTransFade);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Log(ErrorLogType.Warning, "BugOn - Failed to set 'Score Summary' offline on BugOn. Reason: " + ex.Message);
                    }
                }
            }

            try
            {
                m_bBugOn = true;

                RallaTixAnimController objAnimCtrlExtraTime = m_sceneBug.GetRallaTixAnimController(XPR_EXTRA_TIME);
                RallaTixAnimController objAnimCtrlAddedTime = m_sceneBug.GetRallaTixAnimController(XPR_ADDED_TIME);
                RallaTixAnimController objAnimCtrlTimeExt = m_sceneBug.GetRallaTixAnimController(XPR_TIME_EXT);
                RallaTixAnimController objAnimCtrlMsg = m_sceneBug.GetRallaTixAnimController(XPR_MSG);

                // strTime is the clock shown on the main tag, strTimeExt is the overrun past the
                // end of the current half, and strAddedTime is the label for announced added time.
                string strTime = this.clock;
                string strAddedTime = string.Empty;
                string strTimeExt = string.Empty;

                bool bAdditionalTimeOnly = false;

                bool bExtraTime = extraTime;
                int nAddedTime = addedTime;
                bool bIsOnline = m_sceneBug.IsOnline;

                // The overrun is worked out only while the clock runs or added time is flagged; a
                // stopped clock shows the raw clock text.
                if (!clockStopped || m_bOnAddedTime)
                {
                    int nMinutesHalf = minutesHalf;
                    int nMinutesFullMatch = minutesHalf * 2;

                    // The clock must hold minutes and seconds separated by ':'. Without the colon,
                    // arrClockParts[1] throws and the catch below logs the failure. A part that
                    // does not parse counts as zero.
                    string[] arrClockParts = this.clock.Split(':');
                    int nMin = 0;
                    int nSec = 0;

                    int.TryParse(arrClockParts[0], out nMin);
                    int.TryParse(arrClockParts[1], out nSec);
                    // Extra-time example with minutesHalf 45 and minutesExtraTime 15: the full
                    // match ends at 90, the first extra half at 105 and the second at 120. A clock
                    // from 90 up to 104 is shown unchanged, with no overrun.
                    if (bExtraTime)
                    {
                        int nEtSecondHalfBegin = nMinutesFullMatch + minutesExtraTime;
                        int nEtSecondHalfEnd = nMinutesFullMatch + (minutesExtraTime * 2);
                        // Example: period 2 at '121:30' is shown as '120:00' with overrun '1:30'.
                        // Exactly '120:00' produces no overrun. In period 1, a clock past 120 is
                        // shown unchanged.
                        if (nMin >= nEtSecondHalfEnd)
                        {
                            if (nMin > nEtSecondHalfEnd || nSec > 0)
                            {
                                if (m_period > 1)
                                {
                                    strTime = nEtSecondHalfEnd.ToString() + ":00";
                                    strTimeExt = (nMin - nEtSecondHalfEnd).ToString() + ':' + arrClockParts[1];
                                }
                            }
                            bAdditionalTimeOnly = true;
                        }
                        else if (nMin >= nEtSecondHalfBegin)
                        {
                            // Example: period 1 at '107:05' is shown as '105:00' with overrun
                            // '2:05'.
                            if (nMin > nEtSecondHalfBegin || nSec > 0)
                            {
                                if (m_period == 1)
                                {
                                    strTime = nEtSecondHalfBegin.ToString() + ":00";
                                    strTimeExt = (nMin - nEtSecondHalfBegin).ToString() + ':' + arrClockParts[1];
                                }
                            }
                            bAdditionalTimeOnly = true;
                        }
                        else if (nMin >= nMinutesFullMatch)
                        {
                            bAdditionalTimeOnly = true;
                        }
                        else if (nMin < nMinutesHalf)
                        {
                            // During extra time, a clock below one regular half is read as an
                            // extra-time clock that started from zero. With the numbers above, the
                            // limits become 15 and 30, and the regular checks below apply them;
                            // period 1 at '16:20' shows '15:00' with overrun '1:20'.
                            nMinutesHalf = minutesExtraTime;
                            nMinutesFullMatch = minutesExtraTime * 2;
                        }
                    }

                    // Regular-time example with minutesHalf 45: period 1 at '47:30' shows '45:00'
                    // with overrun '2:30', and period 2 at '92:10' shows '90:00' with overrun
                    // '2:10'. Exactly '45:00' gives no overrun.
                    if (!bAdditionalTimeOnly)
                    {
                        if (m_period == 1 && nMin >= nMinutesHalf)
                        {
                            if (nMin > nMinutesHalf || nSec > 0)
                            {
                                strTime = nMinutesHalf.ToString() + ":00";
                                strTimeExt = (nMin - nMinutesHalf).ToString() + ':' + arrClockParts[1];
                            }
                        }
                        else if (m_period == 2 && nMin >= nMinutesFullMatch)
                        {
                            if ((nMin > nMinutesFullMatch) || (nSec > 0))
                            {
                                strTime = nMinutesFullMatch.ToString() + ":00";
                                strTimeExt = (nMin - nMinutesFullMatch).ToString() + ':' + arrClockParts[1];
                            }
                        }
                    }

                    // The label is Globals.AddedTimeText followed by the added minutes. Example:
                    // text '+', added time 3 and seconds enabled give '+ 3:00'. Added time 0
                    // leaves only the text.
                    if (strTimeExt.Length > 0)
                    {
                        strAddedTime = Globals.AddedTimeText;
                        if (nAddedTime > 0)
                        {
                            if (strAddedTime.Length > 0)
                            {
                                strAddedTime += " ";
                            }
                            strAddedTime += nAddedTime.ToString();
                            if (Globals.AddedTimeShowSeconds)
                            {
                                strAddedTime += ":00";
                            }
                        }
                    }
                    else if (bExtraTime)
                    {
                        // Extra time without an overrun shows the extra-time label in the same tag
                        // instead.
                        strAddedTime = Globals.ExtraTimeText;
                    }
                }

                // Set the tags
                m_sceneBug.SetTagText("^TIME", strTime);
                // The overrun goes to the ^TIME ADDED tag and the label to ^TIME EXT. Empty values
                // leave these tags as they were; the stopped-clock branch below clears them on an
                // online bar.
                if (!string.IsNullOrEmpty(strTimeExt))
                {
                    m_sceneBug.SetTagText(XPR_ADDED_TIME, strTimeExt);
                }

                if (!string.IsNullOrEmpty(strAddedTime))
                {
                    m_sceneBug.SetTagText(XPR_TIME_EXT, strAddedTime);
                }

                if (bExtraTime)
                {
                    m_sceneBug.SetTagText(XPR_EXTRA_TIME, Globals.ExtraTimeText);
                }

                // bIsOnline was captured before any tag changes. Online means the bar is
                // already up and only the sub-animations are updated. Offline means the whole
                // scene is refilled and animated in.
                if (!bIsOnline)
                {
                    // Set the FrameBuffer and Layer if applicable
                    m_sceneBug.SetFrameBufferAndLayer(Globals.FramebufferScorebar, Globals.LayerScorebar);

                    // Fill the tags
                    setTeamNamesAndScores(m_sceneBug);
                    setTeamLogos(m_sceneBug);
                    setSponsorLogo(m_sceneBug, m_strBugSponsor);
                    setPeriodTags(m_sceneBug, string.Empty);

                    // "^TITLE" and "^SHOW TITLE"
                    m_sceneBug.SetTagText("^TITLE", m_strBugTitle);
                    if (!string.IsNullOrEmpty(m_strBugTitle))
                    {
                        m_sceneBug.SetTagVisible("^SHOW TITLE", true);
                    }
                    else
                    {
                        m_sceneBug.SetTagVisible("^SHOW TITLE", false);
                    }

                    // Reset Animation Controllers
                    if (objAnimCtrlExtraTime != null)
                    {
                        // Each sub-animation is rewound, so an offline bar comes on without
                        // overrun, extra-time or message elements. The steps below then move each
                        // element forward as needed.
                        objAnimCtrlExtraTime.Position = 0;
                    }

                    if (objAnimCtrlAddedTime != null)
                    {
                        objAnimCtrlAddedTime.Position = 0;
                    }

                    if (objAnimCtrlTimeExt != null)
                    {
                        objAnimCtrlTimeExt.Position = 0;
                    }

                    if (objAnimCtrlMsg != null)
                    {
                        objAnimCtrlMsg.Position = 0;
                    }

                    // Play the animation
                    if (bFade)
                    {
                        m_sceneBug.SetOnlineFade();
                    }
                    else
                    {
                        m_sceneBug.SetOnlineAnim(true, true);
                    }
                }

                // "^MSG"
                if (objAnimCtrlMsg != null)
                {
                    // Runs on every call: ^MSG plays in when a message is flagged and out
                    // otherwise, which lets MsgOn and MsgOff work through Refresh.
                    objAnimCtrlMsg.Play(m_bBugMsgOn, false);
                }

                // Clock Status
                if ((!clockStopped || m_bOnAddedTime) && (bExtraTime || strTimeExt.Length > 0))
                {
                    // The time elements come in while there is overrun or extra time on a running
                    // clock. An online bar always animates them. An offline bar animates them when
                    // AnimateOn is set, and otherwise jumps them to their last frame.
                    if (objAnimCtrlTimeExt != null)
                    {
                        if (bIsOnline)
                        {
                            objAnimCtrlTimeExt.Play(true, false);
                        }
                        else if (Globals.AnimateOn)
                        {
                            objAnimCtrlTimeExt.Play(true, false);
                        }
                        else
                        {
                            objAnimCtrlTimeExt.Position = objAnimCtrlTimeExt.Duration;
                        }
                    }

                    if (objAnimCtrlExtraTime != null)
                    {
                        if (bExtraTime)
                        {
                            if (bIsOnline)
                            {
                                objAnimCtrlExtraTime.Play(true, false);
                            }
                            else if (Globals.AnimateOn)
                            {
                                objAnimCtrlExtraTime.Play(true, false);
                            }
                            else
                            {
                                objAnimCtrlExtraTime.Position = objAnimCtrlExtraTime.Duration;
                            }
                        }
                        else if (bIsOnline)
                        {
                            // Outside extra time, an online bar takes the extra-time element back
                            // out.
                            objAnimCtrlExtraTime.Play(false, false);
                        }
                    }

                    if (objAnimCtrlAddedTime != null)
                    {
                        if (strTimeExt.Length > 0)
                        {
                            if (bIsOnline)
                            {
                                objAnimCtrlAddedTime.Play(true, false);
                            }
                            else if (Globals.AnimateOn)
                            {
                                objAnimCtrlAddedTime.Play(true, false);
                            }
                            else
                            {
                                objAnimCtrlAddedTime.Position = objAnimCtrlAddedTime.Duration;
                            }
                        }
                        else if (bIsOnline)
                        {
                            objAnimCtrlAddedTime.Play(false, false);
                        }
                    }
                }
                else
                {
                    // Clock stopped, or no overrun or extra time: an online bar animates every
                    // time element out and clears the three tags. An offline bar already had them
                    // rewound above.
                    if (bIsOnline)
                    {
                        if (objAnimCtrlTimeExt != null)
                        {
                            objAnimCtrlTimeExt.Play(false, true);
                        }
                        if (objAnimCtrlExtraTime != null)
                        {
                            objAnimCtrlExtraTime.Play(false, true);
                        }
                        if (objAnimCtrlAddedTime != null)
                        {
                            objAnimCtrlAddedTime.Play(false, true);
                        }

                        m_sceneBug.SetTagText(XPR_ADDED_TIME, strTimeExt);
                        m_sceneBug.SetTagText(XPR_TIME_EXT, strAddedTime);
                        m_sceneBug.SetTagText(XPR_EXTRA_TIME, string.Empty);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "BugOn failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes the score bar off. The flag is cleared first, even if the scene was never on air.
        /// Without fade, each sub-animation plays out when AnimateOff is set, and the method sleeps
        /// for the longest one before the bar's own off animation. With fade, the bar fades and the
        /// elements are rewound for the next BugOn.
        /// </summary>
        public void BugOff(bool bFade)
        {
            if (!m_bBugOn)
            {
                return;
            }

            m_bBugOn = false;

            try
            {
                if (m_sceneBug == null || !m_sceneBug.IsOnline)
                {
                    return;
                }

                if (m_bBugSponsorOn)
                {
                    // The sponsor animates out first. Clearing bugSponsor on the next line only
                    // stores the empty name, because m_bBugOn is already false.
                    BugSponsorOff();
                    bugSponsor = string.Empty;  // Clear the Bug Sponsor file on BugOff
                }

                RallaTixAnimController objAnimCtrlExtraTime = m_sceneBug.GetRallaTixAnimController(XPR_EXTRA_TIME);
                RallaTixAnimController objAnimCtrlAddedTime = m_sceneBug.GetRallaTixAnimController(XPR_ADDED_TIME);
                RallaTixAnimController objAnimCtrlTimeExt = m_sceneBug.GetRallaTixAnimController(XPR_TIME_EXT);
                RallaTixAnimController objAnimCtrlMsg = m_sceneBug.GetRallaTixAnimController(XPR_MSG);

                if (!bFade)
                {
                    // Longest duration, in frames, among the sub-animations whose Play call
                    // returned true. The extra-time one is taken without comparison because it is
                    // checked first.
                    int nLongestDuration = 0;

                    if (objAnimCtrlExtraTime != null)
                    {
                        if (Globals.AnimateOff)
                        {
                            if (objAnimCtrlExtraTime.Play(false, false))
                            {
                                nLongestDuration = objAnimCtrlExtraTime.Duration;
                            }
                        }
                        else
                        {
                            objAnimCtrlExtraTime.Position = 0;
                        }
                    }

                    if (objAnimCtrlAddedTime != null)
                    {
                        if (Globals.AnimateOff)
                        {
                            if (objAnimCtrlAddedTime.Play(false, false) && objAnimCtrlAddedTime.Duration > nLongestDuration)
                            {
                                nLongestDuration = objAnimCtrlAddedTime.Duration;
                            }
                        }
                        else
                        {
                            objAnimCtrlAddedTime.Position = 0;
                        }
                    }

                    if (objAnimCtrlTimeExt != null)
                    {
                        if (Globals.AnimateOff)
                        {
                            if (objAnimCtrlTimeExt.Play(false, false) && objAnimCtrlTimeExt.Duration > nLongestDuration)
                            {
                                nLongestDuration = objAnimCtrlTimeExt.Duration;
                            }
                        }
                        else
                        {
                            objAnimCtrlTimeExt.Position = 0;
                        }
                    }

                    if (objAnimCtrlMsg != null)
                    {
                        if (Globals.AnimateOff)
                        {
                            if (objAnimCtrlMsg.Play(false, false) && objAnimCtrlMsg.Duration > nLongestDuration)
                            {
                                nLongestDuration = objAnimCtrlMsg.Duration;
                            }
                        }
                        else
                        {
                            objAnimCtrlMsg.Position = 0;
                        }
                    }

                    if (nLongestDuration > 0)
                    {
                        // Example: 45 frames wait (int)(45 × 33.333) = 1499 ms, so the elements
                        // finish before the bar's off animation starts.
                        sleepDuration(nLongestDuration);
                    }


                    m_sceneBug.SetOfflineAnim(true);
                }
                else
                {
                    // The elements are rewound after the fade call, leaving them at frame 0 for
                    // the next BugOn.
                    m_sceneBug.SetOfflineFade();

                    if (objAnimCtrlExtraTime != null)
                    {
                        objAnimCtrlExtraTime.Position = 0;
                    }

                    if (objAnimCtrlAddedTime != null)
                    {
                        objAnimCtrlAddedTime.Position = 0;
                    }

                    if (objAnimCtrlTimeExt != null)
                    {
                        objAnimCtrlTimeExt.Position = 0;
                    }

                    if (objAnimCtrlMsg != null)
                    {
                        objAnimCtrlMsg.Position = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "BugOff failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs BugOn again on a bar that is on. For an online bar, BugOn only updates the clock
        /// text and sub-animations, so the fade flag matters only if the scene went off air in the
        /// meantime.
        /// </summary>
        public void Refresh()
        {
            if (!m_bBugOn)
            {
                return;
            }

            BugOn(true);
        }

        /// <summary>
        /// Needs the bar on air. It stores the message flag and text, and Refresh then plays ^MSG
        /// in. If m_bBugOn is false, Refresh does nothing, and only the text and flag change.
        /// </summary>
        public void MsgOn(string strMsg)
        {
            if (m_sceneBug == null || !m_sceneBug.IsOnline)
            {
                return;
            }

            try
            {
                m_bBugMsgOn = true;
                m_sceneBug.SetTagText(XPR_MSG, strMsg);
                Refresh();
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "MsgOn failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the flag so that Refresh plays ^MSG out; the message text stays in its tag.
        /// </summary>
        public void MsgOff()
        {
            if (m_sceneBug == null || !m_sceneBug.IsOnline)
            {
                return;
            }
            try
            {
                m_bBugMsgOn = false;
                Refresh();
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "MsgOff failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// The flag is set even when nothing is shown, so BugOff later calls BugSponsorOff. The
        /// logo is loaded and animated only while the bar is on air and requested on.
        /// </summary>
        public void BugSponsorOn(string strSponsor)
        {
            m_bBugSponsorOn = true;
            if (m_bClosing)
            {
                return;
            }

            try
            {
                if (m_bBugOn && m_sceneBug != null && m_sceneBug.IsOnline)
                {
                    RallaTixAnimController objAnimCtrlSponsor = m_sceneBug.GetRallaTixAnimController(XPR_SPONSOR);

                    // Sponsor
                    setSponsorLogoEx(m_sceneBug, strSponsor, "^LOGO SPONSOR", "^SHOW SPONSOR");

                    // Animate
                    if (objAnimCtrlSponsor != null)
                    {
                        objAnimCtrlSponsor.Play(true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "BugSponsorOn failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Plays the sponsor animation out when the bar is on air. The flag is cleared afterwards
        /// in every case, including after an exception.
        /// </summary>
        public void BugSponsorOff()
        {
            try
            {
                if (m_bBugSponsorOn && m_sceneBug != null && m_sceneBug.IsOnline)
                {
                    RallaTixAnimController objAnimCtrlSponsor = m_sceneBug.GetRallaTixAnimController(XPR_SPONSOR);

                    // Animate
                    if (objAnimCtrlSponsor != null)
                    {
                        objAnimCtrlSponsor.Play(false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "BugSponsorOff failed. Reason: " + ex.Message);
            }
            m_bBugSponsorOn = false;
        }

        /// <summary>
        /// Shows the score summary with strTitle. Its tags are filled only while it is off air, so
        /// calling this again while it is on air changes nothing but the bar handling. The score
        /// bar is removed first when the two are linked.
        /// </summary>
        public void BigScoreOn(string strTitle, bool bFade)
        {
            // GetScene
            if (m_sceneBigScore == null)
            {
                string strScenePath = "SCORE SUMMARY";
                m_sceneBigScore = m_xpEngine.GetScene(strScenePath, "BigScoreOn", Globals.FramebufferOthers, Globals.LayerOthers);
                if (m_sceneBigScore == null)
                {
                    return;
                }
                m_sceneBigScore.InitActiveObjectsList();
                m_sceneBigScore.InitActiveTrackAnimClips();
            }

            // Check if League/Network changed
            if (!m_sceneBigScore.IsOnline && m_leagueOrNetworkChanged > m_sceneBigScore.LastUpdated)
            {
                updateLeagueNetworkThemes(m_sceneBigScore);
                m_sceneBigScore.LastUpdated = System.DateTime.Now;
            }

            // Make sure BUG is OFF if it is linked
            if (m_bBugOn && isBugOnLinkedToOthers())
            {
                // The bar is faded off directly rather than through BugOff, so the sponsor and
                // message flags keep their values.
                m_bBugOn = false;
                if (m_sceneBug != null)
                {
                    try
                    {
                        m_sceneBug.SetOffline(m_xpTransFade);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Log(ErrorLogType.Warning, "BigScoreOn - Failed to set 'Score Bar' offline on BigScoreOn. Reason: " + ex.Message);
                    }
                }
            }

            try
            {
                m_bBigScoreOn = true;
                if (!m_sceneBigScore.IsOnline)
                {
                    // Set the FrameBuffer and Layer if applicable
                    m_sceneBigScore.SetFrameBufferAndLayer(Globals.FramebufferOthers, Globals.LayerOthers);

                    // Fill the tags
                    m_sceneBigScore.SetTagText("^TITLE", strTitle);
                    m_sceneBigScore.SetTagVisible("^SHOW TITLE", !string.IsNullOrEmpty(strTitle));
                    m_sceneBigScore.SetTagText("^LOCATION", m_strLocation);
                    setTeamNamesAndScores(m_sceneBigScore);
                    setTeamLogos(m_sceneBigScore);
                    setSponsorLogo(m_sceneBigScore, m_strBigScoreSponsor);
                    // Unlike the score bar, the summary receives m_periodDesc, so a custom period
                    // text appears here.
                    setPeriodTags(m_sceneBigScore, m_periodDesc);
                    // The raw clock text is shown, without BugOn's overrun split.
                    m_sceneBigScore.SetTagText("^TIME", m_clock);

                    // Play animation
                    if (bFade)
                    {
                        m_sceneBigScore.SetOnlineFade();
                    }
                    else
                    {
                        m_sceneBigScore.SetOnlineAnim(true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "BigScoreOn failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Acts only when the summary was requested on. The flag is cleared even if the scene is
        /// already off air.
        /// </summary>
        public void BigScoreOff(bool bFade)
        {
            if (!m_bBigScoreOn)
            {
                return;
            }

            m_bBigScoreOn = false;

            if (m_sceneBigScore != null && m_sceneBigScore.IsOnline)
            {
                if (bFade)
                {
                    m_sceneBigScore.SetOfflineFade();
                }
                else
                {
                    m_sceneBigScore.SetOfflineAnim(true);
                }
            }
        }

        /// <summary>
        /// The player tags are written before the online check, so calling this again while the
        /// scene is on air swaps the text in place without replaying the in animation.
        /// </summary>
        public void GoalOn(string strTeamCode, string strNum, string strPlayer, string strInfo, bool bFade)
        {
            RallaTixScene objScene = m_xpEngine.GetScene("GoalScorer", "GoalOn");
            if (objScene == null)
            {
                return;
            }

            try
            {
                Dictionary<string, string> dctPlayer = new Dictionary<string, string>();
                dctPlayer.Add("TeamCode", strTeamCode);
                dctPlayer.Add("Name", strPlayer);
                dctPlayer.Add("Num", strNum);
                dctPlayer.Add("Info1", strInfo);
                setPlayerTags(objScene, dctPlayer);


                if (!objScene.IsOnline)
                {
                    // Set the FrameBuffer and Layer if applicable
                    objScene.SetFrameBufferAndLayer(Globals.FramebufferOthers, Globals.LayerOthers);

                    // Play animation
                    if (bFade)
                    {
                        objScene.SetOnlineFade();
                    }
                    else
                    {
                        objScene.SetOnlineAnim(true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "GoalOn failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// No on-air check is made here; the off call goes straight to the scene.
        /// </summary>
        public void GoalOff(bool bFade)
        {
            RallaTixScene objScene = m_xpEngine.GetScene("GoalScorer", "GoalOff");
            if (objScene == null)
            {
                return;
            }

            try
            {
                // Play animation
                if (bFade)
                {
                    objScene.SetOfflineFade();
                }
                else
                {
                    objScene.SetOfflineAnim(true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "GoalOff failed. Reason: " + ex.Message);
            }


        }

        /// <summary>
        /// Follows the same steps as GoalOn, using the 'Player Hero' scene.
        /// </summary>
        public void HeroOn(string strTeamCode, string strNum, string strPlayer, string strInfo, bool bFade)
        {
            RallaTixScene objScene = m_xpEngine.GetScene("Player Hero", "HeroOn");
            if (objScene == null)
            {
                return;
            }

            try
            {
                Dictionary<string, string> dctPlayer = new Dictionary<string, string>();
                dctPlayer.Add("TeamCode", strTeamCode);
                dctPlayer.Add("Name", strPlayer);
                dctPlayer.Add("Num", strNum);
                dctPlayer.Add("Info1", strInfo);
                setPlayerTags(objScene, dctPlayer);


                if (!objScene.IsOnline)
                {
                    // Set the FrameBuffer and Layer if applicable
                    objScene.SetFrameBufferAndLayer(Globals.FramebufferOthers, Globals.LayerOthers);

                    // Play animation
                    if (bFade)
                    {
                        objScene.SetOnlineFade();
                    }
                    else
                    {
                        objScene.SetOnlineAnim(true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "HeroOn failed. Reason: " + ex.Message);
            }
        }

        public void HeroOff(bool bFade)
        {
            RallaTixScene objScene = m_xpEngine.GetScene("Player Hero", "HeroOff");
            if (objScene == null)
            {
                return;
            }

            try
            {
                // Play animation
                if (bFade)
                {
                    objScene.SetOfflineFade();
                }
                else
                {
                    objScene.SetOfflineAnim(true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "HeroOff failed. Reason: " + ex.Message);
            }


        }

        /// <summary>
        /// strCard picks the scene, 'Red' or 'Yellow' matched ignoring case; any other value
        /// returns without showing anything. The scene name is recorded for CardOff only after the
        /// steps above it succeed.
        /// </summary>
        public void CardOn(string strTeamCode, string strNum, string strPlayer, string strInfo, string strCard, bool bFade)
        {
            string strSceneName = string.Empty;
            if (strCard.Equals("Red", StringComparison.OrdinalIgnoreCase))
            {
                strSceneName = "Red Card";
            }
            else if (strCard.Equals("Yellow", StringComparison.OrdinalIgnoreCase))
            {
                strSceneName = "Yellow Card";
            }
            else
            {
                return;
            }

            RallaTixScene objScene = m_xpEngine.GetScene(strSceneName, "CardOn");
            if (objScene == null)
            {
                return;
            }

            try
            {
                Dictionary<string, string> dctPlayer = new Dictionary<string, string>();
                dctPlayer.Add("TeamCode", strTeamCode);
                dctPlayer.Add("Name", strPlayer);
                dctPlayer.Add("Num", strNum);
                dctPlayer.Add("Info1", strInfo);
                setPlayerTags(objScene, dctPlayer);


                if (!objScene.IsOnline)
                {
                    // Set the FrameBuffer and Layer if applicable
                    objScene.SetFrameBufferAndLayer(Globals.FramebufferOthers, Globals.LayerOthers);

                    // Play animation
                    if (bFade)
                    {
                        objScene.SetOnlineFade();
                    }
                    else
                    {
                        objScene.SetOnlineAnim(true, false);
                    }
                }

                // Register latest card scene played
                m_strLastCardSceneOn = strSceneName;
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "CardOn failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes off the card scene shown last, and does nothing when none is recorded. The record
        /// is cleared only if the off call did not throw.
        /// </summary>
        public void CardOff(bool bFade)
        {
            if (string.IsNullOrEmpty(m_strLastCardSceneOn))
            {
                return;
            }

            RallaTixScene objScene = m_xpEngine.GetScene(m_strLastCardSceneOn, "CardOff");
            if (objScene == null)
            {
                return;
            }

            try
            {
                // Play animation
                if (bFade)
                {
                    objScene.SetOfflineFade();
                }
                else
                {
                    objScene.SetOfflineAnim(true);
                }

                m_strLastCardSceneOn = string.Empty;
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "CardOff failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// The incoming player fills index 1, which also writes the unnumbered tags; the outgoing
        /// player fills only the ' 2' tags. ^FLIP is rewound so that SubsFlip starts from its first
        /// state.
        /// </summary>
        public void SubsOn(string strTeamCode, string strNumIn, string strPlayerIn, string strNumOut, string strPlayerOut, bool bFade)
        {
            RallaTixScene objScene = m_xpEngine.GetScene("Substitutions", "SubsOn");
            if (objScene == null)
            {
                return;
            }

            try
            {
                Dictionary<string, string> dctPlayer1 = new Dictionary<string, string>();
                dctPlayer1.Add("TeamCode", strTeamCode);
                dctPlayer1.Add("Name", strPlayerIn);
                dctPlayer1.Add("Num", strNumIn);
                setPlayerTags(objScene, dctPlayer1);

                Dictionary<string, string> dctPlayer2 = new Dictionary<string, string>();
                dctPlayer2.Add("TeamCode", strTeamCode);
                dctPlayer2.Add("Name", strPlayerOut);
                dctPlayer2.Add("Num", strNumOut);
                setPlayerTags(objScene, dctPlayer2, 2);

                // "^FLIP"
                RallaTixAnimController objAnimController = objScene.GetRallaTixAnimController("^FLIP");
                if (objAnimController != null)
                {
                    objAnimController.Position = 0;
                }

                if (!objScene.IsOnline)
                {
                    // Set the FrameBuffer and Layer if applicable
                    objScene.SetFrameBufferAndLayer(Globals.FramebufferOthers, Globals.LayerOthers);

                    // Play animation
                    if (bFade)
                    {
                        objScene.SetOnlineFade();
                    }
                    else
                    {
                        objScene.SetOnlineAnim(true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "SubsOn failed. Reason: " + ex.Message);
            }
        }

        public void SubsFlip()
        {
            RallaTixScene objScene = m_xpEngine.GetScene("Substitutions", "SubsFlip");
            if (objScene == null)
            {
                return;
            }

            try
            {
                if (objScene.IsOnline)
                {
                    xpSceneDirectorClip objSceneClip = null;
                    RallaTixAnimController objAnimController = null;

                    // Prefer the Track Animation over objAnimController
                    if (objScene.UseLocalXpObjects)
                    {
                        objSceneClip = objScene.GetTrackAnimClip("@FLIP");
                    }
                    else
                    {
                        objSceneClip = RallaTixTrackEvent.GetClip(objScene, SceneDirectorClipType.Animation, "@FLIP");
                    }

                    if (objSceneClip != null)
                    {
                        int nStart = objSceneClip.Position;
                        int nEnd = nStart + objSceneClip.Duration;
                        objScene.Play(nStart, nEnd, false);
                    }
                    else
                    {
                        objAnimController = objScene.GetRallaTixAnimController("^FLIP");
                        if (objAnimController != null)
                        {
                            objAnimController.Play(true, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "SubsFlip failed. Reason: " + ex.Message);
            }
        }

        public void SubsOff(bool bFade)
        {
            RallaTixScene objScene = m_xpEngine.GetScene("Substitutions", "SubsOff");
            if (objScene == null)
            {
                return;
            }

            try
            {
                // Play animation
                if (bFade)
                {
                    objScene.SetOfflineFade();
                }
                else
                {
                    objScene.SetOfflineAnim(true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "SubsOff failed. Reason: " + ex.Message);
            }
        }
        #endregion


        #region Old functions

        /// <summary>
        /// Every member in this region has an empty body, so these calls return without touching
        /// any scene.
        /// </summary>
        public void LineupOn(string strTitle, string strTeam, string strCoach, string strFormation, ArrayList alsPlayers, bool bWait)
        {
        }

        public void LineupOff()
        {
        }

        public void Name1On(string strName, bool bWait)
        {
        }

        public void Names2On(string strName1, string strName2, bool bWait)
        {
        }

        public void Names1Plus1On(string strTitle, string strLogo, string strName1, string strInfo1, string strName2, string strInfo2, bool bWait)
        {
        }

        public void NamesOff()
        {
        }

        public void CreditsOn(string strTitle, string strCredit1, string strCredit2, string strCredit3, bool bWait)
        {
        }

        public void CreditsOff()
        {
        }

        public void LocatorOn(string strLocation, string strTitle, string strLogo, bool bWait)
        {
        }

        public void LocatorOff()
        {
        }

        public void OfficialsOn(string strTitle, ArrayList alsOfficials, bool bWait)
        {
        }

        public void OfficialsOff()
        {
        }

        public void ComingUpOn(string strTitle, string strEvent, string strLogo, bool bUseTextInfo, string strTextInfo, string strVisitorLogo, string strHomeLogo, bool bWait)
        {
        }

        public void ComingUpOff()
        {
        }

        public void FullPageListOn(string strTitle, string strLogo, ArrayList alsFullPageList, bool bWait)
        {
        }

        public void FullPageListOff()
        {
        }

        public void GenSlateOn(string strBackLogo, ArrayList alsLines, bool bWait)
        {
        }

        public void GenSlateOff()
        {
        }

        public void SlateOn(ArrayList alsSlateInfo)
        {
        }

        public void SlateOff()
        {
        }

        public void StandingsOn(string strTitle, string strLogo, ArrayList alsStandings, ArrayList alsTeamInfo, bool bWait)
        {
        }

        public void StandingsOff()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Resets every on-air flag, then fades out every scene cached in m_dctScenes and by the
        /// engine wrapper, and forgets those in m_dctScenes. Before Open creates the dictionary,
        /// the outer catch logs the failure, but the flags are already cleared.
        /// </summary>
        public void ClearAll()
        {
            m_bBugOn = false;
            m_bBigScoreOn = false;
            m_bBugMsgOn = false;
            m_bBugSponsorOn = false;
            m_strLastCardSceneOn = string.Empty;

            try
            {
                foreach (KeyValuePair<string, SceneObj> kvpScene in m_dctScenes)
                {
                    SceneObj objSceneHolder = kvpScene.Value;
                    string strSceneName = kvpScene.Key;

                    try
                    {
                        // A failure on one scene is logged, and the loop goes on with the rest.
                        if (objSceneHolder.Scene.IsOnline)
                        {
                            objSceneHolder.Scene.SetOffline(m_xpTransFade);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Log(ErrorLogType.Error, "ClearAll scenes - unable to clear Scene '" + strSceneName + "'. Reason: " + ex.Message);
                    }
                }

                // The scenes cached by the engine wrapper (the score bar and lower thirds) go
                // off air too; ClearAllScenes logs a failure on one and goes on with the next.
                m_xpEngine.ClearAllScenes(true);

                m_dctScenes.Clear();
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "ClearAll scenes failed. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Fades out the goal, card and substitution scenes; the hero scene is left as it is.
        /// </summary>
        public void HideLower3rd()
        {
            GoalOff(true);
            CardOff(true);
            SubsOff(true);
        }

        public string vteam
        {
            get { return m_vteam; }
            set { m_vteam = value; }
        }

        public string vteamFull
        {
            get { return m_vteamFull; }
            set { m_vteamFull = value; }
        }

        public string vteamCity
        {
            get { return m_vteamCity; }
            set { m_vteamCity = value; }
        }

        public string vteamName
        {
            get { return m_vteamName; }
            set { m_vteamName = value; }
        }

        public string vteamNickname
        {
            get { return m_vteamNickname; }
            set { m_vteamNickname = value; }
        }

        public string hteam
        {
            get { return m_hteam; }
            set { m_hteam = value; }
        }

        public string hteamFull
        {
            get { return m_hteamFull; }
            set { m_hteamFull = value; }
        }

        public string hteamCity
        {
            get { return m_hteamCity; }
            set { m_hteamCity = value; }
        }

        public string hteamName
        {
            get { return m_hteamName; }
            set { m_hteamName = value; }
        }

        public string hteamNickname
        {
            get { return m_hteamNickname; }
            set { m_hteamNickname = value; }
        }

        /// <summary>
        /// The value is stored first, so BugOn and BigScoreOn use it later even when no scene is
        /// updated now.
        /// </summary>
        public int vscore
        {
            get { return m_vscore; }
            set
            {
                m_vscore = value;
                if (m_bClosing)
                {
                    return;
                }

                try
                {
                    string strScore = m_vscore.ToString();
                    if (m_sceneBug != null)
                    {
                        RallaTixAnimController objAnimCtrlUpdate = m_sceneBug.GetRallaTixAnimController("^UPDATE SCORE TEAM 1");
                        // On air, the main tag changes directly; B gets the score before the
                        // forced update animation, and A is set after it, so both tags hold the
                        // new score. Off air, A and B are both set so that the next update starts
                        // from the current score.
                        if (m_bBugOn && m_sceneBug.IsOnline)
                        {
                            m_sceneBug.SetTagText("^SCORE TEAM 1", strScore);
                            if (objAnimCtrlUpdate != null)
                            {
                                m_sceneBug.SetTagText("^SCORE TEAM 1 B", strScore);
                                objAnimCtrlUpdate.PlayForced(true, true);
                                m_sceneBug.SetTagText("^SCORE TEAM 1 A", strScore);
                            }
                        }
                        else if (objAnimCtrlUpdate != null)
                        {
                            m_sceneBug.SetTagText("^SCORE TEAM 1 A", strScore);
                            m_sceneBug.SetTagText("^SCORE TEAM 1 B", strScore);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log(ErrorLogType.Error, "Setting VScore - Unable to show the update. Reason: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as vscore, on the team 2 tags.
        /// </summary>
        public int hscore
        {
            get { return m_hscore; }
            set
            {
                m_hscore = value;
                if (m_bClosing)
                {
                    return;
                }

                try
                {
                    string strScore = m_hscore.ToString();
                    if (m_sceneBug != null)
                    {
                        RallaTixAnimController objAnimCtrlUpdate = m_sceneBug.GetRallaTixAnimController("^UPDATE SCORE TEAM 2");
                        if (m_bBugOn && m_sceneBug.IsOnline)
                        {
                            m_sceneBug.SetTagText("^SCORE TEAM 2", strScore);
                            if (objAnimCtrlUpdate != null)
                            {
                                m_sceneBug.SetTagText("^SCORE TEAM 2 B", strScore);
                                objAnimCtrlUpdate.PlayForced(true, true);
                                m_sceneBug.SetTagText("^SCORE TEAM 2 A", strScore);
                            }
                        }
                        else if (objAnimCtrlUpdate != null)
                        {
                            m_sceneBug.SetTagText("^SCORE TEAM 2 A", strScore);
                            m_sceneBug.SetTagText("^SCORE TEAM 2 B", strScore);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log(ErrorLogType.Error, "Setting HScore - Unable to show the update. Reason: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Only stored; the bar shows a new clock on the next BugOn or Refresh.
        /// </summary>
        public string clock
        {
            get { return m_clock; }
            set { m_clock = value; }
        }

        public int period
        {
            get { return m_period; }
            set
            {
                m_period = value;
                if (m_bClosing)
                {
                    return;
                }

                try
                {
                    // m_bBugOn and m_bBigScoreOn are set only after their scenes exist, so these
                    // IsOnline reads do not meet a null field while the flags are true.
                    if (m_bBugOn && m_sceneBug.IsOnline)
                    {
                        // The score bar always gets the computed period text, while the summary
                        // gets m_periodDesc.
                        setPeriodTags(m_sceneBug, string.Empty);
                    }

                    if (m_bBigScoreOn && m_sceneBigScore.IsOnline)
                    {
                        setPeriodTags(m_sceneBigScore, m_periodDesc);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log(ErrorLogType.Error, "Setting period - Unable to show the update. Reason: " + ex.Message);
                }
            }
        }

        public bool firstHalf
        {
            get { return m_firstHalf; }
            set { m_firstHalf = value; }
        }

        public bool clockStopped
        {
            get { return m_clockStopped; }
            set { m_clockStopped = value; }
        }

        public bool extraTime
        {
            get { return m_extraTime; }
            set { m_extraTime = value; }
        }

        public int minutesExtraTime
        {
            get { return m_minutesExtraTime; }
            set { m_minutesExtraTime = value; }
        }

        public int minutesHalf
        {
            get { return m_minutesHalf; }
            set { m_minutesHalf = value; }
        }

        public bool onAddedTime
        {
            get { return m_bOnAddedTime; }
            set { m_bOnAddedTime = value; }
        }

        public int addedTime
        {
            get { return m_addedTime; }
            set { m_addedTime = value; }
        }

        /// <summary>
        /// Only stored; setPeriodTags reads it the next time the summary is filled or the period
        /// changes while the summary is on.
        /// </summary>
        public string periodDesc
        {
            get { return m_periodDesc; }
            set { m_periodDesc = value; }
        }

        /// <summary>
        /// Updates ^TITLE and its visibility only while the bar is on air; otherwise the next BugOn
        /// on an offline bar writes it.
        /// </summary>
        public string bugTitle
        {
            get { return m_strBugTitle; }
            set
            {
                m_strBugTitle = value;
                if (m_bClosing)
                {
                    return;
                }

                try
                {
                    if (m_bBugOn && m_sceneBug.IsOnline)
                    {
                        m_sceneBug.SetTagText("^TITLE", m_strBugTitle);
                        if (!string.IsNullOrEmpty(m_strBugTitle))
                        {
                            m_sceneBug.SetTagVisible("^SHOW TITLE", true);
                        }
                        else
                        {
                            m_sceneBug.SetTagVisible("^SHOW TITLE", false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log(ErrorLogType.Error, "Setting EventTitle - Unable to show the update. Reason: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Stored for the next BugOn. An on-air bar gets the logo at once through setSponsorLogo,
        /// which also switches the network variants.
        /// </summary>
        public string bugSponsor
        {
            get { return m_strBugSponsor; }
            set
            {
                m_strBugSponsor = value;
                if (m_bClosing)
                {
                    return;
                }

                try
                {
                    if (m_bBugOn && m_sceneBug.IsOnline)
                    {
                        setSponsorLogo(m_sceneBug, m_strBugSponsor);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log(ErrorLogType.Error, "Setting BugSponsor - Unable to show the update. Reason: " + ex.Message);
                }
            }
        }

        public string bigScoreSponsor
        {
            get { return m_strBigScoreSponsor; }
            set
            {
                m_strBigScoreSponsor = value;
                if (m_bClosing)
                {
                    return;
                }

                try
                {
                    // An empty name leaves the logo tags as they are and plays the sponsor
                    // animation out. A non-empty name loads the logo and plays the animation in;
                    // Play follows bSponsorAvailable, not whether the file was found.
                    if (m_bBigScoreOn && m_sceneBigScore.IsOnline)
                    {
                        bool bSponsorAvailable = !string.IsNullOrEmpty(m_strBigScoreSponsor);
                        RallaTixAnimController objAnimCtrlSponsor = m_sceneBigScore.GetRallaTixAnimController(XPR_SPONSOR);

                        if (bSponsorAvailable)
                        {
                            setSponsorLogoEx(m_sceneBigScore, m_strBigScoreSponsor, "^LOGO SPONSOR", "^SHOW SPONSOR");
                        }

                        if (objAnimCtrlSponsor != null)
                        {
                            objAnimCtrlSponsor.Play(bSponsorAvailable, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log(ErrorLogType.Error, "Setting BigScoreSponsor - Unable to show the update. Reason: " + ex.Message);
                }
            }
        }

        public string location
        {
            get { return m_strLocation; }
            set { m_strLocation = value; }
        }

        /// <summary>
        /// A name equal to the current one, ignoring case, does nothing. Names with invalid
        /// file-name characters, '.' or '..' are rejected and logged, keeping the current league.
        /// An empty or null name passes the check.
        /// </summary>
        public string league
        {
            get { return m_league; }
            set
            {
                if (string.Compare(m_league, value, true) == 0)
                {
                    return;
                }

                if (!isLeagueFolderName(value))
                {
                    ErrorLog.Log(ErrorLogType.Error, "Invalid league name '" + value + "'. It must be a single folder name inside the leagues folder.");
                    return;
                }

                // Example: LeaguesFolder '<root>\' and league 'ABC' give '<root>\ABC\'. The new
                // change time makes each scene reload its themes before it next comes on air.
                m_league = value;
                m_leagueOrNetworkChanged = DateTime.Now;
                m_leaguePath = Globals.LeaguesFolder + m_league + "\\";

                if (!Directory.Exists(m_leaguePath))
                {
                    try
                    {
                        if (!Directory.Exists(Globals.LeaguesFolder))
                        {
                            Directory.CreateDirectory(Globals.LeaguesFolder);
                        }

                        ErrorLog.Log("Creating folder for League '" + m_league + "'");
                        Directory.CreateDirectory(m_leaguePath);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Log(ErrorLogType.Error, "Unable to create folder for the league '" + m_league + "'. Reason: " + ex.Message);
                    }
                }

                // The network folder is also set here, under the new league's Logos folder, even
                // when no network name is set. Missing folders are created, and failures are only
                // logged.
                string strLogosPath = m_leaguePath + "\\Logos\\";
                m_networkPath = strLogosPath + "Network\\";
                if (!Directory.Exists(m_networkPath))
                {
                    try
                    {
                        if (!Directory.Exists(strLogosPath))
                        {
                            Directory.CreateDirectory(strLogosPath);
                        }

                        ErrorLog.Log("Creating folder for Network '" + m_network + "'");
                        Directory.CreateDirectory(m_networkPath);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Log(ErrorLogType.Error, "Unable to create folder for the Network '" + m_network + "'. Reason: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// A name whose logo file is not found is logged.
        /// </summary>
        public string leagueLogo
        {
            get { return m_strLeagueLogoFile; }
            set
            {
                m_strLeagueLogoFile = value;
                if (m_strLeagueLogoFile.Length > 0)
                {
                    string strPath = findTeamLogoPath(m_strLeagueLogoFile);
                    if (strPath.Length < 1)
                    {
                        ErrorLog.Log(ErrorLogType.Error, "Unable to locate the logo file '" + m_strLeagueLogoFile + "' for '" + m_league + "'.");
                    }
                }
            }
        }

        /// <summary>
        /// The network path is built from the league current at this moment; a later league change
        /// sets it again under the new league.
        /// </summary>
        public string network
        {
            get { return m_network; }
            set
            {
                if (string.Compare(m_network, value, true) == 0)
                {
                    return;
                }

                m_network = value;
                m_leagueOrNetworkChanged = DateTime.Now;

                // With an empty path, updateLeagueNetworkThemes skips the network logo and video
                // tags.
                if (string.IsNullOrEmpty(m_network))
                {
                    m_networkPath = string.Empty;
                    return;
                }

                m_networkPath = Globals.LeaguesFolder + m_league + "\\Logos\\Network\\";
                if (!Directory.Exists(m_networkPath))
                {
                    try
                    {
                        if (!Directory.Exists(m_networkPath))
                        {
                            ErrorLog.Log("Creating folder for Network '" + m_network + "'");
                            Directory.CreateDirectory(m_networkPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Log(ErrorLogType.Error, "Unable to create folder for the Network '" + m_network + "'. Reason: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Both settings live in Globals, so a change here also affects every other reader of
        /// Globals.AnimateOn and Globals.AnimateOff.
        /// </summary>
        public bool animateOn
        {
            get { return Globals.AnimateOn; }
            set { Globals.AnimateOn = value; }
        }

        public bool animateOff
        {
            get { return Globals.AnimateOff; }
            set { Globals.AnimateOff = value; }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Empty or null counts as valid. Path.GetInvalidFileNameChars includes the directory
        /// separators, so an accepted name stays a single folder; '.' and '..' are refused even
        /// with surrounding spaces.
        /// </summary>
        private static bool isLeagueFolderName(string strName)
        {
            if (string.IsNullOrEmpty(strName))
            {
                return true;
            }

            return strName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && strName.Trim() != "." && strName.Trim() != "..";
        }

        /// <summary>
        /// Each element must be an ArrayList of exactly two strings, and other elements are
        /// skipped. A repeated key makes Dictionary.Add throw, and a non-string item makes the cast
        /// throw.
        /// </summary>
        private Dictionary<string, string> arrayListToDictionary(ArrayList alsData)
        {
            Dictionary<string, string> dct = new Dictionary<string, string>();
            for (int i = 0; i < alsData.Count; i++)
            {
                ArrayList alsPair = alsData[i] as ArrayList;
                if (alsPair != null)
                {
                    if (alsPair.Count == 2)
                    {
                        dct.Add((string)alsPair[0], (string)alsPair[1]);
                    }
                }
            }
            return dct;
        }

        /// <summary>
        /// Example: 30 frames sleep (int)(30 × 33.333) = 999 ms; a zero or negative frame count
        /// does not sleep.
        /// </summary>
        private void sleepDuration(int nFrames)
        {
            int nMS = (int)(nFrames * 33.333);
            if (nMS > 0)
            {
                Thread.Sleep(nMS);
            }
        }

        /// <summary>
        /// Points the league logo and video tags at Logos\&lt;league&gt;\ under the league folder,
        /// and the network tags at m_networkPath when one is set. If any call throws, it logs and
        /// returns false.
        /// </summary>
        private bool updateLeagueNetworkThemes(RallaTixScene objScene)
        {
            try
            {
                // Logo folders
                string strLeagueLogosPath = m_leaguePath + "Logos\\" + m_league + '\\';
                objScene.SetTagLogo("^LOGO LEAGUE", strLeagueLogosPath);
                objScene.SetTagVideo("^VIDEO LEAGUE", strLeagueLogosPath);

                if (!string.IsNullOrEmpty(m_networkPath))
                {
                    objScene.SetTagLogo("^LOGO NETWORK", m_networkPath);
                    objScene.SetTagVideo("^VIDEO NETWORK", m_networkPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, "updateLeagueNetworkThemes failed scene '" + objScene.Scene.Name + "'. Reason: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Example: '^SUBTITLE' gets the text, and '^SHOW SUBTITLE' is shown only when the text is
        /// non-empty. strBaseTag must start with a single caret, which Substring(1) drops.
        /// </summary>
        private void setTitle(RallaTixScene objScene, string strBaseTag, string strTitle)
        {
            // Text
            objScene.SetTagText(strBaseTag, strTitle);

            // Visibility
            string strVisibleTag = "^SHOW " + strBaseTag.Substring(1);
            objScene.SetTagVisible(strVisibleTag, !string.IsNullOrEmpty(strTitle));
        }

        private void setTitle(RallaTixScene objScene, string strTitle)
        {
            setTitle(objScene, "^TITLE", strTitle);
        }

        private void setSubTitle(RallaTixScene objScene, string strSubTitle)
        {
            setTitle(objScene, "^SUBTITLE", strSubTitle);
        }

        private void setQualifier(RallaTixScene objScene, string strQualifier)
        {
            setTitle(objScene, "^QUALIFIER", strQualifier);
        }

        private void setTeamNamesAndScores(RallaTixScene objScene)
        {
            // Team Names
            setTeamNames(objScene);

            // Scores
            setTeamScores(objScene);
        }

        /// <summary>
        /// The full name must equal one team's full name exactly, case included, and the visitor is
        /// checked first. No match gives an empty code, which hides ^LOGO TEAM.
        /// </summary>
        private void setTeamLogoFromTeamFullName(RallaTixScene blScene, string strTeamFull)
        {
            string strTeamCode = string.Empty;
            if (strTeamFull.Equals(m_vteamFull))
            {
                strTeamCode = m_vteam;
            }
            else if (strTeamFull.Equals(m_hteamFull))
            {
                strTeamCode = m_hteam;
            }

            setTeamLogo(blScene, strTeamCode);
        }

        /// <summary>
        /// The logo folder is Logos\&lt;code&gt;\ under the league path. The tag is shown without
        /// checking whether SetTagLogo succeeded.
        /// </summary>
        private void setTeamLogo(RallaTixScene objScene, string strTeamCode)
        {
            if (string.IsNullOrEmpty(strTeamCode))
            {
                objScene.SetTagVisible("^LOGO TEAM", false);
                return;
            }

            // Determine the logo path
            string strLogosPath = m_leaguePath + "Logos\\" + strTeamCode + '\\';

            // Set the logo
            objScene.SetTagLogo("^LOGO TEAM", strLogosPath);
            objScene.SetTagVisible("^LOGO TEAM", true);
        }

        private void setTeamLogos(RallaTixScene objScene, string strVisitorCode, string strHomeCode)
        {
            setTeamLogos(objScene, strVisitorCode, strHomeCode, string.Empty, string.Empty);
        }

        private void setTeamLogos(RallaTixScene objScene, string strVisitorCode, string strHomeCode, string strTagPrefix)
        {
            setTeamLogos(objScene, strVisitorCode, strHomeCode, strTagPrefix, string.Empty);
        }

        /// <summary>
        /// Example: prefix 'BIG' and suffix 'A' build '^BIG LOGO TEAM 1 A'. Each of the four tags
        /// is touched only if the scene has an object by that name, and is shown only when
        /// SetTagLogo reports success. The video tags get the same logo folders.
        /// </summary>
        private void setTeamLogos(RallaTixScene objScene, string strVisitorCode, string strHomeCode, string strTagPrefix, string strTagSuffix)
        {
            // Determine paths
            string strVisitorLogoPath = m_leaguePath + "Logos\\" + strVisitorCode + '\\';
            string strHomeLogoPath = m_leaguePath + "Logos\\" + strHomeCode + '\\';

            if (!string.IsNullOrEmpty(strTagPrefix) && !strTagPrefix.EndsWith(" "))
            {
                strTagPrefix += ' ';
            }

            if (!string.IsNullOrEmpty(strTagSuffix) && !strTagSuffix.StartsWith(" "))
            {
                strTagSuffix = ' ' + strTagSuffix;
            }

            // Set the logos
            bool bVisible = false;

            string strTag = "^" + strTagPrefix + "LOGO TEAM 1" + strTagSuffix;
            if (objScene.Scene.ObjectExistsByName(strTag))
            {
                bVisible = objScene.SetTagLogo(strTag, strVisitorLogoPath);
                objScene.SetTagVisible(strTag, bVisible);
            }

            strTag = "^" + strTagPrefix + "LOGO TEAM 2" + strTagSuffix;
            if (objScene.Scene.ObjectExistsByName(strTag))
            {
                bVisible = objScene.SetTagLogo(strTag, strHomeLogoPath);
                objScene.SetTagVisible(strTag, bVisible);
            }

            strTag = "^" + strTagPrefix + "VIDEO TEAM 1" + strTagSuffix;
            if (objScene.Scene.ObjectExistsByName(strTag))
            {
                bVisible = objScene.SetTagLogo(strTag, strVisitorLogoPath);
                objScene.SetTagVisible(strTag, bVisible);
            }

            strTag = "^" + strTagPrefix + "VIDEO TEAM 2" + strTagSuffix;
            if (objScene.Scene.ObjectExistsByName(strTag))
            {
                bVisible = objScene.SetTagLogo(strTag, strHomeLogoPath);
                objScene.SetTagVisible(strTag, bVisible);
            }
        }

        private void setTeamLogos(RallaTixScene objScene)
        {
            setTeamLogos(objScene, m_vteam, m_hteam, string.Empty);
        }

        /// <summary>
        /// Writes the ten name tags from the fields, with the visitor as team 1 and home as team 2.
        /// </summary>
        private void setTeamNames(RallaTixScene objScene)
        {
            objScene.SetTagText("^TEAM 1", m_vteamFull);
            objScene.SetTagText("^CITY TEAM 1", m_vteamCity);
            objScene.SetTagText("^CODE TEAM 1", m_vteam);
            objScene.SetTagText("^NAME TEAM 1", m_vteamName);
            objScene.SetTagText("^NICKNAME TEAM 1", m_vteamNickname);

            objScene.SetTagText("^TEAM 2", m_hteamFull);
            objScene.SetTagText("^CITY TEAM 2", m_hteamCity);
            objScene.SetTagText("^CODE TEAM 2", m_hteam);
            objScene.SetTagText("^NAME TEAM 2", m_hteamName);
            objScene.SetTagText("^NICKNAME TEAM 2", m_hteamNickname);
        }

        private void setTeamNames(RallaTixScene objScene, TeamTransInfo oVisitorInfo, TeamTransInfo oHomeInfo)
        {
            setTeamNames(objScene, oVisitorInfo, oHomeInfo, string.Empty, string.Empty);
        }

        private void setTeamNames(RallaTixScene objScene, TeamTransInfo oVisitorInfo, TeamTransInfo oHomeInfo, string strTagPrefix)
        {
            setTeamNames(objScene, oVisitorInfo, oHomeInfo, strTagPrefix, string.Empty);
        }

        /// <summary>
        /// Writes the same tags as the field version, with prefix and suffix built as in
        /// setTeamLogos, and fills them from the two TeamTransInfo objects.
        /// </summary>
        private void setTeamNames(RallaTixScene objScene, TeamTransInfo oVisitorInfo, TeamTransInfo oHomeInfo, string strTagPrefix, string strTagSuffix)
        {
            if (!string.IsNullOrEmpty(strTagPrefix) && !strTagPrefix.EndsWith(" "))
            {
                strTagPrefix += ' ';
            }

            if (!string.IsNullOrEmpty(strTagSuffix) && !strTagSuffix.StartsWith(" "))
            {
                strTagSuffix = ' ' + strTagSuffix;
            }

            objScene.SetTagText("^" + strTagPrefix + "TEAM 1" + strTagSuffix, oVisitorInfo.Longname);
            objScene.SetTagText("^" + strTagPrefix + "CITY TEAM 1" + strTagSuffix, oVisitorInfo.City);
            objScene.SetTagText("^" + strTagPrefix + "CODE TEAM 1" + strTagSuffix, oVisitorInfo.Code);
            objScene.SetTagText("^" + strTagPrefix + "NAME TEAM 1" + strTagSuffix, oVisitorInfo.Name);
            objScene.SetTagText("^" + strTagPrefix + "NICKNAME TEAM 1" + strTagSuffix, oVisitorInfo.Nickname);

            objScene.SetTagText("^" + strTagPrefix + "TEAM 2" + strTagSuffix, oHomeInfo.Longname);
            objScene.SetTagText("^" + strTagPrefix + "CITY TEAM 2" + strTagSuffix, oHomeInfo.City);
            objScene.SetTagText("^" + strTagPrefix + "CODE TEAM 2" + strTagSuffix, oHomeInfo.Code);
            objScene.SetTagText("^" + strTagPrefix + "NAME TEAM 2" + strTagSuffix, oHomeInfo.Name);
            objScene.SetTagText("^" + strTagPrefix + "NICKNAME TEAM 2" + strTagSuffix, oHomeInfo.Nickname);
        }

        private void setTeamScores(RallaTixScene objScene, string strVScore, string strHScore)
        {
            setTeamScores(objScene, strVScore, strHScore, string.Empty, string.Empty);
        }

        private void setTeamScores(RallaTixScene objScene, string strVScore, string strHScore, string strTagPrefix)
        {
            setTeamScores(objScene, strVScore, strHScore, strTagPrefix, string.Empty);
        }

        /// <summary>
        /// When both scores are empty, the score text is cleared and the ^SHOW SCORE tags are
        /// hidden. Otherwise both scores are written and shown, even if only one is non-empty.
        /// </summary>
        private void setTeamScores(RallaTixScene objScene, string strVScore, string strHScore, string strTagPrefix, string strTagSuffix)
        {
            if (!string.IsNullOrEmpty(strTagPrefix) && !strTagPrefix.EndsWith(" "))
            {
                strTagPrefix += ' ';
            }

            if (!string.IsNullOrEmpty(strTagSuffix) && !strTagSuffix.StartsWith(" "))
            {
                strTagSuffix = ' ' + strTagSuffix;
            }

            if (string.IsNullOrEmpty(strVScore) && string.IsNullOrEmpty(strHScore))
            {
                objScene.SetTagText("^" + strTagPrefix + "SCORE TEAM 1" + strTagSuffix, string.Empty);
                objScene.SetTagText("^" + strTagPrefix + "SCORE TEAM 2" + strTagSuffix, string.Empty);
                objScene.SetTagVisible("^" + strTagPrefix + "SHOW SCORE TEAM 1" + strTagSuffix, false);
                objScene.SetTagVisible("^" + strTagPrefix + "SHOW SCORE TEAM 2" + strTagSuffix, false);
                return;
            }

            objScene.SetTagText("^" + strTagPrefix + "SCORE TEAM 1" + strTagSuffix, strVScore);
            objScene.SetTagText("^" + strTagPrefix + "SCORE TEAM 2" + strTagSuffix, strHScore);
            objScene.SetTagVisible("^" + strTagPrefix + "SHOW SCORE TEAM 1" + strTagSuffix, true);
            objScene.SetTagVisible("^" + strTagPrefix + "SHOW SCORE TEAM 2" + strTagSuffix, true);
        }

        /// <summary>
        /// Integer scores never give empty text, so the scores are always shown. The plain tags and
        /// the ' A' tags are written, such as '^SCORE TEAM 1' and '^SCORE TEAM 1 A'; the vscore and
        /// hscore setters handle the ' B' tags.
        /// </summary>
        private void setTeamScores(RallaTixScene objScene)
        {
            string strVScore = m_vscore.ToString();
            string strHScore = m_hscore.ToString();

            setTeamScores(objScene, strVScore, strHScore, string.Empty);
            setTeamScores(objScene, strVScore, strHScore, string.Empty, "A");
        }

        /// <summary>
        /// Shows at most one of nine ^SHOW status tags, and none when the status is blank or
        /// unrecognised. The order of tests matters: 'F/OT' matches the FINAL/OT case before the
        /// general OT test, and any other text ending in OT, such as '2OT', selects OT and is
        /// written to ^QTR OOT. Text starting with 1 to 4 picks that quarter, for example '3RD'
        /// gives QTR 3.
        /// </summary>
        private void setGameStatus(RallaTixScene objScene, string strStatus, string strTagPrefix, string strTagSuffix)
        {
            if (!string.IsNullOrEmpty(strTagPrefix) && !strTagPrefix.EndsWith(" "))
            {
                strTagPrefix += ' ';
            }

            if (!string.IsNullOrEmpty(strTagSuffix) && !strTagSuffix.StartsWith(" "))
            {
                strTagSuffix = ' ' + strTagSuffix;
            }

            // Hide All Game Status Layers
            string[] lstStatus = { "FINAL", "FINAL/OT", "HALFTIME", "QTR 1", "QTR 2", "QTR 3", "QTR 4", "OT", "CANCEL" };
            // One flag per entry in lstStatus, all false until a match below sets one. strStatus
            // must be non-null for the Trim call.
            bool[] lstStatusPresent = new bool[lstStatus.Length];

            // Show the one used
            if (!string.IsNullOrEmpty(strStatus.Trim()))
            {
                strStatus = strStatus.Trim().ToUpper();
                if (strStatus.Equals("FINAL"))
                {
                    lstStatusPresent[0] = true;
                }
                else if (strStatus.Equals("FINAL/OT") || strStatus.Equals("F/OT"))
                {
                    lstStatusPresent[1] = true;
                }
                else if (strStatus.Equals("HALFTIME") || strStatus.Equals("HALF-TIME"))
                {
                    lstStatusPresent[2] = true;
                }
                else if (strStatus.EndsWith("OT"))
                {
                    lstStatusPresent[7] = true;
                    objScene.SetTagText("^QTR OOT", strStatus);
                }
                else if (strStatus.Equals("CANCEL"))
                {
                    lstStatusPresent[8] = true;
                }
                else if (char.IsDigit(strStatus[0]))
                {
                    switch (strStatus[0])
                    {
                        case '1':
                            lstStatusPresent[3] = true;
                            break;
                        case '2':
                            lstStatusPresent[4] = true;
                            break;
                        case '3':
                            lstStatusPresent[5] = true;
                            break;
                        case '4':
                            lstStatusPresent[6] = true;
                            break;
                    }
                }
            }

            // Show or hide
            for (int i = 0; i < lstStatus.Length; i++)
            {
                objScene.SetTagVisible("^SHOW " + strTagPrefix + lstStatus[i] + strTagSuffix, lstStatusPresent[i]);
            }
        }

        /// <summary>
        /// A missing key leaves TryGetValue's out value null, as does a key stored with null; both
        /// cases return an empty string.
        /// </summary>
        private string getDctValue(Dictionary<string, string> dctValues, string strKey)
        {
            string strVal = string.Empty;
            dctValues.TryGetValue(strKey, out strVal);

            if (strVal == null)
            {
                return string.Empty;
            }

            return strVal;
        }

        /// <summary>
        /// An empty XML string fills the tags from a default TeamTransInfo. Index 1 also writes the
        /// unnumbered tags, and every index writes tags ending in ' &lt;index&gt;', such as '^TEAM
        /// 2' for the second team.
        /// </summary>
        private void setTeamTags(RallaTixScene objScene, string strTeamXML, int nNdx = 1)
        {
            // Fill the Dictionary with the Player values
            TeamTransInfo teamXinfo = null;
            if (!string.IsNullOrEmpty(strTeamXML))
            {
                teamXinfo = TeamTransInfo.ObjectFromXMLString(strTeamXML);
            
            }
            else
            {
                teamXinfo = new TeamTransInfo();
            }

            // Determine the logo path
            string strLogosPath = m_leaguePath + "Logos\\" + teamXinfo.Code + '\\';

            // Set the logo
            if (nNdx == 1)
            {
                // First team on this page
                objScene.SetTagLogo("^LOGO TEAM", strLogosPath);
                objScene.SetTagText("^TEAM", teamXinfo.Longname);
                objScene.SetTagText("^NAME TEAM", teamXinfo.Name);
                objScene.SetTagText("^CODE TEAM", teamXinfo.Code);
                objScene.SetTagText("^CITY TEAM", teamXinfo.City);
                objScene.SetTagText("^NICKNAME TEAM", teamXinfo.Nickname);
            }

            // Any team on this page
            string strTagSuffix = " " + nNdx.ToString();
            objScene.SetTagLogo("^LOGO TEAM" + strTagSuffix, strLogosPath);
            objScene.SetTagText("^TEAM" + strTagSuffix, teamXinfo.Longname);
            objScene.SetTagText("^NAME TEAM" + strTagSuffix, teamXinfo.Name);
            objScene.SetTagText("^CODE TEAM" + strTagSuffix, teamXinfo.Code);
            objScene.SetTagText("^CITY TEAM" + strTagSuffix, teamXinfo.City);
            objScene.SetTagText("^NICKNAME TEAM" + strTagSuffix, teamXinfo.Nickname);
        }

        /// <summary>
        /// Numbers the teams from 1 in list order; every item must be a string.
        /// </summary>
        private void setTeamTags(RallaTixScene objScene, ArrayList alsTeamXMLs)
        {
            for (int i = 0; i < alsTeamXMLs.Count; i++)
            {
                setTeamTags(objScene, (string)alsTeamXMLs[i], i + 1);
            }
        }

        /// <summary>
        /// Index 1 writes the unnumbered player and team tags as well as the numbered ones; other
        /// indexes write only tags ending in ' &lt;index&gt;'. Missing keys give empty text through
        /// getDctValue, so callers pass only the keys they have. Example: Age '24' is shown as
        /// 'Age: 24'.
        /// </summary>
        private void setPlayerTags(RallaTixScene objScene, Dictionary<string, string> dctPlayer, int nNdx = 1)
        {
            string strTeamCode = getDctValue(dctPlayer, "TeamCode");
            string strAge = getDctValue(dctPlayer, "Age");
            if (strAge.Length > 0)
            {
                strAge = "Age: " + strAge;
            }

            // Determine the logo path
            string strLogosPath = m_leaguePath + "Logos\\" + strTeamCode + '\\';

            // Set the logo
            if (nNdx == 1)
            {
                // First player on this page
                objScene.SetTagLogo("^LOGO PLAYER", strLogosPath);
                objScene.SetTagLogo("^LOGO TEAM", strLogosPath);
                objScene.SetTagText("^TEAMCODE PLAYER", strTeamCode);

                // Here the code is compared with ==, so its case must match. Home is tested before
                // visitor, so equal codes pick the home team. The numbered tags below compare
                // ignoring case.
                if (strTeamCode == m_hteam)
                {
                    objScene.SetTagText("^TEAM PLAYER", m_hteamFull);
                    objScene.SetTagText("^TEAMNAME PLAYER", m_hteamName);
                    objScene.SetTagText("^TEAMCITY PLAYER", m_hteamCity);
                    objScene.SetTagText("^TEAMNICKNAME PLAYER", m_hteamNickname);
                    objScene.SetTagText("^TEAM", m_hteamFull);
                    objScene.SetTagText("^NAME TEAM", m_hteamName);
                    objScene.SetTagText("^CITY TEAM", m_hteamCity);
                    objScene.SetTagText("^NICKNAME TEAM", m_hteamNickname);
                }
                else if (strTeamCode == m_vteam)
                {
                    objScene.SetTagText("^TEAM PLAYER", m_vteamFull);
                    objScene.SetTagText("^TEAMNAME PLAYER", m_vteamName);
                    objScene.SetTagText("^TEAMCITY PLAYER", m_vteamCity);
                    objScene.SetTagText("^TEAMNICKNAME PLAYER", m_vteamNickname);
                    objScene.SetTagText("^TEAM", m_vteamFull);
                    objScene.SetTagText("^NAME TEAM", m_vteamName);
                    objScene.SetTagText("^CITY TEAM", m_vteamCity);
                    objScene.SetTagText("^NICKNAME TEAM", m_vteamNickname);
                }

                objScene.SetTagText("^PLAYER", getDctValue(dctPlayer, "Name"));
                objScene.SetTagText("^NAME PLAYER", getDctValue(dctPlayer, "Name"));
                objScene.SetTagText("^LASTNAME PLAYER", getDctValue(dctPlayer, "Lastname"));
                objScene.SetTagText("^FIRSTNAME PLAYER", getDctValue(dctPlayer, "Firstname"));
                objScene.SetTagText("^NUM PLAYER", getDctValue(dctPlayer, "Num"));
                objScene.SetTagText("^POSITION PLAYER", getDctValue(dctPlayer, "Pos"));
                objScene.SetTagText("^POSITIONLONG PLAYER", getDctValue(dctPlayer, "PosLong"));
                objScene.SetTagText("^AGE PLAYER", strAge);
                objScene.SetTagText("^HOMETOWN PLAYER", getDctValue(dctPlayer, "Hometown"));
                objScene.SetTagText("^WEIGHT PLAYER", getDctValue(dctPlayer, "Weight"));
                objScene.SetTagText("^HEIGHT PLAYER", getDctValue(dctPlayer, "Height"));
                objScene.SetTagText("^EXPERIENCE PLAYER", getDctValue(dctPlayer, "Experience"));
                objScene.SetTagText("^INFO PLAYER", getDctValue(dctPlayer, "Info1"));
                objScene.SetTagText("^INFO 1 PLAYER", getDctValue(dctPlayer, "Info1"));
                objScene.SetTagText("^INFO 2 PLAYER", getDctValue(dctPlayer, "Info2"));
                objScene.SetTagText("^INFO 3 PLAYER", getDctValue(dctPlayer, "Info3"));
                objScene.SetTagText("^INFO 4 PLAYER", getDctValue(dctPlayer, "Info4"));
                objScene.SetTagText("^INFO 5 PLAYER", getDctValue(dctPlayer, "Info5"));
                objScene.SetTagText("^BIOINFO PLAYER", getDctValue(dctPlayer, "BioInfo1"));
                objScene.SetTagText("^BIOINFO 1 PLAYER", getDctValue(dctPlayer, "BioInfo1"));
                objScene.SetTagText("^BIOINFO 2 PLAYER", getDctValue(dctPlayer, "BioInfo2"));
                objScene.SetTagText("^BIOINFO 3 PLAYER", getDctValue(dctPlayer, "BioInfo3"));
                objScene.SetTagText("^BIOINFO 4 PLAYER", getDctValue(dctPlayer, "BioInfo4"));
                objScene.SetTagText("^BIOINFO 5 PLAYER", getDctValue(dctPlayer, "BioInfo5"));
            }

            // Any player on this page
            string strTagSuffix = " " + nNdx.ToString();
            objScene.SetTagLogo("^LOGO PLAYER" + strTagSuffix, strLogosPath);
            objScene.SetTagText("^TEAMCODE PLAYER" + strTagSuffix, strTeamCode);

            if (strTeamCode.Equals(m_hteam, StringComparison.OrdinalIgnoreCase))
            {
                objScene.SetTagText("^TEAM PLAYER" + strTagSuffix, m_hteamFull);
                objScene.SetTagText("^TEAMNAME PLAYER" + strTagSuffix, m_hteamName);
                objScene.SetTagText("^TEAMCITY PLAYER" + strTagSuffix, m_hteamCity);
                objScene.SetTagText("^TEAMNICKNAME PLAYER" + strTagSuffix, m_hteamNickname);
            }
            else if (strTeamCode.Equals(m_vteam, StringComparison.OrdinalIgnoreCase))
            {
                objScene.SetTagText("^TEAM PLAYER" + strTagSuffix, m_vteamFull);
                objScene.SetTagText("^TEAMNAME PLAYER" + strTagSuffix, m_vteamName);
                objScene.SetTagText("^TEAMCITY PLAYER" + strTagSuffix, m_vteamCity);
                objScene.SetTagText("^TEAMNICKNAME PLAYER" + strTagSuffix, m_vteamNickname);
            }

            objScene.SetTagText("^PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Name"));
            objScene.SetTagText("^LASTNAME PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Lastname"));
            objScene.SetTagText("^FIRSTNAME PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Firstname"));
            objScene.SetTagText("^NUM PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Num"));
            objScene.SetTagText("^POSITION PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Pos"));
            objScene.SetTagText("^AGE PLAYER" + strTagSuffix, strAge);
            objScene.SetTagText("^HOMETOWN PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Hometown"));
            objScene.SetTagText("^WEIGHT PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Weight"));
            objScene.SetTagText("^HEIGHT PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Height"));
            objScene.SetTagText("^EXPERIENCE PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Experience"));
            objScene.SetTagText("^INFO PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Info1"));
            objScene.SetTagText("^INFO 1 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Info1"));
            objScene.SetTagText("^INFO 2 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Info2"));
            objScene.SetTagText("^INFO 3 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Info3"));
            objScene.SetTagText("^INFO 4 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Info4"));
            objScene.SetTagText("^INFO 5 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "Info5"));
            objScene.SetTagText("^BIOINFO PLAYER" + strTagSuffix, getDctValue(dctPlayer, "BioInfo1"));
            objScene.SetTagText("^BIOINFO 1 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "BioInfo1"));
            objScene.SetTagText("^BIOINFO 2 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "BioInfo2"));
            objScene.SetTagText("^BIOINFO 3 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "BioInfo3"));
            objScene.SetTagText("^BIOINFO 4 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "BioInfo4"));
            objScene.SetTagText("^BIOINFO 5 PLAYER" + strTagSuffix, getDctValue(dctPlayer, "BioInfo5"));
        }

        /// <summary>
        /// Computes the period text. A period above 2 gives FINAL and 'F'. In extra time it gives
        /// the ordinal from Utils.NumberTh plus ' PERIOD OF EXTRA TIME', with a short form such as
        /// '2ET'; otherwise it gives the ordinal plus ' HALF'. A non-empty strSrcDesc without
        /// &lt;Current&gt; replaces both texts, and each tag is written only when the scene has it.
        /// </summary>
        private void setPeriodTags(RallaTixScene objScene, string strSrcDesc)
        {
            // Get the period description
            string strPeriodDesc = string.Empty;
            string strPRD = string.Empty;

            if (m_period > 2)
            {
                // 3 = Post Match
                strPeriodDesc = "FINAL";
                strPRD = "F";
            }
            else 
            {
                if (m_extraTime)
                {
                    strPeriodDesc = Utils.NumberTh(m_period, false) + " PERIOD OF EXTRA TIME";
                    strPRD = m_period.ToString() + "ET";
                }
                else
                {
                    strPRD = Utils.NumberTh(m_period, false);
                    strPeriodDesc = strPRD + " HALF";
                }
            }

            // strSrcDesc must not be null; the calls in this class pass string.Empty or
            // m_periodDesc.
            strSrcDesc = strSrcDesc.Trim();
            if (!string.IsNullOrEmpty(strSrcDesc) && !strSrcDesc.ToLower().Contains("<current>"))
            {
                strPeriodDesc = strSrcDesc;
                strPRD = strSrcDesc;
            }

            if (objScene.Scene.ObjectExistsByName("^PERIOD"))
            {
                objScene.SetTagText("^PERIOD", strPeriodDesc);
            }

            if (objScene.Scene.ObjectExistsByName("^PRD"))
            {
                objScene.SetTagText("^PRD", strPRD);
            }

            if (objScene.Scene.ObjectExistsByName("^PRD DESCRIPTION") || objScene.Scene.ObjectExistsByName("^PERIOD DESCRIPTION"))
            {
                string strSceneDesc = strSrcDesc.Trim();
                if (string.IsNullOrEmpty(strSceneDesc))
                {
                    if (objScene.Scene.ObjectExistsByName("^PERIOD DESCRIPTION"))
                    {
                        objScene.SetTagText("^PERIOD DESCRIPTION", strPeriodDesc);
                    }

                    if (objScene.Scene.ObjectExistsByName("^PRD DESCRIPTION"))
                    {
                        objScene.SetTagText("^PRD DESCRIPTION", strPRD);
                    }
                }
                else
                {
                    // <Current> in the description is replaced by the computed text, matched
                    // ignoring case; 9 is the length of '<Current>'. Example: 'END OF <Current>'
                    // in period 1 of regular time gives 'END OF ' plus the ordinal and ' HALF',
                    // and 'END OF ' plus the short form. A description that is just '<Current>'
                    // yields only the computed text.
                    int nCurrentNdx = strSceneDesc.IndexOf(@"<Current>", StringComparison.CurrentCultureIgnoreCase);
                    if (nCurrentNdx >= 0)
                    {
                        string strBegin = string.Empty;
                        string strEnd = string.Empty;

                        if (strSceneDesc.Length > 9)
                        {
                            if (nCurrentNdx > 0)
                            {
                                strBegin = strSceneDesc.Substring(0, nCurrentNdx);
                            }

                            strEnd = strSceneDesc.Substring(nCurrentNdx + 9);
                        }

                        string strPeriod = string.Empty;
                        if (objScene.Scene.ObjectExistsByName("^PERIOD DESCRIPTION"))
                        {
                            if (!string.IsNullOrEmpty(strBegin))
                            {
                                strPeriod = strBegin;
                            }

                            strPeriod += strPeriodDesc;

                            if (!string.IsNullOrEmpty(strEnd))
                            {
                                strPeriod += strEnd;
                            }

                            objScene.SetTagText("^PERIOD DESCRIPTION", strPeriod);
                        }

                        if (objScene.Scene.ObjectExistsByName("^PRD DESCRIPTION"))
                        {
                            strPeriod = string.Empty;
                            if (!string.IsNullOrEmpty(strBegin))
                            {
                                strPeriod = strBegin;
                            }

                            strPeriod += strPRD;

                            if (!string.IsNullOrEmpty(strEnd))
                            {
                                strPeriod += strEnd;
                            }

                            objScene.SetTagText("^PRD DESCRIPTION", strPeriod);
                        }
                    }
                    else
                    {
                        // Without the placeholder, the description is written as given to both
                        // description tags.
                        if (objScene.Scene.ObjectExistsByName("^PERIOD DESCRIPTION"))
                        {
                            objScene.SetTagText("^PERIOD DESCRIPTION", strSrcDesc);
                        }

                        if (objScene.Scene.ObjectExistsByName("^PRD DESCRIPTION"))
                        {
                            objScene.SetTagText("^PRD DESCRIPTION", strSrcDesc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the folder Sponsors\&lt;name&gt;\, not a file, to SetTagLogo. The tag is shown
        /// only when the name is non-empty and SetTagLogo succeeds.
        /// </summary>
        private bool setSponsorLogo(RallaTixScene objScene, string strTag, string strSponsor)
        {
            string strLogosPath = strSponsor.Length > 0 ? m_leaguePath + "Sponsors\\" + strSponsor + '\\' : string.Empty;
             
            if (strSponsor.Length > 0 && objScene.SetTagLogo(strTag, strLogosPath))
            {
                objScene.SetTagVisible(strTag, true);
                return true;
            }

            objScene.SetTagVisible(strTag, false);
            return false;
        }

        /// <summary>
        /// Looks up the sponsor file as Sponsors\&lt;name&gt;.* under the league. On success, the
        /// logo and the optional show tag are made visible; otherwise both are hidden and the
        /// method returns false.
        /// </summary>
        private bool setSponsorLogoEx(RallaTixScene objScene, string strSponsor, string strTag, string strShowTag)
        {
            if (!string.IsNullOrEmpty(strSponsor))
            {
                string strPath = strSponsor.Length > 0 ? findSponsorLogoPath(strSponsor) : string.Empty;
                if (!string.IsNullOrEmpty(strPath) && objScene.SetTagLogo(strTag, strPath))
                {
                    objScene.SetTagVisible(strTag, true);
                    if (!string.IsNullOrEmpty(strShowTag))
                    {
                        objScene.SetTagVisible(strShowTag, true);
                    }

                    return true;
                }
            }

            objScene.SetTagVisible(strTag, false);
            if (!string.IsNullOrEmpty(strShowTag))
            {
                objScene.SetTagVisible(strShowTag, false);
            }

            return false;
        }

        /// <summary>
        /// After the sponsor logo is loaded, scenes that have network variants show the 'with
        /// sponsor' one when a logo loaded and the 'no sponsor' one otherwise.
        /// </summary>
        private bool setSponsorLogo(RallaTixScene objScene, string strSponsor)
        {
            bool bRet = setSponsorLogoDetectWidth(objScene, strSponsor);

            if (objScene.Scene.ObjectExistsByName("^SHOW NETWORK WITH SPONSOR") ||
                objScene.Scene.ObjectExistsByName("^SHOW NETWORK NO SPONSOR"))
            {
                objScene.SetTagVisible("^SHOW NETWORK WITH SPONSOR", bRet);
                objScene.SetTagVisible("^SHOW NETWORK NO SPONSOR", !bRet);
            }

            return bRet;
        }

        /// <summary>
        /// Scenes with wide or square sponsor tags show the one that matches LastTagLogoWidthType
        /// after loading; other scenes use ^SHOW SPONSOR. When nothing loads, the logo and ^SHOW
        /// SPONSOR are hidden in both kinds of scene, and the shape tags are hidden too in the
        /// first kind.
        /// </summary>
        private bool setSponsorLogoDetectWidth(RallaTixScene objScene, string strSponsor)
        {
            string strPath = strSponsor.Length > 0 ? findSponsorLogoPath(strSponsor) : string.Empty;
            string strTagLogoSponsor = "^LOGO SPONSOR";

            if (objScene.Scene.ObjectExistsByName("^SHOW SPONSOR WIDE") ||
                objScene.Scene.ObjectExistsByName("^SHOW SPONSOR SQUARE"))
            {
                // There are tags for logo shape in this scene. Detect the image width type
                if (!string.IsNullOrEmpty(strSponsor) && objScene.SetTagLogo(strTagLogoSponsor, strPath))
                {
                    objScene.SetTagVisible(strTagLogoSponsor, true);

                    bool bWide = objScene.LastTagLogoWidthType == RallaTixScene.LogoWidthType.Wide;
                    objScene.SetTagVisible("^SHOW SPONSOR WIDE", bWide);
                    objScene.SetTagVisible("^SHOW SPONSOR SQUARE", !bWide);
                    return true;
                }

                objScene.SetTagVisible("^SHOW SPONSOR WIDE", false);
                objScene.SetTagVisible("^SHOW SPONSOR SQUARE", false);
            }
            else
            {
                // There are no tags for logo shapes in this scene
                if (!string.IsNullOrEmpty(strSponsor) && objScene.SetTagLogo(strTagLogoSponsor, strPath))
                {
                    objScene.SetTagVisible(strTagLogoSponsor, true);
                    objScene.SetTagVisible("^SHOW SPONSOR", true);
                    return true;
                }
            }

            objScene.SetTagVisible(strTagLogoSponsor, false);
            objScene.SetTagVisible("^SHOW SPONSOR", false);
            return false;
        }

        private void setPlayerHeadshot(RallaTixScene objScene, string strTeamCode, string strHeadshot, int nPlayerNdx)
        {
            // Determine the logo path
            string strPathName = strHeadshot.Length > 0 ? m_leaguePath + "\\Headshots\\" + strTeamCode + "\\" + strHeadshot : string.Empty;
            string strTagName = "^HEADSHOT PLAYER";
            if (nPlayerNdx > 0)
            {
                strTagName += " " + nPlayerNdx.ToString();
            }

            // Set the logo
            if (strHeadshot.Length > 0 && objScene.SetTagLogo(strTagName, strPathName))
            {
                objScene.SetTagVisible(strTagName, true);
            }
            else
            {
                objScene.SetTagVisible(strTagName, false);
            }
        }

        private string findLeagueLogoPath(string strLogoFile)
        {
            if (strLogoFile.Trim().Length > 0)
            {
                // First, see if it's the team logo
                string strLogoPath = m_leaguePath + "Logos\\" + m_league + "\\" + strLogoFile;
                if (File.Exists(strLogoPath))
                {
                    return strLogoPath;
                }

                // Otherwise find it from the teams logo folder
                return findTeamLogoPath(m_league, strLogoFile);
            }


            return string.Empty;
        }

        /// <summary>
        /// The one-argument form uses the name as both folder and file, so 'ABC' finds
        /// Logos\ABC\ABC.*.
        /// </summary>
        private string findTeamLogoPath(string strTeam)
        {
            return findTeamLogoPath(strTeam, strTeam);
        }

        /// <summary>
        /// Looks in Logos\&lt;team&gt;\ for a file named &lt;logoType&gt; with any extension. When
        /// several files match, the first one GetFiles returns is used.
        /// </summary>
        private string findTeamLogoPath(string strTeam, string strLogoType)
        {
            if (strTeam.Length > 0)
            {
                string strLogosPath = m_leaguePath + "Logos\\" + strTeam + '\\';
                DirectoryInfo objDir = new DirectoryInfo(strLogosPath);

                if (objDir.Exists)
                {
                    FileInfo[] arrFiles = objDir.GetFiles(strLogoType + ".*", SearchOption.TopDirectoryOnly);
                    if (arrFiles.Length > 0)
                    {
                        return arrFiles[0].FullName;
                    }
                }
            }

            return string.Empty;
        }

        private string findHeadshotPath(string strFile, string strSubFolder)
        {
            string strLogosPath = m_leaguePath + "Headshots\\";
            if (strSubFolder.Length > 0)
            {
                strLogosPath = strLogosPath + strSubFolder + '\\';
            }

            DirectoryInfo objDir = new DirectoryInfo(strLogosPath);

            if (objDir.Exists)
            {
                FileInfo[] arrFiles = objDir.GetFiles(strFile + ".*", SearchOption.TopDirectoryOnly);
                if (arrFiles.Length > 0)
                {
                    return arrFiles[0].FullName;
                }
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Fetches the scene through the engine wrapper and passes it on; a scene that cannot be
        /// fetched is skipped.
        /// </summary>
        private void setSceneOnline(string strSceneName, string strActionName)
        {
            RallaTixScene objScene = m_xpEngine.GetScene(strSceneName, strActionName);
            if (objScene == null)
            {
                return;
            }

            setSceneOnline(objScene, strActionName);
        }

        private void setSceneOnline(RallaTixScene objScene, string strActionName)
        {
            bool bPlayedSceneDir = false;
            bool bPlayedOnAnim = false;

            setSceneOnline(objScene, strActionName, out bPlayedSceneDir, out bPlayedOnAnim);
        }

        private void setSceneOnline(RallaTixScene objScene, string strActionName, out bool bPlayedSceneDir, out bool bPlayedOnAnim)
        {
            RallaTixAnimController objAnimController = null;

            bPlayedOnAnim = false;
            bPlayedSceneDir = false;
            bool bAnimateOn = Globals.AnimateOn;

            // Prefer the Track Animation over objAnimController
            xpSceneDirectorClip objSceneClip = objScene.GetTrackAnimClip("^ON");
            if (objSceneClip == null)
            {
                objSceneClip = objScene.GetTrackAnimClip("@ON");
                if (objSceneClip == null)
                {
                    objAnimController = objScene.GetRallaTixAnimController("^ON");
                }
            }

            // Successful? Go!
            if (!objScene.IsOnline)
            {
                if (objSceneClip != null)
                {
                    objScene.SceneDirector.Position = objSceneClip.Position;
                }
                else if (objAnimController != null)
                {
                    objAnimController.Position = 0;
                }
                objScene.SetOnline();
            }

            if (objSceneClip != null)
            {
                int nStart = objSceneClip.Position;
                int nEnd = nStart + objSceneClip.Duration;

                // Example: a clip at frame 100 lasting 30 plays 100 to 130 with AnimateOn, and
                // jumps straight to 130 without it.
                if (bAnimateOn)
                {
                    objScene.Play(nStart, nEnd, true);
                }
                else
                {
                    objScene.SceneDirector.Position = nEnd;
                }
                bPlayedSceneDir = true;
                return;
            }

            if (objAnimController != null)
            {
                if (bAnimateOn)
                {
                    objAnimController.PlayForced(true, true);
                }
                else
                {
                    objAnimController.Position = objAnimController.Duration;
                }

                bPlayedOnAnim = true;
            }
        }

        /// <summary>
        /// Plays the '^On' controller over the caller's frame range; a scene without that
        /// controller is only set online.
        /// </summary>
        private void setSceneOnline(RallaTixScene objScene, int nStart, int nEnd, string strActionName)
        {
            RallaTixAnimController objAnimController = objScene.GetRallaTixAnimController("^On");
            
            // Successful? Go!
            if (!objScene.IsOnline)
            {
                if (objAnimController != null)
                {
                    objAnimController.Position = 0;
                }
                objScene.SetOnline();
            }

            if (objAnimController != null)
            {
                objAnimController.PlayForced(true, nStart, nEnd, true);
            }
        }

        private bool setSceneOffline(string strSceneName, string strActionName)
        {
            RallaTixScene objScene = m_xpEngine.GetScene(strSceneName, strActionName, true);
            if (objScene == null)
            {
                // Scene not created yet, just return
                return true;
            }

            return setSceneOffline(objScene, strActionName);
        }

        private bool setSceneOffline(RallaTixScene objScene, string strActionName)
        {
            if (objScene == null)
            {
                return true;
            }

            if (!objScene.IsOnline)
            {
                return true;
            }

            bool bAnimateOff = Globals.AnimateOff;

            try
            {
                // Let's reverse the ^ON
                bool bPlayForward = true;
                // Prefer the Track Animation over objAnimController
                xpSceneDirectorClip objSceneClip = null;
                RallaTixAnimController objAnimController = null;

                string[] lstAnimNames = { "^OFF", "@OFF" };
                for (int i = 0; i < lstAnimNames.Length; i++)
                {
                    objSceneClip = objScene.GetTrackAnimClip(lstAnimNames[i]);
                    if (objSceneClip != null)
                    {
                        break;
                    }
                }
                if (objSceneClip == null)
                {
                    lstAnimNames = new string[] { "^ON", "@ON" };
                    if (objSceneClip == null)
                    {
                        for (int i = 0; i < lstAnimNames.Length; i++)
                        {
                            objSceneClip = objScene.GetTrackAnimClip(lstAnimNames[i]);
                            if (objSceneClip != null)
                            {
                                break;
                            }
                        }
                    }

                    if (objSceneClip != null)
                    {
                        bPlayForward = false;
                    }
                }

                if (objSceneClip == null)
                {
                    objAnimController = objScene.GetRallaTixAnimController("^OFF");
                    if (objAnimController == null)
                    {
                        objAnimController = objScene.GetRallaTixAnimController("^ON");
                        if (objAnimController != null)
                        {
                            bPlayForward = false;
                        }
                    }
                }

                // Let's go
                if (bAnimateOff)
                {
                    // Play Anim
                    if (objSceneClip != null)
                    {
                        // Example: a clip at frame 100 lasting 30 plays 100 to 130 forward, while
                        // a reversed ^ON plays 130 back to 100.
                        int nStart = objSceneClip.Position;
                        int nEnd = objSceneClip.Position;
                        if (bPlayForward)
                        {
                            nEnd += objSceneClip.Duration;
                        }
                        else
                        {
                            nStart += objSceneClip.Duration;
                        }
                        objScene.Play(nStart, nEnd, true);
                    }
                    else if (objAnimController != null)
                    {
                        objAnimController.Play(bPlayForward, true);
                    }
                    // With AnimateOff set and no animation found, the scene is set offline without
                    // animating.
                    objScene.SetOffline();
                }
                else
                {
                    objScene.SetOffline(m_xpTransFadeMain);
                    sleepDuration(m_xpTransFadeMain.Duration);
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, strActionName + " failed. Reason: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Splits a team name over two lines. A name starting with an m_lstTopLines entry plus a
        /// space puts that entry on the top line. Otherwise the first word goes on top, together
        /// with the next word when the first ends in ".". Example: "St. Louis City" becomes "St.
        /// Louis\nCity". A single word, or two words whose first ends in ".", gets an empty top
        /// line: "Chelsea" becomes "\nChelsea".
        /// </summary>
        private string splitTeamName(string strTeam)
        {
            // Determine if move to top line
            foreach (string str in m_lstTopLines)
            {
                // Example: with 'North' among the entries, 'North Shore FC' gives 'North\nShore
                // FC', and 'North ' with nothing after it gives '\nNorth'. The first matching
                // entry wins.
                if (strTeam.StartsWith(str + ' ', StringComparison.CurrentCultureIgnoreCase))
                {
                    string strSplitVersion = strTeam.Substring(0, str.Length).Trim();
                    string strSplitVersionRest = strTeam.Substring(str.Length + 1).Trim();
                    if (strSplitVersionRest.Length < 1)
                    {
                        strTeam = '\n' + strSplitVersion;
                    }
                    else
                    {
                        strTeam = strSplitVersion + '\n' + strSplitVersionRest;
                    }

                    return strTeam;
                }
            }

            // Example: 'Green Valley Rovers' gives 'Green\nValley Rovers'. A name starting with a
            // space finds the space at index 0, so it is treated like a single word.
            int nNdx = strTeam.IndexOf(' ');
            if (nNdx > 0)
            {
                string strFirst = strTeam.Substring(0, nNdx).Trim();
                string strSecond = strTeam.Substring(nNdx + 1).Trim();
                if (strFirst.EndsWith("."))
                {
                    nNdx = strSecond.IndexOf(' ');
                    if (nNdx > 0)
                    {
                        strFirst += " " + strSecond.Substring(0, nNdx).Trim();
                        strSecond = strSecond.Substring(nNdx + 1).Trim();
                    }
                    else
                    {
                        strFirst = string.Empty;
                        strSecond = strTeam.Trim();
                    }
                }

                strTeam = strFirst + '\n' + strSecond;
            }
            else
            {
                strTeam = '\n' + strTeam;
            }

            return strTeam;
        }

        private void closeXpression()
        {
            // Only the first process named Xpression is asked to close its main window, followed
            // by a fixed 6 second wait.
            Process[] lstProcs = Process.GetProcessesByName("Xpression");
            if (lstProcs.Length > 0)
            {
                try
                {
                    lstProcs[0].CloseMainWindow();
                    Thread.Sleep(6000);
                }
                catch (Exception ex)
                {
                    // A failure is reported in a message box, not in the error log.
                    MessageBox.Show("Unable to close Xpression Studio.\nReason: " + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private string findLeagueLogoPathOld(string strLogoFile)
        {
            if (strLogoFile.Trim().Length > 0)
            {
                // First, see if it's the team logo
                string strLogoPath = m_leaguePath + "Logos\\" + strLogoFile;
                if (File.Exists(strLogoPath))
                {
                    return strLogoPath;
                }

                // Otherwise find it from the teams logo folder
                return findTeamLogoPathOld(strLogoFile);
            }


            return string.Empty;
        }

        /// <summary>
        /// Looks in the flat Logos\ folder for &lt;team&gt;.* and returns the first match, or empty
        /// for a blank name or missing folder.
        /// </summary>
        private string findTeamLogoPathOld(string strTeam)
        {
            if (strTeam.Trim().Length > 0)
            {
                string strLogosPath = m_leaguePath + "Logos\\";
                DirectoryInfo objDir = new DirectoryInfo(strLogosPath);

                if (objDir.Exists)
                {
                    FileInfo[] arrFiles = objDir.GetFiles(strTeam + ".*", SearchOption.TopDirectoryOnly);
                    if (arrFiles.Length > 0)
                    {
                        return arrFiles[0].FullName;
                    }
                }
            }

            return string.Empty;
        }

        private string findSponsorLogoPath(string strFile)
        {
            string strLogosPath = m_leaguePath + "Sponsors\\";
            DirectoryInfo objDir = new DirectoryInfo(strLogosPath);

            if (objDir.Exists)
            {
                FileInfo[] arrFiles = objDir.GetFiles(strFile + ".*", SearchOption.TopDirectoryOnly);
                if (arrFiles.Length > 0)
                {
                    return arrFiles[0].FullName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Drops a scene from m_dctScenes, so the next getScene fetches it again; returns whether
        /// it was cached. Any exception, for example before the cache exists, gives false.
        /// </summary>
        private bool deleteScene(string strSceneName)
        {
            bool bSuccess = false;
            try
            {
                bSuccess = m_dctScenes.Remove(strSceneName);
            }
            catch
            {
            }

            return bSuccess;
        }

        /// <summary>
        /// Returns the cached xpScene, or fetches it by name and caches it. A failed fetch is
        /// logged and not cached, so each later call tries again. m_dctScenes must already exist,
        /// because TryGetValue is outside any try block.
        /// </summary>
        private xpScene getScene(string strSceneName, string strActionName)
        {
            SceneObj objSceneHolder = null;
            if (!m_dctScenes.TryGetValue(strSceneName, out objSceneHolder))
            {
                xpScene objScene = null;
                string strError = string.Empty;

                try
                {
                    m_xpEngine.Engine.GetSceneByName(strSceneName, ref objScene, true);

                    if (objScene == null)
                    {
                        strError = "Scene not found";
                    }
                }
                catch (Exception ex)
                {
                    strError = ex.Message;
                }

                // Add it to the list - this may be failed
                if (!string.IsNullOrEmpty(strError))
                {
                    objSceneHolder = null;
                    ErrorLog.Log(ErrorLogType.Error, strActionName + " failed to get Scene '" + strSceneName + "'. Reason: " + strError);
                }
                else
                {
                    objSceneHolder = new SceneObj(objScene);
                    m_dctScenes.Add(strSceneName, objSceneHolder);
                }
            }

            if ((m_dctScenes != null) && (objSceneHolder != null))
            {
                return objSceneHolder.Scene;
            }

            return null;
        }

        /// <summary>
        /// Logs and returns null when the scene has no object of that name.
        /// </summary>
        private xpBaseObject getSceneObject(xpScene objScene, string strObjName)
        {
            xpBaseObject objBase = null;
            if (!objScene.GetObjectByName(strObjName, out objBase))
            {
                ErrorLog.Log(ErrorLogType.Error, "Unable to get scene object '" + strObjName + "'");
                return null;
            }

            return objBase;
        }

        /// <summary>
        /// Does the same as getSceneObject, for animation controllers.
        /// </summary>
        private xpAnimController getSceneAnimController(xpScene objScene, string strAnimName)
        {
            xpAnimController objAnim = null;
            if (!objScene.GetAnimControllerByName(strAnimName, ref objAnim))
            {
                ErrorLog.Log(ErrorLogType.Error, "Unable to get animController '" + strAnimName + "'");
                return null;
            }

            return objAnim;
        }

        private void setSceneObjectVisible(xpScene objScene, string strObjName, bool bVisible)
        {
            xpBaseObject objBase = getSceneObject(objScene, strObjName);
            if (objBase != null)
            {
                objBase.Visible = bVisible;
            }
        }

        private void setObjectVisible(xpBaseObject objBase, bool bVisible)
        {
            if (objBase != null)
            {
                objBase.Visible = bVisible;
            }
        }
        
        /// <summary>
        /// Fades the scene off only if it is on air, then removes it from the cache in either case.
        /// </summary>
        private bool setSceneOfflineFade(string strSceneName, string strActionName)
        {
            xpScene objScene = getScene(strSceneName, strActionName);
            if (objScene == null)
            {
                return false;
            }

            try
            {
                if (objScene.IsOnline)
                {
                    objScene.SetOffline(m_xpTransFade);
                }
                deleteScene(strSceneName);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, strActionName + " failed. Reason: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// With AnimateOff, the director plays the caller's range before the scene goes off without
        /// a transition; otherwise the scene fades with m_xpTransFade. The cache entry is dropped
        /// afterwards.
        /// </summary>
        private bool setSceneOffline(string strSceneName, string strActionName, int nStart, int nEnd)
        {
            xpScene objScene = getScene(strSceneName, strActionName);
            if (objScene == null)
            {
                return false;
            }

            try
            {
                if (objScene.IsOnline)
                {
                    if (Globals.AnimateOff)
                    {
                        objScene.SceneDirector.PlayRange(nStart, nEnd, true);
                        objScene.SetOffline(null);
                    }
                    else
                    {
                        objScene.SetOffline(m_xpTransFade);
                    }
                }
                deleteScene(strSceneName);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, strActionName + " failed. Reason: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// An offline scene is first put online at nStart, and then the director plays from nStart
        /// to nEnd.
        /// </summary>
        private bool setSceneOnline(string strSceneName, string strActionName, int nStart, int nEnd)
        {
            xpScene objScene = getScene(strSceneName, strActionName);
            if (objScene == null)
            {
                return false;
            }

            try
            {
                if (!objScene.IsOnline)
                {
                    objScene.SetOnline(nStart, 0, 0, null);
                }
                objScene.SceneDirector.PlayRange(nStart, nEnd, true);

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.Error, strActionName + " failed. Reason: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// The named object must be a text object, or the cast throws. A missing object gives an
        /// empty string.
        /// </summary>
        private string getSceneTextValue(xpScene objScene, string strTextName)
        {
            xpBaseObject objBaseText = null;

            objScene.GetObjectByName(strTextName, out objBaseText);

            if (objBaseText != null)
            {
                xpTextObject objTextObject = (xpTextObject)objBaseText;
                return objTextObject.Text;
            }

            return string.Empty;
        }

        private bool setSceneTextValue(xpScene objScene, string strTextName, string strValue)
        {
            xpBaseObject objBaseText = null;

            objScene.GetObjectByName(strTextName, out objBaseText);

            if (objBaseText != null)
            {
                xpTextObject objTextObject = (xpTextObject)objBaseText;

                objTextObject.Text = strValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves an unchanged text alone, so repeating a value causes no flicker. Otherwise the
        /// text fades to 0, is replaced, then fades back to 100.
        /// </summary>
        private bool setSceneTextValueWithFade(xpScene objScene, string strTextName, string strValue)
        {
            xpBaseObject objBaseText = null;

            objScene.GetObjectByName(strTextName, out objBaseText);

            if (objBaseText != null)
            {
                xpTextObject objTextObject = (xpTextObject)objBaseText;

                if (objTextObject.Text != strValue)
                {
                    objTextObject.FadeTo(0.0, 1, 0, true);
                    objTextObject.Text = strValue;
                    objTextObject.FadeTo(100.0, 1, 0, false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the text directly, with no fade and no online check.
        /// </summary>
        private bool setSceneTextValueWithFadeIfOnline(xpScene objScene, string strTextName, string strValue)
        {
            return setSceneTextValue(objScene, strTextName, strValue);
        }
        
        private bool setSceneTextValue(xpBaseObject objBaseText, string strValue)
        {
            if (objBaseText != null)
            {
                xpTextObject objTextObject = (xpTextObject)objBaseText;
                objTextObject.Text = strValue;
                return true;
            }

            return false;
        }

        private bool setSceneTextValue(xpScene objScene, string strTextName, string strValue, out xpBaseObject objBase)
        {
            objScene.GetObjectByName(strTextName, out objBase);

            if (objBase != null)
            {
                xpTextObject objTextObject = (xpTextObject)objBase;
                objTextObject.Text = strValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Assigns the material to slot 0 of the named object, and returns false when the object is
        /// missing.
        /// </summary>
        private bool setSceneMatValue(xpScene objScene, string strMatName, xpMaterial matValue)
        {
            xpBaseObject objBase = null;
            objScene.GetObjectByName(strMatName, out objBase);

            if (objBase != null)
            {
                objBase.SetMaterial(0, matValue);
                return true;
            }

            return false;
        }
        

        /// <summary>
        /// Points the engine material at Logos\&lt;code&gt;\&lt;code&gt;.*. When the material or
        /// the file is missing, null is assigned to the image object instead. Returns whether a
        /// material was applied; a shader error is logged but still counts as applied.
        /// </summary>
        private bool setSceneTeamLogo(xpScene objScene, string strMatName, string strImgName, string strTeamCode, string strActionName)
        {
            xpMaterial matLogo = null;
            if (!m_xpEngine.Engine.GetMaterialByName(strMatName, ref matLogo))
            {
                ErrorLog.Log(ErrorLogType.Error, strActionName + ": Unable to get '" + strMatName + "'");
            }
            string strPath = string.Empty;
            if (matLogo != null)
            {
                strPath = findTeamLogoPath(strTeamCode);
                if (strPath.Length < 1)
                {
                    matLogo = null;
                }
            }

            if (matLogo != null)
            {
                try
                {
                    xpBaseShader objShader = null;
                    if (matLogo.GetShaderByName("Texture2D", ref objShader))
                    {
                        objShader.SetFileName(strPath);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log(ErrorLogType.Error, strActionName + ": Unable to change the Team Logo. Reason: " + ex.Message);
                }
            }

            setSceneMatValue(objScene, strImgName, matLogo);

            return (matLogo != null);
        }

        /// <summary>
        /// Falls back to the league logo name through findTeamLogoPath when the sponsor file is
        /// empty or not found. Returns true only after the Texture2D shader has been given a file.
        /// </summary>
        private bool setMatSponsorLogo(string strMatName, string strSponsorFile, string strActionName)
        {
            xpMaterial objMat = null;
            if (!m_xpEngine.Engine.GetMaterialByName(strMatName, ref objMat))
            {
                ErrorLog.Log(ErrorLogType.Error, "Unable to get " + strActionName + " Sponsor Material '" + strMatName + "'");
            }

            if (objMat != null)
            {
                string strPath = string.Empty;
                if (strSponsorFile.Length > 0)
                {
                    strPath = findSponsorLogoPath(strSponsorFile);
                }

                if (strPath.Length < 1)
                {
                    strPath = findTeamLogoPath(m_strLeagueLogoFile);
                }

                if (strPath.Length > 0)
                {
                    xpBaseShader objShader = null;
                    if (objMat.GetShaderByName("Texture2D", ref objShader))
                    {
                        objShader.SetFileName(strPath);
                        return true;
                    }
                }
            }

            return false;
        }

        private bool setMatHeadshot(string strMatName, string strHeadshotFile, string strHSFolder, string strActionName)
        {
            xpMaterial objMat = null;
            if (!m_xpEngine.Engine.GetMaterialByName(strMatName, ref objMat))
            {
                ErrorLog.Log(ErrorLogType.Error, "Unable to get " + strActionName + " Headshot Material '" + strMatName + "'");
            }

            if (objMat != null)
            {
                string strPath = string.Empty;
                if (strHeadshotFile.Length > 0)
                {
                    strPath = findHeadshotPath(strHeadshotFile, strHSFolder);
                }

                if (strPath.Length > 0)
                {
                    xpBaseShader objShader = null;
                    if (objMat.GetShaderByName("Texture2D", ref objShader))
                    {
                        objShader.SetFileName(strPath);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the material from slot 0 of the image object itself and points its texture at a
        /// file from the flat Logos layout. The object is shown on success, and hidden when the
        /// object, material or file is missing.
        /// </summary>
        private bool setSceneLeagueLogo(xpScene objScene, string strImgName, string strLogoFile, string strActionName)
        {
            xpMaterial matLogo = null;

            xpBaseObject objBase = getSceneObject(objScene, strImgName);
            if (objBase != null)
            {
                objBase.GetMaterial(0, out matLogo);
            }
            string strPath = string.Empty;
            if (matLogo != null)
            {
                strPath = findLeagueLogoPathOld(strLogoFile);
                if (strPath.Length < 1)
                {
                    matLogo = null;
                }
            }

            if (matLogo != null)
            {
                try
                {
                    xpBaseShader objShader = null;
                    if (matLogo.GetShaderByName("Texture2D", ref objShader))
                    {
                        objShader.SetFileName(strPath);
                    }

                    setSceneObjectVisible(objScene, strImgName, true);
                    setSceneMatValue(objScene, strImgName, matLogo);
                }
                catch (Exception ex)
                {
                    ErrorLog.Log(ErrorLogType.Error, strActionName + ": Unable to change the League Logo. Reason: " + ex.Message);
                }
            }
            else
            {
                setSceneObjectVisible(objScene, strImgName, false);
            }

            return (matLogo != null);
        }
        #endregion
    }
}
