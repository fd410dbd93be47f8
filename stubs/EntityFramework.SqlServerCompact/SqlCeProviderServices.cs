// Stand-in for SQL Server Compact's Entity Framework 6 provider (SQL Server Compact is Windows-only and not served).
// It hands on to SQLite: SQL text from System.Data.SQLite.EF6, commands run on Mono.Data.Sqlite, the database is
// one file at the connection string's Data Source.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.Entity.SqlServerCompact
{
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "System.Data.SqlServerCe.4.0";
        private const string ManifestToken = "BinaryGUID=True";

        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        private readonly DbProviderServices _sqlite = (DbProviderServices)new SQLiteProviderFactory().GetService(typeof(DbProviderServices));

        private SqlCeProviderServices()
        {
            AddDependencyResolver(new SingletonDependencyResolver<DbProviderFactory>(SqliteFactory.Instance, ProviderInvariantName));
            AddDependencyResolver(new SingletonDependencyResolver<IProviderInvariantName>(new InvariantName(), key => key is SqliteFactory));
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(() => new SqliteMigrationSqlGenerator(), ProviderInvariantName));
            AddDependencyResolver(new SingletonDependencyResolver<IDbConnectionFactory>(new SqliteConnectionFactory()));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection) => ManifestToken;

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => _sqlite.GetProviderManifest(ManifestToken);

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var prototype = _sqlite.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var parameters = prototype.Parameters.Cast<DbParameter>()
                .Select(p => new SqliteParameter(p.ParameterName, p.DbType) { Direction = p.Direction, Size = p.Size, IsNullable = p.IsNullable, Value = p.Value })
                .ToArray();
            return new SqliteCommandDefinition(prototype.CommandText.Replace("last_rows_affected()", "changes()"), parameters);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            File.Exists(FilePath(connection));

        /// <summary>
        /// Only an empty file is made and storeItemCollection is not read, so no tables exist until
        /// migrations run. SQL Server Compact's provider also creates the model's tables here.
        /// </summary>
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            SqliteConnection.CreateFile(FilePath(connection));

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            File.Delete(FilePath(connection));

        internal static string FilePath(DbConnection connection) =>
            (string)new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString }["Data Source"];

        private sealed class InvariantName : IProviderInvariantName
        {
            public string Name => ProviderInvariantName;
        }

        /// <summary>Turns the SQL Server Compact connection string into a SQLite one on the same file.</summary>
        private sealed class SqliteConnectionFactory : IDbConnectionFactory
        {
            public DbConnection CreateConnection(string nameOrConnectionString)
            {
                var compact = new DbConnectionStringBuilder { ConnectionString = nameOrConnectionString };
                return new SqliteConnection(new DbConnectionStringBuilder { ["Data Source"] = compact["Data Source"], ["BinaryGUID"] = "True" }.ConnectionString);
            }
        }

        private sealed class SqliteCommandDefinition : DbCommandDefinition
        {
            private readonly string _commandText;
            private readonly SqliteParameter[] _parameters;

            public SqliteCommandDefinition(string commandText, SqliteParameter[] parameters)
            {
                _commandText = commandText;
                _parameters = parameters;
            }

            public override DbCommand CreateCommand()
            {
                var command = new SqliteCommand(_commandText);
                foreach (var p in _parameters)
                    command.Parameters.Add(new SqliteParameter(p.ParameterName, p.DbType) { Direction = p.Direction, Size = p.Size, IsNullable = p.IsNullable, Value = p.Value });
                return new CommandWrapper(command);
            }
        }
    }
}
