/*
 * Builds the choices for two device enum settings: serial port names and baud rates. Each call
 * returns new lists whose entries use the same text for Label and Name, with one entry marked as
 * the default.
 */
using Brarovo.Front.Api.Data.Device.Settings;
using System.Collections.Generic;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal class PluginDefaultHelpers
    {
        /// <summary>
        /// Gives COM0 through COM50 and is also the list's initial capacity.
        /// </summary>
        private const int COMCount = 51;
        public static List<DeviceCustomEnumSettingValue> GetComPorts()
        {
            var ports = new List<DeviceCustomEnumSettingValue>(COMCount);
            for (var i = 0; i < COMCount; i++)
            {
                ports.Add(new DeviceCustomEnumSettingValue()
                {
                    IsDefault = false,
                    Label = $"COM{i}",
                    Name = $"COM{i}"
                });
            }
            // Every entry is created as non-default, so only COM0 ends up as the default.
            ports[0].IsDefault = true;
            return ports;
        }
        internal static List<DeviceCustomEnumSettingValue> GetBaudrates()
        {
            var baudrates = new List<DeviceCustomEnumSettingValue>();
            // Of these 13 rates, only 115200 is marked as the default.
            foreach(var baudrate in new List<string>() { "300", "600", "1200", "2400", "9600", "14400", "19200", "38400", "57600", "115200", "230400", "460800", "921600"})
            {
                baudrates.Add(new DeviceCustomEnumSettingValue()
                {
                    IsDefault = baudrate.Equals("115200"),
                    Label = baudrate,
                    Name = baudrate
                });
            }
            return baudrates;
        }
    }
}
