/*
 * Holds two optional sums that round-trip to and from a string through the PluginHelpers
 * try-serialize helpers. Both sums stay null until they are set.
 */
namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models
{
    using System;
    using Helpers;

    [Serializable]
    internal sealed class VerifierState
    {
        public decimal? TotalIncomeSum { get; set; }

        public decimal? CashSum { get; set; }

        public static string SerializeState(VerifierState verifierState) => PluginHelpers.TrySerialize(verifierState);

        public static VerifierState DeserializeState(string data) => PluginHelpers.TryDeserialize<VerifierState>(data);
    }
}
