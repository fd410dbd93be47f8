/*
 * Runs when the payment screen opens and, if SendingACheckSetting is false, preselects cheque
 * delivery to the order's client. It checks the setting, looks up the order's first customer and
 * asks ChequeOperationService for that client's contact. When a contact is found, it writes a true
 * DialogResult with the previously used delivery type and marks the shared
 * FiscalChequeButtonHelper button as checked, so the button and DialogResult agree.
 */
using System.Linq;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Enums;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;
using Brarovo.Front.Api.Data.Orders;

#nullable enable

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal class NavigatingToPaymentScreen
    {
        private FiscalChequeButtonHelper _fiscalChequeButtonHelper;
        private readonly ChequeOperationService _chequeOperationService;
        private readonly ILog _log;

        public NavigatingToPaymentScreen(ChequeOperationService chequeOperationService,
            FiscalChequeButtonHelper fiscalChequeButtonHelper)
        {
            _fiscalChequeButtonHelper = fiscalChequeButtonHelper;
            _chequeOperationService = chequeOperationService;
            _log = PluginContext.Log;
        }

        public void ProcessCallback(IOrder order)
        {
            _log.StartMethod();

            // Missing settings count as true through ?? true, so the method changes nothing unless
            // the setting is explicitly false.
            if (CheckBoxFactory.CheckCashRegister.CheckBoxSettings?.SendingACheckSetting?.Value ?? true)
            {
                _log.FinishMethod("SendingACheckSetting is true");
                return;
            }

            // Each early exit below leaves the button and DialogResult as they already were.
            if (order is null)
            {
                _log.FinishMethod("order is null.");
                return;
            }

            var client = PluginContext.Operations.TryGetClientById(order.CustomerIds.FirstOrDefault());
            if (client is null)
            {
                _log.FinishMethod("client is null");
                return;
            }

            var contact = _chequeOperationService.GetClientContact(order, client);

            if (string.IsNullOrEmpty(contact))
            {
                _log.FinishMethod("ClientContact Is null or empty.");
                return;
            }

            _chequeOperationService.DialogResult =
                DialogResult.GetResultKeyboardDialog(true, _chequeOperationService.PreviousStateChequeDeliveryType,
                    contact);
            _fiscalChequeButtonHelper.SetButtonState(true);

            _log.FinishMethod();
        }
    }
}
