namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Label texts grouped under the ParsedData property names. A list can hold several variants of
    /// one label, as IdEkv does with two. Within a list, the first label present wins, and matching
    /// ignores case.
    /// </summary>
    internal static class BankPaymentKeys
    {
        public static class Default
        {
            internal static readonly List<string> Com = new List<string>(1) { "КОМІСІЯ:" };

            /// <summary>
            /// Two spellings of the same label. Keep all variants that the terminals print.
            /// </summary>
            internal static readonly List<string> IdEkv = new List<string>(2) { "термінал:", "ТЕРМIНАЛ:" };

            internal static readonly List<string> IdTerm = new List<string>(1) { "Еквайра:" };

            internal static readonly List<string> Oper = new List<string>(1) { "ВИД ОПЕРАЦІЇ:" };

            internal static readonly List<string> Epz = new List<string>(1) { "ЕПЗ:" };

            internal static readonly List<string> Plat = new List<string>(1) { "ПЛАТІЖНА СИСТЕМА:" };

            internal static readonly List<string> Avtor = new List<string>(1) { "Код авторизації:" };

            internal static readonly List<string> Rrn = new List<string>(1) { "RRN:" };
        }
    }
}
