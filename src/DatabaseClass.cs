/*
 * Stores migration jobs and their progress in SQLite files through System.Data.SQLite. Job
 * settings go into a JobDetails table and one row per mapped mailbox into MigrationDetails, both
 * in the file named by dbPath. Both tables are created on first insert, so InsertJobData and
 * InsertMappingData must run before the update, delete and lookup methods find rows. Per-folder
 * counts live in a FolderStats table in a file the caller names, which Init must prepare before
 * SetFolderTotal, UpdateFolder or GetFolders use it. The two insert methods share the con field,
 * while the rest open and dispose a connection per call.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace QuavaVex
{
    class DatabaseClass
    {
        /// <summary>
        /// Defaults to JobInfo.db in the executable's folder. It is public, so a caller can point
        /// it at another file before calling the job and mapping methods. DeleteJob ignores it and
        /// takes its own path.
        /// </summary>
        public String dbPath = Path.Combine(Application.StartupPath, "JobInfo.db");
        /// <summary>
        /// Shared by InsertJobData and InsertMappingData and opened by SetConnection; each
        /// SetConnection call replaces it with a new connection, and both methods close it in their
        /// finally blocks.
        /// </summary>
        SQLiteConnection con;

        JobForm _Jobform;
        Form1 _form1;

        /// <summary>
        /// InsertMappingData reads _Jobform.mappingList, so it needs an instance built with this
        /// constructor; the Form1 constructor leaves _Jobform null, and the resulting exception is
        /// only logged.
        /// </summary>
        public DatabaseClass(JobForm form)
        {
            this._Jobform = form;
        }

        public DatabaseClass(Form1 form)
        {
            this._form1 = form;
        }
        /// <summary>
        /// Creates only an empty file. The JobDetails and MigrationDetails tables appear later,
        /// when InsertJobData and InsertMappingData run their CREATE TABLE IF NOT EXISTS
        /// statements.
        /// </summary>
        public void CheckDB()
        {
            if (File.Exists(dbPath) == false)
            {
                SQLiteConnection.CreateFile(dbPath);
            }
        }
        public string GetConnectionString(string path)
        {
            // Version=3 selects the SQLite 3 file format. For example, a path of C:\App\JobInfo.db
            // gives "Data Source=C:\App\JobInfo.db;Version=3;".
            var connectionString = "Data Source=" + path + ";Version=3;";
            return connectionString;
        }

        /// <summary>
        /// Errors are shown rather than thrown. If Open fails, con is left as a new connection that
        /// is not open; if the constructor throws, con keeps its previous value, which may be null.
        /// Callers test con.State before using it.
        /// </summary>
        private void SetConnection(string path)
        {
            try
            {
                con = new SQLiteConnection(GetConnectionString(path));
                con.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show("unable to open DB " + ex.Message);
            }
        }
        /// <summary>Stores a new job's row; false, after showing why, when it was not stored.</summary>
        public bool InsertJobData(GlobalApp.structjob structjob)
        {
            try
            {
                // If SetConnection failed and con is still null, reading con.State below throws,
                // which the catch reports. A connection that exists but is not open skips straight
                // to return false.
                SetConnection(dbPath);

                if (con.State == System.Data.ConnectionState.Open)
                {

                    // This runs on every insert and does nothing once the table exists, so it
                    // never alters an existing table. jobid is declared INT rather than INTEGER
                    // PRIMARY KEY, so it is a plain unique key, not the rowid. Inserting a
                    // lastjobId that is already stored fails with a constraint error, which
                    // returns false.
                    using (var createCmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS JobDetails (
                                        jobid INT PRIMARY KEY,
                                        jobinfo VARCHAR(255),
                                        CreateDate VARCHAR(255),
                                        source VARCHAR(255),
                                        destination VARCHAR(255),
                                        chksourceadmin INT,
                                        TargetConnType VARCHAR(255),
                                        TargetEmail_Ex VARCHAR(255),
                                        TargetEmail_m365 VARCHAR(255),    
                                        TargetPass VARCHAR(255),
                                        TargetIP VARCHAR(255),
                                        TargetLocation VARCHAR(255),
                                        TargetClient VARCHAR(255),
                                        TargetTenant VARCHAR(255),
                                        TargetSecret VARCHAR(255),

                                        AutoSplit VARCHAR(255),
                                        InputTypeCSV VARCHAR(255),
                                        
                                        DateFilter VARCHAR(255),
                                        StartDate VARCHAR(255),
                                        EndDate VARCHAR(255),
                                        EmailFilter VARCHAR(255),    
                                        ContactFilter VARCHAR(255),
                                        CalenderFilter VARCHAR(255),
                                        TaskFilter VARCHAR(255),
                                        NotesFilter VARCHAR(255),
                                        JournalFilter VARCHAR(255),
                                        JunkEmailFilter VARCHAR(255),
                                        DeletedFilter VARCHAR(255),
                                        DraftFilter VARCHAR(255),
                                        MaxConcourncey VARCHAR(255),
                                        GUID VARCHAR(255),
                                        IndividualServiceToken VARCHAR(255),
                                        GlobalServiceToken VARCHAR(255),
                                        M365AutoRegistration VARCHAR(255),
                                        M365MannualRegistration VARCHAR(255),
                                        State VARCHAR(255)

                        
                                        
                                            
                                    );", con))
                    {
                        createCmd.ExecuteNonQuery();
                    }

                    // The column list, the VALUES list and the AddWithValue calls below pair up by
                    // name. Adding a column means editing all three and the CREATE TABLE above,
                    // and files that already exist keep their old table shape.
                    using (var cnd = new SQLiteCommand(@"INSERT INTO JobDetails (jobid, jobinfo, CreateDate, source, destination, chksourceadmin, TargetConnType,
                                                              TargetEmail_Ex, TargetEmail_m365, TargetPass, TargetIP, TargetLocation, 
                                                              TargetClient, TargetTenant, TargetSecret,AutoSplit,InputTypeCSV,DateFilter,StartDate,EndDate,
                                                               EmailFilter,ContactFilter,CalenderFilter,TaskFilter,NotesFilter,JournalFilter,
                                                                JunkEmailFilter,DeletedFilter,DraftFilter,MaxConcourncey,GUID,IndividualServiceToken
                                                                ,GlobalServiceToken, M365AutoRegistration, M365MannualRegistration,State) VALUES (@jobId, @jobInfo, @CreateDate, @source, @destination,@chksourceadmin, @TargetConnType,
                                      @TargetEmail_Ex, @TargetEmail_m365, @TargetPass, @TargetIP, @TargetLocation, 
                                      @TargetClient, @TargetTenant, @TargetSecret,@AutoSplit,@InputTypeCSV,@DateFilter,@StartDate,@EndDate,
                                      @EmailFilter,@ContactFilter,@CalenderFilter,@TaskFilter,@NotesFilter,@JournalFilter,
                                      @JunkEmailFilter,@DeletedFilter,@DraftFilter,@MaxConcourncey,@GUID,@IndividualServiceToken,
                                      @GlobalServiceToken, @M365AutoRegistration, @M365MannualRegistration,@State);", con))

                    {
                        // Set parameter values
                        cnd.Parameters.AddWithValue("@jobId", structjob.lastjobId);
                        // jobinfo gets the job name. UpdateJobDetails and DeleteJob find jobs by
                        // this column, which has no unique constraint.
                        cnd.Parameters.AddWithValue("@jobInfo", structjob.job_name);
                        cnd.Parameters.AddWithValue("@CreateDate", structjob.CreateDate);
                        cnd.Parameters.AddWithValue("@source", structjob.sourceType);
                        cnd.Parameters.AddWithValue("@destination", structjob.targetType);
                        cnd.Parameters.AddWithValue("@chksourceadmin", structjob.chksourceadmin);
                        cnd.Parameters.AddWithValue("@TargetConnType", structjob.ConnType);
                        cnd.Parameters.AddWithValue("@TargetEmail_Ex", structjob.ExEmail);
                        cnd.Parameters.AddWithValue("@TargetEmail_m365", structjob.M365Email);
                        cnd.Parameters.AddWithValue("@TargetPass", structjob.EncryptPassEX);
                        cnd.Parameters.AddWithValue("@TargetIP", structjob.ExIP);
                        cnd.Parameters.AddWithValue("@TargetLocation", structjob.TargetLocation);
                        cnd.Parameters.AddWithValue("@TargetClient", structjob.ClientId);
                        cnd.Parameters.AddWithValue("@TargetTenant", structjob.TenantId);
                        cnd.Parameters.AddWithValue("@TargetSecret", structjob.EncryptSecretM365);
                        cnd.Parameters.AddWithValue("@AutoSplit", structjob.AutoSplit);
                        cnd.Parameters.AddWithValue("@InputTypeCSV", structjob.InputTypeCSV);
                        cnd.Parameters.AddWithValue("@DateFilter", structjob.DateFilter);
                        cnd.Parameters.AddWithValue("@StartDate", structjob.StartDate);
                        cnd.Parameters.AddWithValue("@EndDate", structjob.EndDate);
                        cnd.Parameters.AddWithValue("@EmailFilter", structjob.EmailFilter);
                        cnd.Parameters.AddWithValue("@ContactFilter", structjob.ContactFilter);
                        cnd.Parameters.AddWithValue("@CalenderFilter", structjob.CalenderFilter);
                        cnd.Parameters.AddWithValue("@TaskFilter", structjob.TaskFilter);
                        cnd.Parameters.AddWithValue("@NotesFilter", structjob.NotesFilter);
                        cnd.Parameters.AddWithValue("@JournalFilter", structjob.JournalFilter);
                        cnd.Parameters.AddWithValue("@JunkEmailFilter", structjob.JunkEmailFilter);
                        cnd.Parameters.AddWithValue("@DeletedFilter", structjob.DeletedFilter);
                        cnd.Parameters.AddWithValue("@DraftFilter", structjob.DraftFilter);
                        cnd.Parameters.AddWithValue("@MaxConcourncey", structjob.MaxConcourncey);
                        cnd.Parameters.AddWithValue("@GUID", structjob.JobGUID);
                        cnd.Parameters.AddWithValue("@IndividualServiceToken", structjob.IndividualServiceToken);
                        cnd.Parameters.AddWithValue("@GlobalServiceToken", structjob.GlobalServiceToken);
                        cnd.Parameters.AddWithValue("@M365AutoRegistration", structjob.M365AutoRegistration);
                        cnd.Parameters.AddWithValue("@M365MannualRegistration", structjob.M365MannualRegistration);
                        cnd.Parameters.AddWithValue("@State", structjob.JobState);

                        // Execute the insert query
                        cnd.ExecuteNonQuery();
                    }
                    // The connection is closed again in finally, so every exit path releases it.
                    con.Close();
                    // true is returned only after the table check and the insert both complete.
                    return true;
                }
            }
            catch(Exception ex)
            {
                LogManager.Logs(ex.Message);
                MessageBox.Show("unable to save job " + ex.Message);
            }
            finally
            {
                con?.Close();
            }
            // Reached when the connection was not open or when the insert threw.
            return false;
        }



        /// <summary>Stores an edited job's settings; false, after showing why, when they were not
        /// stored.</summary>
        public bool UpdateJobDetails(GlobalApp.structjob structjob)
        {
            try
            {

                // This uses its own connection, disposed by using, so it does not touch con.
                using (var connection = new SQLiteConnection(GetConnectionString(dbPath)))
                {
                    connection.Open();

                    // Only the stored password, the item filters and MaxConcourncey can be changed
                    // after a job is created. Every other column keeps its insert-time value. The
                    // WHERE clause matches every row that has this name.
                    string query = @"
                UPDATE JobDetails
                SET TargetPass = @TargetPass,
                    EmailFilter = @EmailFilter,
                    ContactFilter = @ContactFilter,
                    DraftFilter = @DraftFilter,
                    DeletedFilter = @DeletedFilter,
                    JunkEmailFilter = @JunkEmailFilter,
                    CalenderFilter = @CalenderFilter,
                    TaskFilter = @TaskFilter,
                    JournalFilter = @JournalFilter,
                    NotesFilter = @NotesFilter,
                    MaxConcourncey = @MaxConcourncey
                WHERE jobinfo = @JobName;
            ";

                    using (SQLiteCommand command = new SQLiteCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@TargetPass", structjob.EncryptPassEX);
                        command.Parameters.AddWithValue("@EmailFilter", structjob.EmailFilter);
                        command.Parameters.AddWithValue("@ContactFilter", structjob.ContactFilter);
                        command.Parameters.AddWithValue("@DraftFilter", structjob.DraftFilter);
                        command.Parameters.AddWithValue("@DeletedFilter", structjob.DeletedFilter);
                        command.Parameters.AddWithValue("@JunkEmailFilter", structjob.JunkEmailFilter);
                        command.Parameters.AddWithValue("@CalenderFilter", structjob.CalenderFilter);
                        command.Parameters.AddWithValue("@TaskFilter", structjob.TaskFilter);
                        command.Parameters.AddWithValue("@JournalFilter", structjob.JournalFilter);
                        command.Parameters.AddWithValue("@NotesFilter", structjob.NotesFilter);
                        command.Parameters.AddWithValue("@MaxConcourncey", structjob.MaxConcourncey);
                        command.Parameters.AddWithValue("@JobName", structjob.job_name);

                        // If no job has the name, rowsAffected is 0 and the method still returns
                        // true. If JobDetails does not exist yet, this throws and the catch
                        // returns false.
                        int rowsAffected = command.ExecuteNonQuery();
                        Console.WriteLine($"{rowsAffected} row(s) updated.");
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                LogManager.Logs(ex.Message);
                MessageBox.Show("unable to save job " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// The dbPath parameter hides the field of the same name, so the caller chooses the file.
        /// </summary>
        public void DeleteJob(string dbPath, string jobName)
        {
            try
            {
                using (var connection = new SQLiteConnection(GetConnectionString(dbPath)))
                {
                    connection.Open();

                    // Start a transaction to keep the operation atomic
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // First, get the jobid based on the provided jobName
                            string getJobIdQuery = "SELECT jobid FROM JobDetails WHERE jobinfo = @JobName;";
                            // -1 means no job was found and selects the rollback branch below.
                            int jobId = -1;

                            using (var getJobIdCommand = new SQLiteCommand(getJobIdQuery, connection, transaction))
                            {
                                getJobIdCommand.Parameters.AddWithValue("@JobName", jobName);
                                var result = getJobIdCommand.ExecuteScalar();

                                // ExecuteScalar returns null when no row matches and DBNull when
                                // the matching jobid is NULL. If several rows share the name, only
                                // the first row's jobid is used.
                                if (result != null && result != DBNull.Value)
                                {
                                    jobId = Convert.ToInt32(result);
                                }
                            }

                            if (jobId != -1)
                            {
                                // Delete from MigrationDetails table
                                string deleteMigrationQuery = "DELETE FROM MigrationDetails WHERE jobid = @JobId;";
                                // MigrationDetails.JobId has text affinity, so SQLite compares the
                                // bound integer as text; for example, 5 matches a stored '5'. If
                                // MigrationDetails does not exist yet, this statement throws, the
                                // transaction rolls back, and the JobDetails row stays.
                                using (var deleteMigrationCommand = new SQLiteCommand(deleteMigrationQuery, connection, transaction))
                                {
                                    deleteMigrationCommand.Parameters.AddWithValue("@JobId", jobId);
                                    int rowsAffected = deleteMigrationCommand.ExecuteNonQuery();
                                    Console.WriteLine($"{rowsAffected} row(s) deleted from MigrationDetails.");
                                }

                                // Delete from JobDetails table
                                string deleteJobQuery = "DELETE FROM JobDetails WHERE jobid = @JobId;";
                                using (var deleteJobCommand = new SQLiteCommand(deleteJobQuery, connection, transaction))
                                {
                                    deleteJobCommand.Parameters.AddWithValue("@JobId", jobId);
                                    int rowsAffected = deleteJobCommand.ExecuteNonQuery();
                                    Console.WriteLine($"{rowsAffected} row(s) deleted from JobDetails.");
                                }

                                // Commit the transaction
                                transaction.Commit();
                            }
                            else
                            {
                                Console.WriteLine("No job found with the given JobName.");
                                // Nothing has been written at this point; the rollback only ends
                                // the transaction.
                                transaction.Rollback();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rollback the transaction in case of an error
                            Console.WriteLine("Error: " + ex.Message);
                            transaction.Rollback();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in opening the file or in rolling back end up here. The method returns
                // nothing, so the caller cannot tell whether the job was deleted.
                LogManager.Logs(ex.Message);
            }
        }

        /// <summary>
        /// Writes one MigrationDetails row per entry in the form's mappingList, all tagged with the
        /// job's id and name. No transaction is used, so if a row fails, the rows before it stay
        /// inserted.
        /// </summary>
        public void InsertMappingData(GlobalApp.structjob structjob)
        {
            try
            {
                SetConnection(dbPath);
                if (con.State == System.Data.ConnectionState.Open)
                {
                    // This table has no key, so running InsertMappingData twice for a job stores
                    // duplicate rows. UpdateMigrationDetails later finds rows by JobName and
                    // SourceMailbox.
                    using (var createCmd = new SQLiteCommand(@"
                CREATE TABLE IF NOT EXISTS MigrationDetails (
                    JobId VARCHAR(255),
                    JobName VARCHAR(255),
                    Priority INT,
                    SourceMailbox VARCHAR(255),
                    SourceType VARCHAR(255),
                    Target VARCHAR(255),
                    TargetType VARCHAR(255),
                    MigrationProcess VARCHAR(255),
                    TotalItem VARCHAR(255),
                    MigratedItem VARCHAR(255),
                    FilteredItem VARCHAR(255),
                    FailedItem VARCHAR(255),
                    AlreadyMigratedItems VARCHAR(255),
                    StartDate VARCHAR(255),
                    EndDate VARCHAR(255),
                    MigrationStatus VARCHAR(255),
                    MigrationState VARCHAR(255),
                    mailboxGuid VARCHAR(255),
                    MoveToFolder VARCHAR(255)
                );", con))
                    {
                        createCmd.ExecuteNonQuery();
                    }

                    // The command is built once and executed once per mapping row.
                    using (var cnd = new SQLiteCommand(@"
                INSERT INTO MigrationDetails (
                    JobId,JobName,Priority, SourceMailbox, SourceType, Target, TargetType, MigrationProcess,
                    TotalItem, MigratedItem, FilteredItem, FailedItem, AlreadyMigratedItems,
                    StartDate, EndDate, MigrationStatus,MigrationState,mailboxGuid,MoveToFolder
                ) VALUES (
                    @JobId,@JobName, @Priority, @SourceMailbox, @SourceType, @Target, @TargetType, @MigrationProcess,
                    @TotalItem, @MigratedItem, @FilteredItem, @FailedItem, @AlreadyMigratedItems,
                    @StartDate, @EndDate, @MigrationStatus,@MigrationState,@mailboxGuid,@MoveToFolder
                );", con))
                    {


                        foreach (var row in _Jobform.mappingList)
                        {
                            string migrationType = "";
                            cnd.Parameters.AddWithValue("@JobId", structjob.lastjobId);
                            cnd.Parameters.AddWithValue("@JobName", structjob.job_name);
                            cnd.Parameters.AddWithValue("@Priority", row.Priority);
                            cnd.Parameters.AddWithValue("@SourceMailbox", row.SourceFilePath);
                            // SourceType takes two shapes. For C:\Mail\Box.PST, Path.GetExtension
                            // gives ".PST" and ToLower gives ".pst", with a leading dot. An empty
                            // or null path stores "PST", upper case with no dot.
                            if (!string.IsNullOrEmpty(row.SourceFilePath))
                            {
                                migrationType = Path.GetExtension(row.SourceFilePath).ToLower();
                            }
                            else
                            {
                                migrationType = "PST";
                            }
                            cnd.Parameters.AddWithValue("@SourceType", migrationType);

                            // Check valid Email Validation 
                            if (IsValidEmail(row.TargetMailbox))
                            {
                                cnd.Parameters.AddWithValue("@Target", row.TargetMailbox);
                            }
                            else
                            {
                                cnd.Parameters.AddWithValue("@Target", row.DestinationPath);
                            }
                            cnd.Parameters.AddWithValue("@TargetType", row.MailboxType);
                            // A new row starts with MigrationProcess "-1" and its counts at "0",
                            // as strings, because these columns are VARCHAR.
                            // UpdateMigrationDetails overwrites them during a run.
                            cnd.Parameters.AddWithValue("@MigrationProcess", "-1");

                            cnd.Parameters.AddWithValue("@TotalItem", "0");
                            cnd.Parameters.AddWithValue("@MigratedItem", "0");
                            cnd.Parameters.AddWithValue("@FilteredItem", row.bfilteredItems);
                            cnd.Parameters.AddWithValue("@FailedItem", "0");
                            cnd.Parameters.AddWithValue("@AlreadyMigratedItems", "0");
                            cnd.Parameters.AddWithValue("@StartDate", null);
                            cnd.Parameters.AddWithValue("@EndDate", null);
                            cnd.Parameters.AddWithValue("@MigrationStatus", row.bMigrationStatus);
                            cnd.Parameters.AddWithValue("@MigrationState", row.bMigrationState);
                            cnd.Parameters.AddWithValue("@mailboxGuid", row.mailboxGuid);
                            cnd.Parameters.AddWithValue("@MoveToFolder", row.MoveToFolder);


                            cnd.ExecuteNonQuery();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, and the caller gets no result.
                LogManager.Logs(ex.Message);
            }
            finally
            {
                con?.Close();
            }
        }

        /// <summary>
        /// Updates the progress of one mailbox row, found by JobName and by SourceMailbox, which
        /// InsertMappingData filled with the source file path. All values are strings to match the
        /// VARCHAR columns. If no row matches, nothing changes, and the only trace is the console
        /// line.
        /// </summary>
        public void UpdateMigrationDetails(
     string jobName,
     string sourceMailbox,
     string migrationProcess,
     string totalItem,
     string migratedItem,
     string filteredItem,
     string failedItem,
     string alreadyMigratedItems)
        {
            try
            {

                using (var connection = new SQLiteConnection("Data Source=" + dbPath))
                {
                    connection.Open();

                    string query = @"
                UPDATE MigrationDetails
                SET
                    MigrationProcess = @MigrationProcess,
                    TotalItem = @TotalItem,
                    MigratedItem = @MigratedItem,
                    FilteredItem = @FilteredItem,
                    FailedItem = @FailedItem,
                    AlreadyMigratedItems = @AlreadyMigratedItems
                WHERE 
                SourceMailbox = @SourceMailbox
                AND JobName   = @JobName;
            ";

                    using (var command = new SQLiteCommand(query, connection))
                    {
                        // Add parameters
                        command.Parameters.AddWithValue("@MigrationProcess", migrationProcess);
                        command.Parameters.AddWithValue("@TotalItem", totalItem);
                        command.Parameters.AddWithValue("@MigratedItem", migratedItem);
                        command.Parameters.AddWithValue("@FilteredItem", filteredItem);
                        command.Parameters.AddWithValue("@FailedItem", failedItem);
                        command.Parameters.AddWithValue("@AlreadyMigratedItems", alreadyMigratedItems);
                        command.Parameters.AddWithValue("@SourceMailbox", sourceMailbox);
                        command.Parameters.AddWithValue("@JobName", jobName);

                        int rowsAffected = command.ExecuteNonQuery();
                        Console.WriteLine($"{rowsAffected} row(s) updated in MigrationDetails.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go only to the console; nothing is logged, shown or returned.
                Console.WriteLine("Error updating MigrationDetails: " + ex.Message);
            }
        }

        public void Init(string dbFile)
        {
            // An empty file, as opening a missing one leaves it, holds no table yet.
            if (!File.Exists(dbFile) || new FileInfo(dbFile).Length == 0)
            {
                // CreateFile makes a new empty file, replacing the existing zero-length one. The
                // composite primary key on FilePath and FolderPath is what the ON CONFLICT upserts
                // in SetFolderTotal and UpdateFolder rely on. An existing non-empty file is left
                // as it is, even if it has no FolderStats table.
                SQLiteConnection.CreateFile(dbFile);

                using (var conn = new SQLiteConnection("Data Source=" + dbFile))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(@"
                    CREATE TABLE FolderStats (
                        FilePath TEXT,
                        FolderPath TEXT,
                        TotalItems INTEGER,
                        MigratedItems INTEGER,
                        FailedItems INTEGER,
                        FilteredItems INTEGER,
                        AlreadyMigrated INTEGER,
                        JobId INTEGER,
                        Reason TEXT,
                        PRIMARY KEY(FilePath, FolderPath)
                        );
                    ", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public void InsertMappingList()
        {
           SetConnection(dbPath);

        }

       

        /// <summary>
        /// Upserts one folder's counts. Calling it twice with the same filePath and folderPath
        /// leaves one row holding the second call's values. Reason is always written as an empty
        /// string, so this also clears any reason an earlier UpdateFolder stored.
        /// </summary>
        public void SetFolderTotal(string dbFile, string filePath, string folderPath, int totalItems, int migrated, int failed, int filtered, int alreadyMigrated, int jobId)
        {
            try
            {
                using (var conn = new SQLiteConnection("Data Source=" + dbFile))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(@"
                INSERT INTO FolderStats 
                (FilePath, FolderPath, TotalItems, MigratedItems, FailedItems, FilteredItems, AlreadyMigrated, JobId, Reason)
                VALUES (@file, @folder, @total, @migrated, @failed, @filtered, @alreadyMigrated, @jobId, '')
                ON CONFLICT(FilePath, FolderPath) DO UPDATE SET
                    TotalItems = excluded.TotalItems,
                    MigratedItems = excluded.MigratedItems,
                    FailedItems = excluded.FailedItems,
                    FilteredItems = excluded.FilteredItems,
                    AlreadyMigrated = excluded.AlreadyMigrated,
                    JobId = excluded.JobId,
                    Reason = excluded.Reason;
            ", conn))
                    {
                        cmd.Parameters.AddWithValue("@file", filePath);
                        cmd.Parameters.AddWithValue("@folder", folderPath);
                        cmd.Parameters.AddWithValue("@total", totalItems);
                        cmd.Parameters.AddWithValue("@migrated", migrated);
                        cmd.Parameters.AddWithValue("@failed", failed);
                        cmd.Parameters.AddWithValue("@filtered", filtered);
                        cmd.Parameters.AddWithValue("@alreadyMigrated", alreadyMigrated);
                        cmd.Parameters.AddWithValue("@jobId", jobId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go only to the console. For example, if Init has not created FolderStats,
                // the insert fails here.
                Console.WriteLine("Error in SetFolderTotal: " + ex.Message);
            }
        }
        /// <summary>
        /// This is the same upsert as SetFolderTotal, except that it stores the caller's reason
        /// text instead of clearing it. Errors are passed to LogManager.Logs rather than the
        /// console.
        /// </summary>
        public void UpdateFolder(string dbFile,
                        string filePath,
                        string folderPath,
                        int total,
                        int migrated,
                        int failed,
                        int filtered,
                        int alreadyMigrated,
                        int jobId,
                        string reason)
        {
            try
            {
                using (var conn = new SQLiteConnection("Data Source=" + dbFile))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(@"
                INSERT INTO FolderStats 
                (FilePath, FolderPath, TotalItems, MigratedItems, FailedItems, FilteredItems, AlreadyMigrated, JobId, Reason)
                VALUES (@file, @folder, @total, @migrated, @failed, @filtered, @AlreadyMigrated, @JobId, @reason)
                ON CONFLICT(FilePath, FolderPath) DO UPDATE SET
                    TotalItems = excluded.TotalItems,
                    MigratedItems = excluded.MigratedItems,
                    FailedItems = excluded.FailedItems,
                    FilteredItems = excluded.FilteredItems,
                    AlreadyMigrated = excluded.AlreadyMigrated,
                    JobId = excluded.JobId,
                    Reason = excluded.Reason;
            ", conn))
                    {
                        cmd.Parameters.AddWithValue("@file", filePath);
                        cmd.Parameters.AddWithValue("@folder", folderPath);
                        cmd.Parameters.AddWithValue("@total", total);
                        cmd.Parameters.AddWithValue("@migrated", migrated);
                        cmd.Parameters.AddWithValue("@failed", failed);
                        cmd.Parameters.AddWithValue("@filtered", filtered);
                        cmd.Parameters.AddWithValue("@AlreadyMigrated", alreadyMigrated);
                        cmd.Parameters.AddWithValue("@JobId", jobId);
                        cmd.Parameters.AddWithValue("@reason", reason);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs("Error in UpdateFolder: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the FolderStats rows for one source file, keyed by folder. Unlike most methods
        /// here, it catches nothing, so an open or read error reaches the caller.
        /// </summary>
        public List<(string FolderPath, int Total, int Migrated, int Failed, int Filtered, int AlreadyMigrated, string Reason)> GetFolders(
    string dbFile, string filePath)
        {
            var folderList = new List<(string, int, int, int, int, int, string)>();

            using (var conn = new SQLiteConnection("Data Source=" + dbFile))
            {
                conn.Open();

                // check if table exists
                bool tableExists = false;
                // The table is looked up first so that a file Init never prepared yields an empty
                // list instead of a "no such table" error.
                using (var checkCmd = new SQLiteCommand(
                    "SELECT name FROM sqlite_master WHERE type='table' AND name='FolderStats';", conn))
                {
                    var result = checkCmd.ExecuteScalar();
                    if (result != null && result.ToString() == "FolderStats")
                        tableExists = true;
                }

                if (!tableExists)
                    return folderList; // return empty list safely

                // There is no ORDER BY, so the rows come back in whatever order SQLite returns
                // them.
                using (var cmd = new SQLiteCommand(
                    "SELECT FolderPath, TotalItems, MigratedItems, FailedItems,FilteredItems,AlreadyMigrated, Reason FROM FolderStats WHERE FilePath = @file", conn))
                {
                    cmd.Parameters.AddWithValue("@file", filePath);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // NULL columns become "" or 0. GetValue followed by Convert.ToInt32
                            // accepts the Int64 values SQLite returns for INTEGER columns. A
                            // stored count above int.MaxValue makes Convert.ToInt32 throw, and
                            // that exception leaves the method.
                            string folder = reader.IsDBNull(0) ? "" : reader.GetString(0);
                            int total = Convert.ToInt32(reader.IsDBNull(1) ? 0 : reader.GetValue(1));
                            int migrated = Convert.ToInt32(reader.IsDBNull(2) ? 0 : reader.GetValue(2));
                            int failed = Convert.ToInt32(reader.IsDBNull(3) ? 0 : reader.GetValue(3));
                            int filtered = Convert.ToInt32(reader.IsDBNull(4) ? 0 : reader.GetValue(4));
                            int alreadyMigrated = Convert.ToInt32(reader.IsDBNull(5) ? 0 : reader.GetValue(5));
                            string reason = reader.IsDBNull(6) ? "" : reader.GetString(6);

                            folderList.Add((folder, total, migrated, failed, filtered, alreadyMigrated, reason));
                        }
                    }
                }
            }

            return folderList;
        }

        /// <summary>
        /// Returns the highest stored jobid as a string. It returns null when the file is missing,
        /// when JobDetails does not exist, or when the table has no rows, because ExecuteScalar
        /// then gives null. With jobids 3, 12 and 7, the INT column sorts them numerically and the
        /// result is "12".
        /// </summary>
        public string GetLastJobIdIfDbExists(string dbFilePath)
        {
            if (!File.Exists(dbFilePath))
                return null;

            using (var conn = new SQLiteConnection("Data Source=" + dbFilePath))
            {
                conn.Open();

                using (var checkCmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name='JobDetails';", conn))
                {
                    var exists = checkCmd.ExecuteScalar();
                    if (exists == null)
                        return null;
                }

                using (var cmd = new SQLiteCommand("SELECT jobid FROM JobDetails ORDER BY jobid DESC LIMIT 1;", conn))
                {
                    var result = cmd.ExecuteScalar();
                    return result?.ToString();
                }
            }
        }

        public bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            return System.Text.RegularExpressions.Regex.IsMatch(email, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

    }
}
