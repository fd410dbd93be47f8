/*
 * Stores one cash register's ActiveBalance counters as a database row with an integer key, looked
 * up by CashRegisterId. Create copies an ActiveBalance into a new row, Update overwrites the six
 * counters of an existing row, and ToActiveBalance turns a row back into an ActiveBalance. The
 * counters carry snake_case JSON names, while Id and CashRegisterId have none.
 */
namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storages
{
    using System;
    using CheckBox.FiscalDriver;
    using Newtonsoft.Json;
    using System.ComponentModel.DataAnnotations;

    internal sealed class ActiveBalanceDB
    {
        /// <summary>
        /// Used by Create and by Json.NET. Id stays 0 here, and under Entity Framework's key
        /// convention the database assigns it on insert.
        /// </summary>
        [JsonConstructor]
        private ActiveBalanceDB(
            Guid cashRegisterId,
            long cashSales,
            long cardSales,
            long cashReturns,
            long cardReturns,
            long cashWithdrawal,
            long cashWithdrawalCommission)
        {
            this.CashRegisterId = cashRegisterId;
            this.CashSales = cashSales;
            this.CardSales = cardSales;
            this.CashReturns = cashReturns;
            this.CardReturns = cardReturns;
            this.CashWithdrawal = cashWithdrawal;
            this.CashWithdrawalCommission = cashWithdrawalCommission;
        }

        /// <summary>
        /// Gives Entity Framework a parameterless constructor for building rows it reads from the
        /// database. It may stay private.
        /// </summary>
        private ActiveBalanceDB()
        {
        }

        [Key]
        public int Id { get; set; }

        public Guid CashRegisterId { get; set; }

        [JsonProperty("cash_sales")]
        public long CashSales { get; set; }

        [JsonProperty("card_sales")]
        public long CardSales { get; set; }

        [JsonProperty("cash_returns")]
        public long CashReturns { get; set; }

        [JsonProperty("card_returns")]
        public long CardReturns { get; set; }

        [JsonProperty("cash_withdrawal")]
        public long CashWithdrawal { get; set; }

        [JsonProperty("cash_withdrawal_commission")]
        public long CashWithdrawalCommission { get; set; }

        internal static ActiveBalanceDB Create(Guid cashRegisterId, ActiveBalance activeBalance) => new ActiveBalanceDB(
            cashRegisterId,
            activeBalance.CashSales,
            activeBalance.CardSales,
            activeBalance.CashReturns,
            activeBalance.CardReturns,
            activeBalance.CashWithdrawal,
            activeBalance.CashWithdrawalCommission);

        /// <summary>
        /// Leaves Id and CashRegisterId untouched, so the row keeps its identity. On a tracked row,
        /// the next SaveChanges writes the new counters.
        /// </summary>
        internal void Update(ActiveBalance activeBalance)
        {
            this.CashSales = activeBalance.CashSales;
            this.CardSales = activeBalance.CardSales;
            this.CashReturns = activeBalance.CashReturns;
            this.CardReturns = activeBalance.CardReturns;
            this.CashWithdrawal = activeBalance.CashWithdrawal;
            this.CashWithdrawalCommission = activeBalance.CashWithdrawalCommission;
        }

        /// <summary>
        /// Builds a new ActiveBalance that sets only these six counters.
        /// </summary>
        internal ActiveBalance ToActiveBalance() => new ActiveBalance
        {
            CashSales = this.CashSales,
            CardSales = this.CardSales,
            CashReturns = this.CashReturns,
            CardReturns = this.CardReturns,
            CashWithdrawal = this.CashWithdrawal,
            CashWithdrawalCommission = this.CashWithdrawalCommission
        };
    }
}
