/*
 * Shared utilities for debug logging on ILog, timing delegates, stripping markup, JSON handling,
 * parsing the delivery type, and reading an order's stored fiscal data into an XElement. Timing,
 * the fiscal-data lookup and the JSON helpers use PluginContext for logging and order access. The
 * object Debug overload serializes its data, adds caller details and passes the text on to the
 * string overload, which is the only one that checks DebugMode.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Enums;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal static class PluginHelpers
    {
        /// <summary>
        /// Ignoring reference loops lets Debug serialize object graphs that point back at
        /// themselves instead of throwing.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSerializerSettings = 
                new JsonSerializerSettings() { ReferenceLoopHandling=ReferenceLoopHandling.Ignore};
        /// <summary>
        /// This global switch is mutable and read on each Debug call. While it is false nothing is
        /// logged, but the object overload still serializes its data.
        /// </summary>
        public static bool DebugMode = true;
        /// <summary>
        /// Для расширения ILog методом Debug 
        /// </summary>
        public static void Debug(this ILog log, object data, [CallerMemberName] string memberName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string fileName = "")
        {
            var dataText = JsonConvert.SerializeObject(data, jsonSerializerSettings);
            // Caller details come from the Caller attributes, and only the file name, not its
            // path, is kept.
            Debug(log, $"{memberName} (file:{ Path.GetFileName(fileName)} , line {lineNumber}) ::\n{dataText}");
        }
        /// <summary>
        /// Для расширения ILog методом Debug 
        /// </summary>
        public static void Debug(this ILog log, string text)
        {
            if (DebugMode)
            {
                log.Info("(DEBUG) " + text);
            }
        }
        static string Pattern
        {
            get
            {
                return @"<(.*?)>";
            }
        }
        /// <summary>
        /// Returns the text between the first '&lt;' and the next '&gt;', or the input unchanged
        /// when there is no match. For example, "&lt;Load&gt;x" gives "Load".
        /// </summary>
        public static string GetMethodName(this string funcName)
        {
            var name = funcName;
            var m = Regex.Match(name, Pattern);
            if (m.Success)
            {
                name = m.Groups[1].Value;
            }
            return name;
        }
        /// <summary>
        /// Runs func on the calling thread and logs the elapsed time as m:ss.fff under the name
        /// from GetMethodName. If func throws, nothing is logged and the exception propagates.
        /// </summary>
        public static T WatchTimer<T>(Func<T> func)
        {
            string methodName = GetMethodName(func.GetMethodInfo().Name);
            var timer = new Stopwatch();
            timer.Start();
            T data = func();
            timer.Stop();
            PluginContext.Log.Info($"{methodName} :: Execution time (mins) : {timer.Elapsed:m\\:ss\\.fff}");
            return data;
        }
        public static void WatchTimer(Action func)
        {
            string methodName = GetMethodName(func.GetMethodInfo().Name);
            var timer = new Stopwatch();
            timer.Start();
            func();
            timer.Stop();
            PluginContext.Log.Info($"{methodName} :: Execution time (mins) : {timer.Elapsed:m\\:ss\\.fff}");
        }
        public static string FormatText(string line)
        {
            // Removes tags that start with a letter or '/', then trims trailing whitespace. For
            // example, "<b>Total</b>  " becomes "Total", while "a < b" is kept because a space
            // follows the '<'.
            return Regex.Replace(line, @"<[a-zA-Z/].*?>", String.Empty).TrimEnd();
        }
        private static XElement GetTextLine(string name, string value)
        {
            return new XElement("f0", $"{name}: {value}");
        }
        /// <summary>
        /// Returns false when the order is not found or has no "fiscalData" entry. Otherwise it
        /// returns true with a doc element holding one f0 line of "Key: Value" per row.
        /// </summary>
        public static bool TryGetOrderExternalData(Guid orderId, out XElement? textAfterCheque)
        {
            textAfterCheque = null;
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            if (order != null)
            {
                string fiscalData = order.TryGetOrderExternalDataByKey("fiscalData");
                if (fiscalData != null)
                {
                    textAfterCheque = new XElement("doc");
                    try
                    {
                        // If parsing or adding throws, the exception is swallowed and true is
                        // still returned with whatever rows were added, possibly none.
                        var rows = JsonConvert.DeserializeObject<FiscalDataRow[]>(fiscalData);
                        foreach (FiscalDataRow row in rows)
                        {
                            textAfterCheque.Add(GetTextLine(row.Key, row.Value));
                        }
                    }
                    catch { }
                    return true;
                }
            }
            return false;
        }
        #region UACheckBox

        internal static ChequeDeliveryType GetChequeDeliveryType(string value)
        {
            // Enum.TryParse here is case-sensitive and also accepts numeric strings. Any other
            // value is logged and raises InvalidOperationException.
            if (!Enum.TryParse(value, out ChequeDeliveryType checkOutput))
            {
                PluginContext.Log.DebugError("Enum.TryParse(enumName, out checkOutput), enumName is :" + value);
                throw new InvalidOperationException("Unknown value " + value + " for GetChequeDeliveryType");
            }
            return checkOutput;
        }
        /// <summary>
        /// A parse failure is logged and rethrown rather than returned as null.
        /// </summary>
        internal static TResponse? TryDeserialize<TResponse>(this string jsonString) where TResponse : class
        {
            try
            {
                var cls = JsonConvert.DeserializeObject<TResponse>(jsonString);
                return cls;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"TryDeserialize :: {e.Message}", e);
                throw;
            }
        }
        /// <summary>
        /// Failures are only logged, and string.Empty is returned in their place.
        /// </summary>
        internal static string TrySerialize<TRequest>(this TRequest cls) where TRequest : class
        {
            string result = string.Empty;
            try
            {
                result = JsonConvert.SerializeObject(cls);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"TrySerialize :: {e.Message}", e);
            }
            return result;
        }
        #endregion
    }
}
