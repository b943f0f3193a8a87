/*
 * Tests the command text that CommandProvider gives for named data objects, each test against its
 * own SQLite data folder under a temporary directory. A test creates the database with the tables
 * it needs, sets it as the session's company data folder connection and erases the custom log
 * cache, then compares Command results with the expected text. Dispose releases pooled connections
 * before removing the directory.
 */
using System;
using System.IO;

using Microsoft.Data.Sqlite;
using Sage.Data.CRE;
using Xunit;

namespace Sage.CRE.PJMoveJobsData.Tests
{
    /// <summary>
    /// The session and the custom log cache are one per process, so every test that touches them
    /// stays in this class, which xunit runs one test at a time.
    /// </summary>
    public class CommandProviderTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("pjmovejobs").FullName;
        private readonly Sage.Data.AOF.IDbCommands _commands = new CommandProvider();

        public void Dispose()
        {
            // Pooled SQLite connections can keep the database files open, and the recursive delete
            // below could then fail.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Makes a data folder database with the given CREATE TABLE statements and sets the
        /// session's company data folder connection to it, the way the host does.
        /// </summary>
        private void SetDataFolder(string fileName, params string[] createTables)
        {
            // Setup and the session use the same connection string, so the provider sees exactly
            // the tables created here.
            string connectionString = string.Format("Data Source={0}", Path.Combine(_folder, fileName));
            using (SqliteConnection db = new SqliteConnection(connectionString))
            {
                db.Open();
                foreach (string createTable in createTables)
                {
                    SqliteCommand create = db.CreateCommand();
                    create.CommandText = createTable;
                    create.ExecuteNonQuery();
                }
            }

            tsDbConnection connection = new tsDbConnection();
            connection.ConnectionString = connectionString;
            CRESessionFactory.GetCRESession().CompanyDataFolderConnection = connection;
        }

        [Fact]
        public void StoredProcedureCommandCallsTheResolvedAssembly()
        {
            // Points tsPath URLs at the temp folder, so the resolved path equals the one built
            // below; the variable stays set for the rest of the process.
            Environment.SetEnvironmentVariable(Sage.Configuration.PathRegistrar.RootVariable, _folder);
            SetDataFolder("company.db");
            // Erasing after switching folders keeps table names cached by an earlier test from
            // leaking in.
            CommandProvider.EraseCustomLogTableNamesDictionary();

            string assembly = Path.Combine(_folder, "Shared", "Sage.CRE.PJMoveJobsStoredProcedures.dll");
            Assert.Equal(
                string.Format("call {0};Sage.CRE.PJMoveJobsData.StoredProcedures;spOneJob [!Double:@jobID]", assembly),
                _commands.Command("PJ_OneJob"));
        }

        [Fact]
        public void FixedCustomFieldsQuerySelectsItsTable()
        {
            SetDataFolder("company.db");
            CommandProvider.EraseCustomLogTableNamesDictionary();

            Assert.Equal("Select * from PJD_DOCUMENT_RFI_CUSTOM_FIELDS", _commands.Command("RFICustomFields"));
        }

        [Fact]
        public void CustomLogCommandsNameThePJLLogTableHoldingTheLabel()
        {
            // JOB_LOG_1 also has L4JID, yet the expected text names PJL_LOG_7, so only the PJL_LOG
            // table counts.
            SetDataFolder("company.db",
                "CREATE TABLE JOB_LOG_1 (L4JID TEXT)",
                "CREATE TABLE PJL_LOG_7 (Note TEXT, L4JID TEXT)");
            CommandProvider.EraseCustomLogTableNamesDictionary();

            // The 4 in the command name goes with column L4JID.
            Assert.Equal("Select * from PJL_LOG_7 Where L4JID=[!String:@jobID]", _commands.Command("JobCustomLogs4ForJob"));
            Assert.Equal("Select * from PJL_LOG_7", _commands.Command("JobCustomLogTable4"));
        }

        [Fact]
        public void CachedTableStandsUntilErased()
        {
            SetDataFolder("first.db", "CREATE TABLE PJL_LOG_1 (L5JID TEXT)");
            CommandProvider.EraseCustomLogTableNamesDictionary();
            Assert.Equal("Select * from PJL_LOG_1", _commands.Command("JobCustomLogTable5"));

            // The folder changes without erasing, so the table cached from first.db is still
            // expected.
            SetDataFolder("second.db", "CREATE TABLE PJL_LOG_2 (L5JID TEXT)");
            Assert.Equal("Select * from PJL_LOG_1", _commands.Command("JobCustomLogTable5"));

            // After erasing, the lookup runs again against second.db and finds PJL_LOG_2.
            CommandProvider.EraseCustomLogTableNamesDictionary();
            Assert.Equal("Select * from PJL_LOG_2", _commands.Command("JobCustomLogTable5"));
        }

        [Fact]
        public void UnknownLabelThrowsAndUnknownNameIsEmpty()
        {
            SetDataFolder("company.db", "CREATE TABLE PJL_LOG_1 (L1JID TEXT)");
            CommandProvider.EraseCustomLogTableNamesDictionary();

            // Only L1JID exists, so label 2 has no table and the message must name the missing
            // column.
            ApplicationException aex = Assert.Throws<ApplicationException>(() => _commands.Command("JobCustomLogs2ForJob"));
            Assert.Contains("L2JID", aex.Message);
            // An unknown name yields an empty string rather than an exception.
            Assert.Equal(string.Empty, _commands.Command("NoSuchDataObject"));
        }
    }
}
