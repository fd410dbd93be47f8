// Stand-in for the CheckBox fiscal driver, a COM object (ProgID "Checkbox.FiscalPrinter") that drives a fiscal
// register; no driver or register is available here. It keeps what a register keeps and answers from what it was
// sent: port, shift, the receipt being built, finished receipts by id, cash in the drawer and the shift's counters.
// A command out of order returns false and sets LastError and LastErrorText. Beginning a receipt or a non-fiscal
// document drops an unfinished fiscal receipt, as the plug-in never cancels one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace CheckBox.FiscalDriver
{
    [ComVisible(true)]
    [ProgId("Checkbox.FiscalPrinter")]
    public class FiscalPrinter
    {
        private const int ReceiptSale = 0;
        private Receipt _open;
        private List<string> _nonFiscal;
        private long _cash;
        private ActiveBalance _balance = new ActiveBalance();

        public FiscalPrinter()
        {
            Current = this;
        }

        /// <summary>The driver object created last, as a program that holds it would see it.</summary>
        public static FiscalPrinter Current { get; private set; }

        public bool PortOpen { get; private set; }
        public string Connection { get; private set; }
        public bool ShiftOpen { get; private set; }
        public List<Receipt> Receipts { get; } = new List<Receipt>();
        public List<List<string>> Documents { get; } = new List<List<string>>();
        public List<string> Reports { get; } = new List<string>();
        public int DuplicatesPrinted { get; private set; }
        public int DrawerOpenings { get; private set; }

        public int LastError { get; private set; }
        public int LastErrorEx => LastError;
        public string LastErrorText { get; private set; } = string.Empty;
        public string LastErrorExText => LastErrorText;
        public decimal CASH => _cash / 100m;
        /// <summary>
        /// This serial number is fixed, where the real driver reports the one of the register it is
        /// connected to.
        /// </summary>
        public string SN => "CB-STANDIN-0001";
        public int SmenNum { get; private set; }
        public int LastReceiptNum { get; private set; }

        /// <summary>
        /// Nothing is connected here: the address is only stored and the call always succeeds,
        /// where the real driver fails when no register answers.
        /// </summary>
        public bool openPortEx(string ipAddress, int port) => Open($"{ipAddress}:{port}");

        public bool openPort(string comPort, int baudRate) => Open($"{comPort}@{baudRate}");

        public bool stop() => closePort();

        public bool closePort()
        {
            PortOpen = false;
            return Ok();
        }

        public bool OpenShift()
        {
            if (!Port() || !Check(!ShiftOpen, 4, "Shift is already open"))
                return false;
            ShiftOpen = true;
            SmenNum++;
            _balance = new ActiveBalance();
            return Ok();
        }

        public bool shiftIsOpen() => Port() && ShiftOpen;

        public bool beginFiscalReceiptById(int receiptType, string cashierName, string id)
        {
            if (!Shift())
                return false;
            _open = new Receipt { Id = id, IsReturn = receiptType != ReceiptSale, Cashier = cashierName };
            return Ok();
        }

        public bool printHeader(string text) => AddLine(text);

        public bool printText(string text)
        {
            if (_nonFiscal != null && Port())
            {
                _nonFiscal.Add(text);
                return Ok();
            }
            return AddLine(text);
        }

        public bool printRecItem(string name, double price, double amount, int taxId, double discountSum, double discountPercent)
        {
            if (!Receipt())
                return false;
            var sum = Math.Round(price * amount * (1 + discountPercent / 100) + discountSum, 2);
            _open.Items.Add(new ReceiptItem { Name = name, Price = price, Amount = amount, TaxId = taxId, DiscountSum = discountSum, DiscountPercent = discountPercent, Sum = sum });
            _open.Lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} x {2:0.00} = {3:0.00} [{4}]", name, amount, price, sum, taxId));
            return Ok();
        }

        public bool addUktzed(string code) => AddCode("UKTZED", code);

        public bool addBarcode(string barcode) => AddCode("Barcode", barcode);

        public bool addExciseBarcode(string mark) => AddCode("Excise", mark);

        public bool printRecSubtotalAdjustmentExt(double sum, double percent, string text)
        {
            if (!Receipt())
                return false;
            _open.Lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00}", text, sum));
            return Ok();
        }

        public bool printRecTotal(double sum, int paymentType) => AddPayment(new ReceiptPayment { Sum = (decimal)sum, PaymentType = paymentType });

        public bool printRecTotalCardEx(decimal sum, int paymentType, string paymentName, string acquirerId, string terminalId, double commission,
            string operationName, string cardNumber, string paymentSystem, string authorizationCode, string orderNumber, string rrn, bool isOffline) =>
            AddPayment(new ReceiptPayment
            {
                Sum = sum, PaymentType = paymentType, Name = paymentName, AcquirerId = acquirerId, TerminalId = terminalId, Commission = commission,
                OperationName = operationName, CardNumber = cardNumber, PaymentSystem = paymentSystem, AuthorizationCode = authorizationCode, Rrn = rrn
            });

        public int SetPhone(string phone) => SetContact(() => _open.Phone = phone);

        public int SetEmail(string email) => SetContact(() => _open.Email = email);

        public bool endFiscalReceipt(bool printOnPaper)
        {
            if (!Receipt())
                return false;
            var receipt = _open;
            _open = null;
            receipt.Number = ++LastReceiptNum;
            receipt.PrintedOnPaper = printOnPaper;
            receipt.Text = $"ФН {SN}\nЧек №{receipt.Number}\n" + string.Join("\n", receipt.Lines) + "\n" +
                string.Join("\n", receipt.Payments.Select(p => string.Format(CultureInfo.InvariantCulture, "Оплата {0}: {1:0.00}", p.PaymentType, p.Sum)));
            long cash = Kopecks(receipt.Payments.Where(p => p.PaymentType == 0).Sum(p => p.Sum));
            long card = Kopecks(receipt.Payments.Where(p => p.PaymentType != 0).Sum(p => p.Sum));
            if (receipt.IsReturn)
            {
                _balance.CashReturns += cash;
                _balance.CardReturns += card;
                _cash -= cash;
            }
            else
            {
                _balance.CashSales += cash;
                _balance.CardSales += card;
                _cash += cash;
            }
            Receipts.Add(receipt);
            return Ok();
        }

        public bool beginNonFiscal()
        {
            if (!Port() || !Check(_nonFiscal == null, 5, "A document is already open"))
                return false;
            _open = null;
            _nonFiscal = new List<string>();
            return Ok();
        }

        public bool endNonFiscal()
        {
            if (!Port() || !Check(_nonFiscal != null, 3, "No document is open"))
                return false;
            Documents.Add(_nonFiscal);
            _nonFiscal = null;
            return Ok();
        }

        public bool printRecCash(double sum)
        {
            long amount = Kopecks((decimal)sum);
            if (!Shift() || !Check(_cash + amount >= 0, 6, "Not enough cash in the drawer"))
                return false;
            _cash += amount;
            return Ok();
        }

        public bool printXReport()
        {
            if (!Shift())
                return false;
            Reports.Add($"X {SmenNum}");
            return Ok();
        }

        public bool printZReport()
        {
            if (!Shift())
                return false;
            Reports.Add($"Z {SmenNum}");
            ShiftOpen = false;
            return Ok();
        }

        public bool printDuplicateReceipt()
        {
            if (!Port() || !Check(Receipts.Count > 0, 3, "No receipt to repeat"))
                return false;
            DuplicatesPrinted++;
            return Ok();
        }

        public bool openCashDrawer()
        {
            if (!Port())
                return false;
            DrawerOpenings++;
            return Ok();
        }

        public string GetLastReceiptTextData() => Receipts.LastOrDefault()?.Text ?? string.Empty;

        public string GetReceiptTextData(string id) => Receipts.LastOrDefault(r => r.Id == id)?.Text ?? string.Empty;

        /// <summary>The open shift's counters, or null with no port or no open shift.</summary>
        public ShiftInfoSchema GetShiftInfo() =>
            PortOpen && ShiftOpen
                ? new ShiftInfoSchema
                {
                    ActiveBalance = new ActiveBalance
                    {
                        CashSales = _balance.CashSales, CardSales = _balance.CardSales, CashReturns = _balance.CashReturns,
                        CardReturns = _balance.CardReturns, CashWithdrawal = _balance.CashWithdrawal, CashWithdrawalCommission = _balance.CashWithdrawalCommission
                    }
                }
                : null;

        private bool Open(string connection)
        {
            PortOpen = true;
            Connection = connection;
            return Ok();
        }

        private bool AddLine(string text)
        {
            if (!Receipt())
                return false;
            _open.Lines.Add(text);
            return Ok();
        }

        private bool AddCode(string kind, string code)
        {
            if (!Receipt())
                return false;
            _open.Codes.Add($"{kind}:{code}");
            return Ok();
        }

        private bool AddPayment(ReceiptPayment payment)
        {
            if (!Receipt())
                return false;
            _open.Payments.Add(payment);
            return Ok();
        }

        private int SetContact(Action set)
        {
            if (!Receipt())
                return 0;
            set();
            Ok();
            return 1;
        }

        private static long Kopecks(decimal sum) => (long)Math.Round(sum * 100m);

        private bool Port() => Check(PortOpen, 1, "Port is closed");

        private bool Shift() => Port() && Check(ShiftOpen, 2, "Shift is closed");

        private bool Receipt() => Port() && Check(_open != null, 3, "No receipt is open");

        private bool Check(bool condition, int error, string text)
        {
            if (condition)
                return true;
            LastError = error;
            LastErrorText = text;
            return false;
        }

        private bool Ok()
        {
            LastError = 0;
            LastErrorText = string.Empty;
            return true;
        }
    }

    public class ShiftInfoSchema
    {
        public ActiveBalance ActiveBalance { get; set; }
    }

    /// <summary>The shift's counters in kopecks.</summary>
    public class ActiveBalance
    {
        public long CashSales { get; set; }
        public long CardSales { get; set; }
        public long CashReturns { get; set; }
        public long CardReturns { get; set; }
        public long CashWithdrawal { get; set; }
        public long CashWithdrawalCommission { get; set; }
    }

    public class Receipt
    {
        public string Id { get; set; }
        public bool IsReturn { get; set; }
        public string Cashier { get; set; }
        public int Number { get; set; }
        public bool PrintedOnPaper { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Text { get; set; }
        public List<string> Lines { get; } = new List<string>();
        public List<string> Codes { get; } = new List<string>();
        public List<ReceiptItem> Items { get; } = new List<ReceiptItem>();
        public List<ReceiptPayment> Payments { get; } = new List<ReceiptPayment>();
    }

    public class ReceiptItem
    {
        public string Name { get; set; }
        public double Price { get; set; }
        public double Amount { get; set; }
        public int TaxId { get; set; }
        public double DiscountSum { get; set; }
        public double DiscountPercent { get; set; }
        public double Sum { get; set; }
    }

    public class ReceiptPayment
    {
        public int PaymentType { get; set; }
        public decimal Sum { get; set; }
        public string Name { get; set; }
        public string AcquirerId { get; set; }
        public string TerminalId { get; set; }
        public double Commission { get; set; }
        public string OperationName { get; set; }
        public string CardNumber { get; set; }
        public string PaymentSystem { get; set; }
        public string AuthorizationCode { get; set; }
        public string Rrn { get; set; }
    }
}
