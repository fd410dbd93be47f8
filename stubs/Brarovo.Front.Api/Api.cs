// Stand-in for the point-of-sale host program's API (no host program is available here):
// the types the plug-in names, with only the members it uses. FrontHost is the in-memory host behind them.
using System;
using System.Globalization;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public static class PluginContext
    {
        /// <summary>
        /// PluginContext's four services stay null until FrontHost.Start assigns them, so code that
        /// uses them before a host starts gets a NullReferenceException.
        /// </summary>
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IIntegrationService Integration { get; internal set; }
        internal static Action ShutdownAction;

        /// <summary>
        /// Does nothing while no host has set ShutdownAction; the FrontHost in these stubs sets it
        /// to raise only its IsShutDown flag.
        /// </summary>
        public static void Shutdown() => ShutdownAction?.Invoke();
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    public interface IOperationService
    {
        HostTerminalSettings GetHostTerminalSettings();
        IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory);
        void AddErrorMessage(string message, string source, TimeSpan duration);
        (Guid buttonId, IDisposable registration) AddButtonToPaymentScreen(string caption, bool isChecked, bool isEnabled,
            Action<(IOrder order, IOperationService operationService, IViewManager viewManager, (Guid paymentSystemId, string voucher, bool needDisplayPin, string terminalCode) state)> callback,
            string icon = null);
        void UpdatePaymentScreenButtonState(Guid buttonId, string text, bool isChecked);
        IClient TryGetClientById(Guid clientId);
        IOrder TryGetOrderById(Guid orderId);
        System.Collections.Generic.IReadOnlyList<IPaymentType> GetPaymentTypes();
        string TryGetCustomData(string key);
        void AddOrUpdateCustomData(string key, string value);
        IUser GetCurrentUser();
    }

    public interface INotificationService
    {
        IObservable<(IOrder order, IOperationService operationService)> NavigatingToPaymentScreen { get; }
        IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged { get; }
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    /// <summary>Data a device keeps between attempts of one operation.</summary>
    public interface IOperationDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
    }

    public sealed class OperationDataContext : IOperationDataContext
    {
        public string Data { get; set; }
        public string GetCustomData() => Data;
        public void SetCustomData(string data) => Data = data;
    }

    public sealed class HostTerminalSettings
    {
        public CultureInfo Culture { get; set; }
        public CultureInfo UICulture { get; set; }
    }
}

namespace Brarovo.Front.Api.Attributes
{
    /// <summary>The licence module a plug-in needs; the host checks it when the plug-in registers.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;
        public int ModuleId { get; }
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    public class PaymentSystemRegistrationException : Exception
    {
        public PaymentSystemRegistrationException(string message) : base(message) { }
    }

    public class PluginSettingsException : Exception
    {
        public PluginSettingsException(string message) : base(message) { }
    }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }

    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
        public DeviceException(int errorCode, string message) : base(message) => ErrorCode = errorCode;
        public int ErrorCode { get; }
    }

    public class DeviceNotStartedException : DeviceException
    {
        public DeviceNotStartedException(string message) : base(message) { }
    }
}
