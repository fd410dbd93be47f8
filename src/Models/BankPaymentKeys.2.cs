using System.Collections.Generic;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models {
    /// <summary>
    /// Slip labels to look for in bank terminal text, one list per ParsedData field. Within a list,
    /// the first label present wins, and matching ignores case.
    /// </summary>
    internal static class BankPaymentKeys {
        public static class Default {
            internal static readonly List<string> Com = new List<string> { "КОМІСІЯ:" };
            /// <summary>
            /// Two spellings of the same label. Keep all variants that the terminals print.
            /// </summary>
            internal static readonly List<string> IdEkv = new List<string> { "термінал:", "ТЕРМIНАЛ:" };
            internal static readonly List<string> IdTerm = new List<string> { "Еквайра:" };
            internal static readonly List<string> Oper = new List<string> { "ВИД ОПЕРАЦІЇ:" };
            internal static readonly List<string> Epz = new List<string> { "ЕПЗ:" };
            internal static readonly List<string> Plat = new List<string> { "ПЛАТІЖНА СИСТЕМА:" };
            internal static readonly List<string> Avtor = new List<string> { "Код авторизації:" };
            internal static readonly List<string> Rrn = new List<string> { "RRN:" };
        }
    }
}
