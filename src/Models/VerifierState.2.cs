using System;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models {
    /// <summary>
    /// Nullable sums let an unset total differ from a zero one.
    /// </summary>
    [Serializable]
    internal sealed class VerifierState {
        public decimal? TotalIncomeSum { get; set; }
        public decimal? CashSum { get; set; }
        
        /// <summary>
        /// Both directions go through the shared serialization helpers, so the format must stay the
        /// same for both.
        /// </summary>
        public static string SerializeState(VerifierState verifierState) {
            return verifierState.TrySerialize();
        }

        public static VerifierState DeserializeState(string data) {
            return data.TryDeserialize<VerifierState>();
        }
    }
}
