/*
 * Creates a SQL CE database file with a new GUID name in the temp folder, opens a connection to
 * it, and cycles that connection on timers until Terminate closes it and deletes the file. Every
 * 30 minutes the master timer closes the connection and enables the dump timer, whose next tick 5
 * seconds later disables itself and reopens it. All state is static, and Terminate and both timer
 * handlers run under SyncRoot. Initialise sets the file name and connection string that every
 * later step uses.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Timers;

namespace VALNEVIK.Huxley.Server.Common
{
    /// <summary>
    /// This class keeps a connection open on a temporary sql ce instance.
    /// </summary>
    internal static class PersistentSqlCeConnection
    {
        /// <summary>
        /// {0} receives the temp file path built in Initialise.
        /// </summary>
        private const string ConnectionStringFormat =
            "Data Source={0};Max Database Size = 256;Persist Security Info = False";

        /// <summary>
        /// Created on the first master tick and reused after that; null before then and after
        /// Cleanup.
        /// </summary>
        private static Timer _dumpTimer;

        private static Timer _masterTimer;

        private static SqlCeConnection _connection;
        private static readonly object SyncRoot = new object();
        private static string _sessionFilename;
        private static string _sessionConnectionString;

        internal static void Initialise()
        {
            // A fresh GUID gives each Initialise its own file, such as a name of the form
            // <guid>.sdf under the temp path.
            _sessionFilename = Path.Combine(Path.GetTempPath(), string.Format("{0}.sdf", Guid.NewGuid()));
            _sessionConnectionString = string.Format(ConnectionStringFormat, _sessionFilename);

            using (var engine = new SqlCeEngine(_sessionConnectionString))
            {
                // The database file has to exist before ConnectToTemporaryDatabase can open it.
                engine.CreateDatabase();
            }

            ConnectToTemporaryDatabase();

            // The master timer only starts once the first connection is open.
            InitialiseMasterTimer();
        }

        /// <summary>
        /// Timers are stopped before disconnecting, and under the ticks' lock, so no tick reopens
        /// the connection after shutdown.
        /// </summary>
        internal static void Terminate()
        {
            lock (SyncRoot)
            {
                StopMasterTimer();
                StopDumpTimer();

                DisconnectFromTemporaryDatabase();
                Cleanup();
            }
        }

        private static void ConnectToTemporaryDatabase()
        {
            // A new connection object is built each time because DisconnectFromTemporaryDatabase
            // disposes the old one and nulls the field.
            _connection = new SqlCeConnection(_sessionConnectionString);
            _connection.Open();
        }

        private static void InitialiseMasterTimer()
        {
            // Keeps repeated calls from attaching a second master timer.
            if (_masterTimer != null) 
                return;

            // 1,800,000 ms is 30 minutes, and AutoReset makes it fire every 30 minutes.
            _masterTimer = new Timer
                               {
                                   Interval = 1800000,
                                   AutoReset = true
                               };
            _masterTimer.Elapsed += MasterTimerElapsed;
            _masterTimer.Enabled = true;
        }

        /// <summary>
        /// Runs on a thread pool thread, so it takes the lock that Terminate and the dump timer
        /// hold, and does nothing once Terminate has dropped its timer.
        /// </summary>
        private static void MasterTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (SyncRoot)
            {
                if (sender != _masterTimer)
                    return;

                DisconnectFromTemporaryDatabase();

                CreateAndEnableDumpTimer();
            }
        }

        private static void DisconnectFromTemporaryDatabase()
        {
            // Already null if Terminate runs while the dump timer is still waiting to reopen.
            if (_connection == null) 
                return;

            _connection.Close();
            _connection.Dispose();
            _connection = null;
        }

        private static void CreateAndEnableDumpTimer()
        {
            if (_dumpTimer == null)
            {
                // 5000 ms is 5 seconds.
                _dumpTimer = new Timer
                                 {
                                     Interval = 5000,
                                     AutoReset = true
                                 };
                _dumpTimer.Elapsed += DumpTimerElapsed;
            }
            // Enabled is set outside the null check, so each master tick restarts the same timer.
            _dumpTimer.Enabled = true;
        }

        private static void DumpTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (SyncRoot)
            {
                // After Cleanup nulls _dumpTimer, a tick already queued fails this check and
                // returns without reopening.
                if (sender != _dumpTimer)
                    return;

                // Turning the timer off makes it reopen once per master tick despite AutoReset.
                _dumpTimer.Enabled = false;

                ConnectToTemporaryDatabase();
            }
        }

        private static void StopMasterTimer()
        {
            if (_masterTimer == null) 
                return;

            _masterTimer.Enabled = false;
            // Detaching the handler keeps a stopped timer from reaching MasterTimerElapsed.
            _masterTimer.Elapsed -= MasterTimerElapsed;
        }

        private static void StopDumpTimer()
        {
            if (_dumpTimer == null) 
                return;

            _dumpTimer.Enabled = false;
            _dumpTimer.Elapsed -= DumpTimerElapsed;
        }

        private static void Cleanup()
        {
            // Nulling the timers makes queued ticks fail their sender checks and lets a later
            // Initialise build a new master timer.
            _masterTimer = null;
            _dumpTimer = null;

            try
            {
                // An IOException here is swallowed, and the file stays in the temp folder.
                File.Delete(_sessionFilename);
            }
            catch (IOException)
            {
            }
        }
    }
}
