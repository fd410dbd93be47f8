/*
 * Maps a bank's raw key/value data onto a fixed set of fields. Each field name has a configured
 * list of candidate raw keys, tried in order, and the first one present wins. Both sides are
 * lowercased so matching ignores case. The commission field is then reduced to a number.
 */
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Interfaces;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Mapping {
    internal class GenericBankParser : IBankDataParser {
        /// <summary>
        /// Field name mapped to its candidate raw keys, in priority order.
        /// </summary>
        private readonly Dictionary<string, List<string>> _mapping;

        public GenericBankParser(Dictionary<string, List<string>> mapping) {
            _mapping = mapping;
        }

        public ParsedData Parse(Dictionary<string, string> rawData) {
            // Приводим ключи из rawData к нижнему регистру, чтобы не было регистрозависимости
            var normalizedRawData = rawData.ToDictionary(
                kvp => kvp.Key.ToLowerInvariant(),
                kvp => kvp.Value
            );

            var commission = ParseCommission(GetValueFromRawData(normalizedRawData, "Com"));

            return ParsedData.CreateNew(
                commission,
                GetValueFromRawData(normalizedRawData, "IdEkv"),
                GetValueFromRawData(normalizedRawData, "IdTerm"),
                GetValueFromRawData(normalizedRawData, "Oper"),
                GetValueFromRawData(normalizedRawData, "Epz"),
                GetValueFromRawData(normalizedRawData, "Plat"),
                GetValueFromRawData(normalizedRawData, "Avtor"),
                GetValueFromRawData(normalizedRawData, "Rrn")
            );
        }

        /// <summary>
        /// Returns the empty string when the field is unmapped or none of its candidate keys is
        /// present.
        /// </summary>
        private string GetValueFromRawData(Dictionary<string, string> rawData, string mappingKey) {
            if (_mapping.TryGetValue(mappingKey, out var keys)) {
                foreach (var key in keys) {
                    var normalizedKey = key.ToLowerInvariant();
                    if (rawData.TryGetValue(normalizedKey, out var value)) {
                        return value;
                    }
                }
            }
            return string.Empty;
        }

        private double ParseCommission(string commission) {
            // Keeps only digits and dots, so "12.50 UAH." becomes "12.50." and then "12.50" after
            // the trim, giving 12.5. An empty result or one with several dots, such as "1.2.3",
            // fails to parse and yields 0.
            var digits = new string(commission.Where(c => char.IsDigit(c) || c == '.').ToArray());

            if (digits.EndsWith(".")) {
                digits = digits.TrimEnd('.');
            }

            return double.TryParse(digits, NumberStyles.Any, CultureInfo.InvariantCulture, out var n) ? n : 0;
        }
    }
}
