using Brarovo.Front.Api.CheckBoxCashRegisterUA.Enums;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models {
    /// <summary>
    /// Result of an input dialog. Result holds the value the user entered, and IsSuccess tells
    /// whether it was accepted.
    /// </summary>
    internal class DialogResult {
        public bool IsSuccess { get; set; }
        public ChequeDeliveryType ChequeDeliveryType { get; set; }
        public string Result { get; set; }

        internal static DialogResult GetResultKeyboardDialog(bool isResult, ChequeDeliveryType chequeDeliveryType, string matchValue) => new DialogResult {
            ChequeDeliveryType = chequeDeliveryType,
            IsSuccess = isResult,
            Result = matchValue
        };
    }
}
