namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storages
{
    using System;
    using CheckBox.FiscalDriver;

    /// <summary>
    /// The local cache: the last tax response and each register's shift balance.
    /// </summary>
    internal interface IStorage
    {
        void InsertOrUpdateTax(string response);

        TaxEntity TryGetTaxEntity();

        void SaveActiveBalanceById(Guid cashRegisterId, ActiveBalance activeBalance);

        ActiveBalanceDB GetActiveBalanceById(Guid cashRegisterId);
    }
}
