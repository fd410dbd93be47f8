using System;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA
{
    /// <summary>
    /// This exception is used in case device manipulation can't be proceed until troubles with device reconnection as device communicates via com-port (com-port has been taken by another app etc.) 
    /// </summary>
    [Serializable]
    class OpenDeviceException : Exception
    {
        /// <summary>
        /// Raised here also when no tax rates can be obtained from the service or the cache.
        /// </summary>
        public OpenDeviceException(string message) : base(message) { }
    }

    /// <summary>
    /// This exception is used in case device manipulation can't be proceed until troubles with disconnection of device (as exactly disconnection only the device can manipulate (cut off a fresh bill) despite plugin tries to solve the situation by itself) 
    /// </summary>
    [Serializable]
    class CloseDeviceException : Exception
    {
        public CloseDeviceException(string message) : base(message) { }
    }

    /// <summary>
    /// This exception is used in case device manipulation can't be proceed until  some troubles with the device/vendor-driver/plugin (the plugin doesn't know the exact reason of the error) 
    /// </summary>
    [Serializable]
    class FiscalOperationException : Exception
    {
        public FiscalOperationException(string message) : base(message) { }
    }
}
