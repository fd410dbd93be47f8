/*
 * Drives the register through ICashRegister against the driver published as FiscalPrinter.Current,
 * checking what each call sends to the driver and what it reports back. Each test gets its own
 * host and parts. Start builds a register from the factory's default settings, optionally with a
 * comma-separated list of card payment names whose card details are required, and StartWithShift
 * also opens a shift. Cheque tasks are built from item and payment helpers with fixed order and
 * table numbers. Do runs a task with a fresh operation context unless one is passed in, which lets
 * tests replay a cheque against saved verifier state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.CheckBoxCashRegisterUA;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Hosting;
using CheckBox.FiscalDriver;
using Newtonsoft.Json;
using Xunit;

namespace CheckBoxCashRegisterUA.Tests
{
    public class RegisterTests
    {
        private readonly FrontHost _host = Harness.StartHost();
        private readonly Harness.Parts _parts = Harness.CreateParts();

        /// <summary>
        /// The default empty string means no card payment name requires details.
        /// </summary>
        private ICashRegister Start(string bankCardsWithDetails = "") => Harness.StartRegister(_parts, bankCardsWithDetails);

        /// <summary>
        /// Driver is re-read on every use because reconfiguring the register with a changed
        /// connection replaces the current driver instance.
        /// </summary>
        private static FiscalPrinter Driver => FiscalPrinter.Current;

        private ICashRegister StartWithShift(string bankCardsWithDetails = "")
        {
            var register = Start(bankCardsWithDetails);
            register.DoOpenSession(new OpenSessionTask(), _host.CurrentUser, _host.ViewManager);
            return register;
        }

        private Order AddOrder()
        {
            var order = new Order();
            _host.Orders[order.Id] = order;
            return order;
        }

        /// <summary>
        /// Sum is price times amount, so Item("Кава", 50, 2) has a sum of 100; taxId defaults to
        /// "1".
        /// </summary>
        private static ChequeSale Item(string name, decimal price, decimal amount, string taxId = "1") =>
            new ChequeSale { Name = name, Price = price, Amount = amount, Sum = price * amount, TaxId = taxId };

        /// <summary>
        /// Every cheque carries order number 42 and table number 5; a cash amount of zero gives an
        /// empty cash list rather than a zero payment.
        /// </summary>
        private static ChequeTask Cheque(Order order, decimal cash, params ChequeSale[] sales) => new ChequeTask
        {
            OrderId = order.Id, OrderNumber = 42, TableNumber = 5, Sales = sales.ToList(),
            CashPayments = cash > 0 ? new List<ChequePayment> { new ChequePayment { Name = "Готівка", Sum = cash } } : new List<ChequePayment>()
        };

        private ChequeTask Sale(decimal sum) => Cheque(AddOrder(), sum, Item("Кава", sum, 1));

        /// <summary>
        /// A fresh context carries no saved state, so the register treats each call as a first
        /// attempt.
        /// </summary>
        private CashRegisterResult Do(ICashRegister register, ChequeTask task, IOperationDataContext context = null) =>
            register.DoCheque(task, _host.ViewManager, context ?? new OperationDataContext(), _host);

        [Fact]
        public void StartStopSetup_ConnectToTheDriver_RestartOnlyOnChangedConnection_AndRefuseCommandsWhenNotStarted()
        {
            // The settings are copied so later edits leave the factory defaults alone; before
            // Start, commands throw DeviceNotStartedException.
            var register = (CheckBoxCashRegister)_parts.Factory.Create(Guid.NewGuid(), Harness.CopySettings((CashRegisterSettingsOf(_parts))));
            Assert.Throws<DeviceNotStartedException>(() => ((ICashRegister)register).DoOpenSession(new OpenSessionTask(), null, null));

            register.Start();
            var driver = Driver;
            ((ICashRegister)register).DoOpenSession(new OpenSessionTask(), null, null);
            Assert.Equal("COM0@115200", driver.Connection);
            Assert.Equal(State.Started, register.GetDeviceInfo().State);

            var same = Harness.CopySettings((CashRegisterSettings)register.GetDeviceInfo().Settings);
            // Setup with the same connection settings keeps the same driver but still stores the
            // new settings object.
            register.Setup(same);
            Assert.Same(driver, Driver);
            Assert.Same(same, register.GetDeviceInfo().Settings);

            var changed = Harness.CopySettings(same);
            // Changing the IP address and making the LAN choice the default changes the
            // connection, so Setup creates a new driver.
            changed.Settings.OfType<DeviceStringSetting>().Single(s => s.Name == "IpAddressSetting").Value = "127.0.0.2";
            foreach (var choice in changed.Settings.OfType<DeviceCustomEnumSetting>().Single(s => s.Name == "DeviceConnectionChoiceSetting").Values)
                choice.IsDefault = choice.Name == "LAN";
            register.Setup(changed);
            Assert.NotSame(driver, Driver);
            // The new driver is opened on another address and a shift is opened on it directly;
            // after the X report the driver's connection is the configured address again, so the
            // register reconnects with its own settings.
            Driver.openPortEx("127.0.0.1", 1);
            Driver.OpenShift();
            ((ICashRegister)register).DoXReport(new XReportTask(), null, null);
            Assert.Equal("127.0.0.2:13000", Driver.Connection);

            // Stop closes the port, and commands throw again until the next Start.
            register.Stop();
            Assert.False(Driver.PortOpen);
            Assert.Throws<DeviceNotStartedException>(() => ((ICashRegister)register).DoPayIn(new PayInTask { Sum = 1 }, null, null));
        }

        private static CashRegisterSettings CashRegisterSettingsOf(Harness.Parts parts) =>
            (CashRegisterSettings)parts.Factory.DefaultDeviceSettings;

        [Fact]
        public void OpenShift_PayInPayOut_XAndZReports_DrawerAndLastTicket_ReachTheDriver()
        {
            var register = Start();

            // The first shift reports session number 1 and the driver's serial number.
            var opened = register.DoOpenSession(new OpenSessionTask(), null, null);
            Assert.True(Driver.ShiftOpen);
            Assert.Equal(1, opened.SessionNumber);
            Assert.Equal(Driver.SN, opened.SerialNumber);

            // CashSum is the drawer balance after the operation: 500 in and 200 out leave 300; a
            // 1000 pay-out is refused with the driver's error code, and the balance stays 300.
            Assert.Equal(500m, register.DoPayIn(new PayInTask { Sum = 500 }, null, null).CashSum);
            Assert.Equal(300m, register.DoPayOut(new PayOutTask { Sum = 200 }, null, null).CashSum);
            var refused = Assert.Throws<DeviceException>(() => register.DoPayOut(new PayOutTask { Sum = 1000 }, null, null));
            Assert.Equal(6, refused.ErrorCode);
            Assert.Equal(300m, Driver.CASH);

            register.OpenDrawer(null, null);
            Assert.Equal(1, Driver.DrawerOpenings);

            // PrintLastTicket is advertised. Before any receipt it reports the incomplete message,
            // and after a sale it prints one duplicate. Any other code answers "OK" and prints
            // nothing.
            Assert.Contains(register.GetQueryInfo().SupportedCommands, c => c.Code == "PrintLastTicket");
            var noReceipt = register.DirectIo(new DirectIoTask { CommandCode = "PrintLastTicket" }, null, null);
            Assert.StartsWith(Language.CheckBoxCashRegister_DirectIo_CommandIncompleted, noReceipt.ResultData["Message"]);
            Do(register, Cheque(AddOrder(), 10, Item("Вода", 10, 1)));
            Assert.Equal(Language.CheckBoxCashRegister_DirectIo_CommandCompleted, register.DirectIo(new DirectIoTask { CommandCode = "PrintLastTicket" }, null, null).ResultData["Message"]);
            Assert.Equal("OK", register.DirectIo(new DirectIoTask { CommandCode = "Other" }, null, null).ResultData["Message"]);
            Assert.Equal(1, Driver.DuplicatesPrinted);

            register.DoXReport(new XReportTask(), null, null);
            register.DoZReport(null, new ZReportTask(), null, null);
            // Reports are recorded by kind and shift number, and the Z report closes the shift.
            Assert.Equal(new[] { "X 1", "Z 1" }, Driver.Reports);
            Assert.False(Driver.ShiftOpen);
        }

        [Fact]
        public void FiscalSale_SendsHeaderItemsCodesPaymentsAndFooter_AndReadsTheResultBack()
        {
            var register = StartWithShift();
            var order = AddOrder();
            // Only free modifiers whose product is marked pass on their marks: MOD-MARK on the
            // plain item and HALF-MARK on the pizza's primary component reach the receipt, while
            // PAID-MARK, priced at 5, and the common modifier without a mark do not.
            var markedFree = new Product { Price = 0, OuterEconomicActivityNomenclatureCode = new NomenclatureCode { IsMarked = true } };
            var markedModifier = new OrderModifierItem { CommodityMark = "MOD-MARK", Product = markedFree };
            var productItem = new OrderProductItem { AssignedModifiers = { markedModifier } };
            var pizza = new OrderCompoundItem
            {
                PrimaryComponent = new CompoundItemComponent { Product = new Product(), Modifiers = { new OrderModifierItem { CommodityMark = "HALF-MARK", Product = markedFree } } },
                CommonModifiers = { new OrderModifierItem { Product = markedFree }, new OrderModifierItem { CommodityMark = "PAID-MARK", Product = new Product { Price = 5, OuterEconomicActivityNomenclatureCode = markedFree.OuterEconomicActivityNomenclatureCode } } }
            };
            order.Items.Add(productItem);
            order.Items.Add(pizza);
            // The fiscalData JSON holds key and value pairs; each one becomes a "key: value" line
            // at the end of the receipt.
            order.ExternalData["fiscalData"] = "[{\"key\":\"Офіціант\",\"value\":\"Оля\"}]";

            // The coffee's discount of 10 goes out as a discount sum of -10 and the cake's
            // increase of 5 as +5; the discount percent stays 0.
            var coffee = Item("Кава", 50, 2);
            coffee.DiscountSum = 10;
            var cake = Item("Торт", 80, 1, taxId: "2");
            cake.IncreaseSum = 5;
            cake.TaricCode = "1905";
            cake.OrderItemIds.Add(productItem.Id);
            cake.UkraineChequeSaleData = new UkraineChequeSaleData { ContainerBarcode = "4820000000001", MarkingCodes = { "SALE-MARK" } };
            var pizzaSale = Item("Піца", 20, 1);
            pizzaSale.OrderItemIds.Add(pizza.Id);
            pizzaSale.UkraineChequeSaleData = new UkraineChequeSaleData();
            // Both of these lines have a zero price, and neither appears among the receipt items.
            var noSum = Item("Пакет", 0, 1);
            var noPrice = new ChequeSale { Name = "Без ціни", Sum = 3, Amount = 1, TaxId = "1" };
            var task = Cheque(order, 100, coffee, cake, pizzaSale, noSum, noPrice);
            task.CardPayments.Add(new ChequePayment { Name = "Visa", Sum = 75, PaymentRegisterId = "2" });
            // The text before the cheque follows the first line, which holds the table and order
            // numbers.
            task.TextBeforeCheque = new Document { Markup = new XElement("doc", new XElement("f0", "Ласкаво просимо")) };

            var result = Do(register, task);

            var receipt = Driver.Receipts.Single();
            Assert.Equal(order.Id.ToString(), receipt.Id);
            Assert.False(receipt.IsReturn);
            Assert.Equal("Cashier", receipt.Cashier);
            Assert.Equal($"{Language.TableNumber} 5 {Language.OrderNumber} 42", receipt.Lines[0]);
            Assert.Contains("Ласкаво просимо", receipt.Lines);
            Assert.Equal(new[] { "Кава:-10:0:1", "Торт:5:0:2", "Піца:0:0:1" }, receipt.Items.Select(i => $"{i.Name}:{i.DiscountSum}:{i.DiscountPercent}:{i.TaxId}"));
            // Each sale sends its codes in this order: barcode, its own marks, marks from the
            // modifiers of its linked order items, then its UKTZED code; the pizza sale, with
            // empty sale data, still sends the mark from its primary component.
            Assert.Equal(new[] { "Barcode:4820000000001", "Excise:SALE-MARK", "Excise:MOD-MARK", "UKTZED:1905", "Excise:HALF-MARK" }, receipt.Codes);
            Assert.Equal(new[] { "0:100", "2:75" }, receipt.Payments.Select(p => $"{p.PaymentType}:{p.Sum:0.##}"));
            Assert.Equal("Офіціант: Оля", receipt.Lines.Last());
            Assert.True(receipt.PrintedOnPaper);
            // The result is read back from the driver: document "1", cash 100, and total income
            // 175, which is 100 cash plus 75 card.
            Assert.Equal("1", result.DocumentNumber);
            Assert.Equal(100m, result.CashSum);
            Assert.Equal(175m, result.TotalIncomeSum);

            var refund = Cheque(order, 100, Item("Кава", 50, 2));
            refund.IsRefund = true;
            refund.Id = Guid.NewGuid();
            // The refund is begun under its own id and lowers the totals by its 100 cash: cash 100
            // - 100 = 0 and income 175 - 100 = 75.
            var afterRefund = Do(register, refund);
            Assert.True(Driver.Receipts[1].IsReturn);
            Assert.Equal(refund.Id.ToString(), Driver.Receipts[1].Id);
            Assert.Equal(0m, afterRefund.CashSum);
            Assert.Equal(75m, afterRefund.TotalIncomeSum);

            // An order the host no longer has: the sale's own codes are still sent.
            var unknownOrder = Cheque(new Order(), 10, Item("Вода", 10, 1));
            unknownOrder.Sales[0].UkraineChequeSaleData = new UkraineChequeSaleData { MarkingCodes = { "WATER-MARK" } };
            Do(register, unknownOrder);
            Assert.Equal(new[] { "Excise:WATER-MARK" }, Driver.Receipts.Last().Codes);
        }

        [Fact]
        public void CardDetails_ComeFromTheOrderPayment_OrFromTheExpirenzaSlip()
        {
            var register = StartWithShift("Visa, Expirenza");
            var order = AddOrder();
            // The card details travel as JSON in the order payment's CustomData; they are matched
            // to the cheque's card payment by name and copied onto the driver payment.
            var card = new { PaymentAmount = 75m, CommissionAmount = 0.5, AcquirerId = "ACQ", TerminalId = "T1", OperationName = "Оплата", CardNumber = "4111", PaymentSystem = "VISA", AuthorizationCode = "X1", Rrn = "R1" };
            order.Payments.Add(new OrderPayment
            {
                Type = new PaymentType { Name = "Visa", Kind = PaymentTypeKind.Card },
                AdditionalData = new CardPaymentItemAdditionalData { CustomData = JsonConvert.SerializeObject(card) }
            });
            var task = Cheque(order, 0, Item("Кава", 75, 1));
            task.CardPayments.Add(new ChequePayment { Name = "Visa", Sum = 75, PaymentRegisterId = "2" });
            Do(register, task);
            var visa = Driver.Receipts.Last().Payments.Single();
            Assert.Equal("2:75:ACQ:T1:0.5:4111:VISA:X1:R1", $"{visa.PaymentType}:{visa.Sum:0.##}:{visa.AcquirerId}:{visa.TerminalId}:{visa.Commission}:{visa.CardNumber}:{visa.PaymentSystem}:{visa.AuthorizationCode}:{visa.Rrn}");

            var slip = Cheque(order, 0, Item("Кава", 40, 1));
            slip.CardPayments.Add(new ChequePayment { Name = "Expirenza", Sum = 40, PaymentRegisterId = "3" });
            // The second payment has no order-payment details, so they are read from the labelled
            // lines of the slip printed after the cheque; a commission of "1.20 грн." becomes 1.2.
            slip.TextAfterCheque = new Document
            {
                Markup = new XElement("doc",
                    new[] { "КОМІСІЯ: 1.20 грн.", "ТЕРМIНАЛ: T9", "Еквайра: ACQ9", "ВИД ОПЕРАЦІЇ: Оплата", "ЕПЗ: 5168****0000", "ПЛАТІЖНА СИСТЕМА: MC", "Код авторизації: Z9", "RRN: 999" }
                        .Select(line => new XElement("f0", line)))
            };
            Do(register, slip);
            var expirenza = Driver.Receipts.Last().Payments.Single();
            Assert.Equal("3:40:T9:ACQ9:1.2:5168****0000:MC:Z9:999", $"{expirenza.PaymentType}:{expirenza.Sum:0.##}:{expirenza.AcquirerId}:{expirenza.TerminalId}:{expirenza.Commission}:{expirenza.CardNumber}:{expirenza.PaymentSystem}:{expirenza.AuthorizationCode}:{expirenza.Rrn}");
        }

        [Fact]
        public void Prepayment_IsRemembered_SettledByTheFinalCheque_AndItsRefundShowsTheRememberedNumber()
        {
            var register = StartWithShift();
            var order = AddOrder();
            var prepaymentId = Guid.NewGuid();
            var prepayment = Cheque(order, 30, Item("Передоплата", 30, 1));
            // The prepayment's order number, 42, is stored in the host's CustomData under
            // "PrepaymentPastNumber" plus the prepayment id.
            prepayment.PrepaymentIds.Add(prepaymentId);
            Do(register, prepayment);
            Assert.Equal("42", _host.CustomData["PrepaymentPastNumber" + prepaymentId]);

            var final = Cheque(order, 70, Item("Кава", 100, 1));
            final.OrderNumber = 43;
            // The final cheque prints a prepayment line with the prepaid sum negated and a total
            // line with ResultSum, 100 - 30 = 70.
            final.PrepaymentSum = 30;
            final.ResultSum = 70;
            Do(register, final);
            var lines = Driver.Receipts.Last().Lines;
            Assert.Contains($"{Language.PrepaymentForOrder} -30.00", lines);
            Assert.Contains($"{Language.TotalCostPerCheck}\t\t70", lines);

            var refund = Cheque(order, 30, Item("Передоплата", 30, 1));
            // The refund's own order number is 99, but its header shows the remembered 42 because
            // it names the same prepayment id.
            refund.OrderNumber = 99;
            refund.IsRefund = true;
            refund.PrepaymentIds.Add(prepaymentId);
            Do(register, refund);
            Assert.Equal($"{Language.TableNumber} 5 {Language.OrderNumber} 42", Driver.Receipts.Last().Lines[0]);
        }

        [Fact]
        public void Cheques_AreRefused_WithoutTaxIds_WithUnmappedExternalPayments_OrWithoutRequiredCardDetails_AndTheRegisterPrintsOn()
        {
            var register = StartWithShift("Visa");
            _host.PaymentTypes.Add(new PaymentType { Name = "Glovo", Kind = PaymentTypeKind.External });
            var order = AddOrder();

            // Items with a null or empty tax id are refused before the port opens; the message
            // lists each item name and then the note about the default tax.
            var noTax = Assert.Throws<PaymentActionFailedException>(() => Do(register, Cheque(order, 20, Item("Кава", 10, 1, taxId: null), Item("Чай", 10, 1, taxId: ""))));
            Assert.Equal($"{Language.FaildeToGetTaxRatesForItems}\nКава,\nЧай,\n{Language.NoDefaultTax}", noTax.Message);
            Assert.False(Driver.PortOpen);

            var external = Cheque(order, 0, Item("Кава", 10, 1));
            // A payment of the external kind with no payment-type mapping in the settings is
            // refused in the same way.
            external.CardPayments.Add(new ChequePayment { Name = "Glovo", Sum = 10 });
            var unmapped = Assert.Throws<PaymentActionFailedException>(() => Do(register, external));
            Assert.Equal($"{Language.NoPaymentTypeMapping} Glovo,\n{Language.NecessarilyEquipmentSettingsPayment}", unmapped.Message);
            Assert.False(Driver.PortOpen);

            // After the refusals, text printing still works.
            register.PrintText(new PrintTextTask { Document = new Document { Markup = new XElement("doc", "Рядок") } }, null, null);
            Assert.Equal(new[] { "Рядок" }, Driver.Documents.Single());

            var noDetails = Cheque(order, 0, Item("Кава", 10, 1));
            noDetails.CardPayments.Add(new ChequePayment { Name = "Visa", Sum = 10, PaymentRegisterId = "2" });
            // A card payment named in the list of names that need details, but with no order
            // payment and no slip, is refused; nothing is printed and the port stays closed.
            Assert.Equal(Language.CardInformationMissing, Assert.Throws<PaymentActionFailedException>(() => Do(register, noDetails)).Message);
            Assert.Empty(Driver.Receipts);
            Assert.False(Driver.PortOpen);

            // The first cheque that goes through gets document number 1, so the refused attempts
            // used up no document number.
            Assert.Equal("1", Do(register, Cheque(order, 10, Item("Кава", 10, 1))).DocumentNumber);
            Assert.Equal(10m, Driver.Receipts.Single().Payments.Single().Sum);
        }

        [Fact]
        public void RepeatedCheque_AfterItWentThrough_ReturnsTheEmptyResult_AndPrintsNothing()
        {
            var register = StartWithShift();
            var sale = Sale(100);
            sale.Id = Guid.NewGuid();
            var context = new OperationDataContext();
            // The same context is passed twice, so the second call sees the state saved by the
            // first and returns an empty result without printing.
            Do(register, sale, context);
            var repeated = Do(register, sale, context);
            Assert.Single(Driver.Receipts);
            Assert.Null(repeated.CashSum);
            Assert.Null(repeated.DocumentNumber);

            // A refund, or a cancellation printed as one, is begun with its own id and lowers the
            // totals it is checked by.
            foreach (var cancellation in new[] { false, true })
            {
                var refund = Sale(100);
                refund.IsRefund = !cancellation;
                refund.IsCancellation = cancellation;
                refund.Id = Guid.NewGuid();
                var refundContext = new OperationDataContext();
                Do(register, refund, refundContext);
                Assert.Null(Do(register, refund, refundContext).DocumentNumber);
            }
            // One sale, one refund and one cancellation: each replay added nothing.
            Assert.Equal(3, Driver.Receipts.Count);
        }

        [Fact]
        public void RetryCheck_PrintsAgainWhenTheTotalsDidNotMoveByThePayments_AndSkipsWhenNoTotalsWereSaved()
        {
            var register = StartWithShift();
            var sale = Sale(100);
            Do(register, sale);

            // The saved totals, 100 income and 100 cash, equal the driver's current ones, so they
            // did not grow by the cheque's 100 and the cheque is printed again.
            var unchanged = new OperationDataContext { Data = VerifierState.SerializeState(new VerifierState { TotalIncomeSum = 100, CashSum = 100 }) };
            Do(register, sale, unchanged);
            Assert.Equal(2, Driver.Receipts.Count);

            // Saved state without totals cannot be checked, so the cheque is skipped and the
            // result is empty.
            var unknown = new OperationDataContext { Data = VerifierState.SerializeState(new VerifierState()) };
            Assert.Null(Do(register, sale, unknown).DocumentNumber);
            Assert.Equal(2, Driver.Receipts.Count);
        }

        [Fact]
        public void RegisterData_ReadsTheDriver_AndUsesTheSavedBalanceWhenTheDriverHasNoShift()
        {
            var register = StartWithShift();
            // Before any cheque the document number reads "0".
            var empty = register.GetCashRegisterData();
            Assert.Equal("0", empty.DocumentNumber);
            Do(register, Sale(60));
            register.DoPayIn(new PayInTask { Sum = 40 }, null, null);

            var data = register.GetCashRegisterData();
            // Cash is the 60 sale plus the 40 pay-in, 100; income counts only the sale, 60.
            Assert.Equal(new object[] { 100m, 60m, 1, Driver.SN, "1" }, new object[] { data.CashSum, data.TotalIncomeSum, data.SessionNumber, data.SerialNumber, data.DocumentNumber });

            // After the Z report the driver has no shift, yet the result still shows 60, taken
            // from the saved balance.
            var afterZ = register.DoZReport(null, new ZReportTask(), null, null);
            Assert.Null(Driver.GetShiftInfo());
            Assert.Equal(60m, afterZ.TotalIncomeSum);

            // A separate register has no saved balance and reports 0.
            var other = _parts.Factory.Create(Guid.NewGuid(), Harness.CopySettings(CashRegisterSettingsOf(_parts)));
            Assert.Equal(0m, other.GetCashRegisterData().TotalIncomeSum);
        }

        [Fact]
        public void Status_AsksTheDriverOnTheFirstAndEvery31stCall_AndAfterReports()
        {
            var register = StartWithShift();
            // The first call asks the driver and sees an open shift, status 1.
            Assert.Equal(1, register.GetCashRegisterStatus(new GetCashRegisterStatusTask()).SessionStatus);

            // A Z report is printed on the driver directly; the next 30 calls still return the
            // cached 1, and the 31st asks the driver and sees 0.
            Driver.openPortEx("127.0.0.1", 13000);
            Driver.printZReport();
            var cached = Enumerable.Range(0, 30).Select(_ => register.GetCashRegisterStatus(new GetCashRegisterStatusTask()).SessionStatus).Distinct();
            Assert.Equal(new[] { 1 }, cached);
            var asked = register.GetCashRegisterStatus(new GetCashRegisterStatusTask());
            Assert.Equal(0, asked.SessionStatus);
            Assert.Equal("OK", asked.StatusBarInfo);

            // Opening a shift does not refresh the cached status, so it still reads 0; an X report
            // does, so it reads 1.
            register.DoOpenSession(new OpenSessionTask(), null, null);
            Assert.Equal(0, register.GetCashRegisterStatus(new GetCashRegisterStatusTask()).SessionStatus);
            register.DoXReport(new XReportTask(), null, null);
            Assert.Equal(1, register.GetCashRegisterStatus(new GetCashRegisterStatusTask()).SessionStatus);
        }

        [Fact]
        public void PrintText_PrintsEachLine_CutAndBellPrintNothing_CodesAndLogoPrintTheirText()
        {
            var register = Start();
            // Line breaks split the text into lines. Cut and bell tags print nothing, barcode, QR
            // code and logo tags print their inner text, and a format tag prints its text.
            var markup = new XElement("doc", "Рядок 1\r\n<barcode data=\"4820\">4820</barcode>\n<qrcode>https://check</qrcode>\n<logo>LOGO</logo>\n<papercut/>\n<pagecut></pagecut>\n<bell/>\n<f1>Жирний</f1>");

            register.PrintText(new PrintTextTask { Document = new Document { Markup = markup } }, null, null);

            Assert.Equal(new[] { "Рядок 1", "4820", "https://check", "LOGO", "Жирний" }, Driver.Documents.Single());
        }

        [Fact]
        public void DescriptionCalls_AnswerWithoutTouchingTheDriver()
        {
            var register = StartWithShift();

            Assert.Equal(Language.WorksText, register.GetDeviceInfo().Comment);
            Assert.True(register.GetCashRegisterDriverParameters().IsRegisterStatusSupported);
            Assert.False(register.IsDrawerOpened());
            // These calls answer from the register without printing any receipt; CheckFfd12Marking
            // throws NotImplementedException.
            Assert.Equal(Driver.SN, register.DoBillCheque(new BillTask(), null).SerialNumber);
            register.CustomerDisplayText(new CustomerDisplayTextTask());
            register.CustomerDisplayIdle(TimeSpan.FromSeconds(5));
            register.RemoveDevice();
            Assert.Throws<NotImplementedException>(() => register.CheckFfd12Marking(new CheckFfd12MarkingTask()));
            Assert.Empty(Driver.Receipts);
        }
    }
}
