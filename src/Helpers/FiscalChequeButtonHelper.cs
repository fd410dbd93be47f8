/*
 * Adds a toggle button to the payment screen for choosing whether and how a fiscal cheque is
 * delivered, and keeps the shared ChequeOperationService.DialogResult in step with that button.
 * The constructor registers the button with ProcessFiscalChequeButtonCallback as its press
 * handler, then resets to the default of an unchecked button and a printed receipt. On each press
 * the cashier picks phone or email, the order's first customer's contact is fetched and validated
 * through the service, and both the button's checked state and DialogResult are set from the
 * outcome. IsChecked mirrors the state last sent to the screen.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Enums;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal class FiscalChequeButtonHelper
    {
        private const bool _defaultIsChecked = false;
        private const bool _defaultIsEnabled = true;
        /// <summary>
        /// Passed to the chooser popup, and when the chooser returns this value it is read as the
        /// cashier closing it without a choice.
        /// </summary>
        private const int _canceledByTheClient = -1;

        private readonly ChequeOperationService _chequeOperationService;

        /// <summary>
        /// Vector path data handed to the payment-screen API as the button icon.
        /// </summary>
        private static readonly string _iconGeometry =
            "M4 0 H44 V52 L38 48 L32 52 L26 48 L20 52 L14 48 L8 52 L4 49 Z " +
            "M10 10 H38 M10 18 H38 M10 26 H38 M10 34 H28";

        /// <summary>
        /// Handle returned by AddButtonToPaymentScreen for the registered button.
        /// </summary>
        internal IDisposable ButtonObj { get; set; }

        internal bool IsChecked { get; set; }

        private Guid ButtonId { get; set; }

        /// <summary>
        /// Pushes the checked flag to the screen first and then records it locally, so IsChecked
        /// follows the last requested state; ButtonId must already be assigned.
        /// </summary>
        internal void SetButtonState(bool isChecked)
        {
            PluginContext.Operations.UpdatePaymentScreenButtonState(ButtonId, text: null, isChecked);
            IsChecked = isChecked;
        }

        /// <summary>
        /// Restores the default: an unchecked button and a DialogResult of false with PrintReceipt
        /// and an empty contact, written to the service and also returned.
        /// </summary>
        internal DialogResult InitDefault()
        {
            SetButtonState(_defaultIsChecked);
            return _chequeOperationService.DialogResult =
                DialogResult.GetResultKeyboardDialog(false, ChequeDeliveryType.PrintReceipt, string.Empty);
        }

        internal FiscalChequeButtonHelper(ChequeOperationService chequeOperationService)
        {
            var (buttonId, buttonObj) = PluginContext.Operations.AddButtonToPaymentScreen(
                caption: Language.LabelSettingCheckOutput,
                isChecked: _defaultIsChecked,
                isEnabled: _defaultIsEnabled,
                callback: ProcessFiscalChequeButtonCallback,
                icon: _iconGeometry
            );

            // The service and ButtonId are both assigned before InitDefault runs, because it
            // writes the service's DialogResult and updates the button by its id.
            _chequeOperationService = chequeOperationService;

            ButtonId = buttonId;
            ButtonObj = buttonObj;
            InitDefault();
        }

        private void ProcessFiscalChequeButtonCallback(
            (IOrder order, IOperationService operationService,
            IViewManager viewManager, (Guid paymentSystemId, string voucher, bool needDisplayPin, string terminalCode) _) parameters)
        {
            PluginContext.Log.StartMethod();

            var selectedOutputType = GetChequeDeliveryType(parameters.viewManager);

            // Cancelling the chooser unchecks the button and falls back to the printed-receipt
            // default, discarding any earlier phone or email choice.
            if (selectedOutputType == ChequeDeliveryType.CancelledByClient)
            {
                PluginContext.Log.DebugInfo("Finished:: selectedOutputType is", selectedOutputType);
                SetButtonState(false);
                InitDefault();

                return;
            }

            // Only the order's first customer id is used; with no customers, FirstOrDefault yields
            // the default id.
            var client =
                PluginContext.Operations.TryGetClientById(parameters.order.CustomerIds.FirstOrDefault());
            var clientContact =
                _chequeOperationService.GetContactValue(parameters.viewManager, selectedOutputType, client);

            // On a match the button is checked and the validated contact goes into DialogResult;
            // otherwise the button is unchecked, DialogResult is false with whatever TryMatch
            // returned, and an error popup appears for every type except PrintReceipt.
            if (_chequeOperationService.TryMatch(selectedOutputType, clientContact, out var validContact))
            {
                SetButtonState(true);
                _chequeOperationService.DialogResult =
                    DialogResult.GetResultKeyboardDialog(true, selectedOutputType, validContact);
            }
            else
            {
                SetButtonState(false);
                _chequeOperationService.DialogResult =
                    DialogResult.GetResultKeyboardDialog(false, selectedOutputType, validContact);

                if (selectedOutputType != ChequeDeliveryType.PrintReceipt)
                {
                    parameters.viewManager.ShowOkPopup(
                        header: Language.InvalidDataErrorTitle,
                        message: Language.InvalidDataError);
                }
            }

            PluginContext.Log.FinishMethod();
        }

        private static ChequeDeliveryType GetChequeDeliveryType(IViewManager vm)
        {
            PluginContext.Log.DebugInfo("Start");

            var checkOutput = ChequeDeliveryType.CancelledByClient;

            try
            {
                // Only the phone and email labels are offered; the dictionary is used just for its
                // values.
                var valuesList = new Dictionary<ChequeDeliveryType, string>
                    {
                        { ChequeDeliveryType.SendToPhone, Language.LabelSettingValuePhone },
                        { ChequeDeliveryType.SendToEmail, Language.LabelSettingValueEmail }
                    }.Values
                    .ToList();

                var result = vm.ShowChooserPopup(Language.Select, valuesList, _canceledByTheClient);

                if (result == _canceledByTheClient)
                {
                    PluginContext.Log.DebugInfo("Finished: checkOutput is", checkOutput);

                    return ChequeDeliveryType.CancelledByClient;
                }

                // The chooser's return value is cast straight to ChequeDeliveryType.
                checkOutput = (ChequeDeliveryType) result;
            }
            catch (Exception e)
            {
                // Any failure while building or showing the chooser is logged and rethrown as
                // InvalidOperationException with a localized message, so the original exception
                // survives only in the log.
                PluginContext.Log.DebugError("Exception", e);
                throw new InvalidOperationException(Language.SelectionError);
            }

            PluginContext.Log.DebugInfo("Finished: checkOutput is", checkOutput);

            return checkOutput;
        }
    }
}
