/*
 * Builds the bank-slip parser by giving GenericBankParser one entry for each ParsedData field,
 * keyed by that field's name and holding the label strings listed for it in
 * BankPaymentKeys.Default. Each CreateParser call builds a new dictionary and parser.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Interfaces;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Mapping;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Factory
{
    internal class BankDataParserFactory
    {
        /// <summary>
        /// A parser over the default slip labels, keyed by the ParsedData field names.
        /// </summary>
        internal IBankDataParser CreateParser()
        {
            // nameof keeps each key equal to a ParsedData member name, so renaming that member
            // changes its key as well.
            return new GenericBankParser(new Dictionary<string, List<string>>
            {
                { nameof(ParsedData.Com), BankPaymentKeys.Default.Com },
                { nameof(ParsedData.IdEkv), BankPaymentKeys.Default.IdEkv },
                { nameof(ParsedData.IdTerm), BankPaymentKeys.Default.IdTerm },
                { nameof(ParsedData.Oper), BankPaymentKeys.Default.Oper },
                { nameof(ParsedData.Epz), BankPaymentKeys.Default.Epz },
                { nameof(ParsedData.Plat), BankPaymentKeys.Default.Plat },
                { nameof(ParsedData.Avtor), BankPaymentKeys.Default.Avtor },
                { nameof(ParsedData.Rrn), BankPaymentKeys.Default.Rrn }
            });
        }
    }
}
