/*
 * Bundles a success flag, a cheque delivery type and a result string. The static factory fills all
 * three in one call and checks none of them, so matchValue may be null.
 */
namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models
{
    using Enums;

    internal class DialogResult
    {
        public bool IsSuccess { get; set; }

        public ChequeDeliveryType ChequeDeliveryType { get; set; }

        public string Result { get; set; }

        internal static DialogResult GetResultKeyboardDialog(bool isResult, ChequeDeliveryType chequeDeliveryType, string matchValue)
        {
            return new DialogResult
            {
                ChequeDeliveryType = chequeDeliveryType,
                IsSuccess = isResult,
                Result = matchValue
            };
        }
    }
}
