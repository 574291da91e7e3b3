using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.MivoZo.Extensions
{
    /// <summary>
    /// Provides extensions for ILog.
    /// </summary>
    internal static class PluginLog
    {
        #region Constants
        private const string StartFunction = "Start";
        private const string FinishFunction = "Finish";
        #endregion

        #region Private Read-Only Fields
        /// <summary>
        /// Ignore drops back-references instead of throwing on cyclic object graphs; enums are
        /// written by name, not number.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter>(1) { new Newtonsoft.Json.Converters.StringEnumConverter() }
        };
        #endregion

        #region Private Methods
        /// <summary>
        /// Convert an object to a JSON string.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string Serialize(this object data)
        {
            // A null object adds nothing, so the line ends right after the text and its colon.
            if (data == null)
                return string.Empty;

            // The leading newline puts the indented JSON on its own lines below the header.
            return $"\n{JsonConvert.SerializeObject(data, _jsonSerializerSettings)}";
        }
        #endregion

        #region Public Methods        
        /// <summary>
        /// DebugInfo
        /// </summary>
        /// <param name="log">ILog</param>
        /// <param name="text">string</param>
        /// <param name="data">object</param>
        /// <param name="functionName">functionName</param>
        /// <param name="lineNumber">lineNumber</param>
        /// <param name="filename">filename</param>
        public static void DebugInfo(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            // The caller attributes are filled in by the compiler at each call site, so callers
            // should not pass them.
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}:{data.Serialize()}", log.Info);
        }

        /// <summary>
        /// DebugWarn
        /// </summary>
        /// <param name="log">ILog</param>
        /// <param name="text">string</param>
        /// <param name="data">object</param>
        /// <param name="functionName">functionName</param>
        /// <param name="lineNumber">lineNumber</param>
        /// <param name="filename">filename</param>
        public static void DebugWarn(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}:{data.Serialize()}", log.Warn);
        }

        /// <summary>
        /// DebugError
        /// </summary>
        /// <param name="log">ILog</param>
        /// <param name="text">string</param>
        /// <param name="ex">Exception</param>
        /// <param name="functionName">functionName</param>
        /// <param name="lineNumber">lineNumber</param>
        /// <param name="filename">filename</param>
        public static void DebugError(this ILog log, string text, Exception ex, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}: ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}{Environment.NewLine} StackTrace: {ex?.StackTrace}", log.Error);
        }

        /// <summary>
        /// DebugError
        /// </summary>
        /// <param name="log">ILog</param>
        /// <param name="errorText">string</param>
        /// <param name="data">object</param>
        /// <param name="functionName">functionName</param>
        /// <param name="lineNumber">lineNumber</param>
        /// <param name="filename">filename</param>
        public static void DebugError(this ILog log, string errorText = "", object data = null, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            // Used when the second argument is not an Exception; the error text then appears twice
            // in the line.
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{errorText}: ERROR: {errorText}:{data.Serialize()}", log.Error);
        }

        /// <summary>
        /// Log to the current Message.
        /// </summary>
        /// <param name="log">ILog</param>
        /// <param name="text">string</param>
        /// <param name="data">object</param>
        /// <param name="functionName"></param>
        /// <param name="lineNumber"></param>
        /// <param name="filename"></param>
        public static void StartMethod(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            // The Start and Finish markers let the entry and exit of one method be paired in the
            // log.
            LogMessage(BaseMessage(functionName, lineNumber, filename), Message(StartFunction, text, data), log.Info);
        }

        /// <summary>
        /// Log to the current Message.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="text"></param>
        /// <param name="data"></param>
        /// <param name="functionName"></param>
        /// <param name="lineNumber"></param>
        /// <param name="filename"></param>
        public static void FinishMethod(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), Message(FinishFunction, text, data), log.Info);
        }

        /// <summary>
        /// LogMessage
        /// </summary>
        /// <param name="baseMessage"></param>
        /// <param name="content"></param>
        /// <param name="logMethod"></param>
        private static void LogMessage(string baseMessage, string content, Action<string> logMethod)
        {
            logMethod?.Invoke($"{baseMessage} :: {content}");
        }

        /// <summary>
        /// Add a base message to the current Message.
        /// </summary>
        /// <param name="functionName">functionName</param>
        /// <param name="lineNumber">lineNumber</param>
        /// <param name="filename">filename</param>
        /// <returns></returns>
        private static string BaseMessage(string functionName, long lineNumber, string filename)
        {
            // Only the file name is kept, so the build machine's directory path does not appear in
            // the log.
            return $"(File: {Path.GetFileName(filename)}, line {lineNumber}), Function:: {functionName}";
        }

        /// <summary>
        /// Add text and object to the current Message.
        /// </summary>
        /// <param name="function">string</param>
        /// <param name="text">string</param>
        /// <param name="data">object</param>
        /// <returns></returns>
        private static string Message(string function, string text, object data)
        {
            var objData = string.Empty;
            if (data != null)
            {
                // The full type name precedes the JSON, so the kind of object logged is visible
                // even when it serializes to "{}".
                objData = $"{data.GetType()} is:{data.Serialize()}";
            }

            return $"{function}:: {text}: {objData}";
        }
        #endregion
    }
}
