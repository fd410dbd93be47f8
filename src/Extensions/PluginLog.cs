/*
 * Builds every plug-in log line as "Method :: Stage", then the message, then the data as JSON, and
 * passes it to ILog at Info, Warn or Error level. CallerMemberName fills in the calling method's
 * name, so callers pass only a message and data, and an explicit method argument replaces it.
 * Start and Finish entries go to Info, while the three (DEBUG) variants differ only in the level
 * they use.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions
{
    /// <summary>
    /// Method-level logging on ILog: each entry names the calling method, a message and, when
    /// given, the data serialized to JSON.
    /// </summary>
    internal static class PluginLog
    {
        /// <summary>
        /// With Ignore, a property that points back to an object already being serialized is
        /// skipped instead of making SerializeObject throw on the reference loop.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSettings =
            new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        /// <summary>
        /// Start and Finish may be called with no arguments at all, which logs just "Method ::
        /// Start" or "Method :: Finish".
        /// </summary>
        internal static void StartMethod(this ILog log, string message = null, object data = null, [CallerMemberName] string method = "")
            => log.Info(Format(method, "Start", message, data));

        internal static void FinishMethod(this ILog log, string message = null, object data = null, [CallerMemberName] string method = "")
            => log.Info(Format(method, "Finish", message, data));

        internal static void DebugInfo(this ILog log, string message, object data = null, [CallerMemberName] string method = "")
            => log.Info(Format(method, "(DEBUG)", message, data));

        internal static void DebugWarn(this ILog log, string message, object data = null, [CallerMemberName] string method = "")
            => log.Warn(Format(method, "(DEBUG)", message, data));

        internal static void DebugError(this ILog log, string message, object data = null, [CallerMemberName] string method = "")
            => log.Error(Format(method, "(DEBUG)", message, data));

        /// <summary>
        /// Empty or null message and null data are left out of the line. Example:
        /// DebugInfo("IsPrint is", false) called from ProcessPrintButtonCallback gives
        /// "ProcessPrintButtonCallback :: (DEBUG) IsPrint is false", because false serializes to
        /// JSON as false.
        /// </summary>
        private static string Format(string method, string stage, string message, object data)
        {
            var text = $"{method} :: {stage}";
            if (!string.IsNullOrEmpty(message))
                text += " " + message;
            if (data != null)
                text += " " + JsonConvert.SerializeObject(data, _jsonSettings);
            return text;
        }
    }
}
