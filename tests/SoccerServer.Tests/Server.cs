/*
 * Shared fixtures for the engine tests. Defaults resets the static Globals to a known layout, and
 * Open builds an XPrs on top of that and registers one client. The extension methods read scene,
 * tag and controller state back from the XPression engine that XPrs drives. Output and Logged
 * capture the console text and the error log text produced around an action. Globals, the console
 * and the log file are all process-wide, so the assembly attribute turns off parallel test runs to
 * stop tests from overwriting each other's state.
 */
using System;
using System.IO;
using MineRia;
using SolvaNex;
using SoccerServer;
using XPression;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoccerServer.Tests
{
    /// <summary>
    /// Opens XPrs against the placeholder project through the XPression stand-in, with a new
    /// leagues folder, and reads results back through the stand-in's state.
    /// </summary>
    static class Server
    {
        /// <summary>
        /// Expected next to the test binaries; Defaults points Globals.ProjectFile at this path.
        /// </summary>
        public static readonly string ProjectFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Soccer.xpf");

        public static string NewFolder()
        {
            // A GUID without hyphens gives each call its own folder, so league files from one test
            // never appear in another.
            string strFolder = Path.Combine(Path.GetTempPath(), "soccer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        public static void Defaults()
        {
            // Clearing the client list lets Open register its client even if an earlier test left
            // one open, since Defaults turns multiple clients off.
            Globals.LstClientIDs.Clear();
            Globals.ProjectFile = ProjectFile;
            Globals.LeaguesFolder = NewFolder() + Path.DirectorySeparatorChar;
            Globals.LoadProject = true;
            Globals.AllowMultiClients = false;
            Globals.AnimateOn = true;
            Globals.AnimateOff = false;
            // The scorebar and the other graphics share framebuffer 0 but sit on layers 0 and 1;
            // the BigScore tests rely on these layers being different.
            Globals.FramebufferScorebar = Globals.FramebufferOthers = Globals.LayerScorebar = 0;
            Globals.LayerOthers = 1;
        }

        public static XPrs Open()
        {
            Defaults();
            XPrs xprs = new XPrs();
            string strMsg = string.Empty;
            // Version 5 and client id "client" are the values later tests pass to Close and
            // IsOpened; on failure the server's message becomes the assert text.
            Assert.True(xprs.Open(5, "client", ref strMsg), strMsg);
            return xprs;
        }

        /// <summary>
        /// The scene is looked up by name on every call, so each read reflects the engine's current
        /// scene object.
        /// </summary>
        public static RallaTixScene Scene(this XPrs xprs, string strScene)
        {
            return xprs.Engine.GetScene(strScene);
        }

        public static bool Online(this XPrs xprs, string strScene)
        {
            return xprs.Scene(strScene).IsOnline;
        }

        public static string Text(this XPrs xprs, string strScene, string strTag)
        {
            return xprs.Scene(strScene).GetTagText(strTag);
        }

        public static bool Visible(this XPrs xprs, string strScene, string strTag)
        {
            return xprs.Scene(strScene).TagObject(strTag).Visible;
        }

        public static int Position(this XPrs xprs, string strScene, string strController)
        {
            return xprs.Scene(strScene).GetRallaTixAnimController(strController).Position;
        }

        /// <summary>
        /// Reads the named shader from material 0 of the tag. Backslashes become forward slashes so
        /// that EndsWith path assertions hold on any platform.
        /// </summary>
        public static string ShaderFile(this RallaTixScene scene, string strTag, string strShader)
        {
            xpMaterial mat = null;
            xpBaseShader shader = null;
            scene.TagObject(strTag).GetMaterial(0, out mat);
            mat.GetShaderByName(strShader, ref shader);
            return shader.FileName.Replace('\\', '/');
        }

        /// <summary>
        /// What the stand-in wrote to standard output while the action ran.
        /// </summary>
        public static string Output(Action action)
        {
            // The previous writer is restored in finally, so a failing action does not leave
            // console output redirected for later tests.
            TextWriter writerOld = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(writerOld);
            }

            // Read only after restoring the console, so the result holds just the text written
            // during the action.
            return writer.ToString();
        }

        /// <summary>
        /// The error log lines written while the action ran.
        /// </summary>
        public static string Logged(Action action)
        {
            string strLog = Utils.SystemDataFolder() + ErrorLog.LogFile;
            // Recording the length before the action lets the seek below skip everything already
            // in the log; a missing log counts as length 0.
            long nStart = File.Exists(strLog) ? new FileInfo(strLog).Length : 0;
            action();
            // OpenOrCreate covers a log that still does not exist after the action.
            // FileShare.ReadWrite lets this open succeed while another handle has the file open
            // for writing.
            using (FileStream stream = new FileStream(strLog, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(nStart, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        public static string WriteFile(string strFolder, string strName)
        {
            Directory.CreateDirectory(strFolder);
            string strPath = Path.Combine(strFolder, strName);
            // The content does not matter; the tests only check that the file's path gets picked
            // up.
            File.WriteAllText(strPath, "placeholder");
            return strPath;
        }
    }
}
