/*
 * Starts the server: Start refuses after the lockout date, reads the preferences and publishes one
 * remote object. Main then runs a message loop with no form, which ends after the trial time when
 * that is enabled.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Windows.Forms;

using SoccerRemote;
using MineRia;

namespace SoccerServer
{
    public static class Program
    {
        /// <summary>
        /// Clients reach the server at tcp://HOST:PORT/SoccerServer.
        /// </summary>
        public const string RemoteUri = "SoccerServer";

        [STAThread]
        static void Main()
        {
            if (!Start())
            {
                MessageBox.Show("This version of the Soccer Bug Server has expired.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (Globals.EnableTrialShutdown)
            {
                Timer timerTrial = new Timer();
                // TrialDuration counts seconds, so 600 gives 600000 ms. It must be at least one,
                // since an Interval below 1 throws.
                timerTrial.Interval = Globals.TrialDuration * 1000;
                timerTrial.Tick += delegate { Application.Exit(); };
                timerTrial.Start();
            }

            // With no form, this loop runs until Application.Exit, keeping the channel serving
            // clients.
            Application.Run();
        }

        /// <summary>
        /// Reads the settings and publishes one XPrs on a TCP channel at Globals.Port, unless the
        /// lockout date has passed.
        /// </summary>
        public static bool Start()
        {
            if (Globals.EnableLockout && DateTime.Now > Globals.LockoutDate)
            {
                ErrorLog.Log(ErrorLogType.Error, "The Soccer Bug Server expired on " + Globals.LockoutDate.ToShortDateString());
                return false;
            }

            Globals.ReadPreferences();

            ChannelServices.RegisterChannel(new TcpChannel(Globals.Port), false);
            // One instance serves every client, so all clients share its state.
            RemotingServices.Marshal(new XPrs(), RemoteUri, typeof(ISoccerRemote));
            return true;
        }
    }
}
