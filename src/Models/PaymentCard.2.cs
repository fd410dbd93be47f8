using Newtonsoft.Json;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models {
    internal class PaymentCard {
        [JsonProperty("PaymentAmount")]
        internal decimal PaymentAmount { get; private set; }

        [JsonProperty("CommissionAmount")]
        internal double CommissionAmount { get; private set; }

        [JsonProperty("AcquirerId")]
        internal string AcquirerId { get; private set; }

        [JsonProperty("TerminalId")]
        internal string TerminalId { get; private set; }

        [JsonProperty("OperationName")]
        internal string OperationName { get; private set; }

        [JsonProperty("CardNumber")]
        internal string CardNumber { get; private set; }

        [JsonProperty("PaymentSystem")]
        internal string PaymentSystem { get; private set; }

        [JsonProperty("AuthorizationCode")]
        internal string AuthorizationCode { get; private set; }

        [JsonProperty("Rrn")]
        internal string TransactionRrn { get; private set; }

        /// <summary>
        /// Newtonsoft.Json deserializes through this private constructor by matching parameter
        /// names to the properties.
        /// </summary>
        [JsonConstructor]
        private PaymentCard(
            decimal paymentAmount,
            double commissionAmount,
            string acquirerId,
            string terminalId,
            string operationName,
            string cardNumber,
            string paymentSystem,
            string authorizationCode,
            string transactionRrn
            ) {
            PaymentAmount = paymentAmount;
            CommissionAmount = commissionAmount;
            AcquirerId = acquirerId;
            TerminalId = terminalId;
            OperationName = operationName;
            CardNumber = cardNumber;
            PaymentSystem = paymentSystem;
            AuthorizationCode = authorizationCode;
            TransactionRrn = transactionRrn;
        }

        internal static PaymentCard CreateNew(
            decimal sum,
            double com,
            string idEkv, 
            string idTerm,
            string oper,
            string epz,
            string plat,
            string avtor,
            string rrn
            ) =>
            new PaymentCard(
                sum,
                com,
                idEkv,
                idTerm,
                oper,
                epz,
                plat,
                avtor,
                rrn
                );

        /// <summary>
        /// Returns null and sets error when parsed is null or when the seven text fields fail the
        /// StringExtension.IsNull check. Commission is not checked. On success error is empty.
        /// </summary>
        internal static PaymentCard CreateNewBeParsedData(
            decimal? sum, 
            ParsedData parsed,
            out string error
            ) {
            error = string.Empty;

            if (parsed == null)
            {
                return ReturnError(out error);
            }

            // A missing sum becomes 0 instead of failing.
            var newSum = default(decimal);

            if (sum != null) {
                newSum = sum.Value;
            }

            if (!StringExtension.IsNull(new[] { parsed.IdEkv, parsed.IdTerm, parsed.Oper, parsed.Epz, parsed.Plat, parsed.Avtor, parsed.Rrn })) {
                return CreateNew(
                    newSum,
                    parsed.Com,
                    parsed.IdEkv,
                    parsed.IdTerm,
                    parsed.Oper,
                    parsed.Epz,
                    parsed.Plat,
                    parsed.Avtor,
                    parsed.Rrn
                    );
            }

            return ReturnError(out error);
        }

        /// <summary>
        /// Always returns null. The message is "ERROR: " followed by the localized
        /// UnableCreateTransaction text.
        /// </summary>
        private static PaymentCard ReturnError(out string error) {
            PluginContext.Log.DebugError("data is null or empty: UnableCreateTransaction");

            error = $"ERROR: {Language.UnableCreateTransaction}";
            return null;
        }
    }
}
