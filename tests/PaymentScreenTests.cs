/*
 * Tests the payment-screen buttons that decide how a fiscal cheque reaches the customer: a
 * delivery button that asks for a phone or email, and a paper button. Each test instance starts a
 * host and a set of parts, stores one order tied to a client that has one phone and one email, and
 * wires the navigation handler to the host's navigating event, so entering the payment screen runs
 * it. The helpers queue dialog answers before a press. They also print a one-line cash cheque
 * through a register whose shift is already open and read back the last receipt the driver
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Enums;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Hosting;
using CheckBox.FiscalDriver;
using Xunit;

namespace CheckBoxCashRegisterUA.Tests
{
    public class PaymentScreenTests
    {
        private readonly FrontHost _host = Harness.StartHost();
        private readonly Harness.Parts _parts = Harness.CreateParts();
        private readonly Order _order = new Order();

        public PaymentScreenTests()
        {
            // The client gets exactly one phone and one email, so the tests can see which contact
            // kind is offered as the keyboard default and which one is picked up on entering the
            // payment screen.
            var client = new Client { Phones = { new ClientContact { Value = "+380671112233" } }, Emails = { new ClientContact { Value = "olena@example.com" } } };
            _host.Clients[client.Id] = client;
            _order.CustomerIds.Add(client.Id);
            _host.Orders[_order.Id] = _order;
            // As CheckBoxPlugin subscribes it.
            var navigating = new NavigatingToPaymentScreen(_parts.Service, _parts.FiscalButton);
            // Only the first tuple item, the order whose screen is being entered, is passed on;
            // without this subscription EnterPaymentScreen would leave the delivery button
            // untouched.
            _host.NavigatingToPaymentScreen.Subscribe(tuple => navigating.ProcessCallback(tuple.Item1));
        }

        /// <summary>
        /// The button is looked up by its localized label on every read, so IsChecked always
        /// reflects its current state.
        /// </summary>
        private PaymentScreenButton DeliveryButton => _host.Button(Language.LabelSettingCheckOutput);

        private PaymentScreenButton PaperButton => _host.Button(Language.LabelSettingValuePrintReceipt);

        private ICashRegister StartWithShift(bool sendCheque)
        {
            ICashRegister register = Harness.StartRegister(_parts, sendCheque: sendCheque);
            // The shift is opened with no user or view manager, so the cheque helper needs no
            // further setup.
            register.DoOpenSession(new OpenSessionTask(), null, null);
            return register;
        }

        private Receipt Cheque(ICashRegister register)
        {
            var task = new ChequeTask
            {
                OrderId = _order.Id,
                Sales = { new ChequeSale { Name = "Кава", Price = 40, Amount = 1, Sum = 40, TaxId = "1" } },
                CashPayments = { new ChequePayment { Sum = 40 } }
            };
            register.DoCheque(task, _host.ViewManager, new OperationDataContext(), _host);
            // The receipt is read from FiscalPrinter.Current, not from the result, so the
            // assertions see what was actually sent to the driver.
            return FiscalPrinter.Current.Receipts.Last();
        }

        private void Press(PaymentScreenButton button, params object[] answers)
        {
            // The answers are queued before the press because the button's dialogs dequeue them in
            // order: first the chooser index, then the keyboard text; -1 as the chooser answer
            // acts as a cancellation.
            foreach (var answer in answers)
                _host.ViewManager.Answers.Enqueue(answer);
            _host.Press(button, _order);
        }

        [Fact]
        public void DeliveryButton_TakesAPhoneOrEmail_TheNextChequeSendsIt_BadInputAndCancelLeaveItOff()
        {
            var register = StartWithShift(sendCheque: true);

            // Answer 0 picks the phone kind, and the keyboard shows the client's stored phone as
            // its default; the entered number reaches the receipt without its plus sign.
            Press(DeliveryButton, 0, "+380501234567");
            Assert.Contains($"keyboard: {Language.EnterNumber}: +380671112233", _host.ViewManager.Shown);
            Assert.True(DeliveryButton.IsChecked);
            Assert.Equal("380501234567", Cheque(register).Phone);
            // The choice holds for one cheque only: after it the button is off and the next
            // receipt carries no phone.
            Assert.False(DeliveryButton.IsChecked);
            Assert.Null(Cheque(register).Phone);

            Press(DeliveryButton, 1, "olena@example.com");
            Assert.Contains($"keyboard: {Language.EnterMail}: olena@example.com", _host.ViewManager.Shown);
            Assert.Equal("olena@example.com", Cheque(register).Email);

            // A string that fails the phone pattern raises the invalid-data popup and leaves
            // sending off.
            Press(DeliveryButton, 0, "050-123");
            Assert.Contains($"popup: {Language.InvalidDataErrorTitle}: {Language.InvalidDataError}", _host.ViewManager.Shown);
            Assert.False(DeliveryButton.IsChecked);
            Assert.Null(Cheque(register).Phone);

            Press(DeliveryButton, 0, "+380501234567");
            // A second press answered with -1 drops the chosen contact and falls back to printing,
            // as DialogResult shows.
            Press(DeliveryButton, -1);
            Assert.False(DeliveryButton.IsChecked);
            Assert.Equal(ChequeDeliveryType.PrintReceipt, _parts.Service.DialogResult.ChequeDeliveryType);
            Assert.Null(Cheque(register).Phone);
        }

        [Fact]
        public void EnteringThePaymentScreen_WithSendingOff_SwitchesTheButtonOnWithTheClientsContactOfTheLastKind()
        {
            var register = StartWithShift(sendCheque: false);
            _host.EnterPaymentScreen(_order);
            Assert.False(DeliveryButton.IsChecked);

            // A null keyboard answer leaves the button off, and entering with an order that has no
            // client leaves it off too.
            Press(DeliveryButton, 1, null);
            Assert.False(DeliveryButton.IsChecked);
            _host.EnterPaymentScreen(new Order());
            Assert.False(DeliveryButton.IsChecked);

            // With sending off in the register settings, entering for the client's order turns the
            // button on with the kind chosen last, here email, and it stays on after the cheque.
            _host.EnterPaymentScreen(_order);
            Assert.True(DeliveryButton.IsChecked);
            Assert.Equal("olena@example.com", Cheque(register).Email);
            Assert.True(DeliveryButton.IsChecked);

            // After restarting with sending on and cancelling, re-entering the screen no longer
            // turns the button on.
            StartWithShift(sendCheque: true);
            Press(DeliveryButton, -1);
            _host.EnterPaymentScreen(_order);
            Assert.False(DeliveryButton.IsChecked);
        }

        [Fact]
        public void PaperButton_SwitchesPaperPrinting_AndIsOnAgainAfterEachReceipt()
        {
            var register = StartWithShift(sendCheque: true);
            // Paper printing starts on; switching it off affects only the next receipt, and the
            // button turns back on after that receipt.
            Assert.True(PaperButton.IsChecked);

            Press(PaperButton);
            Assert.False(PaperButton.IsChecked);
            Assert.False(Cheque(register).PrintedOnPaper);
            Assert.True(PaperButton.IsChecked);
            Assert.True(Cheque(register).PrintedOnPaper);
        }

        [Fact]
        public void ContactRules_PhoneAndEmailPatterns_ClientOrDeliveryOrder_AndAChooserFailure()
        {
            var service = _parts.Service;
            // TryMatch hands back the normalized value with the plus removed; a number without the
            // country code is rejected, and so is an email whose domain has no dot.
            Assert.True(service.TryMatch(ChequeDeliveryType.SendToPhone, "+380501234567", out var phone));
            Assert.Equal("380501234567", phone);
            Assert.False(service.TryMatch(ChequeDeliveryType.SendToPhone, "0501234567", out _));
            Assert.True(service.TryMatch(ChequeDeliveryType.SendToEmail, "o.k-1@mail.com.ua", out _));
            Assert.False(service.TryMatch(ChequeDeliveryType.SendToEmail, "olena@localhost", out _));

            var delivery = new DeliveryOrder { Phone = "+380931234567", Email = "d@example.com" };
            // Validation is true only for a delivery order that has the requested contact kind; a
            // plain order or the print kind gives false.
            Assert.False(service.ValidateChequeDeliveryType(new Order(), null, ChequeDeliveryType.SendToPhone));
            Assert.True(service.ValidateChequeDeliveryType(delivery, null, ChequeDeliveryType.SendToPhone));
            Assert.False(service.ValidateChequeDeliveryType(delivery, null, ChequeDeliveryType.PrintReceipt));
            // The cancellation kind is passed with no dialog answer queued, and the call must not
            // throw.
            service.GetContactValue(_host.ViewManager, ChequeDeliveryType.CancelledByClient, null);
            // Before any kind is chosen the contact is an empty string; once the phone kind is
            // chosen, the client's phone wins over the delivery order's.
            Assert.Equal(string.Empty, service.GetClientContact(delivery, null));
            Press(DeliveryButton, 0, "+380501234567");
            Assert.Equal("+380931234567", service.GetClientContact(delivery, null));
            Assert.Equal("+380671112233", service.GetClientContact(delivery, _host.Clients.Values.Single()));

            // With no answer queued, the chooser fails and the press surfaces
            // InvalidOperationException with the selection error text.
            var failure = Assert.Throws<InvalidOperationException>(() => Press(DeliveryButton));
            Assert.Equal(Language.SelectionError, failure.Message);
        }
    }
}
