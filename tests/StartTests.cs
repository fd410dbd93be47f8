/*
 * Drives the CheckBox cash-register plugin's start-up and settings code through a shared Harness
 * that stands in for the host and the API. The tests cover adopting the terminal culture,
 * registering buttons and navigation and releasing them on Dispose, and loading taxes from the API
 * with a saved fallback. They also cover payment types taken from the built-in list or a config
 * file, device-setting defaults, bank slip parsing, discount selection and server address checks.
 * Some tests change process-wide state (cultures, Settings.Default) and reset it in finally blocks
 * so that later tests start from the same state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.CheckBoxCashRegisterUA;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Factory;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Properties;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Xunit;

namespace CheckBoxCashRegisterUA.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginStart_TakesTerminalCulture_Registers_IsRefusedLicence_ShutsDown_AndDisposeReleases()
        {
            // The host has to exist before the plugin is built, because the plugin takes its
            // culture from the host's terminal settings, and those are set here first.
            var host = Harness.StartHost();
            var culture = new CultureInfo("uk-UA");
            host.TerminalSettings.Culture = host.TerminalSettings.UICulture = culture;
            try
            {
                CheckBoxPlugin plugin;
                // The fake API runs only while the constructor runs. The asserts that follow show
                // the plugin still registers its buttons and navigation, then logs the licence
                // refusal as a warning and shuts the host down.
                using (Harness.StartApi())
                    plugin = new CheckBoxPlugin();

                Assert.Equal(culture, CultureInfo.CurrentCulture);
                Assert.Equal(culture, CultureInfo.DefaultThreadCurrentUICulture);
                // The Ukrainian captions show that the button texts are read from resources under
                // the adopted uk-UA culture.
                Assert.Equal(new[] { "Надіслати чек", "Друкувати чек" }, host.Buttons.Select(b => b.Caption));
                Assert.True(host.HasNavigationSubscribers);
                Assert.Contains(host.Log.Lines, line => line.StartsWith("WARN") && line.Contains("No licence"));
                Assert.True(host.IsShutDown);

                // Dispose must undo the registration: navigation subscribers are removed and the
                // print button disappears. Only the print button is checked here.
                plugin.Dispose();

                Assert.False(host.HasNavigationSubscribers);
                Assert.DoesNotContain(host.Buttons, b => b.Caption == "Друкувати чек");
            }
            finally
            {
                // These culture settings are shared across the test process, so leaving uk-UA in
                // place would change number and text formatting in tests that run later.
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }

        [Fact]
        public void Taxes_ComeFromTheApi_AreSaved_AreReadBackWhenTheApiIsDown_AndFailTheStartWithNeither()
        {
            var host = Harness.StartHost();
            // With no saved taxes, the factory has to fetch them from the API to build its default
            // settings.
            Harness.ForgetTaxes();

            var fromApi = ((CashRegisterSettings)Harness.CreateParts().Factory.DefaultDeviceSettings).FiscalRegisterTaxItems;

            Assert.Equal(new[] { "1", "2" }, fromApi.Select(t => t.FiscalCode));
            Assert.Equal(new[] { 20m, 25m }, fromApi.Select(t => t.Rate));
            Assert.Equal("Акциз (Код: 2, Літера: Б)", fromApi[1].Label);
            Assert.Equal(new[] { true, false }, fromApi.Select(t => t.IsVAT));
            // In this data the two flags are opposites: the first tax is VAT, and the excise tax
            // is no-VAT.
            Assert.Equal(new[] { false, true }, fromApi.Select(t => t.IsNoVAT));

            // Passing database: false clears the taxes held in memory but keeps the saved copy, so
            // LoadTaxes must read them back. The labels and flags must match what the API gave,
            // and no error may reach the host.
            Harness.ForgetTaxes(database: false);
            var saved = Harness.LoadTaxes();
            Assert.Equal(fromApi.Select(t => $"{t.Label} {t.IsNoVAT}"), saved.Select(t => $"{t.Label} {t.IsNoVAT}"));
            Assert.Empty(host.ErrorMessages);

            // Once the saved copy is also cleared, LoadTaxes has no source left. It throws, and it
            // also shows the host exactly one error message prefixed with the plugin name.
            Harness.ForgetTaxes();
            var error = Assert.Throws<PluginSettingsException>(() => Harness.LoadTaxes());
            Assert.Equal(Language.FailedGetTaxesString, error.Message);
            Assert.Equal($"CheckBoxPlugin: {Language.FailedGetTaxesString} (00:05:00)", Assert.Single(host.ErrorMessages));
        }

        [Fact]
        public void PaymentTypes_AreBuiltIn_OrReadFromTheConfigFile_AndAnUnreadableFileAbortsTheStart()
        {
            var host = Harness.StartHost();
            var builtIn = ((CashRegisterSettings)Harness.CreateParts().Factory.DefaultDeviceSettings).FiscalRegisterPaymentTypes;
            Assert.Equal(new[] { "1:Готівка", "2:Банківські картки", "3:Безготівковий розрахунок" }, builtIn.Select(p => $"{p.Id}:{p.Name}"));

            var file = Path.Combine(Harness.DataFolder, "checkbox-config.json");
            // In the config file, payments_mapping is a plain list, and each entry's Id is its
            // zero-based position. That gives 0:Cash, not the 1-based Ids of the built-in list.
            File.WriteAllText(file, "{\"driver\":{\"port\":1,\"payments_mapping\":[\"Cash\",\"Visa\",\"Glovo\"]}}");
            try
            {
                Settings.Default["CheckBoxConfigPath"] = file;
                Assert.Equal(new[] { "0:Cash", "1:Visa", "2:Glovo" }, CheckBoxSettings.GetFiscalRegisterPaymentTypes().Select(p => $"{p.Id}:{p.Name}"));

                // Truncated JSON makes creating the parts throw. Constructing the plugin does not
                // throw; it logs that the payment system wasn't registered and shuts the host
                // down.
                File.WriteAllText(file, "{\"driver\": [");
                Assert.Throws<PaymentSystemRegistrationException>(() => Harness.CreateParts());
                var plugin = new CheckBoxPlugin();
                Assert.Contains(host.Log.Lines, line => line.StartsWith("WARN") && line.Contains("wasn't registered"));
                Assert.True(host.IsShutDown);
                plugin.Dispose();
                // A path to a file that does not exist fails in the same way as a file that cannot
                // be read.
                Settings.Default["CheckBoxConfigPath"] = Path.Combine(Harness.DataFolder, "missing.json");
                Assert.Throws<PaymentSystemRegistrationException>(() => CheckBoxSettings.GetFiscalRegisterPaymentTypes());
            }
            finally
            {
                // Clearing the path keeps later tests from reading the broken file left in the
                // data folder.
                Settings.Default["CheckBoxConfigPath"] = string.Empty;
            }
        }

        [Fact]
        public void DeviceSettings_AreListed_AndTheRegisterReadsThemBack()
        {
            Harness.StartHost();
            var factory = Harness.CreateParts().Factory;
            var settings = (CashRegisterSettings)factory.DefaultDeviceSettings;

            // The names and their order must stay as listed, including the spelling
            // BankCardWitDetails.
            Assert.Equal(new[] { "DeviceConnectionChoiceSetting", "IpAddressSetting", "IpPortSettings", "ListComPortSetting", "ListBaudRateSetting", "BankCardWitDetails", "SendingACheckSetting" },
                settings.Settings.Select(s => s.Name));
            Assert.Equal(42m, settings.Font0Width.Value);
            Assert.True(Assert.Single(settings.OfdProtocolVersion.Values).IsDefault);

            // CopySettings overrides the bank-card list and turns cheque sending off. The created
            // register is also kept in the factory's static CheckCashRegister.
            var register = (CheckBoxCashRegister)factory.Create(Guid.NewGuid(), Harness.CopySettings(settings, "Visa,Expirenza", sendCheque: false));
            Assert.Same(register, CheckBoxFactory.CheckCashRegister);
            Assert.Equal("127.0.0.1", register.CheckBoxSettings.IpAddressSetting.Value);
            Assert.Equal(51, register.CheckBoxSettings.ListComPortSetting.Values.Count);
            Assert.Equal("COM0", register.CheckBoxSettings.ListComPortSetting.Values.Single(v => v.IsDefault).Name);
            Assert.Equal("115200", register.CheckBoxSettings.ListBaudRateSetting.Values.Single(v => v.IsDefault).Name);
            Assert.Equal("RS232", register.CheckBoxSettings.DeviceConnectionChoiceSetting.Values.Single(v => v.IsDefault).Name);
            Assert.Equal("Visa,Expirenza", register.CheckBoxSettings.BankCardWithDetails.Value);
            Assert.False(register.CheckBoxSettings.SendingACheckSetting.Value);
        }

        [Fact]
        public void BankSlip_IsParsedByLabel_AndBecomesACardOnlyWithEveryTextField()
        {
            PluginContextLog();
            var slip = new Dictionary<string, string>
            {
                { "комісія:", "12.50 грн." }, { "Термінал:", "T-77" }, { "Еквайра:", "ACQ-1" }, { "ВИД ОПЕРАЦІЇ:", "Оплата" },
                { "ЕПЗ:", "4111****1111" }, { "ПЛАТІЖНА СИСТЕМА:", "VISA" }, { "Код авторизації:", "A1B2" }, { "RRN:", "123456789012" }
            };
            var parsed = new BankDataParserFactory().CreateParser().Parse(slip);

            // The amount is passed in separately. The slip supplies only the commission and the
            // text fields.
            var card = PaymentCard.CreateFromParsedData(150m, parsed, out var error);
            Assert.Equal(string.Empty, error);
            // The text "12.50 грн." becomes the number 12.5.
            Assert.Equal(12.5, card.CommissionAmount);
            Assert.Equal(new[] { "T-77", "ACQ-1", "Оплата", "4111****1111", "VISA", "A1B2", "123456789012" },
                new[] { card.AcquirerId, card.TerminalId, card.OperationName, card.CardNumber, card.PaymentSystem, card.AuthorizationCode, card.TransactionRrn });
            Assert.Equal(150m, card.PaymentAmount);

            // Without the RRN line, no card is built. The result is null and the error carries the
            // "ERROR: " prefix; null parsed data gives the same result.
            slip.Remove("RRN:");
            Assert.Null(PaymentCard.CreateFromParsedData(150m, new BankDataParserFactory().CreateParser().Parse(slip), out error));
            Assert.Equal("ERROR: " + Language.UnableCreateTransaction, error);
            Assert.Null(PaymentCard.CreateFromParsedData(150m, null, out error));
            Assert.Equal("ERROR: " + Language.UnableCreateTransaction, error);
        }

        /// <summary>
        /// The first non-null value wins. A surcharge sum or percent is returned as positive, and a
        /// discount sum or percent as negative. For example, the third row has only discountSum 7
        /// set ahead of discount 20, which gives a sum of -7 and a percent of 0. With everything
        /// null, both results are 0.
        /// </summary>
        [Theory]
        [InlineData(5, 10, 7, 20, 5, 0)]
        [InlineData(null, 10, 7, 20, 0, 10)]
        [InlineData(null, null, 7, 20, -7, 0)]
        [InlineData(null, null, null, 20, 0, -20)]
        [InlineData(null, null, null, null, 0, 0)]
        public void Discounts_TakeTheFirstOf_SurchargeSum_SurchargePercent_DiscountSum_DiscountPercent(
            int? increaseSum, int? increase, int? discountSum, int? discount, double expectedSum, double expectedPercent)
        {
            var sale = new ChequeSale { IncreaseSum = increaseSum, Increase = increase, DiscountSum = discountSum, Discount = discount };

            PluginDiscountHelpers.GetDiscountSumAndDiscountPercent(sale, out var sum, out var percent);

            Assert.Equal(expectedSum, sum);
            Assert.Equal(expectedPercent, percent);
        }

        [Fact]
        public void KassaServer_MustBeAnHttpAddress()
        {
            PluginContextLog();
            // VerifyUri is private and static, so it is reached through reflection. It adds the
            // missing trailing slash and rejects a scheme other than HTTP or HTTPS. Reflection
            // wraps the resulting PluginSettingsException in a TargetInvocationException.
            var verify = typeof(CheckBoxHttpClient).GetMethod("VerifyUri", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal("https://kassa.example/api/v1/", verify.Invoke(null, new object[] { "https://kassa.example/api/v1" }).ToString());
            var error = Assert.Throws<TargetInvocationException>(() => verify.Invoke(null, new object[] { "ftp://kassa.example/api/v1/" }));
            Assert.IsType<PluginSettingsException>(error.InnerException);
        }

        /// <summary>
        /// This only starts the host, so that the code under test has a host and log to write to.
        /// </summary>
        private static void PluginContextLog() => Harness.StartHost();
    }
}
