/*
 * Keeps the paper-print flag for the fiscal receipt and mirrors it as the checked state of one
 * payment-screen button. ButtonRegister has to run first: it adds the button, checked according to
 * the current flag, and stores the button id that every later state update sends. The caller owns
 * the returned registration. A press inverts the flag, and SetEnablePrint forces it back to true.
 * Both go through SetPrint, which changes the flag and sends the new state to the host.
 */
using System;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    /// <summary>
    /// Payment-screen button that switches whether the fiscal receipt is printed on paper. Printing
    /// is on by default and is switched on again after each receipt.
    /// </summary>
    internal class PaperReceiptPrintButton
    {
        /// <summary>
        /// Stays Guid.Empty until ButtonRegister runs, so a SetPrint call made earlier sends an
        /// update with the empty id.
        /// </summary>
        private Guid ButtonId { get; set; }

        internal bool IsPrint { get; private set; } = true;

        internal IDisposable ButtonRegister()
        {
            var (buttonId, buttonObj) = PluginContext.Operations.AddButtonToPaymentScreen(
                caption: Language.LabelSettingValuePrintReceipt,
                isChecked: IsPrint,
                isEnabled: true,
                callback: ProcessPrintButtonCallback);

            ButtonId = buttonId;
            return buttonObj;
        }

        internal void SetEnablePrint()
        {
            SetPrint(true);
        }

        /// <summary>
        /// Only toggles the flag; the order, services, view manager and payment state passed in are
        /// ignored.
        /// </summary>
        private void ProcessPrintButtonCallback(
            (IOrder order, IOperationService operationService,
            IViewManager viewManager, (Guid paymentSystemId, string voucher, bool needDisplayPin, string terminalCode) _) parameters)
        {
            SetPrint(!IsPrint);
            PluginContext.Log.DebugInfo("IsPrint is", IsPrint);
        }

        /// <summary>
        /// The flag is set before the host is told, so IsPrint already holds the new value. No
        /// caption text is sent, only the checked state.
        /// </summary>
        private void SetPrint(bool isPrint)
        {
            IsPrint = isPrint;
            PluginContext.Operations.UpdatePaymentScreenButtonState(ButtonId, text: null, isPrint);
        }
    }
}
