/*
 * Holds process-wide settings as static fields with built-in defaults, and stores a subset of them
 * in an INI file inside the program's machine-wide data folder. ReadPreferences loads each stored
 * key and passes the current field value as the default, so a missing key keeps the built-in
 * value. When the file does not exist, WritePreferences creates it from the current values
 * instead. The lockout, trial, league path, top-line file, client ID and added/extra time fields
 * are not read or written by either method.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MineRia
{
    public class Globals
    {
        //
        // If we want to limit installations for testing or other purposes...
        //
        public static bool EnableLockout = false;
        public static DateTime LockoutDate = new DateTime(2012, 1, 31);

        public static bool EnableTrialShutdown = false;
        public static int TrialDuration = 1800;

        //
        // Global preferences
        //
        public static int Port = 65100;
        /// <summary>
        /// GetLeagueTopLines joins this directly to the league name without adding a separator, so
        /// a value is expected to end with a backslash.
        /// </summary>
        public static string LeaguesFolder = string.Empty;
        public static string LeaguePath = string.Empty;
        /// <summary>
        /// Begins with a backslash, so it reads as a path relative to some folder it is appended
        /// to.
        /// </summary>
        public static string ProjectFile = @"\Graphics\Soccer.xpf";
        public static bool AllowMultiClients = false;
        public static bool AnimateOn = true;
        public static bool AnimateOff = false;
        public static string SettingsFile = "settings.ini";
        /// <summary>
        /// Appended after LeaguesFolder and the league name in Utils.GetLeagueTopLines, so the
        /// leading backslash separates them, e.g. "...\Leagues\" + "EPL" + this gives
        /// "...\Leagues\EPL\TeamTopLines.txt".
        /// </summary>
        public static string TopLineFile = @"\TeamTopLines.txt"; 

        /// <summary>
        /// These four indices come from the XPression section; by default both framebuffers are 0,
        /// the scorebar layer is 0 and the layer for other graphics is 1.
        /// </summary>
        public static int FramebufferOthers = 0;
        public static int FramebufferScorebar = 0;
        public static int LayerScorebar = 0;
        public static int LayerOthers = 1;
        public static bool ShowUIOnConnect = true;
        public static bool LoadProject = true;

        public static List<string> LstClientIDs = new List<string>();
        //
        //
        public static string AddedTimeText = "ADDED TIME";
        public static bool AddedTimeShowSeconds = true;
        public static string ExtraTimeText = "EXTRA TIME";

        public static void ReadPreferences()
        {
            // SystemDataFolder already ends with a backslash, so the file name is appended
            // directly.
            string strPreferencesPath = Utils.SystemDataFolder() + SettingsFile;

            // Create the settings.ini file if it doesn't exist
            if (!File.Exists(strPreferencesPath))
            {
                // A missing file is written out from the current field values, which are exactly
                // what the reads below would return, so nothing more needs to be read.
                WritePreferences();
                return;
            }
            
            // Read the preferences file
            MineRia.IniFile ini = new MineRia.IniFile(strPreferencesPath);
            
            //
            // Read values from ini file else use the current default value.
            //
            AnimateOn = ini.ReadValueSaveIfMissing("Output", "AnimateOn", AnimateOn);
            AnimateOff = ini.ReadValueSaveIfMissing("Output", "AnimateOff", AnimateOff);
            // Port is stored as an integer, so its default of 65100 is passed as an int.
            Port = ini.ReadValueSaveIfMissing("Network", "Port", Port);
            ProjectFile = ini.ReadValueSaveIfMissing("Graphics", "ProjectFile", ProjectFile);
            LeaguesFolder = ini.ReadValueSaveIfMissing("Leagues", "Folder", LeaguesFolder);
            AllowMultiClients = ini.ReadValueSaveIfMissing("Server", "AllowMultipleClients", AllowMultiClients);
            ShowUIOnConnect = ini.ReadValueSaveIfMissing("Xpression", "ShowXpressionUI", ShowUIOnConnect);
            //
            // Additional Xpression settings
            LoadProject = ini.ReadValueSaveIfMissing("XPression", "LoadProject", LoadProject);
            FramebufferScorebar = ini.ReadValueSaveIfMissing("XPression", "FramebufferScorebar", FramebufferScorebar);
            FramebufferOthers = ini.ReadValueSaveIfMissing("XPression", "FramebufferOthers", FramebufferOthers);
            LayerScorebar = ini.ReadValueSaveIfMissing("XPression", "LayerScorebar", LayerScorebar);
            LayerOthers = ini.ReadValueSaveIfMissing("XPression", "LayerOthers", LayerOthers);
        }

        public static void WritePreferences()
        {
            MineRia.IniFile ini;
            // Every persisted key is written each time, whether or not the file exists, using the
            // same sections and key names that ReadPreferences reads.
            string strPreferencesPath = Utils.SystemDataFolder() + SettingsFile;

            ini = new MineRia.IniFile(strPreferencesPath);

            ini.WriteValue("Output", "AnimateOn", AnimateOn);
            ini.WriteValue("Output", "AnimateOff", AnimateOff);
            ini.WriteValue("Network", "Port", Port);
            ini.WriteValue("Graphics", "ProjectFile", ProjectFile);
            ini.WriteValue("Leagues", "Folder", LeaguesFolder);
            ini.WriteValue("Server", "AllowMultipleClients", AllowMultiClients);
            ini.WriteValue("Xpression", "ShowXpressionUI", ShowUIOnConnect);
            ini.WriteValue("XPression", "LoadProject", LoadProject);
            ini.WriteValue("XPression", "FramebufferScorebar", FramebufferScorebar);
            ini.WriteValue("XPression", "FramebufferOthers", FramebufferOthers);
            ini.WriteValue("XPression", "LayerScorebar", LayerScorebar);
            ini.WriteValue("XPression", "LayerOthers", LayerOthers);
        }
    }
}
