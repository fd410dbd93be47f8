/*
 * Builds a PaymentCard describing a card transaction for a cheque. For the Expirenza payment type,
 * the data comes from the text printed after the cheque. Each of its nodes becomes a key/value
 * pair, and the parser created by the factory turns that map into parsed data for the card. For
 * every other payment type, the card is read from the additional data stored on the order's
 * payment whose type name matches.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Factory;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Print;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal static class BankHelper
    {
        /// <summary>
        /// Тип способа оплаты
        /// </summary>
        internal const string PaymentTypeExpirenza = "Expirenza";

        private static readonly ILog _log = PluginContext.Log;

        private static BankDataParserFactory Factory = new BankDataParserFactory();

        /// <summary>
        /// Получение информации о транзакции
        /// </summary>
        /// <param name="sum">Сумма транзакции</param>
        internal static PaymentCard GetPaymentCard(decimal sum, Guid orderId, string cardPaymentName, Document expirenzaTextAfterCheque)
        {
            _log.StartMethod($"{nameof(cardPaymentName)} is", cardPaymentName);

            // The Expirenza name is compared case-insensitively, and in that branch orderId is not
            // used at all.
            if (cardPaymentName.Equals(PaymentTypeExpirenza, StringComparison.OrdinalIgnoreCase))
            {
                return GetExpirenzaPaymentCard(sum, expirenzaTextAfterCheque);
            }

            // This is null when the order is not found, when no payment has a type with this name,
            // or when that payment has no additional data. If several payments match, the first
            // one wins.
            var customData = PluginContext.Operations.TryGetOrderById(orderId)
                ?.Payments
                .FirstOrDefault(x => x?.Type?.Name == cardPaymentName)
                ?.AdditionalData;

            if (customData == null)
            {
                _log.DebugError("customData is null");
                return null;
            }

            _log.DebugInfo($"{nameof(customData)} is", customData);

            // The additional data is round-tripped through JSON so it can be read as
            // CardPaymentItemAdditionalData. Its CustomData string is itself JSON and is
            // deserialized a second time into the PaymentCard.
            var serializeCustomData = JsonConvert.SerializeObject(customData);

            var cardPaymentItemAdditionalData = JsonConvert.DeserializeObject<CardPaymentItemAdditionalData>(serializeCustomData);

            var paymentCard = JsonConvert.DeserializeObject<PaymentCard>(cardPaymentItemAdditionalData.CustomData);

            _log.FinishMethod($"{nameof(paymentCard)}", paymentCard);

            return paymentCard;
        }

        private static PaymentCard GetExpirenzaPaymentCard(decimal sum, Document expirenzaTextAfterCheque)
        {
            var parsedResult = GetParsedData(expirenzaTextAfterCheque);

            var result = PaymentCard.CreateFromParsedData(sum, parsedResult, out _);

            _log.FinishMethod("paymentCard is", result);

            return result;
        }

        private static ParsedData GetParsedData(Document expirenzaTextAfterCheque)
        {
            var dataMap = GetDataMap(expirenzaTextAfterCheque);

            _log.DebugInfo("dataMap", dataMap);

            // An empty map, as produced from a null document, yields null parsed data, and that
            // null is then passed on to PaymentCard.CreateFromParsedData.
            if (dataMap == null || dataMap.Count == 0)
                return null;

            var result = Factory.CreateParser().Parse(dataMap);

            _log.DebugInfo("parsed is", result);

            return result;
        }

        private static Dictionary<string, string> GetDataMap(XElement customData)
        {
            var dataMap = new Dictionary<string, string>();

            if (customData == null)
                return dataMap;

            foreach (var item in customData.Nodes())
            {
                var finalValue = PluginHelpers.FormatText(item.ToString());

                // A separator at position 0 or 1, or no separator at all, drops the node. For a
                // formatted line "RRN: 123456" the colon is at index 3, so the key is "RRN:" with
                // the separator kept and the value is "123456". A later node with the same key
                // overwrites the earlier one.
                var index = finalValue.IndexOfAny(new[] { ':', '№' });

                if (index >= 2)
                {
                    var key = finalValue.Substring(0, index + 1).Trim();
                    var value = finalValue.Substring(index + 1).Trim();

                    dataMap[key] = value;
                }
            }

            return dataMap;
        }
    }
}
