using System;
using System.Linq;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions
{
    internal static class StringExtension
    {
        /// <summary>
        /// True when any of the values is null, empty or only white space.
        /// </summary>
        internal static bool IsNull(params string[] values)
        {
            return values.Any(string.IsNullOrWhiteSpace);
        }

        /// <summary>
        /// True when the card name is one of the names, ignoring case and surrounding spaces.
        /// </summary>
        internal static bool EqualsCards(this string cardName, string[] cardNames)
        {
            return cardNames.Any(name => string.Equals(name.Trim(), cardName?.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
