/*
 * Entry point created by the host. It applies the terminal culture, builds the shared services and
 * wires the same ChequeOperationService and FiscalChequeButtonHelper instances into all of them.
 * It then registers the factory, buttons and notification handlers, collecting each returned
 * IDisposable. A license or registration failure is logged, asks the host to shut down and leaves
 * the constructor early. Subscriptions made before the failure stay in the list for Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA
{
    [PluginLicenseModuleId(21050218)]
    public sealed class CheckBoxPlugin : IFrontPlugin, IDisposable
    {
        private readonly ChequeOperationService _chequeOperationService;
        private readonly PaperReceiptPrintButton _paperReceiptPrintButton;
        private readonly NavigatingToPaymentScreen _navigatingToPaymentScreen;
        private readonly FiscalChequeButtonHelper _fiscalChequeButtonHelper;
        
        /// <summary>
        /// Collects every subscription and registration in the order it is made, so Dispose can
        /// release them all.
        /// </summary>
        private readonly List<IDisposable> subscriptions;

        public void Dispose()
        {
            if (subscriptions != null)
            {
                foreach (var sub in subscriptions)
                {
                    // Null entries are skipped, so a registration that returned null does not stop
                    // the rest from being disposed.
                    sub?.Dispose();
                }
            }
        }

        public CheckBoxPlugin()
        {
            // Runs first, before any service or setting object is built.
            ReinitializeCulture();

            subscriptions = new List<IDisposable>();

            _chequeOperationService = new ChequeOperationService();
            _paperReceiptPrintButton = new PaperReceiptPrintButton();
            _fiscalChequeButtonHelper = new FiscalChequeButtonHelper(
                chequeOperationService: _chequeOperationService);

            _navigatingToPaymentScreen = new NavigatingToPaymentScreen(
                chequeOperationService: _chequeOperationService, 
                fiscalChequeButtonHelper: _fiscalChequeButtonHelper);

            // Declared outside the try so the success log can use it. Every path that leaves it
            // unassigned returns before that log.
            CheckBoxFactory checkBoxFactory;

            try
            {
                // Built inside the try, so an unreadable payment type file is handled as a failed registration.
                checkBoxFactory = new CheckBoxFactory(
                    chequeOperationService: _chequeOperationService, 
                    fiscalChequeButtonHelper: _fiscalChequeButtonHelper, 
                    paperReceiptPrintButton: _paperReceiptPrintButton);

                // If a later registration throws, the subscriptions added before it remain in the
                // list and are still released by Dispose.
                subscriptions.Add(PluginContext.Notifications.NavigatingToPaymentScreen
                    .Subscribe(tuple => _navigatingToPaymentScreen.ProcessCallback(tuple.Item1)));
                subscriptions.Add(_paperReceiptPrintButton
                    .ButtonRegister());
                subscriptions.Add(PluginContext.Operations
                    .RegisterCashRegisterFactory(checkBoxFactory));
                subscriptions.Add(PluginContext.Notifications.CurrentCultureChanged
                    .Subscribe(x => ReinitializeCulture(x.Item1, x.Item2)));
                subscriptions.Add(_fiscalChequeButtonHelper
                    .ButtonObj);
            }
            catch (LicenseRestrictionException licenseRestrictionException)
            {
                PluginContext.Log.Warn(licenseRestrictionException.Message);
                // Shutdown is requested and the constructor returns, but the object itself is
                // still created.
                PluginContext.Shutdown();
                return;
            }
            catch (PaymentSystemRegistrationException registrationException)
            {
                PluginContext.Log.WarnFormat("CheckBoxPlugin.ctor :: '{0}' wasn't registered. Reason: {1}", CheckBoxFactory.CashRegisterName, registrationException.Message);
                PluginContext.Shutdown();
                return;
            }

            PluginContext.Log.InfoFormat("CheckBoxPlugin.ctor :: '{0}' was successfully registered on server.", checkBoxFactory.FactoryCode);
        }

        /// <summary>
        /// Called with no arguments, it reads both cultures from the host terminal settings; the
        /// culture-changed notification supplies them instead. The host settings are read only when
        /// both arguments are null.
        /// </summary>
        private void ReinitializeCulture(CultureInfo culture = null, CultureInfo uiCulture = null)
        {
            if (culture is null && uiCulture is null)
            {
                var settings = PluginContext.Operations.GetHostTerminalSettings();
                culture = settings.Culture;
                uiCulture = settings.UICulture;
            }
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
            // These defaults apply to threads that have not set their own culture, not only to the
            // current thread.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
        }
    }
}
