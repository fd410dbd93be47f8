/*
 * Registers the CheckBox cash register type with the host and builds its registers. The
 * constructor builds the default settings once. These gather the tax items from FiscalRegisterTax,
 * every public static setting declared in CheckBoxSettings, a font width setting and the payment
 * types, so it can throw whatever those sources throw. Create then builds a CheckBoxCashRegister
 * around the same shared services and keeps it in a static property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA
{
    /// <summary>
    /// Device factory
    /// </summary>
    internal sealed class CheckBoxFactory : ICashRegisterFactory
    {
        internal const string CashRegisterName = "CheckBox CashRegister (UA)";
        
        private readonly ChequeOperationService _chequeOperationService;
        private readonly PaperReceiptPrintButton _paperReceiptPrintButton;
        private readonly FiscalChequeButtonHelper _fiscalChequeButtonHelper;

        /// <summary>
        /// Holds only the most recently created register: null until the first Create, and each
        /// later Create replaces it.
        /// </summary>
        internal static CheckBoxCashRegister CheckCashRegister { get; private set; }


        public CheckBoxFactory(ChequeOperationService chequeOperationService, FiscalChequeButtonHelper fiscalChequeButtonHelper, PaperReceiptPrintButton paperReceiptPrintButton)
        {
            _chequeOperationService = chequeOperationService;
            _paperReceiptPrintButton = paperReceiptPrintButton;
            _fiscalChequeButtonHelper = fiscalChequeButtonHelper;
            DefaultDeviceSettings = InitDefaultDeviceSettings();
        }

        public DeviceSettings DefaultDeviceSettings { get; }

        public string FactoryCode => CashRegisterName;

        public string Description => CashRegisterName;

        private CashRegisterSettings InitDefaultDeviceSettings()
        {
            // The width setting starts at 42 characters per line, and the host accepts values from
            // 10 to 100.
            const int font0MaxWidth = 100;
            const int font0Width = 42;
            const int font0MinWidth = 10;
          
            // Settings are collected by reflection, so every public static field of
            // CheckBoxSettings must hold a DeviceSetting, or the cast throws InvalidCastException.
            // Adding a public static field of any other type there breaks this factory.
            var settings = new CashRegisterSettings
            {
                FactoryCode = FactoryCode,
                Description = Description,
                FiscalRegisterTaxItems = FiscalRegisterTax.GetFiscalRegisterTaxItems().ToList(),
                Settings = new List<DeviceSetting>(typeof(CheckBoxSettings).GetFields(BindingFlags.Static | BindingFlags.Public).Select(info => (DeviceSetting)info.GetValue(null))),
                Font0Width = new DeviceNumberSetting
                {
                    Name = "Font0Width",
                    Value = font0Width,
                    Label = "Символов в строке",
                    MaxValue = font0MaxWidth,
                    MinValue = font0MinWidth,
                    SettingKind = DeviceNumberSettingKind.IntegerPositive
                },
                OfdProtocolVersion = new DeviceCustomEnumSetting
                {
                    Name = "OfdProtocolVersion",
                    Label = "Версия ФФД",
                    Values = new List<DeviceCustomEnumSettingValue>
                    {
                        new DeviceCustomEnumSettingValue
                        {
                            // The protocol version setting offers this one value, and it is marked
                            // as the default.
                            Name = String.Empty,
                            IsDefault = true,
                            Label = "Без ФФД"
                        }
                    }
                },
                FiscalRegisterPaymentTypes = CheckBoxSettings.GetFiscalRegisterPaymentTypes()
            };
            return settings;
        }

        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            // A null settings object is rejected before the static register is touched, so
            // CheckCashRegister keeps its previous value.
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            CheckCashRegister = new CheckBoxCashRegister(deviceId, settings, _chequeOperationService, _fiscalChequeButtonHelper, _paperReceiptPrintButton);

            return CheckCashRegister;
        }
    }
}
