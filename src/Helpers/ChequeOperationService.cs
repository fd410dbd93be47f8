/*
 * Collects and checks the contact a fiscal cheque is sent to instead of being printed.
 * GetContactValue asks for a phone or e-mail on the keyboard and records the chosen delivery type.
 * GetClientContact later reads that type to pick the client's or delivery order's stored contact.
 * TryMatch checks typed input against the phone or e-mail pattern, and ProcessFiscalChequeOutput
 * hands the contact held in the DialogResult property to the fiscal printer object.
 * ValidateChequeDeliveryType decides whether a delivery other than printing can go ahead.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Enums;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal class ChequeOperationService
    {
        internal const string EmailPattern = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$";
        /// <summary>
        /// Accepts an optional plus, a first digit of 1-9 and then 7 to 14 more digits, so 8 to 15
        /// digits in all.
        /// </summary>
        internal const string PhonePattern = @"^\+?[1-9][0-9]{7,14}$";

        /// <summary>
        /// Set by GetContactValue and read by GetClientContact. Until GetContactValue runs it stays
        /// PrintReceipt, so GetClientContact returns an empty string.
        /// </summary>
        public ChequeDeliveryType PreviousStateChequeDeliveryType { get; private set; } = ChequeDeliveryType.PrintReceipt;

        private readonly ILog _log = PluginContext.Log;

        internal DialogResult DialogResult { get; set; }


        internal void ProcessFiscalChequeOutput(dynamic FP)
        {
            // Nothing is sent unless a dialog result has been assigned and reports success.
            if (DialogResult == null || !DialogResult.IsSuccess)
            {
                PluginContext.Log.Info($"{nameof(ProcessFiscalChequeOutput)}: DialogResult is null || !DialogResult.IsSuccess");
                return;
            }
            int hasResult;
            try
            {
                // FP is dynamic, so SetPhone and SetEmail are bound at run time. Any other
                // delivery type, or an exception thrown by the call, gives -1, and this value is
                // only logged, never returned.
                switch (DialogResult.ChequeDeliveryType)
                {
                    case ChequeDeliveryType.SendToPhone:
                        hasResult = FP.SetPhone(DialogResult.Result);
                        break;
                    case ChequeDeliveryType.SendToEmail:
                        hasResult = FP.SetEmail(DialogResult.Result);
                        break;
                    default:
                        PluginContext.Log.DebugWarn("switch => default CheckOutput is", DialogResult.Result);
                        hasResult = -1;
                        break;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("Failed send:", ex);
                hasResult = -1;
            }
            PluginContext.Log.Info($"{nameof(ProcessFiscalChequeOutput)}: hasResult is: {hasResult}\n,{JsonConvert.SerializeObject(DialogResult)} ");
        }

        internal bool ValidateChequeDeliveryType(IOrder order, IClient client, ChequeDeliveryType checkOutput)
        {
            PluginContext.Log.DebugInfo("Start:: CheckOutput is", checkOutput);

            // PrintReceipt always gives false. Any other type is accepted when there is a client
            // or the order is a delivery order.
            if (checkOutput == ChequeDeliveryType.PrintReceipt)
            {
                PluginContext.Log.DebugWarn("checkBoxSettings.DeviceCheckOutputSetting.Values is", checkOutput);
                return false;
            }
            return Validate(order, client);
        }

        internal string GetContactValue(IViewManager vm, ChequeDeliveryType checkOutput, IClient client)
        {
            // This is recorded before the switch, so CancelledByClient, PrintReceipt and even a
            // type that throws are all remembered for GetClientContact.
            PreviousStateChequeDeliveryType = checkOutput;
            switch (checkOutput)
            {
                case ChequeDeliveryType.SendToPhone:
                    return HandlePhoneNumberInput(vm, client);

                case ChequeDeliveryType.SendToEmail:
                    return HandleEmailNumberInput(vm, client);

                case ChequeDeliveryType.CancelledByClient:
                    return string.Empty;

                case ChequeDeliveryType.PrintReceipt:
                    return string.Empty;

                default:
                    PluginContext.Log.DebugError("selectedOutputType is", checkOutput);
                    throw new Exception("selectedOutputType not the right");
            }
        }

        /// <summary>
        /// Gets the client data.
        /// </summary>
        /// <param name="client">The client.</param>
        internal string GetClientContact(IOrder order, IClient client)
        {
            _log.StartMethod();
            // The client's first phone or e-mail is preferred. When the client is null or has
            // none, the contact of a delivery order is used, and any other order or delivery type
            // gives an empty string.
            var data = PreviousStateChequeDeliveryType switch
            {
                ChequeDeliveryType.SendToPhone => client?.Phones.FirstOrDefault()?.Value ?? (order as IDeliveryOrder)?.Phone,
                ChequeDeliveryType.SendToEmail => client?.Emails.FirstOrDefault()?.Value ?? (order as IDeliveryOrder)?.Email,
                _ => null,
            };
            if (data == null)
            {
                _log.DebugInfo($"Finished: result is {nameof(data)} == null");
                return string.Empty;
            }

            _log.FinishMethod($"{nameof(data)} : {data}");
            return data;
        }

        internal bool TryMatch(ChequeDeliveryType chequeDeliveryType, string inputResult, out string result)
        {
            PluginContext.Log.DebugInfo("Start");
            // Any type other than SendToPhone is checked with the e-mail pattern.
            var regExData = chequeDeliveryType == ChequeDeliveryType.SendToPhone ? PhonePattern : EmailPattern;
            Regex myRegex = new Regex(regExData);
            Match m = myRegex.Match(inputResult);

            string finalResult = string.Empty;

            if (m.Success)
            {
                finalResult = m.Value;

                // Only a match that starts with a plus is reduced to its digits, so
                // "+380501234567" becomes "380501234567". Input without the plus is returned
                // exactly as matched.
                if (finalResult.StartsWith("+"))
                {
                    finalResult = new string(m.Value.Where(char.IsDigit).ToArray());
                }

                result = finalResult;
                PluginContext.Log.DebugInfo("Finished: result is true: ResultKeyboardDialog is", result);
                return true;
            }
            result = string.Empty;
            PluginContext.Log.DebugError("Finished: result is false", result);
            return false;
        }

        private static bool Validate(IOrder order, IClient client)
        {
            PluginContext.Log.DebugInfo("Start");
            // Validation fails only when there is neither a client nor a delivery order to take a
            // contact from.
            if (client == null && order is not IDeliveryOrder)
            {
                PluginContext.Log.DebugWarn("Finished: client is null && order is not IDeliveryOrder");
                return false;
            }
            PluginContext.Log.DebugInfo("Finished: result is true");
            return true;
        }

        /// <summary>
        /// Asks for the phone number on the keyboard, prefilled with the client's first phone.
        /// </summary>
        private static string HandlePhoneNumberInput(IViewManager vm, IClient client)
        {
            var initialText = HasClientPhone(client) ? client.Phones.First().Value : string.Empty;
            return CheckInputResult(vm.ShowKeyboard(Language.EnterNumber, initialText));
        }

        /// <summary>
        /// Asks for the e-mail on the keyboard, prefilled with the client's first e-mail.
        /// </summary>
        private static string HandleEmailNumberInput(IViewManager vm, IClient client)
        {
            var initialText = HasClientEmail(client) ? client.Emails.First().Value : string.Empty;
            return CheckInputResult(vm.ShowKeyboard(Language.EnterMail, initialText));
        }

        private static bool HasClientEmail(IClient client)
        {
            return client != null && client.Emails != null && client.Emails.Count() > 0;
        }

        private static bool HasClientPhone(IClient client)
        {
            return client != null && client.Phones != null && client.Phones.Count() > 0;
        }

        /// <summary>
        /// Turns a null keyboard result into an empty string, so the phone and e-mail input
        /// handlers never return null.
        /// </summary>
        private static string CheckInputResult(string inputResult)
        {
            if (string.IsNullOrEmpty(inputResult))
            {
                return string.Empty;
            }

            return inputResult;
        }
    }
}
