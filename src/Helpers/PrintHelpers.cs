/*
 * Builds the text printed around a cheque: a line with the table and order numbers, plus header
 * and footer markup. When no after-cheque document has text, the footer falls back to the order's
 * stored fiscal data.
 */
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Properties;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal static class PrintHelpers
    {
        internal const string KeyPrepaymentPastNumber = "PrepaymentPastNumber";
        /// <summary>
        /// Each part is added only when its Hide setting is off. For example, table 5 and order 12
        /// give "{TableNumber} 5 {OrderNumber} 12" with the localized words. With the table hidden
        /// the result starts with a space, and with both hidden it is empty.
        /// </summary>
        internal static string GetBeforePrintHeader(ChequeTask chequeTask)
        {
            return
                (!Settings.Default.HideTableNumSign
                    ? Language.TableNumber + " " + chequeTask.TableNumber.ToString()
                    : "") +
                (!Settings.Default.HideOrderNumSign
                    ? " " + Language.OrderNumber + " " + GetOrderNumber(chequeTask)
                    : "");
        }

        private static string GetOrderNumber(ChequeTask chequeTask)
        {
            // A refund tied to prepayments shows the number saved as custom data under this prefix
            // plus the first prepayment Id, instead of the current order number.
            if (chequeTask.PrepaymentIds.Any() && chequeTask.IsRefund)
            {
                return PluginContext.Operations.TryGetCustomData($"{KeyPrepaymentPastNumber}{chequeTask.PrepaymentIds.FirstOrDefault()}");
            }
            return $"{chequeTask.OrderNumber}";
        }

        internal static XElement? TryGetHeader(Document textBeforeCheque)
        {
            // Markup.Value is the element's combined text, so markup with no text at all counts as
            // empty.
            if (textBeforeCheque != null
                && !string.IsNullOrEmpty(textBeforeCheque.Markup.Value))
            {
                return textBeforeCheque.Markup;
            }
            return null;
        }
        internal static XElement? TryGetFooter(Guid orderId, Document textAfter)
        {
            if (textAfter != null
                && !string.IsNullOrEmpty(textAfter.Markup.Value))
            {
                return textAfter.Markup;
            }

            if (PluginHelpers.TryGetOrderExternalData(orderId, out XElement? textAfterCheque) && textAfterCheque != null)
            {
                return textAfterCheque;
            }
            return null;
        }
    }
}
