/*
 * Declares the default device settings as public static fields, which the factory collects by
 * reflection. It wraps one register's settings list in typed properties that look up each setting
 * by name. It also supplies the payment types, read from a JSON file when CheckBoxConfigPath is
 * set and otherwise from three built-in types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;

using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA
{
    /// <summary>
    /// Represents a setting plugin of checkbox device
    /// </summary>
    public class CheckBoxSettings
    {
        /// <summary>
        /// This is the register's settings list. The properties below look into it on every access,
        /// so they reflect the list's contents at the moment they are read.
        /// </summary>
        private readonly CashRegisterSettings deviceSettings;

        /// <summary>
        /// Device type setting discribes communication interface type (COM-port or Ethernet)
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultDeviceConnectionChoiceSetting = new DeviceCustomEnumSetting
        {
            Name = "DeviceConnectionChoiceSetting",
            Label = Language.ConnectionInterface,
            IsList = false,
            Values = new List<DeviceCustomEnumSettingValue>
                {
                new DeviceCustomEnumSettingValue
                {
                    // RS232 is the default choice, so a new register starts with the COM-port
                    // settings selected.
                    Name = "RS232",
                    IsDefault = true,
                    Label = "RS232"
                },
                new DeviceCustomEnumSettingValue
                {
                    Name = "LAN",
                    IsDefault = false,
                    Label = "LAN"
                }}
        };

        /// <summary>
        /// IP address of the device
        /// </summary>
        public static readonly DeviceStringSetting DefaultIpAddressSetting = new DeviceStringSetting
        {
            Name = "IpAddressSetting",
            Label = Language.IpAddress,
            Value = "127.0.0.1",
            MaxLength = 50
        };

        /// <summary>
        /// IP port of the device
        /// </summary>
        public static readonly DeviceNumberSetting DefaultIpPortSettings = new DeviceNumberSetting
        {
            Name = "IpPortSettings",
            Value = default(decimal),
            Label = Language.IpPort,
            MaxValue = 65535,
            MinValue = 1,
            SettingKind = DeviceNumberSettingKind.IntegerPositive
        };

        /// <summary>
        /// COM port of the device
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultListComPortSetting = new DeviceCustomEnumSetting
        {
            Name = "ListComPortSetting",
            Label = Language.ListComPort,
            IsList = true,
            Values = PluginDefaultHelpers.GetComPorts()
        };

        /// <summary>
        /// Baud rate of the COM port
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultListBaudRateSetting = new DeviceCustomEnumSetting
        {
            Name = "ListBaudRateSetting",
            Label = Language.ListBaudRate,
            IsList = true,
            Values = PluginDefaultHelpers.GetBaudrates()
        };

        /// <summary>
        /// BankCardType
        /// </summary>
        public static readonly DeviceStringSetting DefaultBankCardWithDetails = new DeviceStringSetting
        {
            Name = "BankCardWitDetails",
            Label = Language.PaymentTypeWithDetails ?? "<BankCardType>",
            Value = String.Empty,
            MaxLength = 500
        };

        /// <summary>
        /// Send A Check (Do not Print A Check)
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultSendingACheckSetting = new DeviceBooleanSetting()
        {
            Name = "SendingACheckSetting",
            Value = true,
            Label = Language.SendingACheck
        };

        #region .ctor
        /// <summary>
        /// Keeps the passed register settings for the typed lookups.
        /// </summary>
        public CheckBoxSettings(CashRegisterSettings settings)
        {
            deviceSettings = settings;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Represents a method for retrieving necessary property from the setting list by setting name
        /// </summary>
        /// <typeparam name="T">Setting type</typeparam>
        /// <param name="name">Setting name</param>
        /// <returns>The instance of specifiyng setting if the instance with the name <paramref name="name"/> passed exists; otherwise, null </returns>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            // If no setting has the name, FirstOrDefault gives null and the cast passes it
            // through. A setting of the wrong type throws InvalidCastException, and with duplicate
            // names the first one wins. Each property name must equal the Name of its default
            // field, e.g. nameof(IpAddressSetting) gives "IpAddressSetting". BankCardWithDetails
            // therefore passes the stored name "BankCardWitDetails" as a literal.
            return (T) (deviceSettings.Settings.FirstOrDefault(setting => setting.Name == name));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Communication interface type (COM-port or Ethernet)
        /// </summary>
        public DeviceCustomEnumSetting DeviceConnectionChoiceSetting => GetSetting<DeviceCustomEnumSetting>(nameof(DeviceConnectionChoiceSetting));

        /// <summary>
        /// IP address of the device
        /// </summary>
        public DeviceStringSetting IpAddressSetting => GetSetting<DeviceStringSetting>(nameof(IpAddressSetting));

        /// <summary>
        /// IP port of the device
        /// </summary>
        public DeviceNumberSetting IpPortSettings => GetSetting<DeviceNumberSetting>(nameof(IpPortSettings));

        /// <summary>
        /// COM port of the device
        /// </summary>
        public DeviceCustomEnumSetting ListComPortSetting => GetSetting<DeviceCustomEnumSetting>(nameof(ListComPortSetting));

        /// <summary>
        /// Baud rate of the COM port
        /// </summary>
        public DeviceCustomEnumSetting ListBaudRateSetting => GetSetting<DeviceCustomEnumSetting>(nameof(ListBaudRateSetting));

        /// <summary>
        /// BankCardType
        /// </summary>
        public DeviceStringSetting BankCardWithDetails => GetSetting<DeviceStringSetting>("BankCardWitDetails");

        /// <summary>
        /// Send A Check
        /// </summary>
        public DeviceBooleanSetting SendingACheckSetting => GetSetting<DeviceBooleanSetting>(nameof(SendingACheckSetting));
        #endregion

        #region PaymentTypes

        /// <summary>
        /// A null or empty CheckBoxConfigPath selects the built-in types. Only the file path can
        /// throw.
        /// </summary>
        public static List<FiscalRegisterPaymentType> GetFiscalRegisterPaymentTypes()
        {
            if (!string.IsNullOrEmpty(Properties.Settings.Default.CheckBoxConfigPath))
            {
                return GetExternalPaymentTypes();
            }
            else
            {
                return GetInternalPaymentTypes();
            }
        }

        private static List<FiscalRegisterPaymentType> GetInternalPaymentTypes()
        {
            PluginContext.Log.InfoFormat("Initializing default payment types");
            // The built-in ids are fixed: "1" cash, "2" bank cards, "3" cashless.
            return new List<FiscalRegisterPaymentType>(capacity: 3)
            {
                new FiscalRegisterPaymentType { Id = "1",Name = Language.PaymentType_Cash },
                new FiscalRegisterPaymentType { Id = "2",Name = Language.PaymentType_BankCards },
                new FiscalRegisterPaymentType { Id = "3",Name = Language.PaymentType_Cashless }
            };
        }

        private static List<FiscalRegisterPaymentType> GetExternalPaymentTypes()
        {
            // If the file has no payments mapping, this list is returned empty without an error.
            var result = new List<FiscalRegisterPaymentType>();

            string filePath = Properties.Settings.Default.CheckBoxConfigPath;
            try
            {
                PluginContext.Log.InfoFormat("Trying to read payment type settings from {0}", filePath);
                // The whole file is read and parsed here. A missing file or invalid JSON ends in
                // the catch below.
                var jsonObject = JObject.Parse(File.ReadAllText(filePath));
                // A file without a driver key also fails here and ends in the catch.
                var json = jsonObject["driver"].Children();
                foreach (var token in json)
                {
                    // Only the direct child of driver named payments_mapping is used; other
                    // children are ignored.
                    if (token.Path == "driver.payments_mapping")
                    {
                        // Ids come from the position of each value, starting at 0, e.g. the third
                        // value gets "2". This differs from the built-in ids, which start at 1.
                        int i = 0;
                        foreach (var data in token.Values())
                        {
                            result.Add(new FiscalRegisterPaymentType
                            {
                                Id = i.ToString(),
                                Name = data.ToString()
                            });
                            PluginContext.Log.InfoFormat("Payment type {0} with Id {1} added", data.ToString(), i.ToString());
                            i += 1;
                        }
                    }
                }
                PluginContext.Log.InfoFormat("Finished reading payment type settings from {0}", filePath);
            }
            catch (Exception exception)
            {
                // Only the message is kept. The plugin constructor catches this exception type,
                // logs it and shuts down.
                throw new PaymentSystemRegistrationException(exception.Message);
            }

            return result;

        }
        #endregion
    }
}
