using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.CheckBoxCashRegisterUA;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Properties;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Hosting;
using CheckBoxApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CheckBoxCashRegisterUA.Tests
{
    /// <summary>Starts the host stand-in, the API stand-in and the plug-in's parts as CheckBoxPlugin joins them.</summary>
    internal static class Harness
    {
        static Harness()
        {
            // The plug-in's settings as the host's config would give them (Mono's settings provider reads
            // the config of the test runner's program). No trailing slash: the plug-in adds it.
            Settings.Default["KassaServer"] = "http://127.0.0.1:18089/api/v1";
            Settings.Default["APIKey"] = "test-key";
        }

        internal static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "checkbox-tests-" + Guid.NewGuid().ToString("N"));

        internal static readonly string DatabaseFile = Path.Combine(DataFolder, "Brarovo.Front.Api.CheckBoxCashRegisterUA", "Brarovo.Front.Api.CheckBoxCashRegisterUA.sdf");

        private static readonly string TaxesFile = Path.Combine(DataFolder, "taxes.json");

        internal static FrontHost StartHost() => FrontHost.Start(DataFolder);

        /// <summary>The CheckBox API stand-in at the address of the tests' config, with two taxes.</summary>
        internal static TaxServer StartApi()
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(TaxesFile, "[{\"id\":\"a1\",\"code\":1,\"label\":\"ПДВ\",\"symbol\":\"А\",\"rate\":20.0,\"extra_rate\":null,\"included\":true,\"created_at\":\"2024-01-10T09:00:00Z\",\"no_vat\":false}," +
                "{\"id\":\"a2\",\"code\":2,\"label\":\"Акциз\",\"symbol\":\"Б\",\"rate\":20.0,\"extra_rate\":5.0,\"included\":true,\"created_at\":\"2024-01-10T09:00:00Z\",\"no_vat\":true}]");
            return new TaxServer(18089, TaxesFile, "test-key");
        }

        // FiscalRegisterTax is touched only from here, after a host started: Mono runs a class's static
        // initializers when it compiles a method that names it, and the class keeps the log it found then.

        /// <summary>Forgets the taxes the process loaded, and with the database the ones saved there.</summary>
        internal static void ForgetTaxes(bool database = true)
        {
            FiscalRegisterTax.InternalTaxesData.Clear();
            if (database)
                File.Delete(DatabaseFile);
        }

        internal static List<FiscalRegisterTaxItem> LoadTaxes() => FiscalRegisterTax.GetFiscalRegisterTaxItems().ToList();

        internal sealed class Parts
        {
            internal ChequeOperationService Service;
            internal FiscalChequeButtonHelper FiscalButton;
            internal PaperReceiptPrintButton PaperButton;
            internal CheckBoxFactory Factory;
        }

        /// <summary>The factory and the helpers it shares, wired as CheckBoxPlugin wires them.</summary>
        internal static Parts CreateParts()
        {
            var parts = new Parts { Service = new ChequeOperationService(), PaperButton = new PaperReceiptPrintButton() };
            parts.FiscalButton = new FiscalChequeButtonHelper(parts.Service);
            parts.PaperButton.ButtonRegister();
            using (StartApi())
                parts.Factory = new CheckBoxFactory(parts.Service, parts.FiscalButton, parts.PaperButton);
            return parts;
        }

        /// <summary>The factory's register, created and started as the host does.</summary>
        internal static CheckBoxCashRegister StartRegister(Parts parts, string bankCardsWithDetails = "", bool sendCheque = true)
        {
            var register = (CheckBoxCashRegister)parts.Factory.Create(Guid.NewGuid(),
                CopySettings((CashRegisterSettings)parts.Factory.DefaultDeviceSettings, bankCardsWithDetails, sendCheque));
            register.Start();
            return register;
        }

        /// <summary>A copy of the settings with fresh setting objects.</summary>
        internal static CashRegisterSettings CopySettings(CashRegisterSettings defaults, string bankCardsWithDetails = "", bool sendCheque = true)
        {
            return new CashRegisterSettings
            {
                FactoryCode = defaults.FactoryCode,
                FiscalRegisterTaxItems = defaults.FiscalRegisterTaxItems,
                FiscalRegisterPaymentTypes = defaults.FiscalRegisterPaymentTypes,
                Settings = defaults.Settings.Select(s => s switch
                {
                    DeviceStringSetting str => new DeviceStringSetting { Name = str.Name, Label = str.Label, Value = str.Name == "BankCardWitDetails" ? bankCardsWithDetails : str.Value, MaxLength = str.MaxLength },
                    DeviceBooleanSetting b => new DeviceBooleanSetting { Name = b.Name, Label = b.Label, Value = sendCheque },
                    DeviceNumberSetting n => new DeviceNumberSetting { Name = n.Name, Label = n.Label, Value = n.Value, MinValue = n.MinValue, MaxValue = n.MaxValue },
                    DeviceCustomEnumSetting e => (DeviceSetting)new DeviceCustomEnumSetting
                    {
                        Name = e.Name, Label = e.Label, IsList = e.IsList,
                        Values = e.Values.Select(v => new DeviceCustomEnumSettingValue { Name = v.Name, Label = v.Label, IsDefault = v.IsDefault }).ToList()
                    },
                    _ => s
                }).ToList()
            };
        }
    }
}
