/*
 * Reads and writes the plugin's tax response and per-register balances. Each call opens its own
 * PluginDbContext and disposes it before returning. One lock object per instance makes calls on
 * that instance run one at a time. Writes follow the same pattern: find the row, add a new one if
 * none exists, otherwise change the tracked row, then save.
 */
namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storages
{
    using System;
    using System.Linq; 
    using Extensions;
    using Helpers;
    using CheckBox.FiscalDriver;

    internal sealed class Storage : IStorage
    {
        private readonly ILog _log;
        /// <summary>
        /// Guards all four methods. Separate Storage instances do not share it.
        /// </summary>
        private readonly object _lock;

        public Storage(ILog log)
        {
            this._log = log;
            this._lock = new object();
        }

        public void InsertOrUpdateTax(string response)
        {
            lock (this._lock)
            {
                this._log.StartMethod();
                using (var context = new PluginDbContext())
                {
                    // Only the first row is read, so this code keeps at most one tax response.
                    // When the table is empty, a new row is added.
                    var taxEntity = context.TaxEntities.FirstOrDefault();
                    if (taxEntity == null)
                    {
                        taxEntity = TaxEntity.Create(response);
                        context.TaxEntities.Add(taxEntity);
                    }
                    else
                    {
                        // The row was loaded with tracking, so changing Response is enough for
                        // SaveChanges to write it.
                        taxEntity.Response = response;
                    }

                    this._log.DebugInfo(nameof(taxEntity), taxEntity);

                    context.SaveChanges();

                    this._log.FinishMethod();
                }
            }
        }

        public TaxEntity TryGetTaxEntity()
        {
            lock (this._lock)
            {
                this._log.StartMethod();
                using (var context = new PluginDbContext())
                {
                    // AsNoTracking returns a detached entity, so changes to it are not saved. The
                    // result is null when the table is empty.
                    return context.TaxEntities.AsNoTracking().FirstOrDefault();
                }
            }
        }

        public void SaveActiveBalanceById(Guid cashRegisterId, ActiveBalance activeBalance)
        {
            lock (this._lock)
            {
                this._log.StartMethod($"cashRegisterId {cashRegisterId}", activeBalance);
                using (var context = new PluginDbContext())
                {
                    // Matches by register id. If several rows share that id, only the first is
                    // updated.
                    var activeBalanceDb = context.ActiveBalanceDBs.FirstOrDefault(x => x.CashRegisterId == cashRegisterId);
                    if (activeBalanceDb == null)
                    {
                        activeBalanceDb = ActiveBalanceDB.Create(cashRegisterId, activeBalance);
                        context.ActiveBalanceDBs.Add(activeBalanceDb);
                    }
                    else
                    {
                        activeBalanceDb.Update(activeBalance);
                    }

                    context.SaveChanges();
                }
            }
        }

        public ActiveBalanceDB GetActiveBalanceById(Guid cashRegisterId)
        {
            // Logged before the lock, so it appears even while another call holds the lock. A
            // second StartMethod follows inside the lock.
            this._log.StartMethod("cashRegisterId", cashRegisterId);
            lock (this._lock)
            {
                this._log.StartMethod();
                using (var context = new PluginDbContext())
                {
                    // Returns a detached row, or null when this register has no saved balance.
                    // Callers must check for null before calling ToActiveBalance.
                    var activeBalanceDB = context.ActiveBalanceDBs.AsNoTracking().FirstOrDefault(x => x.CashRegisterId == cashRegisterId);
                    this._log.FinishMethod(nameof(activeBalanceDB), activeBalanceDB);
                    return activeBalanceDB;
                }
            }
        }
    }
}
