// Stand-in for the host program's device API: the cash-register interfaces, their settings, tasks and results.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Devices
{
    public interface ICashRegisterFactory
    {
        string FactoryCode { get; }
        string Description { get; }
        DeviceSettings DefaultDeviceSettings { get; }
        ICashRegister Create(Guid deviceId, CashRegisterSettings settings);
    }

    public interface ICashRegister
    {
        Guid DeviceId { get; }
        string DeviceName { get; }
        void Start();
        void Stop();
        void Setup(DeviceSettings newSettings);
        DeviceInfo GetDeviceInfo();
        void RemoveDevice();
        CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService);
        CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager);
        CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult GetCashRegisterData();
        CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task);
        DirectIoResult DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager);
        QueryInfoResult GetQueryInfo();
        CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task);
        bool IsDrawerOpened();
        void OpenDrawer(IUser cashier, IViewManager viewManager);
        void CustomerDisplayIdle(TimeSpan timeToIdle);
        void CustomerDisplayText(CustomerDisplayTextTask task);
        CashRegisterDriverParameters GetCashRegisterDriverParameters();
    }
}

namespace Brarovo.Front.Api.Data.Device
{
    public enum State
    {
        Stopped,
        Started,
        Error
    }

    public sealed class DeviceInfo
    {
        public State State { get; set; }
        public string Comment { get; set; }
        public DeviceSettings Settings { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Settings
{
    public class DeviceSettings
    {
        public string FactoryCode { get; set; }
        public string Description { get; set; }
        public List<DeviceSetting> Settings { get; set; } = new List<DeviceSetting>();
    }

    public class CashRegisterSettings : DeviceSettings
    {
        public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems { get; set; } = new List<FiscalRegisterTaxItem>();
        public List<FiscalRegisterPaymentType> FiscalRegisterPaymentTypes { get; set; } = new List<FiscalRegisterPaymentType>();
        public DeviceNumberSetting Font0Width { get; set; }
        public DeviceCustomEnumSetting OfdProtocolVersion { get; set; }
    }

    public abstract class DeviceSetting
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public class DeviceStringSetting : DeviceSetting
    {
        public string Value { get; set; }
        public int MaxLength { get; set; }
    }

    public class DeviceBooleanSetting : DeviceSetting
    {
        public bool Value { get; set; }
    }

    public enum DeviceNumberSettingKind
    {
        Decimal,
        IntegerPositive
    }

    public class DeviceNumberSetting : DeviceSetting
    {
        public decimal? Value { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public DeviceNumberSettingKind SettingKind { get; set; }
    }

    public class DeviceCustomEnumSetting : DeviceSetting
    {
        public bool IsList { get; set; }
        public List<DeviceCustomEnumSettingValue> Values { get; set; } = new List<DeviceCustomEnumSettingValue>();
    }

    public class DeviceCustomEnumSettingValue
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool IsDefault { get; set; }
    }

    public class FiscalRegisterPaymentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public class FiscalRegisterTaxItem
    {
        public FiscalRegisterTaxItem(string fiscalCode, bool isVAT, bool isNoVAT, decimal rate, string label)
        {
            FiscalCode = fiscalCode;
            IsVAT = isVAT;
            IsNoVAT = isNoVAT;
            Rate = rate;
            Label = label;
        }

        public string FiscalCode { get; }
        public bool IsVAT { get; }
        public bool IsNoVAT { get; }
        public decimal Rate { get; }
        public string Label { get; }
    }

    /// <summary>What a register reports after an operation: cash in the drawer, the shift's income and numbers.</summary>
    public class CashRegisterResult
    {
        /// <summary>
        /// The short form leaves the registration number, fiscal number, date-time, fiscal sign and
        /// fiscal URL null, and IsOffline false.
        /// </summary>
        public CashRegisterResult(decimal? cashSum, decimal? totalIncomeSum, int? sessionNumber, string serialNumber, string documentNumber)
            : this(cashSum, totalIncomeSum, sessionNumber, serialNumber, documentNumber, null, null, null, null, null, false)
        {
        }

        public CashRegisterResult(decimal? cashSum, decimal? totalIncomeSum, int? sessionNumber, string serialNumber, string documentNumber,
            string registrationNumber, string fiscalNumber, string dateTime, string fiscalSign, string fiscalUrl, bool isOffline)
        {
            CashSum = cashSum;
            TotalIncomeSum = totalIncomeSum;
            SessionNumber = sessionNumber;
            SerialNumber = serialNumber;
            DocumentNumber = documentNumber;
            RegistrationNumber = registrationNumber;
            FiscalNumber = fiscalNumber;
            DateTime = dateTime;
            FiscalSign = fiscalSign;
            FiscalUrl = fiscalUrl;
            IsOffline = isOffline;
        }

        public decimal? CashSum { get; }
        public decimal? TotalIncomeSum { get; }
        public int? SessionNumber { get; }
        public string SerialNumber { get; }
        public string DocumentNumber { get; }
        public string RegistrationNumber { get; }
        public string FiscalNumber { get; }
        public string DateTime { get; }
        public string FiscalSign { get; }
        public string FiscalUrl { get; }
        public bool IsOffline { get; }
    }

    public class CashRegisterStatus
    {
        public int ErrorCode { get; set; }
        public int SessionStatus { get; set; }
        public string StatusBarInfo { get; set; }
    }

    public class DirectIoResult
    {
        public Dictionary<string, string> ResultData { get; set; }
    }

    public class SupportedCommand
    {
        public SupportedCommand(string code, string description)
        {
            Code = code;
            Description = description;
        }

        public string Code { get; }
        public string Description { get; }
    }

    public class QueryInfoResult
    {
        public List<SupportedCommand> SupportedCommands { get; set; }
        public bool CapQueryElectronicJournalByLastSession { get; set; }
    }

    /// <summary>
    /// Has an empty body in this stub, so a marking check can report nothing beyond returning an
    /// instance.
    /// </summary>
    public class CheckFfd12MarkingResult
    {
    }

    public class CashRegisterDriverParameters
    {
        public bool CanPrintText { get; set; }
        public bool CanPrintBarcode { get; set; }
        public bool CanPrintLogo { get; set; }
        public bool CanPrintQRCode { get; set; }
        public bool CanUseFontSizes { get; set; }
        public int Font0Width { get; set; }
        public int Font1Width { get; set; }
        public int Font2Width { get; set; }
        public bool IsCancellationSupported { get; set; }
        public bool ZeroCashOnClose { get; set; }
        public bool IsBillTaskSupported { get; set; }
        public bool IsRegisterStatusSupported { get; set; }
        public bool SupportsPayInAfterSessionClose { get; set; }
        public bool PrintDetailedChequeWithPrepay { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid? Id { get; set; }
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public int TableNumber { get; set; }
        public string CashierName { get; set; }
        public bool IsRefund { get; set; }
        public bool IsCancellation { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public List<ChequePayment> CashPayments { get; set; } = new List<ChequePayment>();
        public List<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();
        /// <summary>
        /// Summed from CashPayments on every read, so it has no setter; an empty list gives 0, and
        /// card payments are not counted.
        /// </summary>
        public decimal CashPayment => CashPayments.Sum(p => p.Sum);
        public decimal ConsiderationSum { get; set; }
        public decimal CreditSum { get; set; }
        public decimal PrepaymentSum { get; set; }
        public List<Guid> PrepaymentIds { get; set; } = new List<Guid>();
        public decimal ResultSum { get; set; }
        public Document TextBeforeCheque { get; set; }
        public Document TextAfterCheque { get; set; }
    }

    public class ChequeSale
    {
        public string Name { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Sum { get; set; }
        public string TaxId { get; set; }
        public string TaricCode { get; set; }
        public decimal? Discount { get; set; }
        public decimal? DiscountSum { get; set; }
        public decimal? Increase { get; set; }
        public decimal? IncreaseSum { get; set; }
        public List<Guid> OrderItemIds { get; set; } = new List<Guid>();
        public UkraineChequeSaleData UkraineChequeSaleData { get; set; }
    }

    public class UkraineChequeSaleData
    {
        public string ContainerBarcode { get; set; }
        public List<string> MarkingCodes { get; set; } = new List<string>();
    }

    public class ChequePayment
    {
        public string Name { get; set; }
        public decimal Sum { get; set; }
        public string PaymentRegisterId { get; set; }
    }

    /// <summary>
    /// OpenSessionTask, XReportTask, ZReportTask, BillTask, GetCashRegisterStatusTask,
    /// CustomerDisplayTextTask and CheckFfd12MarkingTask have empty bodies in this stub and carry
    /// no data.
    /// </summary>
    public class OpenSessionTask { }

    public class PayInTask
    {
        public decimal Sum { get; set; }
    }

    public class PayOutTask
    {
        public decimal Sum { get; set; }
    }

    public class XReportTask { }

    public class ZReportTask { }

    public class BillTask { }

    public class GetCashRegisterStatusTask { }

    public class DirectIoTask
    {
        public string CommandCode { get; set; }
    }

    public class PrintTextTask
    {
        public Document Document { get; set; }
    }

    public class CustomerDisplayTextTask { }

    public class CheckFfd12MarkingTask { }
}
