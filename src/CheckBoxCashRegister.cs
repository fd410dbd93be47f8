/*
 * Drives a fiscal cash register through a late-bound COM driver object and exposes it as an
 * ICashRegister device. Start reads the connection settings, fills in defaults and creates the
 * shared driver object. Setup stops and restarts the device when connection settings change, and
 * Stop closes the port and marks the device as not started. Each command opens a LAN or serial
 * port session, runs its driver calls through ExecuteCommand, which turns a false result into a
 * DeviceException, and closes the session again. Single commands go through NonFiscalCommand,
 * while DoCheque and PrintText keep one session open between a begin and an end call. Before
 * printing, DoCheque compares saved register totals with current ones, so a retried task that
 * already went through is not printed twice; totals come from the device's shift info, which is
 * also kept in local storage for when the device returns none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CheckBox.FiscalDriver;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Storages;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

// ReSharper disable InconsistentNaming

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA
{

    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class CheckBoxCashRegister : ICashRegister
    {
        /// <summary>
        /// Read from this register's current settings. When the setting or its value is missing,
        /// this defaults to true.
        /// </summary>
        private bool _needChangeStateButton => CheckBoxSettings?.SendingACheckSetting?.Value ?? true;

        #region Constants

        /// <summary>
        /// Starting value of the error accumulators in the two validation methods; an accumulator
        /// still equal to it after the loop means no sale or payment added an error.
        /// </summary>
        private const string NO_ERRORS = "";

        /// <summary>
        /// Payment register number used when a card payment's PaymentRegisterId is not an integer,
        /// for example empty or "abc".
        /// </summary>
        private const int DefaultPaymentType = 1;

        /// <summary>
        /// Marker searched for in the last receipt's text; the line holding it, with the marker
        /// removed, becomes the receipt number.
        /// </summary>
        private const string _searchWord = "Чек №";

        /// <summary>
        /// Baud rate Start uses when the default baud rate entry's label is missing or is not an
        /// integer.
        /// </summary>
        private const int DefaultBaudRate = 115_200;

        /// <summary>
        /// Port Start uses when the port setting is null or zero.
        /// </summary>
        private const int DefaultIpPort = 13_000;

        /// <summary>
        /// Address Start uses when the address setting is null or empty.
        /// </summary>
        private const string DefaultLocalIpAddress = "127.0.0.1";

        #endregion

        /// <summary>
        /// ProgID through which Start looks up the driver's COM type and creates the object.
        /// </summary>
        private const string progID = "Checkbox.FiscalPrinter";

        /// <summary>
        /// Being static, one driver object is shared by every instance of this class, and each
        /// successful Start replaces it. Declared dynamic, so every call on it is late-bound and
        /// member names and argument types are checked only at run time.
        /// </summary>
        private static dynamic FP; // COM-объект драйвера ФР

        /// <summary>
        /// Key under which the last shift balance is saved to and read from storage; it also
        /// appears in the log lines.
        /// </summary>
        private readonly Guid deviceId;

        /// <summary>
        /// Raw settings that the constructor and Start build CheckBoxSettings from; Setup replaces
        /// them.
        /// </summary>
        private CashRegisterSettings cashRegisterSettings;

        /// <summary>
        /// Receives the driver object after the receipt body is printed and before the receipt is
        /// ended.
        /// </summary>
        private readonly ChequeOperationService _chequeOperationService;

        /// <summary>
        /// Its IsPrint value is passed when a fiscal receipt is ended, and SetEnablePrint is called
        /// on it after each receipt that ends.
        /// </summary>
        private readonly PaperReceiptPrintButton _paperReceiptPrintButton;

        /// <summary>
        /// Reset to its default after each receipt while _needChangeStateButton is true.
        /// </summary>
        private readonly FiscalChequeButtonHelper _fiscalChequeButtonHelper;

        private const string DeviceFriendlyName = CheckBoxFactory.CashRegisterName;

        /// <summary>
        /// Error until Start creates the driver object; CheckStarted refuses commands unless this
        /// is Started, and Stop sets it back to Error.
        /// </summary>
        private State state;
        /// <summary>
        /// This and the four connection fields below are copied from the settings only in Start, so
        /// OpenDevice keeps using the old values until Start runs again.
        /// </summary>
        private bool isLanConnection;

        private string ipAddr;

        private int port;

        private string comPort;

        private int baudRate;

        private readonly Storage _storage;

        /// <summary>
        /// Counts GetCashRegisterStatus calls since the last real shift query; the X- and Z-report
        /// commands set it to 31 so the next status call queries the device.
        /// </summary>
        private int counterShiftOpen = 0;
        /// <summary>
        /// Last shift state read from the device; null means that query failed. The first status
        /// call overwrites it, since the counter starts at zero.
        /// </summary>
        private bool? shiftOpenOldState = false;

        #region Device commands

        /// <summary>
        /// Only the "PrintLastTicket" code does anything; any other code gets back the initial "OK"
        /// message. Failures are not thrown: the error text is placed in the result's Message entry
        /// instead.
        /// </summary>
        public DirectIoResult DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager)
        {
            DirectIoResult directIoResult = new DirectIoResult
            {
                ResultData = new Dictionary<string, string>
        {
            { "Message", "OK" }
        }
            };
            PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DirectIo :: '{DeviceName} ({deviceId})' started.");

            try
            {
                if (task.CommandCode == "PrintLastTicket")
                {
                    PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DirectIo (PrintLastTicket) :: '{DeviceName} ({deviceId})' started.");
                    // Opens the port, asks the driver to reprint the last receipt and closes the
                    // port again.
                    NonFiscalCommand(() => FP.printDuplicateReceipt());
                    directIoResult = new DirectIoResult
                    {
                        ResultData = new Dictionary<string, string>
                {
                    { "Message", Language.CheckBoxCashRegister_DirectIo_CommandCompleted }
                }
                    };
                }

                PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DirectIo :: '{DeviceName} ({deviceId})' finished.");

            }
            catch (Exception exc)
            {
                // The localized failure text and the exception's message end up on two lines of
                // the returned Message.
                string errorString = Language.CheckBoxCashRegister_DirectIo_CommandIncompleted +
                                    Environment.NewLine + exc.Message;

                directIoResult.ResultData = new Dictionary<string, string>
        {
            { "Message", errorString }
        };

                PluginContext.Log.Error($"CheckBox.DirectIo ::  '{DeviceName} ({deviceId})'", exc);
            }

            return directIoResult;

        }

        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService)
        {
            PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DoCheque {DeviceId} ({DeviceName}):: started.");

            PluginHelpers.Debug(PluginContext.Log, chequeTask, nameof(DoCheque));

            // A return receipt (type 1) is begun under the task's own Id, or under the order id
            // when Id is null; a sale (type 0) is always begun under the order id.
            // CheckChequeOperationSuccess looks for an earlier receipt under this same id.
            var chequeType = chequeTask.IsRefund || chequeTask.IsCancellation ? 1 : 0;
            var cashierName = chequeTask.CashierName;
            var orderId = chequeType == 1 ? chequeTask.Id ?? chequeTask.OrderId : chequeTask.OrderId;

            // On a retry whose earlier attempt already went through, nothing is printed and a
            // result with all values null is returned. This check runs before CheckStarted and
            // reads the register totals through the driver.
            if (CheckChequeOperationSuccess(chequeTask, orderId, context))
            {
                return CreateSkippedDuplicateReceiptResult();
            }

            CheckStarted();

            // When any step of the receipt fails, the port opened for it is released before the
            // error goes on; the unfinished receipt is not closed.
            try
            {
                // Opens the port, which stays open for all the commands below until
                // EndFiscalOperation closes it.
                BeginFiscalOperation(chequeType, cashierName, orderId);

                // The header built from the task goes first, followed by the optional text-before
                // block framed by PrintAdditionalInformation.
                ExecuteCommand(() => FP.printHeader(PrintHelpers.GetBeforePrintHeader(chequeTask)));

                var beforePrintHeader = PrintHelpers.TryGetHeader(chequeTask.TextBeforeCheque);
                PrintAdditionalInformation(beforePrintHeader);

                // Items are sent after the header and before any payment, since PrintTotals
                // follows them.
                ProceedSales(chequeTask.Sales, chequeTask.OrderId);

                PrintTotals(chequeTask);

                // Adds the item discounts back onto ResultSum: ResultSum 90 with discounts of 10
                // prints a cost of 100, and a null DiscountSum counts as 0.
                if (IsFinalCheckIncludePrepayment(chequeTask))
                {
                    decimal cost = chequeTask.ResultSum + chequeTask.Sales.Sum(x => x.DiscountSum ?? 0);
                    XElement saleHeader = new XElement("left", $"{Language.TotalCostPerCheck}\t\t{cost}");
                    PrintAdditionalInformation(saleHeader);
                }

                // The footer is built from the order id and the text-after block.
                var footer = PrintHelpers.TryGetFooter(chequeTask.OrderId, chequeTask.TextAfterCheque);
                PrintAdditionalInformation(footer);

                // Hands the driver over while the receipt is still open, before it is ended.
                _chequeOperationService.ProcessFiscalChequeOutput(FP);

                // The button helper is reset only once the whole receipt body has been accepted by
                // the driver.
                if (_needChangeStateButton)
                {
                    _fiscalChequeButtonHelper.InitDefault();
                }

                // Сохраняем номер предоплаты, чтобы в последующем была возможность сделать возврат.
                if (chequeTask.PrepaymentIds.Any() && !chequeTask.IsRefund)
                {
                    // The key is KeyPrepaymentPastNumber followed by the first prepayment id, and
                    // the value is this receipt's order number.
                    PluginContext.Operations.AddOrUpdateCustomData($"{PrintHelpers.KeyPrepaymentPastNumber}{chequeTask.PrepaymentIds.FirstOrDefault()}", $"{chequeTask.OrderNumber}");
                }

                // Ends the receipt, closes the port and re-enables printing; if this throws, the
                // catch below stops the port again.
                EndFiscalOperation();
            }
            catch
            {
                FP.stop();
                throw;
            }

            PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DoCheque {DeviceId} ({DeviceName}):: finished.");

            // Totals are taken from a fresh query after the receipt's session has been closed.
            return GetCashRegisterData();
        }

        /// <summary>
        /// True for a receipt that refers to no prepayment ids but still carries a positive
        /// prepayment sum.
        /// </summary>
        private static bool IsFinalCheckIncludePrepayment(ChequeTask chequeTask)
        {
            return chequeTask.PrepaymentIds.Count() == 0 && chequeTask.PrepaymentSum > 0;
        }

        /// <summary>
        /// Payment mapping is checked before anything is sent, so a missing mapping fails before
        /// any total is printed.
        /// </summary>
        private void PrintTotals(ChequeTask chequeTask)
        {
            decimal cashSum = chequeTask.CashPayment;
            decimal credit = chequeTask.ConsiderationSum + chequeTask.CreditSum;
            decimal cardSum = chequeTask.CardPayments?.Sum(x => x.Sum) ?? 0;
            decimal nonCashSum = credit + cardSum;

            string errors;
            if (!ValidateExternalPaymentConfiguration(chequeTask.CardPayments, out errors))
            {
                throw new PaymentActionFailedException(errors);
            }
            // Cash goes out as a single total with payment type 0.
            if (chequeTask.CashPayment > 0)
            {
                ExecuteCommand(() => FP.printRecTotal(Convert.ToDouble(cashSum), 0));
            }

            foreach (var cardPayment in chequeTask.CardPayments)
            {
                // The card payment type comes from PaymentRegisterId: "3" gives 3, while an empty
                // or non-numeric id falls back to DefaultPaymentType.
                int paymentTypeNumber = int.TryParse(cardPayment.PaymentRegisterId, out int num) ? num : DefaultPaymentType;
                // Payments named in the BankCardWithDetails setting need bank details from
                // BankHelper; when none are found the receipt fails with the card-information
                // message.
                if (IsCardInfoRequired(cardPayment.Name))
                {
                    var cardPayInfo = BankHelper.GetPaymentCard(cardPayment.Sum, chequeTask.OrderId, cardPayment.Name, chequeTask.TextAfterCheque);
                    PluginLog.DebugInfo(PluginContext.Log, "cardPayInfo is", cardPayInfo);
                    if (cardPayInfo == null)
                    {
                        PluginLog.DebugError(PluginContext.Log, "cardPayInfo is null");
                        throw new PaymentActionFailedException(Language.CardInformationMissing);
                    }

                    PluginLog.DebugInfo(PluginContext.Log, $"FP.printRecTotalCardEx({cardPayInfo.PaymentAmount}, {cardPayment.PaymentRegisterId},{cardPayment.Name}, {cardPayInfo.AcquirerId}, {cardPayInfo.TerminalId}, {cardPayInfo.CommissionAmount}, {cardPayInfo.OperationName}, {cardPayInfo.CardNumber}, {cardPayInfo.PaymentSystem}, {cardPayInfo.AuthorizationCode}, {chequeTask.OrderNumber}, {cardPayInfo.TransactionRrn}, {false})");

                    var orderNumber = string.Empty;
                    var cardPaymentName = string.Empty;
                    ExecuteCommand(() => FP.printRecTotalCardEx(cardPayInfo.PaymentAmount, paymentTypeNumber, cardPaymentName,
                        cardPayInfo.AcquirerId, cardPayInfo.TerminalId, cardPayInfo.CommissionAmount, cardPayInfo.OperationName,
                        cardPayInfo.CardNumber, cardPayInfo.PaymentSystem, cardPayInfo.AuthorizationCode, orderNumber,
                        cardPayInfo.TransactionRrn, false));
                }
                else
                {
                    // Other card payments are sent as a plain total of their sum under the mapped
                    // type.
                    ExecuteCommand(() => FP.printRecTotal((double)cardPayment.Sum, paymentTypeNumber));
                }
            }

            // A prepayment is taken off as a negative subtotal adjustment: a PrepaymentSum of 40
            // is sent as -40.
            if (chequeTask.PrepaymentSum > 0)
            {
                ExecuteCommand(() => FP.printRecSubtotalAdjustmentExt(Convert.ToDouble(-chequeTask.PrepaymentSum), 0d, Language.PrepaymentForOrder));
            }
        }

        #region Check External Payment Configuration
        /// <summary>
        /// Only card payments whose name matches an External payment type are checked, and each of
        /// them with no PaymentRegisterId is named in errors. A null or empty list passes at once.
        /// </summary>
        private bool ValidateExternalPaymentConfiguration(List<ChequePayment> cardPayments, out string errors)
        {
            errors = NO_ERRORS;

            if (cardPayments?.Count == 0 || cardPayments == null) return true;

            var externalPayments = PluginContext.Operations.GetPaymentTypes().Where(c => c.Kind == PaymentTypeKind.External);

            foreach (var cp in cardPayments.Where(x => externalPayments.Any(c => c.Name == x.Name)))
            {
                if (string.IsNullOrEmpty(cp.PaymentRegisterId))
                {
                    // Each entry ends with ",\n", so two unmapped payments give two lines before
                    // the closing settings text.
                    errors += Language.NoPaymentTypeMapping + " " + cp.Name + ",\n";
                    PluginLog.DebugError(PluginContext.Log, "No payment type mapping is configured for this payment type " + cp.Name);
                }
            }

            if (errors == NO_ERRORS)
                return true;

            // The settings hint is appended only when at least one payment failed.
            errors += Language.NecessarilyEquipmentSettingsPayment;

            return false;
        }
        #endregion

        /// <summary>
        /// The setting value is a comma-separated list with empty entries dropped, so "A,,B," gives
        /// A and B; the comparison itself is left to EqualsCards.
        /// </summary>
        private bool IsCardInfoRequired(string cardName)
        {
            var checkBoxCards =
                this.CheckBoxSettings.BankCardWithDetails.Value.Split(new char[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries);
            PluginLog.DebugInfo(PluginContext.Log, "checkBoxCards is:", checkBoxCards);
            return cardName.EqualsCards(checkBoxCards);
        }

        /// <summary>
        /// Tax ids are validated for all sales before any item is printed, so one sale without a
        /// TaxId stops the whole receipt.
        /// </summary>
        private void ProceedSales(List<ChequeSale> sales, Guid chequeTaskOrderId)
        {
            string errors;
            if (!ValidateTaxConfiguration(sales, out errors))
            {
                throw new PaymentActionFailedException(errors);
            }

            foreach (var sale in sales)
            {
                PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DoCheque {DeviceId} ({DeviceName}):: chequeTask.Sales:");
                PluginHelpers.Debug(PluginContext.Log, sale);
                // Sales with a null or zero sum are left off the receipt.
                if (!sale.Sum.HasValue || sale.Sum == 0)
                {
                    PluginHelpers.Debug(PluginContext.Log, "This product had emptied or null Sum. Skipped.");
                    continue;
                }

                // Extra sale data and the UKTZED code go to the driver before the item line
                // itself.
                if (sale.UkraineChequeSaleData != null)
                    PluginUkraineChequeSaleDataHelpers.PrintSaleData(FP, sale, chequeTaskOrderId);

                if (!string.IsNullOrEmpty(sale.TaricCode))
                {
                    // The log records whether addUktzed returned true; a false result does not
                    // stop the item.
                    PluginHelpers.Debug(PluginContext.Log,
                        $"UKTZED (TaricCode) '{sale.TaricCode}' " + ((bool)FP.addUktzed(sale.TaricCode) ? "" : "not ") + "added.");
                }

                // A TaxId that is not an integer gives tax id 0.
                int saleTaxId = 0;
                int.TryParse(sale.TaxId, out saleTaxId);

                double discountSum;
                double discountPercent;

                // Discount sum and percent come from PluginDiscountHelpers and go to printRecItem
                // unchanged.
                PluginDiscountHelpers.GetDiscountSumAndDiscountPercent(sale, out discountSum, out discountPercent);

                // Sales with a null or zero price are not printed as items.
                if (!sale.Price.HasValue || sale.Price == decimal.Zero)
                {
                    PluginHelpers.Debug(PluginContext.Log, "This product had emptied or null Price. Skipped.");
                    continue;
                }

                PluginLog.DebugInfo(PluginContext.Log, $"FP.printRecItem(\"{sale.Name}\", {Convert.ToDouble(sale.Price.Value)}, {Convert.ToDouble(sale.Amount.Value)}, {saleTaxId}, {discountSum}, {discountPercent})");

                // Price and amount are converted to double for the driver.
                ExecuteCommand(() => FP.printRecItem(sale.Name, Convert.ToDouble(sale.Price.Value),
                        Convert.ToDouble(sale.Amount.Value), saleTaxId, discountSum,
                        discountPercent));
            }
        }

        /// <summary>
        /// Every sale with an empty TaxId is collected. The message starts with the
        /// FaildeToGetTaxRatesForItems line, then one "name,\n" line per sale, then NoDefaultTax.
        /// </summary>
        private bool ValidateTaxConfiguration(List<ChequeSale> sales, out string errors)
        {
            errors = NO_ERRORS;

            foreach (var sale in sales)
            {
                if (string.IsNullOrEmpty(sale.TaxId))
                {
                    errors += sale.Name + ",\n";
                    PluginHelpers.Debug(PluginContext.Log,
                        $"CheckBox.DoCheque  {DeviceId} ({DeviceName}):: TaxId not configured. Set as '{sale.TaxId}'");
                }
            }

            if (errors == NO_ERRORS)
                return true;

            // Inserting at position 0 puts the header line before the listed names.
            errors = errors.Insert(0, Language.FaildeToGetTaxRatesForItems + "\n");
            errors += Language.NoDefaultTax;

            return false;
        }

        /// <summary>
        /// A null element, or one with no child nodes, prints nothing, not even the separator.
        /// </summary>
        private void PrintAdditionalInformation(XElement xElement)
        {
            if (xElement == null || xElement.Nodes().Count() == 0)
                return;

            // A line of 30 dashes separates each block from what was printed before it.
            ExecuteCommand(() => FP.printText(new string('-', 30)));
            PluginLog.DebugInfo(PluginContext.Log, "Text added: " + new string('-', 30));

            // All child nodes, text and elements alike, are formatted by FormatText and sent as
            // one printText call.
            StringBuilder str = new StringBuilder();
            foreach (XNode node in xElement.Nodes())
            {
                var s = PluginHelpers.FormatText(node.ToString());
                str.Append(s);
                PluginLog.DebugInfo(PluginContext.Log, "Text added: " + s);
            }

            ExecuteCommand(() => FP.printText(str.ToString()));
        }

        #endregion

        #region DoOpenSession

        /// <summary>
        /// Opening a session, paying in and out and printing reports each go through
        /// NonFiscalCommand, which opens the port for a single driver call and closes it again.
        /// </summary>
        CashRegisterResult ICashRegister.DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.DoOpenSession :: started.");
            CheckStarted();

            NonFiscalCommand(() => FP.OpenShift());

            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. Session opened.", DeviceName, deviceId);

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.DoOpenSession :: finished.");

            return GetCashRegisterData();
        }

        #endregion

        #region DoPayIn

        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DoPayIn {task.Sum} :: started.");
            CheckStarted();

            // The sum is sent as a positive cash amount: paying in 150 sends 150.
            NonFiscalCommand(() => FP.printRecCash(Convert.ToDouble(task.Sum)));

            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayIn.", DeviceName, deviceId);

            PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DoPayIn {task.Sum} :: finished.");

            return GetCashRegisterData();
        }

        #endregion

        #region DoPayOut

        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DoPayOut {task.Sum} :: started.");
            CheckStarted();

            // Paying out is the same driver call with the sum negated: paying out 200 sends -200.
            NonFiscalCommand(() => FP.printRecCash(Convert.ToDouble(-task.Sum)));

            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayOut.", DeviceName, deviceId);

            PluginHelpers.Debug(PluginContext.Log, $"CheckBox.DoPayOut {task.Sum} :: finished.");

            return GetCashRegisterData();
        }

        #endregion

        #region DoXReport

        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.DoXReport :: started.");
            CheckStarted();

            NonFiscalCommand(() => FP.printXReport());

            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. X-report printed.", DeviceName, deviceId);

            // counterShiftOpen is then set to 31, above the limit of 30, so the next
            // GetCashRegisterStatus resets it to 0 and reads the real shift state after the
            // report.
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.DoXReport :: finished.");

            //намеренно
            counterShiftOpen = 31;

            return GetCashRegisterData();
        }

        #endregion

        #region DoZReport

        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.DoZReport :: started.");
            CheckStarted();

            NonFiscalCommand(() => FP.printZReport());

            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. Z-report printed.", DeviceName, deviceId);

            // As after the X-report, the counter is pushed past 30 to force a real shift query on
            // the next status call.
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.DoZReport :: finished.");

            //намеренно
            counterShiftOpen = 31;

            return GetCashRegisterData();
        }

        #endregion

        #region GetCashRegisterData

        /// <summary>
        /// Cash and card are netted separately, sales minus returns, and their sum goes in as the
        /// second constructor value. When neither the device nor storage has a balance, both stay
        /// 0.
        /// </summary>
        public CashRegisterResult GetCashRegisterData()
        {
            PluginLog.StartMethod(PluginContext.Log);
            // May throw PaymentActionFailedException when neither the device nor storage can
            // supply a balance.
            ActiveBalance activeBalance = GetLastActiveBalance();
            decimal cardSum = decimal.Zero,
                cashSum = decimal.Zero;

            PluginHelpers.Debug(PluginContext.Log, activeBalance);

            // Balance figures are held in hundredths: CashSales 12345 and CashReturns 2000 become
            // 123.45 and 20.00, giving a cash sum of 103.45.
            if (activeBalance != null)
            {
                // 1. Наличные продажи;
                cashSum += Math.Round(((decimal)activeBalance.CashSales) / 100, 2);

                // 2. Картой продажи;
                cardSum += Math.Round(((decimal)activeBalance.CardSales) / 100, 2);

                // 3. Наличные возвраты;
                cashSum -= Math.Round(((decimal)activeBalance.CashReturns) / 100, 2);

                // 4. Картой возвраты (брутто);
                cardSum -= Math.Round(((decimal)activeBalance.CardReturns) / 100, 2);
            }

            // 5. Общая сумма наличных на счету (нетто)
            var total = (decimal)FP.CASH;

            // 6. Серийный номер ФН
            var cashRegisterNumber = (string)FP.SN;
            // The cash total, serial number and shift number are read straight from driver
            // properties.
            var shiftNumber = (int)FP.SmenNum;
            // Parsed from the last receipt's text, or taken from the driver's counter when parsing
            // fails.
            var receiptNumber = GetLastReceiptNumber();

            // The time stamp is the local time of this call, converted to a string.
            CashRegisterResult result = new CashRegisterResult(total, cardSum + cashSum, shiftNumber, cashRegisterNumber, receiptNumber,
                null, null, DateTime.Now.ToString(), null, null, false);
            PluginLog.FinishMethod(PluginContext.Log, "CashRegisterResult", result);

            return result;
        }

        /// <summary>
        /// On empty text, no line containing _searchWord, or any exception, it falls back to the
        /// driver's LastReceiptNum.
        /// </summary>
        public string GetLastReceiptNumber()
        {
            PluginLog.StartMethod(PluginContext.Log);
            try
            {
                PluginLog.DebugInfo(PluginContext.Log, "FP.GetLastReceiptTextData()");
                string lastReceiptTextData = FP.GetLastReceiptTextData();
                PluginLog.DebugInfo(PluginContext.Log, "lastReceiptTextData", lastReceiptTextData);
                if (string.IsNullOrEmpty(lastReceiptTextData))
                {
                    PluginLog.FinishMethod(PluginContext.Log, "lastReceiptTextData IsNullOrEmpty");
                    return ReturnLastReceiptNumber();
                }

                // Takes the first line holding the marker, trims it and removes the marker, so a
                // line "  Чек №57 " becomes "57".
                string receiptNumber = lastReceiptTextData
                    .Split('\n')
                    .FirstOrDefault(x => x.Contains(_searchWord))?
                    .Trim()
                    .Replace(_searchWord, String.Empty);

                if (receiptNumber == null)
                {
                    PluginLog.FinishMethod(PluginContext.Log);
                    return ReturnLastReceiptNumber();
                }

                PluginLog.FinishMethod(PluginContext.Log, "receiptNumber", receiptNumber);

                return receiptNumber;
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(PluginContext.Log, "Exception", ex);
                return ReturnLastReceiptNumber();
            }
        }

        /// <summary>
        /// Reads LastReceiptNum as an int and returns it as text, so 57 becomes "57".
        /// </summary>
        private static string ReturnLastReceiptNumber()
        {
            PluginLog.StartMethod(PluginContext.Log);
            int number = (int)FP.LastReceiptNum;
            PluginLog.FinishMethod(PluginContext.Log, "number", number);
            return number.ToString();
        }

        /// <summary>
        /// A balance read from the device is also saved to storage under deviceId, and that stored
        /// copy is used when the device returns no shift info. Storage failures and any other
        /// exception leave as PaymentActionFailedException carrying the original message.
        /// </summary>
        private ActiveBalance GetLastActiveBalance()
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.GetLastActiveBalance :: started.");
            ActiveBalance activeBalance = null;

            try
            {
                try
                {
                    ShiftInfoSchema result = GetShiftInfoSchema();

                    if (result == null)
                        activeBalance = ReadActiveBalanceFromFile();
                    else
                    {
                        activeBalance = result.ActiveBalance;
                        WriteActiveBalanceToFile(activeBalance);
                    }
                }
                catch (OpenDeviceException ode)
                {
                    PluginContext.Log.Error("CheckBox.GetLastActiveBalance ::", ode);
                    activeBalance = ReadActiveBalanceFromFile();
                }
                catch (CloseDeviceException cde)
                {
                    PluginContext.Log.Error("CheckBox.GetLastActiveBalance ::", cde);
                    activeBalance = ReadActiveBalanceFromFile();
                }
            }
            catch (IOException ioe)
            {
                PluginContext.Log.Error("CheckBox.GetLastActiveBalance ::", ioe);
                throw new PaymentActionFailedException(ioe.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("CheckBox.GetLastActiveBalance ::", ex);
                throw new PaymentActionFailedException(ex.Message);
            }

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.GetLastActiveBalance :: finished.");

            return activeBalance;
        }

        /// <summary>
        /// Opens the port, asks for the last receipt text and discards it, then asks for the shift
        /// info and closes the port. Open and close failures come back as
        /// PaymentActionFailedException.
        /// </summary>
        private ShiftInfoSchema GetShiftInfoSchema()
        {
            ShiftInfoSchema result = null;

            try
            {
                OpenDevice();
                FP.GetLastReceiptTextData();
                result = FP.GetShiftInfo();
                if (result == null)
                {
                    PluginLog.DebugError(PluginContext.Log, "result is null");
                }
                PluginLog.DebugInfo(PluginContext.Log, "result", result);
                CloseDevice();
            }
            catch (OpenDeviceException ex)
            {
                PluginContext.Log.Error("CheckBox.GetShiftInfoSchema", ex);
                throw new PaymentActionFailedException(ex.Message);
            }
            catch (CloseDeviceException cex)
            {
                PluginContext.Log.Error("CheckBox.GetShiftInfoSchema", cex);
                throw new PaymentActionFailedException(cex.Message);
            }
            catch (Exception)
            {
                // Any other failure of the driver releases the port before it goes on.
                FP.stop();
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns null when storage holds nothing for this device; an IOException is logged and
        /// thrown again with a localized message.
        /// </summary>
        private ActiveBalance ReadActiveBalanceFromFile()
        {
            ActiveBalance activeBalance = null;

            try
            {
                activeBalance = _storage.GetActiveBalanceById(deviceId)?.ToActiveBalance();
            }
            catch (IOException ioe)
            {
                PluginContext.Log.Error("CheckBox.ReadActiveBalanceFromFile :: " + Language.CheckBoxCashRegister_UnableReadFile, ioe);
                throw new IOException(Language.CheckBoxCashRegister_UnableReadFile);
            }

            return activeBalance;
        }

        /// <summary>
        /// Overwrites the stored balance for this device; an IOException is handled the same way as
        /// when reading.
        /// </summary>
        private void WriteActiveBalanceToFile(ActiveBalance activeBalance)
        {
            try
            {
                _storage.SaveActiveBalanceById(deviceId, activeBalance);
            }
            catch (IOException ioe)
            {
                PluginContext.Log.Error("CheckBox.WriteActiveBalanceToFile ::" + Language.CheckBoxCashRegister_UnableWriteFile, ioe);
                throw new IOException(Language.CheckBoxCashRegister_UnableWriteFile);
            }
        }
        #endregion

        #region CheckChequeOperationSuccess

        /// <summary>
        /// Every value is null, so callers get no totals for a receipt skipped as already done.
        /// </summary>
        private CashRegisterResult CreateSkippedDuplicateReceiptResult()
        {
            var result = new CashRegisterResult(null, null, null, null, null);
            return result;
        }

        /// <summary>
        /// On a retry of the same task this decides whether the earlier attempt already went
        /// through. The first attempt finds no stored state, saves the current totals into the
        /// operation context and returns false. A later attempt compares the new totals with the
        /// saved ones and also needs a non-empty receipt text for the id its receipt was begun with
        /// (the order id for a sale) before it reports success.
        /// </summary>
        private bool CheckChequeOperationSuccess(ChequeTask chequeTask, Guid receiptId, IOperationDataContext operationDataContext)
        {
            // State saved by the first attempt in the operation's custom data; null on the first
            // attempt.
            var stateBefore = GetStateBefore(operationDataContext);
            // Current totals are read on every attempt, because the first attempt saves them as
            // its baseline.
            var currentState = GetCurrentState();

            if (stateBefore != null)
            {
                // Receipt text is requested under the same id the receipt was begun with in
                // BeginFiscalOperation.
                var receiptTextData = FP.GetReceiptTextData(receiptId.ToString());
                if (IsChequeOperationSuccessful(chequeTask, stateBefore, currentState)
                    && !string.IsNullOrEmpty(receiptTextData))
                {
                    PluginContext.Log.Warn($"Checking success for operation {chequeTask.Id}, previous operation attempt successful.");
                    return true;
                }
                PluginContext.Log.Warn($"Checking success for operation {chequeTask.Id}, previous operation attempt unsuccessful, continuing.");
            }
            else
            {
                PluginContext.Log.Warn($"stateBefore == null, setting customData for operation {chequeTask.Id}");
                // Saved only when nothing was stored yet, so the baseline is the totals from
                // before the first attempt, not from before a later retry.
                operationDataContext.SetCustomData(VerifierState.SerializeState(currentState));
            }

            return false;
        }

        /// <summary>
        /// Expected diffs are taken from the cash payments and from cash plus card payments. For a
        /// refund or a cancellation they are negated, because its return receipt lowers the totals.
        /// </summary>
        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, VerifierState stateBefore, VerifierState currentState)
        {
            // Example: cash 60 and card 40 on a sale give expected diffs of 60 for cash and 100 in
            // all, and a refund of the same gives -60 and -100. An empty payment list sums to 0.
            var cashSum = chequeTask.CashPayments.Sum(item => item.Sum);
            var totalIncomeSum = chequeTask.CashPayments.Sum(item => item.Sum) + chequeTask.CardPayments.Sum(item => item.Sum);
            if (chequeTask.IsRefund || chequeTask.IsCancellation)
            {
                cashSum = -cashSum;
                totalIncomeSum = -totalIncomeSum;
            }

            return IsChequeOperationSuccessful(stateBefore, currentState, cashSum, totalIncomeSum);
        }

        /// <summary>
        /// A side whose value is missing before or after counts as matching, and both sides must
        /// match. Example: TotalIncomeSum 500 before and 600 after matches an expected diff of 100
        /// exactly, while 599.99 does not.
        /// </summary>
        private bool IsChequeOperationSuccessful(VerifierState stateBefore, VerifierState currentState, decimal expectedCashSumDiff, decimal expectedTotalIncomeSumDiff)
        {
            // totalIncomeSum checking
            var totalIncomeSumSuccessful = !currentState.TotalIncomeSum.HasValue || !stateBefore.TotalIncomeSum.HasValue ||
                                           (currentState.TotalIncomeSum.Value - stateBefore.TotalIncomeSum.Value == expectedTotalIncomeSumDiff);
            if (!totalIncomeSumSuccessful)
            {
                PluginContext.Log.Warn($"Total income sum deviation: expected diff: {expectedTotalIncomeSumDiff}, but actual diff is: {currentState.TotalIncomeSum.Value - stateBefore.TotalIncomeSum.Value}");
            }

            // cashSum checking
            var cashSumSuccessful = !currentState.CashSum.HasValue || !stateBefore.CashSum.HasValue ||
                                    (currentState.CashSum.Value - stateBefore.CashSum.Value == expectedCashSumDiff);
            if (!cashSumSuccessful)
            {
                PluginContext.Log.Warn($"Cash sum deviation: expected diff: {expectedCashSumDiff}, but actual diff is: {currentState.CashSum.Value - stateBefore.CashSum.Value}");
            }

            return totalIncomeSumSuccessful && cashSumSuccessful;
        }

        /// <summary>
        /// Empty or missing custom data means no earlier attempt has saved a state.
        /// </summary>
        private static VerifierState GetStateBefore(IOperationDataContext operationDataContext)
        {
            if (string.IsNullOrEmpty(operationDataContext.GetCustomData()))
            {
                return null;
            }

            return VerifierState.DeserializeState(operationDataContext.GetCustomData());
        }

        /// <summary>
        /// Each call queries the device, or storage, through GetCashRegisterData and keeps only its
        /// TotalIncomeSum and CashSum.
        /// </summary>
        private VerifierState GetCurrentState()
        {
            var cashRegisterResult = GetCashRegisterData();

            return new VerifierState
            {
                TotalIncomeSum = cashRegisterResult.TotalIncomeSum,
                CashSum = cashRegisterResult.CashSum
            };
        }
        #endregion

        /// <summary>
        /// The device restarts only when the address, the port, or the Name of the default
        /// connection, baud rate or COM port entry differs; a missing default entry compares as an
        /// empty string. Otherwise the new settings are stored and their connection values take
        /// effect at the next Start.
        /// </summary>
        public void Setup(DeviceSettings newSettings)
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.Setup :: started.");

            if (newSettings == null)
            {
                throw new ArgumentNullException(nameof(newSettings));
            }

            CheckBoxSettings cbSettings = new CheckBoxSettings((CashRegisterSettings) newSettings);
            bool restartDevice =
                !(this.CheckBoxSettings.IpAddressSetting.Value.Equals(cbSettings.IpAddressSetting.Value) &&
                  this.CheckBoxSettings.IpPortSettings.Value == cbSettings.IpPortSettings.Value &&
                  (this.CheckBoxSettings.DeviceConnectionChoiceSetting.Values
                       ?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
                  .Equals(cbSettings.DeviceConnectionChoiceSetting.Values
                      ?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty) &&
                  (this.CheckBoxSettings.ListBaudRateSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ??
                   string.Empty)
                  .Equals(
                      cbSettings.ListBaudRateSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ??
                      string.Empty) &&
                  (this.CheckBoxSettings.ListComPortSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ??
                   string.Empty)
                  .Equals(cbSettings.ListComPortSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ??
                          string.Empty));

            // Stop runs while the old settings are in place and Start after the new ones are
            // stored, so the swap has to stay between the two.
            if (restartDevice)
            {
                // если поменялись настройки, то надо перезапустить устройство с новыми настройками
                Stop();
            }

            cashRegisterSettings = (CashRegisterSettings)newSettings;
            // Start rebuilds this from cashRegisterSettings anyway, so both fields must be set
            // before it runs.
            this.CheckBoxSettings = cbSettings;

            if (restartDevice)
            {
                Start();
            }

            PluginContext.Log.InfoFormat("Device: '{0} ({1})' was setup", DeviceName, deviceId);

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.Setup :: finished.");
        }

        /// <summary>
        /// Fills in defaults, copies the connection values used by OpenDevice and creates the COM
        /// object; it does not open the port.
        /// </summary>
        public void Start()
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.Start :: started.");
            PluginContext.Log.InfoFormat("Device: '{0} ({1})' was started", this.DeviceName, this.deviceId);

            this.CheckBoxSettings = new CheckBoxSettings(cashRegisterSettings);

            // проверяем настройки ip

            if (string.IsNullOrEmpty(this.CheckBoxSettings.IpAddressSetting?.Value)) // если папрметр отсутствует создаем вызываем по умолчанию
            {
                this.CheckBoxSettings.IpAddressSetting.Value = DefaultLocalIpAddress;
            }
            if (this.CheckBoxSettings.IpPortSettings.Value == null || this.CheckBoxSettings.IpPortSettings.Value == 0m)// если нет таке папрметр вызываем по умолчанию
            {
                this.CheckBoxSettings.IpPortSettings.Value = DefaultIpPort;
            }

            // LAN is chosen when the default connection entry's name is "LAN", and also when no
            // default entry or name exists; any other name means a serial connection.
            this.isLanConnection =
                this.CheckBoxSettings.DeviceConnectionChoiceSetting?.Values?.FirstOrDefault(dc => dc.IsDefault)?.Name?.Equals("LAN") ?? true;
            this.ipAddr = this.CheckBoxSettings.IpAddressSetting.Value;
            this.port = (int)this.CheckBoxSettings.IpPortSettings.Value;

            // The COM port and baud rate come from the Label of the default entry, while Setup
            // compares their Name.
            this.comPort = CheckBoxSettings.ListComPortSetting
                ?.Values?.FirstOrDefault(cp => cp.IsDefault)?.Label;

            if (!int.TryParse(CheckBoxSettings.ListBaudRateSetting?.Values?.FirstOrDefault(
                x => x.IsDefault)?.Label, out this.baudRate))
            {
                baudRate = DefaultBaudRate;
            }

            // создаем com объект "Checkbox.FiscalPrinter"
            try
            {
                // If the ProgID is not found or creation fails, state stays at Error and a
                // DeviceException is raised.
                FP = Activator.CreateInstance(Type.GetTypeFromProgID(progID));

                state = State.Started;

                PluginContext.Log.InfoFormat("Device: '{0} ({1})' is running", DeviceName, deviceId);
            }
            catch (Exception exception)
            {
                state = State.Error;

                PluginContext.Log.Error("CheckBox.Start ::", exception);

                throw new DeviceException(
                    "Не найден COM-объект Checkbox.FiscalPrinter или устройство не инициализировано.");
            }

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.Start :: finished.");
        }

        /// <summary>
        /// Closes the driver's port when an object exists and sets state to Error, so commands fail
        /// CheckStarted until Start runs again. The driver object itself is kept.
        /// </summary>
        public void Stop()
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.Stop :: started.");

            if (FP != null)
                FP.closePort();
            PluginContext.Log.InfoFormat("Device: '{0} ({1})' was stopped", DeviceName, deviceId);

            state = State.Error;

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.Stop :: finished.");
        }

        #region Properties
        /// <summary>
        /// Built in the constructor, rebuilt in Start and replaced by Setup.
        /// </summary>
        internal CheckBoxSettings CheckBoxSettings { get; private set; }
        #endregion

        /// <summary>
        /// The device starts in the Error state, and the driver object is created only by Start.
        /// </summary>
        public CheckBoxCashRegister(Guid deviceId, CashRegisterSettings cashRegisterSettings, ChequeOperationService chequeOperationService, FiscalChequeButtonHelper fiscalChequeButtonHelper,
            PaperReceiptPrintButton paperReceiptPrintButton)
        {
            state = State.Error;
            _storage = new Storage(PluginContext.Log);
            _chequeOperationService = chequeOperationService;
            _paperReceiptPrintButton = paperReceiptPrintButton;
            _fiscalChequeButtonHelper = fiscalChequeButtonHelper;
            this.deviceId = deviceId;
            this.cashRegisterSettings = cashRegisterSettings;
            this.CheckBoxSettings = new CheckBoxSettings(cashRegisterSettings);
        }

        public Guid DeviceId => deviceId;

        public string DeviceName => DeviceFriendlyName;

        #region Methods

        /// <summary>
        /// Throws DeviceNotStartedException unless the last Start succeeded and no Stop has
        /// followed it.
        /// </summary>
        private void CheckStarted()
        {
            if (state != State.Started)
                throw new DeviceNotStartedException("Device not started");
        }

        /// <summary>
        /// Reports the current state together with the raw settings.
        /// </summary>
        public DeviceInfo GetDeviceInfo()
        {
            return new DeviceInfo { State = state, Comment = Language.WorksText, Settings = cashRegisterSettings };
        }

        public void RemoveDevice()
        {
            PluginContext.Log.InfoFormat("Device: '{0} ({1})' was removed", DeviceName, deviceId);
        }

        /// <summary>
        /// Logs a warning and then always throws NotImplementedException.
        /// </summary>
        public CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task)
        {
            PluginContext.Log.WarnFormat("Device: '{0} ({1})'. CheckFfd12Marking not supported.", DeviceName, deviceId);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Prints nothing; it only logs and returns fresh totals.
        /// </summary>
        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager)
        {
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. BillCheque.", DeviceName, deviceId);
            return GetCashRegisterData();
        }

        /// <summary>
        /// The device is asked for the shift state only when the counter is 0: on the first call
        /// and then on every 31st call, since cached calls move the counter from 1 to 31 and the
        /// next call resets it.
        /// </summary>
        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task)
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.GetCashRegisterStatus :: started.");
            if (counterShiftOpen > 30)
            {
                counterShiftOpen = 0;
            }
            if (counterShiftOpen == 0)
            {
                PluginContext.Log.Info("GetCashRegisterStatus :: Real request ShiftIsOpened.");
                shiftOpenOldState = ShiftIsOpened();
            }
            counterShiftOpen++;

            // A null state, meaning the last query failed, shows "Error". SessionStatus is then 0,
            // as for a closed shift, while an open shift gives 1.
            string statusBarInfo = shiftOpenOldState.HasValue ? "OK" : "Error";

            var result = new CashRegisterStatus
            {
                ErrorCode = (int)FP.LastError,
                SessionStatus = Convert.ToInt32(shiftOpenOldState),
                StatusBarInfo = statusBarInfo
            };

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.GetCashRegisterStatus :: finished.");
            return result;
        }

        /// <summary>
        /// One non-fiscal session is opened for the whole document; each non-empty line is printed,
        /// then the session ends and the port closes.
        /// </summary>
        public CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager)
        {
            CheckStarted();

            BeginNonFiscalOperation();

            // Splits on both \n and \r, so a CRLF ending leaves an empty entry that is skipped
            // below.
            string[] lines = task.Document.Markup.Value.Split('\n', '\r');

            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line))
                    continue;

                Dictionary<string, string> tagAttributes = new Dictionary<string, string>(3);

                // parsing line
                // <barcode data="wer">wer</barcode>
                // <pagecut></pagecut>
                // <papercut/>

                Regex expr = new Regex(@"^<(?<tag>\w+)(?:\s*(?<attribute1>\w+)=""(?<attributeValue1>\w*)"")?" +
                    @"(?:\s*(?<attribute2>\w+)=""(?<attributeValue2>\w*)"")?(?:\s*(?<attribute3>\w+)=""(?<attributeValue3>\w*)"")?\s*/?>" +
                    @"(?<line>.*?)(?:</\k<tag>>)?$");
                // A line matches when it starts with a tag having up to three name="value"
                // attributes whose values are word characters only, optionally self-closed. The
                // rest of the line, minus a closing tag of the same name at its end, is the text:
                // <barcode data="wer">wer</barcode> gives tag barcode, data mapped to wer, and
                // text wer.
                Match match = expr.Match(line);

                if (match.Success)
                {
                    if (match.Groups["attribute1"].Success)
                        tagAttributes.Add(match.Groups["attribute1"].Value, match.Groups["attributeValue1"].Value);
                    if (match.Groups["attribute2"].Success)
                        tagAttributes.Add(match.Groups["attribute2"].Value, match.Groups["attributeValue2"].Value);
                    if (match.Groups["attribute3"].Success)
                        tagAttributes.Add(match.Groups["attribute3"].Value, match.Groups["attributeValue3"].Value);

                    string lineText = match.Groups["line"].Value;

                    // Tag names are compared in lower case. pagecut, papercut and bell print
                    // nothing, while barcode, qrcode, logo and any other tag print only their
                    // text, as plain text.
                    switch (match.Groups["tag"].Value.ToLower())
                    {
                        case "pagecut":
                            break;
                        case "papercut":
                            break;
                        case "bell":
                            break;
                        case "barcode":
                            ExecuteCommand(() => FP.printText(lineText));
                            break;
                        case "qrcode":
                            ExecuteCommand(() => FP.printText(lineText));
                            break;
                        case "logo":
                            ExecuteCommand(() => FP.printText(lineText));
                            break;
                        //в API отсутствует печать текста с нужным шрифтом. Исходя из этого, по умолчанию печатается с Font0
                        default:
                            ExecuteCommand(() => FP.printText(lineText));
                            break;
                    }
                }
                else
                {
                    // Lines that do not start with a tag are printed as they are.
                    ExecuteCommand(() => FP.printText(line));
                }
            }

            // Ends the non-fiscal session and closes the port.
            EndNonFiscalOperation();

            return GetCashRegisterData();
        }

        /// <summary>
        /// Always reports the drawer as closed.
        /// </summary>
        public bool IsDrawerOpened()
        {
            return false;
        }

        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.OpenDrawer :: started.");

            // Opens the port, sends openCashDrawer and closes the port again.
            NonFiscalCommand(() => FP.openCashDrawer());

            PluginContext.Log.InfoFormat("CheckBox.OpenDrawer :: '{0} ({1})'. Drawer is open.", DeviceName, deviceId);

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.OpenDrawer :: finished.");
        }

        public QueryInfoResult GetQueryInfo()
        {
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. Get query info.", DeviceName, deviceId);
            // The single command advertised here is the code that DirectIo handles.
            return new QueryInfoResult
            {
                SupportedCommands = new List<SupportedCommand>
                {
                    new SupportedCommand("PrintLastTicket", "Печать последнего чека")
                },
                CapQueryElectronicJournalByLastSession = false
            };
        }

        public void CustomerDisplayIdle(TimeSpan timeToIdle)
        {
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. CustomerDisplayIdle.", DeviceName, deviceId);
        }

        public void CustomerDisplayText(CustomerDisplayTextTask task)
        {
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. CustomerDisplayText.", DeviceName, deviceId);
        }

        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            CashRegisterDriverParameters result = new CashRegisterDriverParameters
            {
                CanPrintText = true,
                CanPrintBarcode = true,
                CanPrintLogo = true,
                CanPrintQRCode = true,
                CanUseFontSizes = true,
                Font0Width = 44, //статически посмтрели на один и тот же чек нажав разные шрифты
                Font1Width = 42,
                Font2Width = 22
            };

            // Cancellation, bill tasks and pay-in after a closed session are reported as
            // unsupported, and status queries as supported.
            result.IsCancellationSupported = false;
            result.ZeroCashOnClose = false;
            result.IsBillTaskSupported = false;
            result.IsRegisterStatusSupported = true;
            result.SupportsPayInAfterSessionClose = false;
            result.PrintDetailedChequeWithPrepay = true;
            return result;
        }

        /// <summary>
        /// Every driver call that returns a success flag goes through here. The lambda's result is
        /// cast to bool, and false becomes a DeviceException carrying LastError and LastErrorText.
        /// </summary>
        private void ExecuteCommand(Func<object> action)
        {
            var actionName = PluginHelpers.GetMethodName(action.GetMethodInfo().Name);
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.ExecuteCommand (" + actionName + ") :: started");

            // A result that is not a bool makes this cast throw instead of counting as a failure.
            if (!(bool)(dynamic)action.Invoke())
            {
                int lastError = 0;
                int lastErrorEx = 0;
                string lastErrorText = string.Empty;
                string lastErrorExText = string.Empty;

                // When the error properties themselves cannot be read, a warning is logged, and
                // code 0 with empty texts is reported.
                try
                {
                    lastError = (int)FP.LastError;
                    lastErrorEx = (int)FP.LastErrorEx;
                    lastErrorText = FP.LastErrorText;
                    lastErrorExText = FP.LastErrorExText;
                }
                catch (Exception x)
                {
                    PluginContext.Log.Warn(x.Message);
                }

                PluginContext.Log.Error(string.Format("ExecuteCommand.{0} :: Command not executed {1} ({2}) {3} ({4})", actionName,
                    lastError, lastErrorEx, lastErrorText, lastErrorExText));

                // The error code goes into the exception and the error text into its message.
                throw new DeviceException(lastError, string.Format("Команда не выполнена. {0}", lastErrorText));
            }

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.ExecuteCommand (" + actionName + ") :: finished");
        }

        /// <summary>
        /// Opens the port and begins a non-fiscal session; any failure, including a refused
        /// beginNonFiscal, is rethrown as DeviceException.
        /// </summary>
        private void BeginNonFiscalOperation()
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.BeginNonFiscalOperation :: started.");

            try
            {
                OpenDevice();
                ExecuteCommand(() => FP.beginNonFiscal());
            }
            catch (OpenDeviceException ode)
            {
                PluginContext.Log.Error("CheckBox.BeginNonFiscalOperation ::", ode);
                throw new DeviceException(ode.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("CheckBox.BeginNonFiscalOperation ::", e);
                throw new DeviceException(e.Message);
            }

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.BeginNonFiscalOperation :: finished.");
        }

        /// <summary>
        /// Ends the session before closing the port; a failure in either step becomes a
        /// DeviceException.
        /// </summary>
        private void EndNonFiscalOperation()
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.EndNonFiscalOperation :: started.");

            try
            {
                ExecuteCommand(() => FP.endNonFiscal());
                CloseDevice();
            }
            catch (CloseDeviceException cde)
            {
                PluginContext.Log.Error("CheckBox.EndNonFiscalOperation ::", cde);
                throw new DeviceException(cde.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("CheckBox.EndNonFiscalOperation ::", e);
                throw new DeviceException(e.Message);
            }

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.EndNonFiscalOperation :: finished.");
        }

        /// <summary>
        /// The port is opened here and stays open until EndFiscalOperation, or until DoCheque
        /// releases it after a failure, so all item and payment commands in between run over the
        /// same session.
        /// </summary>
        private void BeginFiscalOperation(int chequeType, string cashierName, Guid orderId)
        {
            PluginHelpers.Debug(PluginContext.Log, $"CheckBox.BeginFiscalOperation :: started. ChequeType : {chequeType} / CashierName : {cashierName}");

            try
            {
                OpenDevice();

                // When the task carries no cashier name, the current user's name is printed.
                if (cashierName == null)
                {
                    cashierName = PluginContext.Operations.GetCurrentUser().Name;
                }

                PluginLog.DebugInfo(PluginContext.Log, $"FP.beginFiscalReceiptById({chequeType}, {cashierName}, {orderId})");
                // The id is passed in its standard string form, the same text
                // CheckChequeOperationSuccess asks the driver about.
                ExecuteCommand(() => { return FP.beginFiscalReceiptById(chequeType, cashierName, orderId.ToString()); });
            }
            catch (OpenDeviceException ode)
            {
                // Open failures and all other failures are rethrown as DeviceException with the
                // same message.
                PluginContext.Log.Error("CheckBox.BeginFiscalOperation ::", ode);
                throw new DeviceException(ode.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("CheckBox.BeginFiscalOperation ::", e);
                throw new DeviceException(e.Message);
            }

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.BeginFiscalOperation :: finished.");
        }

        /// <summary>
        /// Passes IsPrint to endFiscalReceipt and then closes the port; SetEnablePrint runs only
        /// when both steps succeeded.
        /// </summary>
        private void EndFiscalOperation()
        {
            PluginLog.DebugInfo(PluginContext.Log, "Started.");

            try
            {
                ExecuteCommand(() => FP.endFiscalReceipt(_paperReceiptPrintButton.IsPrint));
                CloseDevice();
                _paperReceiptPrintButton.SetEnablePrint();
            }
            catch (CloseDeviceException cde)
            {
                PluginContext.Log.Error("CheckBox.EndFiscalOperation ::", cde);
                throw new DeviceException(cde.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("CheckBox.EndFiscalOperation ::", e);
                throw new DeviceException(e.Message);
            }

            PluginLog.DebugInfo(PluginContext.Log, "Finished.");
        }

        #region Open-Close Device io

        /// <summary>
        /// Uses the values copied in Start: openPortEx with the address and port over LAN,
        /// otherwise openPort with the COM port and baud rate. A false result raises
        /// OpenDeviceException.
        /// </summary>
        private void OpenDevice()
        {
            bool connectionEstablished;
            if (this.isLanConnection)
            {
                PluginHelpers.Debug(PluginContext.Log, $"CheckBox.OpenDevice :: Connecting by LAN to {this.ipAddr}:{this.port}");
                connectionEstablished = FP.openPortEx(ipAddr, port);
            }
            else
            {
                PluginHelpers.Debug(PluginContext.Log, $"CheckBox.OpenDevice :: Connecting by RS232 to {this.comPort} ({this.baudRate})");
                connectionEstablished = FP.openPort(comPort, baudRate);
            }

            if (!connectionEstablished)
            {
                PluginContext.Log.Error("CheckBox.OpenDevice :: Connection failed.");
                throw new OpenDeviceException(Language.CheckBoxCashRegister_OpenDevice_ConnectionNotEstablished);
            }

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.OpenDevice :: Connection established.");
        }

        private void CloseDevice()
        {
            PluginHelpers.Debug(PluginContext.Log, "CheckBox.CloseDevice :: started.");

            // A false result from stop raises CloseDeviceException; paths that release the port
            // after a failure call stop directly instead.
            if (!(bool)FP.stop())
            {
                throw new CloseDeviceException(Language.CheckBoxCashRegister_CloseDevice_ConnectionCantBeClosed);
            }

            PluginHelpers.Debug(PluginContext.Log, "CheckBox.CloseDevice :: finished.");
        }

        #endregion

        /// <summary>
        /// Opens and closes the port for one shiftIsOpen query. Any failure, including a failed
        /// open, returns null instead of throwing.
        /// </summary>
        bool? ShiftIsOpened()
        {
            bool? result = default;
            PluginHelpers.WatchTimer(() =>
            {
                try
                {
                    OpenDevice();
                    result = FP.shiftIsOpen();
                    CloseDevice();
                }
                catch
                {
                    result = default;
                }
            });

            return result;
        }
        /// <summary>
        /// Runs one driver command in its own port session. Open, close and fiscal operation errors
        /// are rewrapped as DeviceException.
        /// </summary>
        void NonFiscalCommand(Func<object> func)
        {
            PluginHelpers.WatchTimer(() =>
            {
                try
                {
                    OpenDevice();
                    ExecuteCommand(func);
                    CloseDevice();
                }
                catch (OpenDeviceException exc)
                {
                    throw new DeviceException(exc.Message);
                }
                catch (CloseDeviceException exc)
                {
                    throw new DeviceException(exc.Message);
                }
                catch (FiscalOperationException exc)
                {
                    throw new DeviceException(exc.Message);
                }
                catch (Exception exc) when (exc is DeviceException)
                {
                    // A DeviceException at this point comes from inside the try block, such as
                    // ExecuteCommand refusing the command; exceptions of any other type leave
                    // unchanged.
                    PluginContext.Log.Error("NonFiscalCommand", exc);
                    // The command was refused: the port opened above is released all the same.
                    FP.stop();
                    throw;
                }
            });
        }
        #endregion
    }
}
