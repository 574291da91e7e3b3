/*
 * Talks to the EFR service over HTTP, building every URL from the base address in settings that
 * arrive through the factory's SettingsChanged stream once StartAsync has subscribed to it. Typed
 * calls serialize a DTO to JSON, send it, and deserialize the response body. When the HTTP status
 * is an error but the server returns a body, that body is still handed back to the caller, so the
 * caller can read the result in it. CheckError turns a non-OK result into a DeviceException.
 */
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Brarovo.Front.Api.MivoZo.CashRegister.RegisterFactory;
using Brarovo.Front.Api.MivoZo.EfstaProtocol.DTO;
using Brarovo.Front.Api.MivoZo.Extensions;
using Brarovo.Front.Api.MivoZo.Resources;
using Brarovo.Front.Api.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.MivoZo.Services.EFRServices
{
    internal class EfstaAPIService : IEfstaAPIService, IHostedService
    {
        /// <summary>
        /// Stays null until the factory emits, so any request made before then fails when building
        /// the base URI.
        /// </summary>
        private FRSettings _settings;
        private readonly IEfstaFactory _efstaFactory;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        private const string TakeTheLastTransactionFromTheLists = "RN=def&limit=1rows5000ms&_=Tra";

        public EfstaAPIService(IEfstaFactory efstaFactory)
        {
            _efstaFactory = efstaFactory;
        }
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Each emission replaces the settings, so later requests go to the new base URL.
            _subscriptions.Add(_efstaFactory.SettingsChanged
                .Subscribe(settings =>
                {
                    _settings = settings;
                }));

            return Task.CompletedTask;
        }
        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Dispose();

            return Task.CompletedTask;
        }
        /// <summary>
        /// The transaction is wrapped in an object under the "transaction" property before it is
        /// posted to the register endpoint.
        /// </summary>
        public RootTransactionCompletion Register(Transaction tra) => Register<RootTransactionCompletion>(new { transaction = tra });

        public string Render()
            => GetResponse(CreateRequest(GetFullUrl("/render/text"), string.Empty, "GET"));

        public string LastTransactions()
            => GetResponse(CreateRequest(GetFullUrl("/find", $"?{TakeTheLastTransactionFromTheLists}"), string.Empty, "GET"));

        /// <summary>
        /// Dates are sent as yyyy-MM-dd, and rn is appended only when it is non-empty. The raw
        /// response bytes are read here instead of going through GetResponse, so an HTTP error
        /// status surfaces as a WebException to the caller.
        /// </summary>
        public byte[] GetSAFTReport(DateTime dateFrom, DateTime dateTill, string rn = null)
        {
            using (var response = CreateRequest(
                GetFullUrl(
                   "/control/export",
                   $"?from={dateFrom:yyyy-MM-dd}" +
                   $"&till={dateTill:yyyy-MM-dd}" +
                   $"{(!string.IsNullOrEmpty(rn) ? $"&rn={rn}" : string.Empty)}"),
                    string.Empty, "GET").GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var memoryStream = new MemoryStream())
            {
                responseStream.CopyTo(memoryStream);

                return memoryStream.ToArray();
            }
        }

        public RootAuditCompletion SendAudit(Audit audit) => Register<RootAuditCompletion>(new { audit });

        /// <summary>
        /// Posted to register/void instead of register, with the completion wrapped in a
        /// VoidingTransaction.
        /// </summary>
        public RootTransactionCompletion RegisterVoid(TransactionCompletion tra)
            => Call<RootTransactionCompletion>(new VoidingTransaction(tra), GetFullUrl("register/void"), "POST", nameof(RegisterVoid));

        /// <summary>
        /// Plain GET of /cfg with no RN query, deserialized directly with Json.NET instead of
        /// TryDeserialize.
        /// </summary>
        public Configuration GetCurrentConfiguration()
            => JsonConvert.DeserializeObject<Configuration>(
                GetResponse(CreateRequest(GetFullUrl("/cfg"), string.Empty, "GET"))
            );

        /// <summary>
        /// The target URL depends on a preliminary GET, described below, and that probe runs with
        /// reduced logging.
        /// </summary>
        public ConfigurationCompletion Reconfigure(Configuration cfg) => Call<ConfigurationCompletion>(new { cfg }, DetermineEfrCfgUrl(cfg, false));

        /// <summary>
        /// Uses a 2000 ms timeout. Other calls that do not pass a timeout keep the request's
        /// default.
        /// </summary>
        public EfrState GetEfrState(bool logFullInfo = true)
            => Call<EfrState>(null, GetFullUrl("state"), "GET", nameof(GetEfrState), 2000, logFullInfo);

        public PrinterState GetPrinterState() => Call<PrinterState>(null, GetFullUrl("peri/print/state"), "GET", nameof(GetPrinterState));

        public void Reprint(string fn = null)
        {
            PluginContext.Log.DebugInfo($"{nameof(EfstaAPIService)}.{nameof(Reprint)} fn={fn}");
            var url = fn != null ? GetFullUrl("peri/print/reprint", $"?FN={fn}") : GetFullUrl("peri/print/reprint");
            GetResponse(CreateRequest(url, string.Empty, "POST"));
        }
        public void PrintDocumentList(int zi)
        {
            PluginContext.Log.DebugInfo($"{nameof(EfstaAPIService)}.{nameof(PrintDocumentList)} zi={zi}");
            GetResponse(CreateRequest(GetFullUrl("peri/print/list", $"?ZI={zi}"), string.Empty, "POST"));
        }
        public void SetUsbMode(bool enable)
        {
            PluginContext.Log.DebugInfo($"{nameof(EfstaAPIService)}.{nameof(SetUsbMode)} enable={enable}");
            GetResponse(CreateRequest(GetFullUrl("peri/print/usb-mode", $"?enable={(enable ? 1 : 0)}"), string.Empty, "POST"));
        }
        public void PingNav()
        {
            PluginContext.Log.DebugInfo($"{nameof(EfstaAPIService)}.{nameof(PingNav)}");
            GetResponse(CreateRequest(GetFullUrl("peri/print/ping"), string.Empty, "POST"));
        }

        public void OpenDrawer()
        {
            PluginContext.Log.StartMethod();
            GetResponse(CreateRequest(GetFullUrl("peri/drawer"), string.Empty, "POST"));
            PluginContext.Log.FinishMethod();
        }

        /// <summary>
        /// The text is sent as the raw request body under a JSON content type, not serialized.
        /// </summary>
        public void LineDisplay(string text)
        {
            PluginContext.Log.StartMethod();
            GetResponse(CreateRequest(GetFullUrl("peri/display"), text, "POST"));
            PluginContext.Log.FinishMethod();
        }

        /// <summary>
        /// A non-OK result is logged with full details and thrown. An OK result that still carries
        /// an error code or any message is only logged as a warning.
        /// </summary>
        public void CheckError(Result result)
        {
            if(result.ResultCode != ResultCode.OK)
            {
                PluginContext.Log.DebugError(
                    $"Error occured.{FormatResultDetails(result)}");
                throw new DeviceException(ExtractErrorMessage(result));
            }else if (result.ErrorCodeStr != null || result.UserMessage != null || result.DebugMessage != null)
            {
                PluginContext.Log.DebugWarn(
                    $"Warning occured.{FormatResultDetails(result)}");
            }
        }

        #region Helper methods
        private UriBuilder BaseUri()
            => new UriBuilder(_settings.BaseUrl.Value);

        private Uri GetFullUrl(string pathValue)
        {
            var baseUri = BaseUri();
            return new UriBuilder(
                baseUri.Scheme, baseUri.Host, baseUri.Port,
                pathValue).Uri;
        }
        /// <summary>
        /// extraValue becomes the query part, so callers pass it with a leading "?".
        /// </summary>
        private Uri GetFullUrl(string pathValue, string extraValue)
        {
            var baseUri = BaseUri();
            return new UriBuilder(
                baseUri.Scheme, baseUri.Host, baseUri.Port,
                pathValue, extraValue).Uri;
        }
        /// <summary>
        /// Asks the default configuration whether RN_TT is set. If it is, the RN becomes location,
        /// underscore, terminal: location "L1" and terminal "T2" give "?RN=L1_T2", and an empty
        /// location gives "?RN=T2". Otherwise the default "?RN=def" is used.
        /// </summary>
        private Uri DetermineEfrCfgUrl(Configuration cfg, bool logFullInfo = true)
        {
            var cfgComp = Call<ConfigurationCompletion>(null, GetFullUrl("cfg", "?RN=def"), "GET", timeout: 2000, logFullInfo: logFullInfo);

            if (cfgComp.RN_TT)
            {
                return GetFullUrl("cfg",
                    $"?RN={(string.IsNullOrEmpty(cfg.Store.TransactionLocation) ? string.Empty : (cfg.Store.TransactionLocation + "_"))}" +
                    $"{cfg.Terminal.TransactionTerminal}");
            }

            return GetFullUrl("cfg", "?RN=def");
        }
        private TResponse Register<TResponse>(object requestDto) where TResponse : class
            => Call<TResponse>(requestDto, GetFullUrl("register"));

        /// <summary>
        /// Returns whatever TryDeserialize produces from the body, including bodies of HTTP error
        /// responses. callerName is filled in automatically, so the log line names the public
        /// method.
        /// </summary>
        private static TResponse Call<TResponse>(
            object requestDto,
            Uri url,
            string httpMethod = "POST",
            [System.Runtime.CompilerServices.CallerMemberName] string callerName = null,
            int? timeout = null,
            bool logFullInfo = true
        )
          where TResponse : class
        {
            PluginContext.Log.DebugInfo($"{nameof(EfstaAPIService)}.{callerName} {httpMethod} {url}");

            var data = requestDto.SerializeToJson(logFullInfo);

            var resp = GetResponse(CreateRequest(url, data, httpMethod, timeout, logFullInfo), logFullInfo);

            return resp.TryDeserialize<TResponse>(logFullInfo);
        }

        private static HttpWebRequest CreateRequest(
            Uri url, string data, string httpMethod,
            int? timeoutInMilliseconds = null,
            bool logFullInfo = true
            )
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = httpMethod;
                if (timeoutInMilliseconds.HasValue)
                {
                    request.Timeout = timeoutInMilliseconds.Value;
                }
                // Only POST writes a body. For GET the data argument is ignored. Opening the
                // request stream here means the request is under way before GetResponse is called.
                if (httpMethod == "POST")
                {
                    request.ContentType = "application/json; encoding='utf-8'";

                    byte[] byteArray = Encoding.UTF8.GetBytes(data);
                    request.ContentLength = byteArray.Length;

                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(byteArray, 0, byteArray.Length);
                    }
                }

                return request;
            }
            catch (Exception e)
            {
                LogError($"{nameof(EfstaAPIService)}.{nameof(CreateRequest)}.", e, logFullInfo);
                throw;
            }
        }

        private static string GetResponse(HttpWebRequest request, bool logFullInfo = true)
        {
            try
            {
                // The response is disposed after its body has been read to a string.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return ReadResponseBody(response);
                }
            }
            catch (WebException we)
            {
                return HandleWebException(logFullInfo, we);
            }
            catch (Exception e)
            {
                LogError($"{nameof(EfstaAPIService)}.{nameof(GetResponse)}.", e, logFullInfo);
                throw;
            }
        }

        private static string HandleWebException(bool logFullInfo, WebException we)
        {
            // An HTTP error with a response is logged and its body is returned as a normal result.
            // A transport failure with no response is logged and rethrown.
            if (we.Response is HttpWebResponse response)
            {
                LogError(
                        $"{nameof(EfstaAPIService)}.{nameof(GetResponse)}. " +
                        $"{nameof(WebExceptionStatus)}: {we.Status}, " +
                        $"{nameof(HttpStatusCode)}: ({(int)response.StatusCode}) {response.StatusCode}.",
                        we, logFullInfo);
                try
                {
                    return ReadResponseBody(response);
                }
                catch (Exception e)
                {
                    LogError($"{nameof(EfstaAPIService)}.{nameof(GetResponse)}.", e, logFullInfo);
                    throw;
                }
            }
            else
            {
                LogError(
                        $"{nameof(EfstaAPIService)}.{nameof(GetResponse)}. " +
                        $"{nameof(WebExceptionStatus)}: {we.Status}.",
                        we, logFullInfo);
                throw we;
            }
        }

        private static string ReadResponseBody(HttpWebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private static string ExtractErrorMessage(Result result)
        {
            // The first non-null of these wins: the user message; otherwise the first debug line
            // that contains the error code, taking the text after its last '#'; otherwise a
            // generic resource text. For example, code "E12" and the line "x#E12#Paper out" give
            // "Paper out". A line with no '#' is returned whole.
            return result.UserMessage ?? result.DebugMessage?
                .Where(x => result.ErrorCodeStr != null && x.Contains(result.ErrorCodeStr))
                .FirstOrDefault()?
                .Split('#')
                .LastOrDefault() ?? EfstaResources.EfrDataExchangeError;
        }

        private static string FormatResultDetails(Result result)
        {
            // A null DebugMessage list prints as an empty block, and each debug line sits indented
            // on its own line.
            return $"{Environment.NewLine}" +
                $"  ResultCode: {result.ResultCode}{Environment.NewLine}" +
                $"  ErrorCode: {result.ErrorCodeStr}{Environment.NewLine}" +
                $"  UserMessage: {result.UserMessage}{Environment.NewLine}" +
                $"  DebugMessage:{Environment.NewLine}    " +
                $"{string.Join($"{Environment.NewLine}    ", result.DebugMessage ?? new List<string>())}";
        }
        private static void LogError(string message, Exception e, bool logFullInfo)
        {
            // With full info the exception object goes to the logger. Otherwise only its type name
            // and message are written next to the text.
            if (logFullInfo)
            {
                PluginContext.Log.DebugError(message, e);
            }
            else
            {
                PluginContext.Log.DebugError($"{message} {e.GetType().FullName}: {e.Message}");
            }
        }

        #endregion
    }
}
