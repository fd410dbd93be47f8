/*
 * LINQ to SQL context over the SQL CE file that holds one TaxEntity row. Reads return the first
 * row or null. Writes insert the row when it is absent and otherwise copy Response onto it. A
 * failure in any operation is logged and replaced by an exception with a fixed message.
 */
using System;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Linq;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storage {
    internal class DataContext : System.Data.Linq.DataContext {
        public DataContext(SqlCeConnection fileOrServerOrConnection) : base(fileOrServerOrConnection) {
        }

        private static ILog Log => PluginContext.Log;

        private Table<TaxEntity> TaxEntity => GetTable<TaxEntity>();

        /// <summary>
        /// Wraps a call so any failure is logged with its details and rethrown as a new Exception
        /// carrying only the fixed message text.
        /// </summary>
        private static void ExecuteDatabaseOperation(Action action) {
            try {
                action();
            }
            catch (Exception ex) {
                Log.Error("Database operation failed.", ex);
                throw new Exception("Database_operation_failed");
            }
        }

        private static T ExecuteDatabaseOperation<T>(Func<T> func) {
            try {
                return func();
            }
            catch (Exception e) {
                Log.Error("Database operation failed.", e);
                throw new Exception("Database_operation_failed");
            }
        }

        public TaxEntity TryGetTaxEntity() {
            return ExecuteDatabaseOperation(() => TaxEntity.FirstOrDefault());
        }

        public void InsertOrUpdate(TaxEntity taxEntity) {
            ExecuteDatabaseOperation(() => {
                var dbTaxEntity = TryGetTaxEntity();

                if (dbTaxEntity == null) {
                    TaxEntity.InsertOnSubmit(taxEntity);
                } else {
                    // Only Response is copied, so the incoming entity's Id is not used when a row
                    // already exists.
                    dbTaxEntity.Response = taxEntity.Response;
                }
                
                SubmitChanges();
            });
        }
    }
}
