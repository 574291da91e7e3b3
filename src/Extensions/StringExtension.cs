using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.MivoZo.Extensions
{
    /// <summary>
    /// Provides extensions for string 
    /// </summary>
    internal static class StringExtension
    {       
        /// <summary>
        /// Deserializes a JSON-formatted string into a .NET object.
        /// </summary>
        /// <typeparam name="TResponse"></typeparam>
        /// <param name="jsonString"></param>
        /// <param name="logJson"></param>
        /// <returns></returns>
        internal static TResponse TryDeserialize<TResponse>(this string jsonString, bool logJson = true) where TResponse : class
        {
            try
            {
                // Logs the raw input before parsing, so the text is in the log even when parsing
                // fails.
                if (logJson)
                    PluginContext.Log.DebugInfo(jsonString);

                return JsonConvert.DeserializeObject<TResponse>(jsonString);
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError($"TryDeserialize :: {ex.Message}", ex);
                // The error is logged and then rethrown with the original stack trace, so callers
                // still receive it.
                throw;
            }
        }
        
        /// <summary>
        /// Serializes the specified generick object and returns a string containing the JSON representation.
        /// </summary>
        /// <typeparam name="T">T</typeparam>
        /// <param name="contract">specified generick object</param>
        /// <param name="logJson">logJson</param>
        /// <returns>a string containing the JSON representation of the specified object</returns>
        internal static string SerializeToJson<T>(this T contract, bool logJson = true)
        {
            try
            {
                // Indented output is both what is logged and what is returned.
                var json = JsonConvert.SerializeObject(contract, Formatting.Indented);

                if (logJson)
                    PluginContext.Log.DebugInfo(json);

                return json;
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("Couldn't to serialize data.", ex);
                // Logged and rethrown unchanged; no fallback value is returned.
                throw;
            }
        }
    }
}
