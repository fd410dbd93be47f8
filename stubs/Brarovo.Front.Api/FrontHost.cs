// Stand-in for the point-of-sale host program: one in-memory host behind PluginContext. It keeps orders,
// clients, payment types, custom data, the current user, terminal settings, error messages and payment-screen
// buttons. It holds no licence: registering a cash-register factory is always refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Hosting
{
    public sealed class FrontHost : IOperationService, INotificationService, IIntegrationService
    {
        private readonly Subject<(IOrder order, IOperationService operationService)> _navigatingToPaymentScreen = new Subject<(IOrder, IOperationService)>();
        private readonly Subject<(CultureInfo culture, CultureInfo uiCulture)> _cultureChanged = new Subject<(CultureInfo, CultureInfo)>();
        private readonly string _dataFolder;

        private FrontHost(string dataFolder)
        {
            _dataFolder = dataFolder;
        }

        /// <summary>Starts a new host and makes it the one behind PluginContext.</summary>
        public static FrontHost Start(string dataFolder)
        {
            ProgIdRegistry.Install();
            var host = new FrontHost(dataFolder);
            PluginContext.Log = host.Log;
            PluginContext.Operations = host;
            PluginContext.Notifications = host;
            PluginContext.Integration = host;
            // Shutdown here only raises IsShutDown; nothing is stopped or disposed.
            PluginContext.ShutdownAction = () => host.IsShutDown = true;
            return host;
        }

        public ConsoleLog Log { get; } = new ConsoleLog();
        public bool IsShutDown { get; private set; }
        public HostTerminalSettings TerminalSettings { get; } = new HostTerminalSettings { Culture = CultureInfo.InvariantCulture, UICulture = CultureInfo.InvariantCulture };
        public Dictionary<Guid, IOrder> Orders { get; } = new Dictionary<Guid, IOrder>();
        public Dictionary<Guid, IClient> Clients { get; } = new Dictionary<Guid, IClient>();
        public List<IPaymentType> PaymentTypes { get; } = new List<IPaymentType>();
        public Dictionary<string, string> CustomData { get; } = new Dictionary<string, string>();
        public IUser CurrentUser { get; set; } = new User { Name = "Cashier" };
        public List<string> ErrorMessages { get; } = new List<string>();
        public List<PaymentScreenButton> Buttons { get; } = new List<PaymentScreenButton>();
        public QueuedViewManager ViewManager { get; } = new QueuedViewManager();
        public bool HasNavigationSubscribers => _navigatingToPaymentScreen.HasObservers;

        public PaymentScreenButton Button(string caption) => Buttons.Single(b => b.Caption == caption);

        /// <summary>Presses a payment-screen button for an order, as the cashier would.</summary>
        public void Press(PaymentScreenButton button, IOrder order) =>
            button.Callback((order, this, ViewManager, (Guid.Empty, null, false, null)));

        public void EnterPaymentScreen(IOrder order) => _navigatingToPaymentScreen.OnNext((order, this));

        public HostTerminalSettings GetHostTerminalSettings() => TerminalSettings;

        /// <summary>
        /// Throws LicenseRestrictionException for every factory, so no cash register is ever
        /// created through this host.
        /// </summary>
        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory) =>
            throw new LicenseRestrictionException($"No licence for the module of '{factory.FactoryCode}'.");

        /// <summary>
        /// The duration is only written into the recorded text; nothing removes the message later.
        /// </summary>
        public void AddErrorMessage(string message, string source, TimeSpan duration) =>
            ErrorMessages.Add($"{source}: {message} ({duration})");

        public (Guid buttonId, IDisposable registration) AddButtonToPaymentScreen(string caption, bool isChecked, bool isEnabled,
            Action<(IOrder order, IOperationService operationService, IViewManager viewManager, (Guid paymentSystemId, string voucher, bool needDisplayPin, string terminalCode) state)> callback,
            string icon = null)
        {
            var button = new PaymentScreenButton { Id = Guid.NewGuid(), Caption = caption, IsChecked = isChecked, IsEnabled = isEnabled, Callback = callback };
            Buttons.Add(button);
            return (button.Id, Disposable.Create(() => Buttons.Remove(button)));
        }

        public void UpdatePaymentScreenButtonState(Guid buttonId, string text, bool isChecked)
        {
            var button = Buttons.FirstOrDefault(b => b.Id == buttonId);
            // An unknown id is ignored silently, and a null text keeps the old caption.
            if (button == null)
                return;
            button.IsChecked = isChecked;
            if (text != null)
                button.Caption = text;
        }

        public IClient TryGetClientById(Guid clientId) => Clients.TryGetValue(clientId, out var client) ? client : null;

        public IOrder TryGetOrderById(Guid orderId) => Orders.TryGetValue(orderId, out var order) ? order : null;

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public string TryGetCustomData(string key) => CustomData.TryGetValue(key, out var value) ? value : null;

        public void AddOrUpdateCustomData(string key, string value) => CustomData[key] = value;

        public IUser GetCurrentUser() => CurrentUser;

        public IObservable<(IOrder order, IOperationService operationService)> NavigatingToPaymentScreen => _navigatingToPaymentScreen;

        public IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged => _cultureChanged;

        public string GetDataStorageDirectoryPath()
        {
            Directory.CreateDirectory(_dataFolder);
            return _dataFolder;
        }
    }

    public sealed class PaymentScreenButton
    {
        public Guid Id { get; set; }
        public string Caption { get; set; }
        public bool IsChecked { get; set; }
        public bool IsEnabled { get; set; }
        internal Action<(IOrder, IOperationService, IViewManager, (Guid, string, bool, string))> Callback { get; set; }
    }

    /// <summary>Answers popups, choosers and keyboards from answers the caller queued, and records what it showed.</summary>
    public sealed class QueuedViewManager : IViewManager
    {
        public Queue<object> Answers { get; } = new Queue<object>();
        public List<string> Shown { get; } = new List<string>();

        public void ShowOkPopup(string header, string message) => Shown.Add($"popup: {header}: {message}");

        /// <summary>
        /// cancelResult is ignored: the next queued answer is returned as it is, so it must be an
        /// int, and an empty queue throws InvalidOperationException.
        /// </summary>
        public int ShowChooserPopup(string header, List<string> items, int cancelResult)
        {
            Shown.Add($"chooser: {header}: {string.Join(", ", items)}");
            return (int)Next();
        }

        /// <summary>
        /// A queued null comes back as null, which the interface treats as a cancel; a queued
        /// answer that is not a string throws InvalidCastException.
        /// </summary>
        public string ShowKeyboard(string header, string initialText)
        {
            Shown.Add($"keyboard: {header}: {initialText}");
            return (string)Next();
        }

        private object Next() => Answers.Count > 0 ? Answers.Dequeue() : throw new InvalidOperationException("No answer queued for the view manager.");
    }

    public sealed class ConsoleLog : ILog
    {
        public List<string> Lines { get; } = new List<string>();

        private void Write(string level, string message)
        {
            var line = $"{level} {message}";
            lock (Lines)
                Lines.Add(line);
            Console.WriteLine(line);
        }

        public void Info(string message) => Write("INFO ", message);
        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));
        public void Warn(string message) => Write("WARN ", message);
        public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));
        public void Error(string message) => Write("ERROR", message);
        /// <summary>
        /// Only the exception's type name and message are kept; its stack trace and inner
        /// exceptions are dropped.
        /// </summary>
        public void Error(string message, Exception exception) => Error($"{message} {exception.GetType().Name}: {exception.Message}");
        public void ErrorFormat(string format, params object[] args) => Error(string.Format(format, args));
    }
}
