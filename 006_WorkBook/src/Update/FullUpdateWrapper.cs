using System;
using System.Linq;
using WorkBook.Update;
using System.ComponentModel;
using System.IO;
using WorkBook.SQL;
using WorkBook.Access;
using System.Data.SqlClient;
using System.Threading;
using System.ServiceModel;
using WorkBook.VersionReporting;
using System.Windows.Forms;
using System.Diagnostics;

namespace WorkBook.Update
{
    /// <summary>
    /// Holds the options for one update run and the state that DoWork shares with its rollback
    /// path. An instance runs one update at a time, because BackgroundWorker.RunWorkerAsync throws
    /// while the worker is busy.
    /// </summary>
    public class FullUpdateWrapper
    {
        #region Propeties

        /// <summary>
        /// Rebuilds the database into a new one at ToRelease.BuildNo. It must be set whenever the
        /// release's build differs from the database's, and the backend stage rejects it when the
        /// two builds are equal.
        /// </summary>
        public bool Backend { get; set; }
        /// <summary>
        /// Outside the debugger, the backend and frontend stages demand both this and StaticData.
        /// Both are cleared when the catalog name contains wbmaster.
        /// </summary>
        public bool PatchData { get; set; }
        public bool StaticData { get; set; }
        public bool Frontend { get; set; }
        public bool WebAccess { get; set; }
        /// <summary>
        /// Takes the Silverlight site offline before any database stage runs and replaces its files
        /// afterwards. The target is NewSilverlightPath, or system variable 654 when that is empty.
        /// </summary>
        public bool Silverlight { get; set; }
        public bool UseSSLWebConfig { get; set; }
        public bool UseSSLReverseProxy { get; set; }
        /// <summary>
        /// Same pattern as Silverlight for the V9 site, which also has its API subfolder taken
        /// offline and back online. The folder is NewV9WebsiteDirectory, or system variable
        /// V9WebSiteDirectory when that is empty.
        /// </summary>
        public bool UpdateV9 { get; set; }
        public bool UseSilverlightCDN { get; set; }
        /// <summary>
        /// Runs after all file stages: shrink, back up, drop and restore the database under its own
        /// name.
        /// </summary>
        public bool DropAndRestoreDatabase { get; set; }
        /// <summary>
        /// Collation for the new backend database. When it is null or empty, the collation of the
        /// renamed original database is reused.
        /// </summary>
        public string NewCollation { get; set; }
        /// <summary>
        /// Passed to BackendUpdateExecute as 1 or 0, but only for target builds of 802009 and
        /// above.
        /// </summary>
        public bool ExcludeBackup { get; set; }
        public bool SkipFreeDiskCheck { get; set; }
        /// <summary>
        /// When true, a failing pre-update check asks the user through UserPrompt whether to go on
        /// instead of aborting at once.
        /// </summary>
        public bool AllowIgnoreUpdateCheck { get; set; }

        /// <summary>
        /// When true, the backend, patch, static, frontend, web access and Silverlight packages are
        /// read from the LocalData paths below instead of being fetched by build and patch number.
        /// The pack list also needs a non-blank LocalDataUpdatePackList.
        /// </summary>
        public bool UseLocalDataFiles { get; set; }
        public string LocalDataUpdatePack { get; set; }
        public string LocalDataUpdatePackList { get; set; }
        public string LocalDataFrontend { get; set; }
        public string LocalDataStaticData { get; set; }
        public string LocalDataPatchData { get; set; }
        public string LocalDataWebAccess { get; set; }
        public string LocalDataSilverlight { get; set; }
        public string LocalDataV9 { get; set; }

        /// <summary>
        /// Target folders. When one is empty, the path comes from a system variable read from the
        /// database: 146 for the frontend, 205 for web access, 654 for Silverlight and
        /// V9WebSiteDirectory for V9.
        /// </summary>
        public string NewFrontendPath { get; set; }
        public string NewWebAccessPath { get; set; }
        public string NewSilverlightPath { get; set; }
        public string NewV9WebsiteDirectory { get; set; }

        /// <summary>
        /// Debugging stop: the backend stage halts just before BackendUpdateExecute and leaves the
        /// renamed and new databases in place. The catch block then leaves the system closed and
        /// the sites offline.
        /// </summary>
        public bool AbortBeforeExecutingUpdateStoredProcedure { get; set; }
        public bool EncryptDatabaseObjects { get; set; }
        /// <summary>
        /// Defaults to true in the constructor. The report call's own failures are only logged.
        /// </summary>
        public bool ReportUpdateToWorkBookSoftware { get; set; }

        /// <summary>
        /// Name of the temporary database built in the backend stage. The catch block reads it to
        /// drop that database on failure.
        /// </summary>
        private string updateDBName;
        /// <summary>
        /// Name the original database carries while the new one is built. Rollback renames it back
        /// to the catalog from ConnectionString.
        /// </summary>
        private string oldDBName;
        /// <summary>
        /// Resolved site folders, set during the pre-update checks and reused when files are
        /// replaced and when the sites come back online, including from the catch block.
        /// </summary>
        private string SilverlightPath;
        private string V9WebsiteDirectory;

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(FullUpdateWrapper));
        #endregion
        #region Events

        public event RunWorkerCompletedEventHandler RunCompleted;
        /// <summary>
        /// Called from the main worker's completed handler. BackgroundWorker raises that handler on
        /// the synchronization context captured when StartWorkAsync was called.
        /// </summary>
        public virtual void OnRunCompleted(RunWorkerCompletedEventArgs ea)
        {
            if (RunCompleted != null) RunCompleted(this, ea);
        }
        /// <summary>
        /// Raised synchronously on worker threads, never on the caller's thread: from DoWork for
        /// questions and notices, and from the status worker for server messages.
        /// </summary>
        public event UserPromptDelegate UserPrompt;
        public delegate void UserPromptDelegate(object sender, UserPromptEventArgs e);

        /// <summary>
        /// Carries one message to the UI. For questions the handler writes its answer back into
        /// Response, and DoWork reads it after the event returns.
        /// </summary>
        public class UserPromptEventArgs : EventArgs
        {
            /// <summary>
            /// Defaults to false. When no handler is attached, every question counts as declined,
            /// so a production update to a non-stable release and the other confirmations abort the
            /// run.
            /// </summary>
            public bool Response { get; set; }
            public string Message { get; private set; }
            public string Subject { get; private set; }
            /// <summary>
            /// True for notices that only inform; DoWork does not read Response for these.
            /// </summary>
            public bool IsInformation { get; private set; }
            public PromptType PromptTypeInfo { get; private set; }
            public enum PromptType
            {
                Reupdate,
                UnstabileVersion,
                Unknown
            }

            /// <summary>
            /// Leaves Message, Subject and the flags at their defaults.
            /// </summary>
            public UserPromptEventArgs()
            {

            }
            public UserPromptEventArgs(string message, string subject, bool isInformation, PromptType promtType = PromptType.Unknown)
            {
                this.Message = message;
                this.Subject = subject;
                this.IsInformation = isInformation;
                this.PromptTypeInfo = promtType;
            }
        }

        /// <summary>
        /// Logs the message even when nobody is subscribed, then raises the event. The caller
        /// inspects ea.Response only after this returns.
        /// </summary>
        public virtual void OnUserPrompt(UserPromptEventArgs ea)
        {
            log.DebugFormat("User prompt: {0}", ea.Message);
            if (UserPrompt != null)
            {
                UserPrompt(this, ea);
            }

        }
        #endregion

        #region Auto Properties
        public string ConnectionString { get; set; }
        public string WebConfigConnectionString { get; set; }

        /// <summary>
        /// The target release. DoWork reads its BuildNo, BuildPatch, Status and FromMinBuildNo, and
        /// throws ArgumentNullException when it is null.
        /// </summary>
        public UpdatePackListWrapper.UpdatePackRelease ToRelease { get; set; }

        /// <summary>
        /// Reflects only the main worker. The progress poller may still be finishing a pass after
        /// this turns false.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return bgWorkerUpdate.IsBusy;
            }
        }

        #endregion

        /// <summary>
        /// Main worker: runs DoWork and reports its result or exception through RunCompleted.
        /// </summary>
        readonly BackgroundWorker bgWorkerUpdate = new BackgroundWorker();
        /// <summary>
        /// Progress poller: started with the update database's connection string during the backend
        /// stage and cancelled after the update procedure returns or when the run completes.
        /// </summary>
        readonly BackgroundWorker bgWorkerDBUpdateStatus = new BackgroundWorker();

        /// <summary>
        /// Rollback markers. updateDBCreated is true while a temporary database exists under
        /// updateDBName. realDBRenamed is true while the original database is named oldDBName. The
        /// catch block in DoWork acts on each and clears it.
        /// </summary>
        bool updateDBCreated = false;
        bool realDBRenamed = false;
        bool didRollback = false;
        /// <summary>
        /// Captured before the backend stage. It is applied to the new database afterwards only
        /// when it was not SIMPLE, followed by a notice that a full backup is needed.
        /// </summary>
        RecoveryModel oldDbRecoveryModel = RecoveryModel.SIMPLE;
        public int MutextTimeout
        {
            get;
            set;
        }

        #region Properties
        public bool DidRollback
        {
            get { return didRollback; }
        }

        public bool DontCloseSystem { get; set; }
        #endregion

        /// <summary>
        /// Wires both workers. Only the main worker has a completed handler; the poller just stops
        /// when its loop ends.
        /// </summary>
        public FullUpdateWrapper()
        {
            bgWorkerUpdate.DoWork += new DoWorkEventHandler(bgWorkerUpdate_DoWork);
            bgWorkerUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerUpdate_RunWorkerCompleted);
            bgWorkerUpdate.WorkerReportsProgress = false;
            bgWorkerUpdate.WorkerSupportsCancellation = true;

            bgWorkerDBUpdateStatus.DoWork += new DoWorkEventHandler(bgWorkerDBUpdateStatus_DoWork);
            bgWorkerDBUpdateStatus.WorkerReportsProgress = false;
            bgWorkerDBUpdateStatus.WorkerSupportsCancellation = true;

            // Defaults that a caller may override before StartWorkAsync.
            EncryptDatabaseObjects = true;
            ReportUpdateToWorkBookSoftware = true;
            MutextTimeout = 1000;

            log.Debug("Intialized FullUpdateWrapper");
        }

        /// <summary>
        /// Convenience constructor. The other options still keep their defaults from the
        /// parameterless constructor.
        /// </summary>
        public FullUpdateWrapper(string ConnectionString, UpdatePackListWrapper.UpdatePackRelease ToRelease)
            : this()
        {
            this.ConnectionString = ConnectionString;
            this.ToRelease = ToRelease;
        }

        /// <summary>
        /// Starts DoWork on a thread-pool thread. Calling it again before RunCompleted fires throws
        /// InvalidOperationException from BackgroundWorker.
        /// </summary>
        public void StartWorkAsync()
        {

            bgWorkerUpdate.RunWorkerAsync();
        }

        /// <summary>
        /// Clears the flags left by a previous run, so the rollback path acts only on this run's
        /// steps. An exception from DoWork reaches RunCompleted as e.Error, and success puts the
        /// result string in e.Result.
        /// </summary>
        void bgWorkerUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            didRollback = false;
            updateDBCreated = false;
            realDBRenamed = false;
            e.Result = DoWork();
        }

        /// <summary>
        /// Used only for logging. It rebuilds the connection string with any non-empty password
        /// replaced by asterisks and leaves the other keywords as they are.
        /// </summary>
        private static string HidePassword(string connectionString)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            if (!string.IsNullOrEmpty(builder.Password)) builder.Password = "*****";
            return builder.ConnectionString;
        }

        /// <summary>
        /// Doubles single quotes so a name can sit inside a quoted T-SQL literal; for example a'b
        /// becomes a''b. Null stays null, which string.Format renders as an empty string.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs every stage in order on one DatabaseHelper connected to the target database. Any
        /// exception is logged, database changes are rolled back according to the flags, the system
        /// and sites are reopened, and a new exception wrapping the original is thrown. On success
        /// it returns a fixed completion message.
        /// </summary>
        private string DoWork()
        {
            // Holds the frontend file name while that stage runs. It is overwritten with the
            // completion message at the end of every successful run.
            string result = default(string);
            try
            {
                #region General Check
                log.Info("Getting information and testing");
                #region Connection Strings

                // A malformed ConnectionString throws here, before anything is changed, and goes
                // straight to the catch block.
                SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder(ConnectionString);
                if (ToRelease == null) throw new ArgumentNullException("ToRelease", "To release must be specified");
                #endregion
                #region Check if we are trying to do a bunch of other stuff to wbmaster
                // Only PatchData and StaticData are cleared. Backend stays as set, and the run
                // continues after logging the error.
                if (cb.InitialCatalog.ToLowerInvariant().Contains("wbmaster") && (PatchData || StaticData || Backend))
                {
                    log.Error("Please note that you can not update wbmaster with Patch or Static Data");
                    this.StaticData = false;
                    this.PatchData = false;
                }
                #endregion
                using (DatabaseHelper dbh = new DatabaseHelper(cb.ConnectionString))
                {
                    #region Old and New build no + pack check
                    // Build numbers as integers. Later code compares them with fixed thresholds
                    // and splits them into version parts, which needs at least six digits.
                    int OldBuildNo = dbh.GetDatabaseBuildNo();
                    int NewBuildNo = ToRelease.BuildNo;


                    // Refuses a downgrade. didRollback is set here because nothing has been
                    // changed yet, and the same holds for the other checks before the system is
                    // closed.
                    if (OldBuildNo > NewBuildNo)
                    {
                        Exception ex = new Exception(string.Format("You can not downgrade a database, please select a version higher then: {0}", OldBuildNo));
                        didRollback = true;
                        throw ex;
                    }
                    // A different build can only be reached by a backend update. For example, a
                    // database at 802068 and a release at 803010 with Backend unset throws here.
                    if (ToRelease.BuildNo != OldBuildNo && !this.Backend)
                    {
                        didRollback = true;
                        throw new System.Exception(System.String.Concat("You have selected a higher build number then the current databases. If you wish to updated to this version, please check ", "\"", "Backend", "\""));
                    }

                    // Same build but an older patch: for example, a database at patch 5 and a
                    // release at patch 3 is refused.
                    if (ToRelease.BuildNo == OldBuildNo && dbh.GetDatabaseBuildPatchNo() > ToRelease.BuildPatch)
                    {
                        didRollback = true;
                        throw new System.Exception("WorkBook does not support down patching. Please select a newer version.");
                    }
                    #endregion

                    log.Info("Checking basic info, build number, production status, etc");

                    #region Production Environment & Untestet Release
                    // Applies only to production databases and to releases whose status is not
                    // Stable.
                    if (dbh.IsProcutionDatabase() && !(ToRelease.Status == UpdatePackListWrapper.UpdatePackRelease.StatusCode.Stable))
                    {
                        // The string "0" in system variable 791 blocks the update with no prompt.
                        // Any other value leads to the confirmation below.
                        if (dbh.GetSysVariable("791") == "0")
                        {
                            didRollback = true;
                            throw new Exception("System variable: AllowPreviewReleases (791) is in affect, you are not allowed to update this database, to anything else then a stable release.");
                        }
                        UserPromptEventArgs ea = new UserPromptEventArgs(string.Format("You are about to update a production database to a {0} release!\nAre you sure you wish to do this!", ToRelease.Status), string.Empty, false, UserPromptEventArgs.PromptType.UnstabileVersion);
                        OnUserPrompt(ea);
                        if (!ea.Response)
                        {
                            Exception ex = new Exception(string.Format("User did not wish to update to a {0} release", ToRelease.Status));
                            didRollback = true;
                            throw ex;
                        }
                    }

                    // Abandoned releases are confirmed whether or not the database is production,
                    // so a production database can get both prompts.
                    if (ToRelease.Status == UpdatePackListWrapper.UpdatePackRelease.StatusCode.Abandoned)
                    {

                        UserPromptEventArgs ea = new UserPromptEventArgs(string.Format("You are about to update to an {0} release!\nAre you sure you wish to do this!", ToRelease.Status), string.Empty, false, UserPromptEventArgs.PromptType.UnstabileVersion);
                        OnUserPrompt(ea);
                        if (!ea.Response)
                        {
                            Exception ex = new Exception(string.Format("User did not wish to update to an {0} release", ToRelease.Status));
                            didRollback = true;
                            throw ex;
                        }
                    }
                    #endregion

                    #region Close System
                    // The system is closed for every backend run, and otherwise only when the
                    // database build is above 802068. For example, 802068 without Backend stays
                    // open and 802069 closes. DontCloseSystem suppresses this entirely.
                    if ((Backend || OldBuildNo > 802068) && !DontCloseSystem)
                    {
                        log.Info("Closing System to disconnect users");

                        #region Send Message if SendSessionNotificationToChannel exists
                        // Sends a logout notice through the procedure only when the database
                        // defines it.
                        if (dbh.SQLObjectExist("SendSessionNotificationToChannel", ObjectType.P))
                        {
                            dbh.RunSQLCode("EXEC SendSessionNotificationToChannel 'Logout', 'The system is about to update and will be back shortly'", false);
                        }
                        // Marks the system closed through the helper. The flag is read back and
                        // cleared near the end of the run, and again in the catch block.
                        dbh.CloseSystem = true;

                        if (dbh.IsProcutionDatabase())
                        {
                            log.Debug("Production database, please wait!");
                            // Grace period for clients before the update starts: 60 seconds for
                            // builds below 803006 and 10 seconds from 803006 on. For example,
                            // 803005 waits 60 seconds.
                            int waitSeconds = 60;
                            if (!(OldBuildNo < 803006))
                            {
                                waitSeconds = 10;
                            }
                            Stopwatch watch = new Stopwatch();
                            watch.Start();
                            while (watch.Elapsed.TotalSeconds < waitSeconds)
                            {
                                log.InfoFormat("Waiting {0:00}s for clients to close", waitSeconds - watch.Elapsed.TotalSeconds);
                                Thread.Sleep(1000);

                            }
                            watch.Stop();

                            #region Wait for Agents to finish
                            Stopwatch agentWatch = new Stopwatch();
                            agentWatch.Start();
                            // Polls once a second for active agents that are still running, and
                            // stops after about 120 seconds even if some remain.
                            while (dbh.RunSQLCodeScalar<int>("SELECT COUNT(AgentExecId) FROM AgentSchedule WHERE IsActive = 1 AND IsRunning = 1") > 0 && agentWatch.Elapsed.TotalSeconds < 120)
                            {
                                log.InfoFormat("Wating for all Agents to be shutdown, maximum wait remaining {0:000}", 120 - agentWatch.Elapsed.TotalSeconds);
                                Thread.Sleep(1000);
                            }
                            agentWatch.Stop();
                            #endregion
                        }
                        #endregion
                    }
                    #endregion



                    #region Silverlight
                    // Checks the Silverlight target before any database change, so a bad path or a
                    // locked file stops the run early.
                    if (Silverlight)
                    {
                        SilverlightPath = this.NewSilverlightPath;
                        #region Backup Existing
                        if (string.IsNullOrEmpty(SilverlightPath))
                        {
                            SilverlightPath = dbh.GetSysVariable("654");
                        }
                        if (!Directory.Exists(SilverlightPath))
                        {
                            throw new System.Exception("The Silverlight path is not valid! Please correct basic setting 654 or set the path manualy.");
                        }
                        string lockedFile;
                        // Any locked file in the site folder aborts the run, with that file's name
                        // in the message.
                        if (FileHandling.AnyFilesLocked(SilverlightPath, out lockedFile))
                        {
                            didRollback = true;
                            throw new System.Exception(string.Format("The file: {0} was locked", lockedFile));
                        }
                        log.Info("Set website offline for update");
                        // Takes the site offline now. The success path and the catch block both
                        // bring it back online.
                        FileHandling.SetAppOnline(false, SilverlightPath);
                        #endregion
                    }

                    // Same checks for the V9 site. An empty path after the fallback throws
                    // NotImplementedException, and a path that does not exist throws a general
                    // exception.
                    if (UpdateV9)
                    {
                        V9WebsiteDirectory = this.NewV9WebsiteDirectory;
                        #region Backup Existing
                        if (string.IsNullOrEmpty(V9WebsiteDirectory)) V9WebsiteDirectory = dbh.GetSysVariable("V9WebSiteDirectory");
                        if (string.IsNullOrEmpty(V9WebsiteDirectory)) throw new NotImplementedException("Empty paths for V9 Website directory is not supported.");
                        if (!Directory.Exists(V9WebsiteDirectory)) throw new System.Exception("V9 Website Directory path is invalid.");
                        string lockedFile;
                        if (FileHandling.AnyFilesLocked(V9WebsiteDirectory, out lockedFile))
                        {
                            didRollback = true;
                            throw new System.Exception(string.Format("The file: {0} was locked", lockedFile));
                        }
                        log.Info("Set V9 Website offline");
                        FileHandling.SetAppOnline(false, V9WebsiteDirectory);
                        // The API subfolder is taken offline separately, and it is brought back
                        // online separately later.
                        FileHandling.SetAppOnline(false, Path.Combine(V9WebsiteDirectory, "API"));
                        #endregion
                    }
                    #endregion
                    #endregion



                    #region Get Package list
                    log.Info("Getting PackList");
                    UpdatePackListWrapper packlist;
                    // A failure to load the pack list marks the run as rolled back and rethrows
                    // the original exception unchanged.
                    try
                    {
                        // Reads the list from the local file only when both the flag is set and
                        // the path is non-blank; otherwise the parameterless constructor is used.
                        if (UseLocalDataFiles && !string.IsNullOrWhiteSpace(this.LocalDataUpdatePackList))
                        {
                            packlist = new UpdatePackListWrapper(LocalDataUpdatePackList);
                        }
                        else
                        {
                            packlist = new UpdatePackListWrapper();
                        }

                    }
                    catch
                    {
                        didRollback = true;
                        throw;
                    }
                    #endregion

                    #region Backend
                    // Backend stage: rebuild the database into a new one at NewBuildNo, then swap
                    // names so the new database takes the original name.
                    if (Backend)
                    {
                        #region Basic Checks
                        // An attached debugger skips the rule that backend updates need both patch
                        // and static data.
                        if ((!StaticData || !PatchData) && !System.Diagnostics.Debugger.IsAttached)
                        {
                            throw new Exception("You need to select both Pack and Static Data to update the backend");
                        }

                        // Reached only with Backend set, because a differing build without Backend
                        // was rejected earlier. Equal builds are refused here.
                        if (OldBuildNo == NewBuildNo)
                        {
                            didRollback = true;
                            throw new Exception(string.Format("The Backend checkbox should not be checked, unless updating to a higher build number!\nEither uncheck the Backend checkbox, or select a new version with a build number which is over {0}.", NewBuildNo));
                        }
                        // The release states the lowest build it can upgrade from. A database
                        // below that must first be upgraded to an intermediate release.
                        if (OldBuildNo < ToRelease.FromMinBuildNo)
                        {
                            didRollback = true;
                            throw new Exception(string.Format("Database needs to be at least version: {0} if you wish to update to version {1}", ToRelease.FromMinBuildNo, NewBuildNo));
                        }

                        log.Info("Checking SQL Server disk space");
                        // Returns free space on the data file's drive divided by the data file
                        // size, both in MB. size counts 8 KB pages, so 256000 pages give 2000 MB,
                        // and 10000 MB free gives a ratio of 5.
                        decimal sizetospace = dbh.RunSQLCodeScalar<decimal>(@"DECLARE @DatabaseSize decimal,
                                                                                             @DatabaseDriveLetter CHAR(1),
                                                                                             @DatabaseDriveFreeSpace decimal
                                                                                     
                                                                                     DECLARE @FixedDrives TABLE(
                                                                                                 Drive CHAR(1),
                                                                                     
                                                                                                 [MB Free] INT
                                                                                             )
                                                                                     
                                                                                     -- Get the database size
                                                                                     SELECT
                                                                                         @DatabaseSize = (size * 8) / 1024,
                                                                                         @DatabaseDriveLEtter = LEFT(physical_name, 1)
                                                                                     FROM
                                                                                         sys.database_files
                                                                                     WHERE
                                                                                         [type] = 0
                                                                                     
                                                                                     -- Get the free space
                                                                                     INSERT INTO @FixedDrives
                                                                                     EXEC xp_fixeddrives
                                                                                     
                                                                                     
                                                                                     SELECT @DatabaseDriveFreeSpace = [MB Free]
                                                                                     FROM @FixedDrives
                                                                                     WHERE Drive = @DatabaseDriveLetter
                                                                                     
                                                                                     SELECT @DatabaseDriveFreeSpace / @DatabaseSize AS SizeToSpace");
                        if (!this.SkipFreeDiskCheck)
                        {
                            // A ratio below 3 aborts. For example, 5000 MB free against a 2000 MB
                            // database gives 2.5 and throws.
                            if (sizetospace < 3)
                            {
                                didRollback = true;
                                throw new Exception("The servers free disk space is less than 3 times the current utilization of the database");
                            }
                        }
                        else
                        {
                            log.Warn("Skipped disk space check");
                        }
                        #endregion

                        // Read while the helper is still connected to the original database,
                        // before it is renamed.
                        oldDbRecoveryModel = dbh.GetRecoveryModel();

                        log.Info("Running checks");

                        #region Excute checks
                        // Runs only checks whose range lies inside the upgrade. For an upgrade
                        // from 802068 to 803010, a check from 802068 to 803000 runs, while one
                        // starting at 802000 or ending at 803020 does not.
                        foreach (UpdatePackListWrapper.UpdatePackCheckProcudure check in packlist.UpdatePackCheckProcudureList.Where(x => x.FromBuildNo >= OldBuildNo && x.ToBuildNo <= NewBuildNo))
                        {
                            // First runs the check's code, which defines the procedure, then
                            // executes it by name.
                            dbh.RunSQLCode(check.SPCode);
                            object reponse = dbh.RunSQLCodeScalar(string.Format("EXEC {0}", check.SPName));
                            // A string result is a failure message. Any other result, including
                            // null, counts as a pass and is only logged.
                            if (reponse is string)
                            {
                                Exception ex = new Exception(reponse.ToString());
                                log.Fatal(ex.Message);
                                if (AllowIgnoreUpdateCheck)
                                {
                                    var e = new UserPromptEventArgs(ex.Message, "The update check failed, do you wish to ignore it?", false);

                                    OnUserPrompt(e);
                                    if (!e.Response)
                                    {
                                        didRollback = true;
                                        throw ex;
                                    }
                                }
                                else
                                {
                                    didRollback = true;
                                    throw ex;
                                }
                            }
                            else
                            {
                                log.DebugFormat("Result for: {0} Result: {1}", check.SPName, reponse);
                            }
                        }
                        #endregion
                        // Master connection used to rename and create databases, since they cannot
                        // be renamed from a connection bound to themselves.
                        SqlConnectionStringBuilder masterCb = new SqlConnectionStringBuilder(cb.ConnectionString);
                        masterCb.InitialCatalog = "master";
                        log.DebugFormat("Created master connection string: {0}", HidePassword(masterCb.ConnectionString));

                        log.Info("Getting Update Package");
                        // The package supplies the rename procedure, the Access tables copied into
                        // the new database and the BackendUpdateExecute procedure.
                        using (UpdatePackageWrapper packwrap = UseLocalDataFiles ? new UpdatePackageWrapper(LocalDataUpdatePack) : new UpdatePackageWrapper(NewBuildNo, ToRelease.BuildPatch))
                        {
                            log.DebugFormat("Closing database connection to: {0}", HidePassword(dbh.SqlConnectionString));
                            // The helper's own connection is closed so it does not hold the
                            // database while it is renamed. It is reopened after the rename back.
                            dbh.CloseConnection();
                            log.Info("Renaming Database");
                            // For catalog Prod upgrading from 802068 to 803010, this gives
                            // Prod_803010_ followed by a file-time number and _Update, and
                            // Prod802068OLD. The file time keeps repeated runs from clashing.
                            updateDBName = string.Format("{0}_{1}_{2}_Update", cb.InitialCatalog, NewBuildNo, DateTime.Now.ToFileTime());
                            oldDBName = string.Format("{0}{1}OLD", cb.InitialCatalog, OldBuildNo);
                            log.DebugFormat("Update database name: {0}", updateDBName);
                            log.DebugFormat("Old database name: {0}", oldDBName);

                            #region Create new database
                            using (DatabaseHelper master = new DatabaseHelper(masterCb.ConnectionString))
                            {

                                #region Rename Database
                                // Replaces UTL_RenameDB on master with the package's version. Drop
                                // and create are committed together.
                                using (SqlTransaction trans = master.BeginTransaction())
                                {

                                    master.RunSQLCode("IF EXISTS (SELECT * FROM sys.sysobjects WHERE name = 'utl_renamedb' AND xtype = 'p')\n" +

"DROP PROCEDURE utl_renamedb"
                                        , false);
                                    master.RunSQLCode(packwrap.GetSQLCodeFromObjName("UTL_RenameDB"), false);

                                    trans.Commit();
                                }
                                #endregion
                                // Moves the original out of the way. From here on, a failure must
                                // rename it back, so realDBRenamed is set right after.
                                master.RunSQLCode(string.Format("EXEC UTL_RenameDB '{0}', '{1}'", SqlLiteral(cb.InitialCatalog), SqlLiteral(oldDBName)));

                                log.Debug("Database renamed, rollback is now posible");
                                realDBRenamed = true;

                                log.Debug("Creating new database");

                                Exception createError = null;
                                // Creates the empty target database. On failure the message
                                // includes createError's text when the helper supplied one.
                                if (!master.CreateDatabase(updateDBName, (!string.IsNullOrEmpty(this.NewCollation)) ? this.NewCollation : master.GetCollation(oldDBName), ref createError))
                                    throw new Exception("Failed to create the new database!" + Environment.NewLine + (createError != null ? createError.Message : null));
                                log.Debug("Update DB Creating rollback now enabled");
                                // From here on, a failure must drop the new database.
                                updateDBCreated = true;



                            }

                            SqlConnectionStringBuilder updateCb = new SqlConnectionStringBuilder(cb.ConnectionString);
                            updateCb.InitialCatalog = updateDBName;
                            log.DebugFormat("Update database connection string: {0}", HidePassword(updateCb.ConnectionString));
                            #endregion

                            #region Copy over
                            log.InfoFormat("Open connection the database: {0}", updateDBName);
                            using (DatabaseHelper updateHelper = new DatabaseHelper(updateCb.ConnectionString))
                            {
                                log.Info("Copy data to SQL Server");
                                using (AccessHelper ah = packwrap.GetAccessHelper())
                                {
                                    // Fills the new database with the package's Access tables
                                    // before the update procedure runs.
                                    ah.CopyAllTabelsToSQLServer(updateCb.ConnectionString, true);
                                }


                                log.Info("Copy update SP");
                                // Installs the update procedure in the new database. It is run
                                // below with the old database's name as its source.
                                updateHelper.RunSQLCode(packwrap.GetSQLCodeFromObjName("BackendUpdateExecute"), false);

                                #region Run DB Update Status
                                // Starts polling the progress table. The guard avoids
                                // InvalidOperationException if a poller from an earlier run is
                                // still busy.
                                if (!bgWorkerDBUpdateStatus.IsBusy)
                                {
                                    bgWorkerDBUpdateStatus.RunWorkerAsync(updateCb.ConnectionString);
                                }
                                #endregion

                                #region Abort for debugging purpose
                                // Clears both rollback flags before throwing, so the catch block
                                // neither drops nor renames, and the logged EXEC line can be run
                                // by hand against the databases left in place.
                                if (AbortBeforeExecutingUpdateStoredProcedure)
                                {
                                    log.InfoFormat("Update Database: {0}", HidePassword(updateCb.ConnectionString));
                                    log.InfoFormat("Original Database: {0}", HidePassword(cb.ConnectionString));
                                    log.InfoFormat("EXEC BackendUpdateExecute '{0}', {1}", oldDBName, NewBuildNo);
                                    updateDBCreated = false;
                                    realDBRenamed = false;
                                    throw new Exception("User Requested Execption: Stop before \"Backend Update Execute\"");
                                }
                                #endregion

                                int ReturnValue = 0;

                                #region And finaly...run the update (and possibly do a rollback if there was a problem)
                                using (SqlCommand updateCommand = updateHelper.CreateSQLCommand())
                                {
                                    try
                                    {
                                        // From target build 802009 on, the procedure takes two
                                        // more flags. For source Prod802068OLD, target 803010,
                                        // ExcludeBackup false and EncryptDatabaseObjects true, the
                                        // text is EXEC BackendUpdateExecute 'Prod802068OLD',
                                        // 803010, 0, 1.
                                        if (NewBuildNo >= 802009)
                                        {
                                            updateCommand.CommandText = string.Format(@"EXEC BackendUpdateExecute '{0}', {1}, {3}, {2}", SqlLiteral(oldDBName), NewBuildNo, (EncryptDatabaseObjects ? 1 : 0), (ExcludeBackup ? 1 : 0));
                                        }
                                        else
                                        {
                                            updateCommand.CommandText = string.Format(@"EXEC BackendUpdateExecute '{0}', {1}", SqlLiteral(oldDBName), NewBuildNo);
                                        }
                                        // The procedure's single scalar result is cast to int. 0
                                        // means success.
                                        ReturnValue = (int)updateCommand.ExecuteScalar();
                                    }

                                    catch (SqlException ex)
                                    {
                                        DatabaseHelper.LogSqlExecptionErrors(ex, log);
                                        // Only errors above severity 10 abort here. Messages of
                                        // severity 10 or lower are logged and ReturnValue stays 0.
                                        if (ex.Class > 10)
                                        {
                                            throw new Exception("Error while running update! Look in the log for more details");
                                        }
                                    }
                                }
                                #endregion

                                #region Stop BGWorker if Running
                                // Stops the poller once the procedure has returned. The poller
                                // makes one more pass before it exits.
                                if (bgWorkerDBUpdateStatus.IsBusy && !bgWorkerDBUpdateStatus.CancellationPending)
                                {
                                    bgWorkerDBUpdateStatus.CancelAsync();
                                }
                                #endregion

                                #region Return the result of the update
                                // A non-zero return code aborts the run, and the catch block drops
                                // the new database and renames the original back.
                                if (ReturnValue != 0)
                                {
                                    throw new Exception(string.Format("Update did not succeed, please look in the log for more info, ErrorCode: {0}", ReturnValue));
                                }
                                #endregion


                            }
                            #endregion
                        }
                        #region Rename back
                        // Swaps the updated database into the original name. The original stays as
                        // oldDBName until it is dropped below.
                        string sqlrename = string.Format("EXEC UTL_RenameDB '{0}', '{1}'", SqlLiteral(updateDBName), SqlLiteral(cb.InitialCatalog));
                        log.InfoFormat("Renaming updated database from: {0} to: {1}", updateDBName, cb.InitialCatalog);
                        // Fixed ten-second pause before connecting to master for the rename.
                        Thread.Sleep(10 * 1000);
                        using (DatabaseHelper dh = new DatabaseHelper(masterCb.ConnectionString))
                        {
                            dh.RunSQLCode(sqlrename);
                            // The original name now belongs to the updated database, so the
                            // rename-back rollback must no longer run.
                            realDBRenamed = false;
                        }
                        #endregion
                        #region Add build + Patch no
                        // Reconnects the main helper. The connection string is unchanged, so it
                        // now reaches the updated database.
                        dbh.OpenConnection();
                        // From here on, OldBuildNo holds the new build, so the patch, static data,
                        // site and report stages all use the upgraded build number.
                        OldBuildNo = NewBuildNo;
                        // Registers the build only when the database does not already report it,
                        // then resets its patch to 0 so the patch stage starts from the base of
                        // the new build.
                        if (dbh.GetDatabaseBuildNo() < OldBuildNo)
                        {
                            dbh.AddBuild(OldBuildNo);
                        }
                        dbh.SetBuildPatch(OldBuildNo, 0);
                        #endregion

                        #region Reset Recovery Model
                        if (oldDbRecoveryModel != RecoveryModel.SIMPLE)
                        {
                            dbh.SetRecoveryModel(oldDbRecoveryModel);
                            OnUserPrompt(new UserPromptEventArgs(string.Format("During the update a new database was created.\nThe recovery model of this database has been changed to \"{0}\".\nBefore any Log backups will succeed a Full backup must be made", oldDbRecoveryModel), "Recovery model changed", true));
                        }
                        #endregion

                        // Drops the renamed original. If the drop fails, it stays on the server, a
                        // warning is logged and updateDBCreated stays true.
                        if (!dbh.DropDatabase(oldDBName))
                        {
                            log.WarnFormat("Could not drop database: {0}", oldDBName);

                        }
                        else
                        {

                            log.InfoFormat("Drop old database: {0}", oldDBName);
                            updateDBCreated = false;
                        }




                        log.Info("Done Updating Database");
                        // Closes the system again for the stages that follow, since the updated
                        // database carries its own state.
                        if (OldBuildNo > 802068)
                        {
                            log.Info("Closing System after backend update");
                            dbh.CloseSystem = true;
                        }



                    }
                    #endregion
                    #region Static & Partial data

                    // Runs on every path, after any backend stage, so databases at builds below
                    // 7037 are refused even when no data stage is selected.
                    if (OldBuildNo < 7037)
                    {
                        throw new System.Exception("WorkBook Update 6 only works for versions above 7037");
                    }
                    if (PatchData || StaticData)
                    {
                        // The database must already be at the build whose patch and static data
                        // are fetched. After a backend stage both numbers are the new build.
                        if (!(OldBuildNo == dbh.GetDatabaseBuildNo()))
                        {
                            throw new System.InvalidOperationException("You are trying to apply the wrong verion patch or static data to a database, please do a backend update first or take the correct version");
                        }

                        // The patch and static data stage runs inside one transaction on the main
                        // helper, so a failure undoes everything that went through that helper.
                        dbh.OpenConnection();
                        using (SqlTransaction trans = dbh.BeginTransaction())
                        {

                            // Patch number before this stage, passed unchanged to each
                            // PatchDatabase call.
                            int PackNo = dbh.GetDatabaseBuildPatchNo();
                            try
                            {

                                // From build 802061 on, the helper itself is passed to the
                                // wrappers. Older builds pass the connection string instead.
                                if (OldBuildNo > 802060)
                                {
                                    // Declared outside the try so the finally block can dispose
                                    // the patch wrapper whichever pass fails.
                                    PatchWrapper pw = null;
                                    try
                                    {
                                        if (PatchData)
                                        {
                                            log.Info("Downloading Patch Data");
                                            pw = this.UseLocalDataFiles ? new PatchWrapper(this.LocalDataPatchData) : new PatchWrapper(OldBuildNo, ToRelease.BuildPatch);
                                            log.Info("Patching Database");
                                            // The first patch pass runs before static data is
                                            // copied (flag true), and the second pass after it
                                            // (flag false).
                                            pw.PatchDatabase(dbh, PackNo, true);
                                        }
                                        if (StaticData)
                                        {
                                            log.Info("Downloading Static Data");
                                            using (StaticDataWrapper sdw = this.UseLocalDataFiles ? new StaticDataWrapper(this.LocalDataStaticData) : new StaticDataWrapper(OldBuildNo, ToRelease.BuildPatch))
                                            {
                                                log.Info("Copying Static Data");
                                                sdw.CopyStaticData(dbh);
                                            }
                                        }

                                        if (PatchData)
                                        {
                                            log.Info("Patching Database");
                                            pw.PatchDatabase(dbh, PackNo, false);
                                        }
                                    }
                                    finally
                                    {
                                        if (pw != null) pw.Dispose();
                                    }
                                }
                                else
                                {
                                    // Older-build path: one patch pass, then the static data copy,
                                    // each given the connection string.
                                    if (PatchData)
                                    {
                                        log.Info("Downloading Patch Data");
                                        using (PatchWrapper pw = this.UseLocalDataFiles ? new PatchWrapper(this.LocalDataPatchData) : new PatchWrapper(OldBuildNo, ToRelease.BuildPatch))
                                        {
                                            log.Info("Patching Database");
                                            pw.PatchDatabase(cb.ConnectionString, PackNo, false);
                                        }

                                    }

                                    if (StaticData)
                                    {
                                        log.Info("Downloading Static Data");
                                        using (StaticDataWrapper sdw = this.UseLocalDataFiles ? new StaticDataWrapper(this.LocalDataStaticData) : new StaticDataWrapper(OldBuildNo, ToRelease.BuildPatch))
                                        {
                                            log.Info("Copying Static Data");
                                            sdw.CopyStaticData(cb.ConnectionString);
                                        }
                                    }

                                }

                                log.Info("Sync patch numbers.");
                                // Records the release's patch number inside the transaction, so it
                                // is committed only together with the data.
                                dbh.SetBuildPatch(OldBuildNo, ToRelease.BuildPatch);







                                trans.Commit();

                            }
                            catch
                            {
                                // A failed Rollback is logged and does not hide the original
                                // error. didRollback is set only when Rollback itself succeeds.
                                try
                                {
                                    trans.Rollback();
                                    didRollback = true;
                                }
                                catch (Exception exc)
                                {
                                    log.Fatal("Failed to rollback transaction for static + pathc", exc);
                                }
                                //Clear the transaction
                                dbh.ClearTransaction();
                                // Rethrows the original exception after the helper's transaction
                                // is cleared, so the outer catch block still gets it.
                                throw;
                            }

                        }
                    }
                    #endregion
                    #region Frontend
                    // The Access frontend exists only for builds up to 7044. Higher builds get the
                    // notice in the else branch instead.
                    if (Frontend && !(OldBuildNo > 7044))
                    {
                        #region Basic Checks
                        // Same rule as the backend stage, and the same message text.
                        if ((!StaticData || !PatchData) && !System.Diagnostics.Debugger.IsAttached)
                        {
                            throw new Exception("You need to select both Pack and Static Data to update the backend");
                        }
                        #endregion
                        string FrontendFolder = this.NewFrontendPath;
                        #region Backup Existing
                        //Try to get the frontend path
                        if (string.IsNullOrEmpty(FrontendFolder))
                        {
                            // Production databases use system variable 146 directly. Other
                            // databases need the user's confirmation first, and declining aborts
                            // the run.
                            if (dbh.IsProcutionDatabase())
                                FrontendFolder = dbh.GetSysVariable("146");
                            else
                            {

                                UserPromptEventArgs ea = new UserPromptEventArgs("This is not a production database, are you sure you wish to use the basic setting for frontend location?", string.Empty, false);
                                OnUserPrompt(ea);
                                if (ea.Response)
                                {
                                    FrontendFolder = dbh.GetSysVariable("146");
                                }
                                else
                                {
                                    throw new Exception("Aborted");
                                }
                            }

                        }
                        // Unlike the site folders, a missing frontend folder is created rather
                        // than treated as an error.
                        if (!Directory.Exists(FrontendFolder))
                        {
                            Directory.CreateDirectory(FrontendFolder);
                        }
                        #endregion
                        log.Info("Downloading Frontend");
                        // Prepares the frontend: link the tables to the server, hide them, store
                        // the connection string, mark it ready and sync its patch number. The
                        // prepared file's name is kept in result for the copy.
                        using (FrontendWrapper front = this.UseLocalDataFiles ? new FrontendWrapper(this.LocalDataFrontend, true) : new FrontendWrapper(OldBuildNo))
                        {
                            log.Info("Linking Tables");
                            front.LinkAllTables(cb.ConnectionString);
                            log.Info("Hide all Tables");
                            front.HideAllTables();
                            log.Info("Set connection string in WorkBook");
                            // WebConfigConnectionString, when set, replaces the update connection
                            // string inside the shipped frontend and web configs.
                            front.SetConnectionString(this.WebConfigConnectionString ?? cb.ConnectionString);
                            front.SetFrontendReady();
                            front.SyncPatchNumberWithServer(cb.ConnectionString);
                            result = front.FileName;
                        }
                        // Stores the server connection in Access format under both variable keys.
                        dbh.SetSysVariable("15", AccessHelper.SQLConnectionStringToAccess(cb.ConnectionString));
                        dbh.SetSysVariable("BackendConnString", AccessHelper.SQLConnectionStringToAccess(cb.ConnectionString));
                        try
                        {
                            log.Info("Copying Frontend");
                            // Copies the prepared file into the frontend folder under the same
                            // file name and overwrites any existing copy.
                            System.IO.File.Copy(result, System.IO.Path.Combine(FrontendFolder, System.IO.Path.GetFileName(result)), true);

                            result = "Frontend Done, Please run CopyNewWorkBook to test if every thing is working";
                        }
                        catch
                        {
                            throw new Exception(string.Format("Could not copy the frontend from: {0} To: {1}", result, System.IO.Path.Combine(FrontendFolder, "workbook.mde")));
                        }

                    }
                    else if (Frontend && OldBuildNo > 7044)
                    {
                        UserPromptEventArgs e = new UserPromptEventArgs("Please note that the Frontend will be skiped, as it does not exist for versions after 7044", string.Empty, true);
                        OnUserPrompt(e);
                    }
                    #endregion
                    #region WebAccess
                    // Web access exists only for builds up to 7044. The folder must already exist,
                    // and its files are overwritten by a copy of the package folder.
                    if (WebAccess && !(OldBuildNo > 7044))
                    {
                        string WebAccessFolder = this.NewWebAccessPath;
                        #region Backup Existing
                        if (string.IsNullOrEmpty(WebAccessFolder))
                        {
                            WebAccessFolder = dbh.GetSysVariable("205");
                        }
                        if (!Directory.Exists(WebAccessFolder))
                        {
                            throw new System.Exception("The Web Access path is not valid! Please corret basic setting 205 or set the path manualy.");
                        }
                        #endregion
                        log.Info("Getting Web Access");
                        WebAccessWrapper waw = this.UseLocalDataFiles ? new WebAccessWrapper(this.LocalDataWebAccess, true) : new WebAccessWrapper(OldBuildNo);
                        log.Info("Settng Connection String");
                        waw.SetConnectionString(this.WebConfigConnectionString ?? cb.ConnectionString);
                        log.Info("Copying to destination");
                        FileHandling.CopyFilesAndDirectorysInDirectory(waw.FolderName, WebAccessFolder);
                    }
                    else if (WebAccess && OldBuildNo > 7044)
                    {
                        UserPromptEventArgs e = new UserPromptEventArgs("Please note that the Web Access will be skiped, as it does not exist for versions after 7044", string.Empty, true);
                        OnUserPrompt(e);
                    }
                    #endregion

                    #region Silverlight
                    // Filled by the first web config update and passed into the V9 update, so both
                    // sites end up with the same machine keys.
                    string validationKey = null;
                    string decryptionKey = null;
                    if (Silverlight)
                    {
                        log.Info("Updating Silverlight");

                        log.Info("Getting Silverlight");
                        // Splits the build number into version parts. 802068 gives 8, 2 and 68, so
                        // with patch 4 the package version is 8.2.68.4. Builds with fewer than six
                        // digits make Substring throw.
                        int major = int.Parse(OldBuildNo.ToString().Substring(0, 1));
                        int minor = int.Parse(OldBuildNo.ToString().Substring(1, 2));
                        int revision = int.Parse(OldBuildNo.ToString().Substring(3, 3));
                        int build = ToRelease.BuildPatch;
                        Version SLVersion = new Version(major, minor, revision, build);

                        // The whole site is prepared in the package's folder before anything in
                        // the live site is touched.
                        using (SilverlightWrapper slw = this.UseLocalDataFiles ? new SilverlightWrapper(this.LocalDataSilverlight) : new SilverlightWrapper(SLVersion))
                        {
                            log.Info("Setting connection string and machine key");
                            // decryptionKey and validationKey are passed by ref and shared with the V9
                            // web.config update below.
                            WebSiteCommon.UpdateWebConfigs(slw.FolderName, this.WebConfigConnectionString ?? cb.ConnectionString, this.UseSSLWebConfig, ref decryptionKey, ref validationKey);
                            if (UseSilverlightCDN)
                            {
                                log.Info("Enabling Silverlight CDN");
                                slw.EnableCDN();
                            }
                            if (UseSSLReverseProxy)
                            {
                                log.Info("Enabling SSL for Reverse proxy configuration");
                                WebSiteCommon.SetClientSSLForReverseProxy(slw.FolderName);
                            }
                            log.Info("Deleting existing files");
                            // Clears the live folder but keeps files whose names start with
                            // app_offline, mobilelocation or MobileLocationHtml, so the site stays
                            // offline while its files are replaced.
                            if (Directory.Exists(SilverlightPath))
                                EmptyDirectory(SilverlightPath, "app_offline", "mobilelocation", "MobileLocationHtml");

                            log.Info("Creating mobile location files");
                            // Generates the mobile location files from the database after the old
                            // files are removed and before the copy.
                            slw.CreateMobileLocation(dbh);

                            log.Info("Copying to destination");
                            FileHandling.CopyFilesAndDirectorysInDirectory(slw.FolderName, SilverlightPath);

                            log.Info("Update web.configs in destination");
                            // Final web config changes on the copied files in the live folder.
                            WebSiteCommon.UpdateWebConfigAfterCopy(SilverlightPath);
                        }

                    }
                    #endregion

                    #region V9
                    // The V9 package is always fetched by version, even when UseLocalDataFiles is
                    // set.
                    if (UpdateV9)
                    {
                        log.Info("Updating V9");

                        log.Info("Downloading V9");
                        int major = int.Parse(OldBuildNo.ToString().Substring(0, 1));
                        int minor = int.Parse(OldBuildNo.ToString().Substring(1, 2));
                        int revision = int.Parse(OldBuildNo.ToString().Substring(3, 3));
                        int build = ToRelease.BuildPatch;
                        Version WBV9PackageVersion = new Version(major, minor, revision, build);

                        using (WorkBookV9PackageWrapper wbv9Package = new WorkBookV9PackageWrapper(WBV9PackageVersion))
                        {
                            log.Info("Deleting existing files");
                            // Keeps app_offline and mobilelocation files only. Unlike the
                            // Silverlight stage, the V9 files are extracted straight into the live
                            // folder and then configured.
                            if (Directory.Exists(V9WebsiteDirectory))
                                EmptyDirectory(V9WebsiteDirectory, "app_offline", "mobilelocation");

                            wbv9Package.ExtractTo(V9WebsiteDirectory);
                            // Falls back to ConnectionString itself rather than the rebuilt cb
                            // string, and receives the keys from the Silverlight stage when it
                            // ran.
                            WebSiteCommon.UpdateWebConfigs(V9WebsiteDirectory, WebConfigConnectionString ?? ConnectionString, this.UseSSLWebConfig, ref decryptionKey, ref validationKey);

                            if (UseSSLReverseProxy)
                            {
                                log.Info("Enabling SSL for Reverse proxy configuration");
                                WebSiteCommon.SetClientSSLForReverseProxy(V9WebsiteDirectory);
                            }
                            WebSiteCommon.UpdateWebConfigAfterCopy(V9WebsiteDirectory);
                        }
                    }
                    #endregion

                    // Runs after every file stage: shrink, back up, drop and restore under the
                    // original name.
                    if (DropAndRestoreDatabase)
                    {

                        log.Info("Preparing to drop database");

                        #region Backup
                        log.Info("Shrinking database");
                        dbh.RunSQLCode("EXEC UTL_ShrinkDatabase");
                        log.Info("Running backup");
                        string backupname = dbh.BackupDatabase();
                        // Stops before the drop when no backup name came back, so the database is
                        // never dropped without a backup to restore.
                        if (string.IsNullOrWhiteSpace(backupname)) throw new Exception("Could not get backup name");
                        log.DebugFormat("Backup name: {0}", backupname);
                        #endregion

                        #region Drop Database
                        log.Warn("Dropping database");
                        // Moves the open connection to master, since a database cannot be dropped
                        // while this connection uses it.
                        dbh.SqlConnection.ChangeDatabase("master");
                        dbh.DropDatabase(cb.InitialCatalog);
                        #endregion

                        #region Restore
                        log.Info("Restoring database");
                        try
                        {
                            // A failed restore leaves the database gone. The error is wrapped with
                            // a critical message and goes to the rollback path, which has no flag
                            // set for this case.
                            dbh.RestoreDatabase(cb.InitialCatalog, backupname, false);
                        }
                        catch (Exception ex)
                        {
                            log.Fatal("COULD NOT RESTORE THE BACKUP", ex);
                            throw new Exception("CRITICAL, COULD NOT RESTORE THE DATABASE", ex);
                        }
                        #endregion

                        // Moves the connection back to the restored database for the final steps.
                        dbh.SqlConnection.ChangeDatabase(cb.InitialCatalog);

                    }

                    // Reopens the system if this run or the backend stage closed it. This happens
                    // before GenerelUpdate runs.
                    if (dbh.CloseSystem)
                    {
                        log.Info("Opening system");
                        dbh.CloseSystem = false;
                    }


                    #region Run GenerelUpdate
                    log.Info("Run GeneralUpdate");
                    // Runs with argument 0 on every successful path, whichever stages were
                    // selected.
                    dbh.RunSQLCode("EXEC GenerelUpdate 0");
                    #endregion

                    #region Bring Silverlight Online
                    // Removes the offline marker from the folders resolved during the pre-update
                    // checks.
                    if (Silverlight)
                    {
                        log.Info("Opening website");
                        FileHandling.SetAppOnline(true, this.SilverlightPath);
                    }
                    #endregion

                    #region Bring V9 Website Online
                    if (UpdateV9)
                    {
                        log.Info("Opening V9 Website");
                        FileHandling.SetAppOnline(true, this.V9WebsiteDirectory);
                        FileHandling.SetAppOnline(true, Path.Combine(this.V9WebsiteDirectory, "API"));
                    }
                    #endregion

                    #region Report Update to WorkBook Software
                    // Reports the new version, subscription key, display name, production flag,
                    // database, server and machine name. The service is called over HTTPS
                    // (Transport security).
                    if (ReportUpdateToWorkBookSoftware)
                    {
                        log.Info("Reporting update to WorkBook Software");

                        var wbHttp = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                        var wbClient = new VersionReportingClient(wbHttp,
                            new EndpointAddress("https://error.example/VersionReporting.svc"));
                        // Same build split as the Silverlight stage: 803010 gives 8, 3 and 10. The
                        // split runs before the try, so a parse error here still fails the run.
                        int major = int.Parse(OldBuildNo.ToString().Substring(0, 1));
                        int minor = int.Parse(OldBuildNo.ToString().Substring(1, 2));
                        int revision = int.Parse(OldBuildNo.ToString().Substring(3, 3));
                        int build = ToRelease.BuildPatch;

                        try
                        {
                            // LicenseValues is queried only when a table of that name exists;
                            // otherwise an empty display name is sent.
                            wbClient.ReportVersion(major, minor, revision, build,
                            dbh.GetSysVariable("WorkBookSubscriptionKey"),
                            dbh.SQLObjectExist("LicenseValues", "U") ?
                            dbh.RunSQLCodeScalar<string>("SELECT TOP 1 [Value] FROM LicenseValues WHERE [Key] = 'DisplayName'") : "",
                            dbh.IsProcutionDatabase(), dbh.SqlConnection.Database, dbh.ServerName, Environment.MachineName);
                        }
                        catch (Exception ex)
                        {
                            // Errors from the report call are logged and do not fail an update
                            // that has already succeeded.
                            log.Error(ex);
                        }
                    }
                    log.Info("Done");
                    // Replaces result on every successful run, including runs where the frontend
                    // stage set it earlier.
                    result = "Frontend Done, Please run CopyNewWorkBook to test if every thing is working";
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any stage failure ends here. Cleanup uses only the flags and fields set so far,
                // and each cleanup step has its own catch so one failure does not stop the next.
                log.Fatal("A error occurred", ex);
                if (ex.InnerException != null)
                {
                    log.Fatal("Inner Error", ex.InnerException);
                }

                #region Rollback if database is created or Renamed
                if (updateDBCreated || realDBRenamed)
                {
                    log.Fatal("Trying to rollback database");
                }

                // Drops the temporary database through a new master connection, since the main
                // helper may be in any state.
                if (updateDBCreated)
                {
                    try
                    {
                        log.FatalFormat("Dropping update database: {0}", updateDBName);
                        SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder(ConnectionString);
                        string currentName = cb.InitialCatalog;
                        cb.InitialCatalog = "master";
                        using (DatabaseHelper dbh = new DatabaseHelper(cb.ConnectionString))
                        {
                            if (!dbh.DropDatabase(updateDBName))
                            {
                                log.WarnFormat("Could not drop temp database: {0}", updateDBName);

                            }
                        }
                    }
                    catch (Exception inerr)
                    {
                        log.Fatal("****************************************************");
                        log.Fatal("A error occurred, while rolling back database!!!!!! SUPER IMPORTANT ERROR", inerr);
                    }
                    // Cleared even when the drop failed, so a later failure cannot try again.
                    updateDBCreated = false;
                }

                // Gives the original database its name back. didRollback is set only when the
                // rename succeeds.
                if (realDBRenamed)
                {
                    log.Info("Renaming old database to real name");
                    try
                    {
                        SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder(ConnectionString);
                        string currentName = cb.InitialCatalog;
                        cb.InitialCatalog = "master";
                        using (DatabaseHelper dbh = new DatabaseHelper(cb.ConnectionString))
                        {

                            try
                            {
                                // currentName is the catalog from ConnectionString, the name the
                                // original had before the backend stage.
                                dbh.RunSQLCode(string.Format("EXEC UTL_RenameDB '{0}', '{1}'", SqlLiteral(oldDBName), SqlLiteral(currentName)));
                                didRollback = true;
                            }
                            catch (Exception prerr)
                            {
                                log.Fatal("Could not rename database back! Ultra critical", prerr);
                            }
                        }
                    }
                    catch (Exception inerr)
                    {
                        log.Fatal("****************************************************");
                        log.Fatal("A error occurred, while rolling back database!!!!!! SUPER IMPORTANT ERROR", inerr);
                    }
                    realDBRenamed = false;
                }
                #endregion

                // With the debugging stop set, the system stays closed and the sites offline so
                // the databases can be inspected.
                if (!this.AbortBeforeExecutingUpdateStoredProcedure)
                {

                    using (DatabaseHelper dbh = new DatabaseHelper(ConnectionString))
                    {
                        #region open System
                        if (dbh.CloseSystem)
                        {
                            log.Info("Opening system");
                            dbh.CloseSystem = false;
                        }
                        #endregion
                        #region Bring Silverlight Online
                        if (Silverlight)
                        {
                            log.Info("Opening website");
                            // Falls back to NewSilverlightPath when the run failed before the path
                            // was resolved from the system variable.
                            FileHandling.SetAppOnline(true, (SilverlightPath ?? this.NewSilverlightPath));
                        }
                        #endregion
                    }

                    #region Bring V9 Website Online
                    if (UpdateV9)
                    {
                        log.Info("Opening V9 Website");
                        // Same fallback for the V9 folder and its API subfolder.
                        FileHandling.SetAppOnline(true, (V9WebsiteDirectory ?? this.NewV9WebsiteDirectory));
                        FileHandling.SetAppOnline(true, Path.Combine(V9WebsiteDirectory ?? this.NewV9WebsiteDirectory, "API"));
                    }
                    #endregion
                }

                // SQL errors get their detailed log entries before the wrap.
                if (ex is SqlException) DatabaseHelper.LogSqlExecptionErrors(ex as SqlException, log);
                if (this.DidRollback) log.Info("The changes made to the WorkBook database was actually rolledback!");
                // Wraps the error with the same message and keeps the original as InnerException.
                // BackgroundWorker then passes it to RunCompleted as e.Error.
                throw new Exception(ex.Message, ex);
            }

            return result;
        }

        /// <summary>
        /// Cancels the poller, in case an exception skipped the cancel in the backend stage, then
        /// forwards the result or error unchanged.
        /// </summary>
        void bgWorkerUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bgWorkerDBUpdateStatus.CancelAsync();
            OnRunCompleted(e);
        }

        /// <summary>
        /// Mirrors the server's progress rows into the log until cancelled. Errors while reading
        /// end the poll silently after logging and never affect the update itself.
        /// </summary>
        void bgWorkerDBUpdateStatus_DoWork(object sender, DoWorkEventArgs e)
        {
            // The only caller passes the update database's connection string. Any other argument
            // type throws before polling starts.
            if (e.Argument.GetType() != typeof(string)) throw new Exception("Argument needs to be a connection string");
            SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder((string)e.Argument);
            Thread.Sleep(10 * 1000);//Wait to make sure db is not busy updating
            try
            {
                using (SqlConnection myConnection = new SqlConnection(cb.ConnectionString))
                {

                    #region Get the highest RecID so far
                    myConnection.Open();
                    // Starts at 0, so the first poll returns every row already written.
                    int LastRecId = 0;
                    #endregion

                    #region Update Progressbar and execute msg from Stored Procedures

                    // Each poll asks only for rows newer than the last one seen: after rows 1 to 4
                    // are read, the next poll asks for RecId above 4.
                    SqlCommand comd = new SqlCommand("SELECT * FROM tmpUpdateProgress WHERE RecId > @LastRecID", myConnection);
                    comd.Parameters.AddWithValue("LastRecId", LastRecId);
                    bool cancel = false;

                    do
                    {
                        // Cancellation is read before the poll, so after CancelAsync one last poll
                        // still runs and picks up rows written at the end.
                        cancel = bgWorkerDBUpdateStatus.CancellationPending;
                        comd.Parameters["LastRecId"].Value = LastRecId;
                        using (SqlDataReader reader = comd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                log.InfoFormat("SRV: {0}", reader["ExecDescr"].ToString().Trim());
                                // Rows are taken to arrive in RecId order. The last row read sets
                                // the lower bound for the next poll.
                                LastRecId = (int)reader["RecId"];
                                // Rows flagged RaiseMsg are also shown to the user through
                                // UserPrompt as information, raised on this poller thread.
                                if ((bool)reader["RaiseMsg"])
                                {
                                    OnUserPrompt(new UserPromptEventArgs((string)reader["ExecDescr"], "Message from Server", true));
                                }
                            }
                        }

                        // Half a second between polls.
                        Thread.Sleep(500);
                    } while (!cancel);

                    #endregion
                }
            }
            catch (Exception exc)
            {
                // A missing table or a dropped connection lands here. The update itself is not
                // stopped.
                log.Error("Reading the update progress failed", exc);
            }
        }

        /// <summary>
        /// Recursively deletes everything under path except files whose names start with one of
        /// filesToKeep (case-insensitive). Returns true when nothing was kept, so the caller may
        /// delete the directory itself; false means a kept file remains.
        /// </summary>
        private bool EmptyDirectory(string path, params string[] filesToKeep)
        {
            // Starts as true and becomes false on the first kept file or the first subdirectory
            // that could not be emptied.
            bool isEmpty = true;
            #region remove directories
            foreach (string dir in Directory.EnumerateDirectories(path))
            {
                // Recurses first. A subdirectory is deleted only when nothing in it was kept, so
                // the non-recursive Directory.Delete meets an empty folder.
                bool dirWantKeep = !EmptyDirectory(dir, filesToKeep);
                if (!dirWantKeep) Directory.Delete(dir); else isEmpty = false;

            }
            #endregion

            #region remove files

            // Starts as "empty" and flips to false on the first kept file or surviving subdirectory.
            foreach (string file in Directory.EnumerateFiles(path))
            {
                string fileName = Path.GetFileName(file);
                // Matching is by name prefix and ignores case: app_offline.htm and App_Offline.HTM
                // are both kept, and everything else is deleted.
                if (filesToKeep.Any(excludeFileName => fileName.StartsWith(excludeFileName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    isEmpty = false;
                    continue;
                }
                else
                {
                    File.Delete(file);
                }

            }
            #endregion
            // False tells the recursive caller to keep this directory, because it still holds a
            // kept file.
            return isEmpty;
        }
    }

}
