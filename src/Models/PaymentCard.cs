/*
 * Builds the card payment record that is serialized to JSON from a ParsedData and an optional sum.
 * CreateFromParsedData checks the input and then hands off to CreateNew, which calls the private
 * constructor. On failure, ReturnError logs, sets the error text and yields null. Each value has a
 * private setter, so it is set once. Json.NET serializes these internal properties only because
 * they carry JsonProperty, and it reads them back through the JsonConstructor.
 */
namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models
{
    using Extensions;
    using Newtonsoft.Json;

    internal class PaymentCard
    {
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

        /// <summary>
        /// Serialized under the name Rrn, not under the property name TransactionRrn.
        /// </summary>
        [JsonProperty("Rrn")]
        internal string TransactionRrn { get; private set; }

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
            string transactionRrn)
        {
            this.PaymentAmount = paymentAmount;
            this.CommissionAmount = commissionAmount;
            this.AcquirerId = acquirerId;
            this.TerminalId = terminalId;
            this.OperationName = operationName;
            this.CardNumber = cardNumber;
            this.PaymentSystem = paymentSystem;
            this.AuthorizationCode = authorizationCode;
            this.TransactionRrn = transactionRrn;
        }

        /// <summary>
        /// Maps the short names onto the card fields in order: com to CommissionAmount, idEkv to
        /// AcquirerId, idTerm to TerminalId, oper to OperationName, epz to CardNumber, plat to
        /// PaymentSystem, avtor to AuthorizationCode, rrn to TransactionRrn. No checks happen here.
        /// </summary>
        internal static PaymentCard CreateNew(decimal sum, double com, string idEkv, string idTerm, string oper, string epz, string plat, string avtor, string rrn)
            => new PaymentCard(sum, com, idEkv, idTerm, oper, epz, plat, avtor, rrn);

        /// <summary>
        /// Returns null, with error set, when parsed is null or the string check fails. On success
        /// it returns a new card and error stays empty.
        /// </summary>
        internal static PaymentCard CreateFromParsedData(decimal? sum, ParsedData parsed, out string error)
        {
            // Assigned first so every return path leaves the out parameter set, as C# requires.
            // ReturnError overwrites it only on failure.
            error = string.Empty;
            if (parsed == null)
            {
                return ReturnError(out error);
            }

            // Com is not part of this check. A missing sum becomes 0 rather than an error.
            return !StringExtension.IsNull(
                parsed.IdEkv,
                parsed.IdTerm,
                parsed.Oper,
                parsed.Epz,
                parsed.Plat,
                parsed.Avtor,
                parsed.Rrn)
                ? CreateNew(sum.GetValueOrDefault(), parsed.Com, parsed.IdEkv, parsed.IdTerm, parsed.Oper, parsed.Epz, parsed.Plat, parsed.Avtor, parsed.Rrn)
                : ReturnError(out error);
        }

        /// <summary>
        /// Logs the failure, puts the localized message after an "ERROR: " prefix into error, and
        /// returns null, so callers must test the result for null.
        /// </summary>
        private static PaymentCard ReturnError(out string error)
        {
            PluginContext.Log.DebugError("data is null or empty: UnableCreateTransaction");
            error = "ERROR: " + Resources.Language.UnableCreateTransaction;
            return null;
        }
    }
}
