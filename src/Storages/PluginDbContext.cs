/*
 * Opens an Entity Framework context over a SQL Server Compact file in the plugin's data storage
 * directory. Each new context sets a migrate-to-latest initializer and creates the database file
 * if it is missing. Storage then works with its two tables. DBContextConfig registers the SQL CE
 * 4.0 provider services that the context uses.
 */
namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storages
{
    using System.Data.Entity;
    using System.IO;
    using System.Reflection;
    using Migrations;

    [DbConfigurationType(typeof(DBContextConfig))]
    internal class PluginDbContext : DbContext
    {
        /// <summary>
        /// The database file path fills {0}. Max Database Size is in megabytes, so 2048 allows 2
        /// GB. The lock timeout of 300000 ms is five minutes, and changes are flushed every second.
        /// </summary>
        private const string ConnectionStringFormat = "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";

        private static string _storageFolderPath;

        public PluginDbContext()
            : base(ConnectionString)
        {
            // Runs on every construction. CreateIfNotExists then makes the file only when it is
            // absent.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<PluginDbContext, Configuration>());
            Database.CreateIfNotExists();
        }

        private static string ConnectionString
        {
            get { return string.Format(ConnectionStringFormat, DatabaseFileFullPath); }
        }

        private static string DatabaseFileFullPath
        {
            get { return Path.Combine(StorageFolderPath, DbFileName); }
        }

        private static string StorageFolderPath
        {
            get
            {
                // Built once and cached in a static field: the integration's storage root joined
                // with the assembly name as a subfolder.
                if (string.IsNullOrEmpty(_storageFolderPath))
                {
                    _storageFolderPath = Path.Combine(RootFolderName, SubFolderName);
                }

                // Runs on every read, not just the first, so a removed folder is made again.
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(_storageFolderPath);
                return _storageFolderPath;
            }
        }

        private static string SubFolderName
        {
            get { return typeof(PluginDbContext).Assembly.GetName().Name; }
        }

        private static string DbFileName => Assembly.GetExecutingAssembly().GetName().Name + ".sdf";

        private static string RootFolderName { get { return PluginContext.Integration.GetDataStorageDirectoryPath(); } }

        public DbSet<TaxEntity> TaxEntities { get; set; }

        public DbSet<ActiveBalanceDB> ActiveBalanceDBs { get; set; }
    }

    internal class DBContextConfig : DbConfiguration
    {
        public DBContextConfig()
        {
            SetProviderServices("System.Data.SqlServerCe.4.0",
            System.Data.Entity.SqlServerCompact.SqlCeProviderServices.Instance);
        }
    }
}
