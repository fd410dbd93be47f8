/*
 * Owns the on-disk SQL CE database file. Construction builds the path from the data storage
 * directory, a subfolder named after the assembly and OrderStorage.sdf, then builds the connection
 * string and creates the folders. When the file is missing, it also creates an empty database.
 * Each public read or write opens its own connection and DataContext and disposes both when the
 * call ends, so no connection is held between calls.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storage {
    internal class Storage {
        private static readonly ILog _log = PluginContext.Log;
        /// <summary>
        /// The file is opened read-write and capped at 2048 MB. It waits up to 300000 ms, or 5
        /// minutes, for locks and flushes every second.
        /// </summary>
        private const string _connectionStringFormat = "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";
        private const string _dbExtension = ".sdf";

        private string DbFileName => DbName + _dbExtension;

        private string DatabaseFileFullPath { get; set; }

        private string _connectionString;

        public Storage() {
            PrepareEnvironment();
        }

        private string _storageFolderPath;

        /// <summary>
        /// Computed once and cached; both parts come from the host's storage directory and the
        /// assembly name.
        /// </summary>
        private string StorageFolderPath {
            get {
                if (string.IsNullOrEmpty(_storageFolderPath)) {
                    _storageFolderPath = Path.Combine(RootFolderName, SubFolderName);
                }
                return _storageFolderPath;
            }
        }

        private DataContext GetDataContext(SqlCeConnection connection) {
            if (connection == null) {
                throw new ArgumentNullException(nameof(connection));
            }
            return new DataContext(connection);
        }

        private void PrepareEnvironment() {
            // Must run before any other member uses the path or the connection string, so the
            // constructor calls it first.
            DatabaseFileFullPath = Path.Combine(StorageFolderPath, DbFileName);
            _log.InfoFormat("Path to db: {0}", DatabaseFileFullPath);
            _connectionString = string.Format(_connectionStringFormat, DatabaseFileFullPath);
            _log.InfoFormat("Connection string: {0}", _connectionString);
            _log.Info("Check and open db..");
            CheckStorageFolder();
            _log.Info("Db opened");
        }

        private static string DbName => "OrderStorage";

        private static string RootFolderName => PluginContext.Integration.GetDataStorageDirectoryPath();

        private string SubFolderName => GetType().Assembly.GetName().Name;

        public void InsertOrUpdate(TaxEntity taxEntity) {
            using (var connection = new SqlCeConnection(_connectionString))
            using (var db = GetDataContext(connection)) {
                db.InsertOrUpdate(taxEntity);
            }
        }

        public TaxEntity TryGetTaxEntity() {
            using (var connection = new SqlCeConnection(_connectionString))
            using (var db = GetDataContext(connection)) {
                return db.TryGetTaxEntity();
            }
        }

        private void CheckStorageFolder() {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(RootFolderName);
            Directory.CreateDirectory(StorageFolderPath);

            if (!File.Exists(DatabaseFileFullPath)) {
                RecreateDatabaseAndTryRestoreDatabaseData();
            }
        }

        private void RecreateDatabaseAndTryRestoreDatabaseData() {
            _log.Info("Started restoring DB");
            
            using (var connection = new SqlCeConnection(_connectionString))
            using (var db = GetDataContext(connection)) {
                _log.Info("Creating clean DB");
                // Closes the connection so the file is not held open while DeleteDatabase and
                // CreateDatabase replace it with an empty schema built from the mapped tables.
                db.Connection.Close();
                db.DeleteDatabase();
                db.CreateDatabase();
            }
        }
    }
}
