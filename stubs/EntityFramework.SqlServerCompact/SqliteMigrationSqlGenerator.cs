// Part of the SQL Server Compact stand-in: the migration SQL for SQLite (tables, added columns and the migration
// history rows, their values written into the statement).
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;

namespace System.Data.Entity.SqlServerCompact
{
    internal sealed class SqliteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            foreach (var operation in migrationOperations)
            {
                switch (operation)
                {
                    case CreateTableOperation table:
                        yield return Statement(CreateTable(table));
                        break;
                    case AddColumnOperation column:
                        yield return Statement($"ALTER TABLE {Name(column.Table)} ADD COLUMN {Column(column.Column, false)}");
                        break;
                    case HistoryOperation history:
                        foreach (var tree in history.CommandTrees)
                            yield return Statement(HistoryRow(tree));
                        break;
                    default:
                        // Dropping or altering tables, indexes, foreign keys and renames all land
                        // here and throw, while SQL Server Compact's generator writes SQL for
                        // them.
                        throw new NotSupportedException($"{operation.GetType().Name} is not supported on SQLite.");
                }
            }
        }

        private static MigrationStatement Statement(string sql) => new MigrationStatement { Sql = sql, SuppressTransaction = false };

        private static string Name(string name) => "[" + name.Substring(name.LastIndexOf('.') + 1) + "]";

        private static string CreateTable(CreateTableOperation table)
        {
            var keys = table.PrimaryKey?.Columns ?? new List<string>();
            var autoIncrement = keys.Count == 1 && table.Columns.Any(c => c.Name == keys[0] && c.IsIdentity);
            var parts = table.Columns.Select(c => Column(c, autoIncrement && c.Name == keys[0])).ToList();
            if (keys.Count > 0 && !autoIncrement)
                parts.Add("PRIMARY KEY (" + string.Join(", ", keys.Select(Name)) + ")");
            return $"CREATE TABLE {Name(table.Name)} ({string.Join(", ", parts)})";
        }

        private static string Column(ColumnModel column, bool autoIncrementKey)
        {
            if (autoIncrementKey)
                return $"{Name(column.Name)} INTEGER PRIMARY KEY AUTOINCREMENT";
            return $"{Name(column.Name)} {StoreType(column)}" + (column.IsNullable == false ? " NOT NULL" : "");
        }

        private static string StoreType(ColumnModel column)
        {
            switch (column.Type)
            {
                case PrimitiveTypeKind.Boolean:
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Int32:
                case PrimitiveTypeKind.Int64:
                    return "INTEGER";
                case PrimitiveTypeKind.Guid:
                    return "uniqueidentifier";
                case PrimitiveTypeKind.Binary:
                    return "blob";
                case PrimitiveTypeKind.DateTime:
                    return "datetime";
                case PrimitiveTypeKind.Decimal:
                    return "decimal";
                case PrimitiveTypeKind.Single:
                case PrimitiveTypeKind.Double:
                    return "real";
                default:
                    return column.MaxLength.HasValue ? $"nvarchar({column.MaxLength})" : "nvarchar";
            }
        }

        private static string HistoryRow(DbModificationCommandTree tree)
        {
            var table = Name(((DbScanExpression)tree.Target.Expression).Target.Table);
            switch (tree)
            {
                case DbInsertCommandTree insert:
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return $"INSERT INTO {table} (" + string.Join(", ", clauses.Select(c => Name(((DbPropertyExpression)c.Property).Property.Name))) +
                        ") VALUES (" + string.Join(", ", clauses.Select(c => Literal(((DbConstantExpression)c.Value).Value))) + ")";
                default:
                    // History deletes, which a downgrade produces, throw here, whereas SQL Server
                    // Compact's generator writes them as DELETE statements.
                    throw new NotSupportedException($"{tree.GetType().Name} is not supported on SQLite.");
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "NULL";
                case string text:
                    return "'" + text.Replace("'", "''") + "'";
                case byte[] bytes:
                    return "X'" + string.Concat(bytes.Select(b => b.ToString("X2"))) + "'";
                case IFormattable number:
                    return number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }
    }
}
