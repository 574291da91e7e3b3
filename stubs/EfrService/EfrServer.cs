// Stand-in for the local fiscal register service (EFR) that the plug-in calls over HTTP/JSON. The
// real service drives the fiscal printer and reports to the tax authority; this one serves the same
// endpoints on 127.0.0.1, keeps its journal in memory and computes every answer from what it
// receives: sequence, document and fiscal numbers, a signature chained over the requests, the day
// (opened by INI, closed by Z) and the Z totals. What a printer would do is written to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EfrService
{
    public sealed class EfrServer : IDisposable
    {
        private readonly object _sync = new object();
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public EfrServer(int port, bool rnPerTerminal = false)
        {
            Port = port;
            RnPerTerminal = rnPerTerminal;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public int Port { get; }
        /// <summary>Answer of GET /cfg?RN=def: configurations are kept per location and terminal.</summary>
        public bool RnPerTerminal { get; }
        /// <summary>Every registered transaction request ("ESR") with its completion ("TraC"), oldest first.</summary>
        public List<JObject> Journal { get; } = new List<JObject>();
        public List<JObject> Audits { get; } = new List<JObject>();
        /// <summary>What the printer, drawer and display did, one line each.</summary>
        public List<string> Printed { get; } = new List<string>();
        public JObject Configuration { get; private set; } = new JObject { ["Cmp"] = new JObject(), ["Loc"] = new JObject(), ["Trm"] = new JObject { ["HW"] = "EFR stand-in", ["Serial"] = "EFR-0001" } };
        public string ConfigurationRn { get; private set; } = "def";
        public bool DayOpen { get; private set; }
        public bool UsbMode { get; private set; }
        public int ZIndex { get; private set; }
        private int _sequence;
        private int _documentNumber;
        private string _signature = string.Empty;
        private DateTime _lastClosure = DateTime.Now;
        private int _zStart;

        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5618;
            using (var server = new EfrServer(port, args.Contains("--rn-tt")))
            {
                server.Start();
                Console.WriteLine($"EFR stand-in listening on http://127.0.0.1:{port}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// Stops answering, as an unreachable service would; Start serves again with the same journal.
        /// </summary>
        public void Stop() => _listener.Stop();

        public bool Listening => _listener.IsListening;

        public void Dispose()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    int status;
                    object answer;
                    lock (_sync)
                        (status, answer) = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath.TrimEnd('/'), context.Request.QueryString, body);
                    var bytes = answer as byte[] ?? Encoding.UTF8.GetBytes(answer is string text ? text : JsonConvert.SerializeObject(answer));
                    context.Response.StatusCode = status;
                    context.Response.ContentType = answer is byte[] ? "application/zip" : answer is string ? "text/plain; charset=utf-8" : "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"EFR: {e.Message}");
                }
                try { context.Response.Close(); }
                catch (ObjectDisposedException) { }
            }
        }

        private (int, object) Handle(string method, string path, System.Collections.Specialized.NameValueCollection query, string body)
        {
            switch ($"{method} {path}")
            {
                case "POST /register":
                    var request = JObject.Parse(body);
                    if (request["audit"] is JObject audit)
                        return (200, RegisterAudit(audit));
                    if (request["transaction"]?["ESR"] is JObject receipt)
                        return (200, RegisterTransaction(receipt));
                    return Fail(400, "#errNoTransaction");
                case "GET /find":
                    var rows = int.TryParse(new string((query["limit"] ?? "").TakeWhile(char.IsDigit).ToArray()), out var limit) ? limit : int.MaxValue;
                    return (200, new JArray(Journal.AsEnumerable().Reverse().Take(rows).Select(t => new JObject { ["ESR"] = t["ESR"], ["TraC"] = t["TraC"] })));
                case "GET /cfg":
                    if (query["RN"] == "def")
                        return (200, new JObject { ["RN_TT"] = RnPerTerminal, ["Result"] = Ok() });
                    return (200, Configuration);
                case "POST /cfg":
                    Configuration = (JObject)JObject.Parse(body)["cfg"] ?? throw new InvalidDataException("cfg missing");
                    ConfigurationRn = query["RN"] ?? "def";
                    Print($"configuration {ConfigurationRn} stored");
                    return Done();
                case "GET /state":
                    return (200, new JObject { ["Version"] = "1.0-stand-in", ["RN"] = ConfigurationRn });
                case "GET /render/text":
                    return Journal.Count == 0 ? (404, (object)"no receipt") : (200, Render(Journal.Last()));
                case "GET /control/export":
                    return (200, Export(DateTime.Parse(query["from"], CultureInfo.InvariantCulture), DateTime.Parse(query["till"], CultureInfo.InvariantCulture).AddDays(1), query["rn"]));
                case "POST /peri/print/reprint":
                    var found = query["FN"] == null ? Journal.LastOrDefault(IsFiscal) : Journal.LastOrDefault(t => IsFiscal(t) && MatchesFiscalNumber((string)t["TraC"]["Fis"]["FN"], query["FN"]));
                    if (found == null)
                        return Fail(404, "#errUnknownFN");
                    Print("reprint " + Render(found).Replace(Environment.NewLine, " | "));
                    return Done();
                case "POST /peri/print/list":
                    var zi = int.Parse(query["ZI"]);
                    Print($"document list of Z {zi}: " + string.Join(", ", Journal.Where(t => IsFiscal(t) && (int?)t["ZI"] == zi).Select(t => (string)t["TraC"]["Fis"]["FN"])));
                    return Done();
                case "POST /peri/print/usb-mode":
                    UsbMode = query["enable"] == "1";
                    Print($"USB mode {(UsbMode ? "on" : "off")}");
                    return Done();
                case "POST /peri/print/ping":
                    Print("NAV ping answered");
                    return Done();
                case "POST /peri/drawer":
                    Print("drawer opened");
                    return Done();
                case "POST /peri/display":
                    Print("display: " + body);
                    return Done();
                case "GET /peri/print/state":
                    return (200, PrinterState());
                default:
                    return Fail(404, "#errUnknownEndpoint");
            }
        }

        private static JObject Ok() => new JObject { ["RC"] = "OK" };

        private static (int, object) Done() => (200, new JObject { ["Result"] = Ok() });

        private static (int, object) Fail(int status, string errorCode)
            => (status, new JObject { ["Result"] = new JObject { ["RC"] = "NO", ["ErrorCode"] = errorCode, ["Warning"] = new JArray($"EFR stand-in {errorCode}") } });

        private static bool IsFiscal(JObject entry) => entry["TraC"]?["Fis"]?["FN"] != null;

        /// <summary>A fiscal number is named in full or by its receipt number, the part after '/'.</summary>
        private static bool MatchesFiscalNumber(string fiscalNumber, string asked)
            => fiscalNumber == asked || int.TryParse(asked, out var number) && int.Parse(fiscalNumber.Split('/').Last()) == number;

        private JObject RegisterAudit(JObject audit)
        {
            Audits.Add(audit);
            Print($"audit {audit["Code"]}: {audit["Dsc"]}");
            return new JObject { ["AuditC"] = new JObject { ["SQ"] = ++_sequence, ["Result"] = Ok() } };
        }

        private JObject RegisterTransaction(JObject receipt)
        {
            var nonFiscalSigned = (string)receipt["NFS"];
            if (nonFiscalSigned == "INI" && DayOpen)
                return new JObject { ["TraC"] = new JObject { ["SQ"] = _sequence, ["Result"] = new JObject { ["RC"] = "NO", ["ErrorCode"] = "#errEkasaClosedDayRequired", ["Warning"] = new JArray("The day is already open #errEkasaClosedDayRequired") } } };

            var sequence = ++_sequence;
            using (var sha = SHA256.Create())
                _signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(_signature + receipt.ToString(Formatting.None))));
            var fiscalData = new JObject { ["Signature"] = _signature, ["D"] = DateTime.Now };
            var completion = new JObject { ["SQ"] = sequence, ["Result"] = Ok(), ["ESR"] = new JObject { ["TN"] = sequence.ToString() }, ["Fis"] = fiscalData };

            var isFiscal = nonFiscalSigned == null && receipt["NF"] == null;
            if (isFiscal)
            {
                var documentNumber = ++_documentNumber;
                var fiscalNumber = $"{ZIndex + 1:D4}/{documentNumber:D5}";
                completion["ESR"]["FN"] = fiscalNumber;
                fiscalData["DN"] = documentNumber;
                fiscalData["FN"] = fiscalNumber;
                fiscalData["Tag"] = new JArray(new JObject { ["Name"] = "ATCUD", ["Label"] = "ATCUD:", ["Value"] = $"EFR{ZIndex + 1}-{documentNumber}" });
            }
            if (nonFiscalSigned == "INI")
                DayOpen = true;
            if (nonFiscalSigned == "Z")
                completion["Z"] = CloseDay(sequence);

            var entry = new JObject { ["ESR"] = receipt, ["TraC"] = completion, ["ZI"] = ZIndex + (nonFiscalSigned == "Z" ? 0 : 1), ["Registered"] = DateTime.Now };
            Journal.Add(entry);
            Print($"registered SQ {sequence}" + (isFiscal ? $" FN {fiscalData["FN"]} total {receipt["T"]}" : $" {nonFiscalSigned ?? (string)receipt["NF"]}"));
            return new JObject { ["TraC"] = completion };
        }

        /// <summary>Sums the fiscal receipts of the day into the Z data and closes the day.</summary>
        private JObject CloseDay(int sequence)
        {
            var receipts = Journal.Skip(_zStart).Where(IsFiscal).Select(t => (JObject)t["ESR"]).ToList();
            decimal Amount(JToken token) => token == null ? 0 : decimal.Parse((string)token, CultureInfo.InvariantCulture);
            var z = new JObject
            {
                ["ZI"] = (++ZIndex).ToString(),
                ["T"] = receipts.Sum(r => Amount(r["T"])).ToString("0.00", CultureInfo.InvariantCulture),
                ["CAmt"] = receipts.Where(r => Amount(r["T"]) < 0).Sum(r => Amount(r["T"])).ToString("0.00", CultureInfo.InvariantCulture),
                ["LastD"] = _lastClosure.ToString("s", CultureInfo.InvariantCulture),
                ["LastSQ"] = sequence,
                ["ZTaxA"] = new JArray(receipts.SelectMany(r => r["TaxA"] ?? new JArray()).GroupBy(t => (string)t["TaxG"]).Select((g, i) => new JObject
                {
                    ["TaxG"] = g.Key,
                    ["TaxI"] = i + 1,
                    ["Prc"] = g.First()["Prc"],
                    ["TAmt"] = g.Sum(t => Amount(t["TAmt"])).ToString("0.00", CultureInfo.InvariantCulture),
                    ["Amt"] = g.Sum(t => Amount(t["Amt"])).ToString("0.00", CultureInfo.InvariantCulture),
                })),
            };
            DayOpen = false;
            _lastClosure = DateTime.Now;
            _zStart = Journal.Count + 1;
            return z;
        }

        private static string Render(JObject entry)
        {
            var receipt = (JObject)entry["ESR"];
            var text = new StringBuilder();
            text.AppendLine($"{receipt["TP"] ?? receipt["NFS"] ?? receipt["NF"]} {receipt["D"]}");
            foreach (var line in receipt["PosA"] ?? new JArray())
                text.AppendLine($"{line["PN"]} {line["Dsc"]} {line["Qty"]} x {line["Pri"]} = {line["Amt"]} {line["TaxG"]}");
            if (receipt["T"] != null)
                text.AppendLine($"TOTAL {receipt["T"]}");
            foreach (var payment in receipt["PayA"] ?? new JArray())
                text.AppendLine($"{payment["Dsc"]} {payment["Amt"]}");
            text.Append($"SQ {entry["TraC"]["SQ"]} FN {entry["TraC"]["Fis"]?["FN"]}");
            return text.ToString();
        }

        private byte[] Export(DateTime from, DateTime till, string rn)
        {
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var entry in Journal.Where(t => (rn == null || rn == ConfigurationRn) && (DateTime)t["Registered"] >= from && (DateTime)t["Registered"] < till))
                    {
                        using (var writer = new StreamWriter(zip.CreateEntry($"{entry["TraC"]["SQ"]}.json").Open()))
                            writer.Write(entry.ToString());
                    }
                }
                Print($"export {from:yyyy-MM-dd}..{till.AddDays(-1):yyyy-MM-dd}");
                return stream.ToArray();
            }
        }

        private JObject PrinterState() => new JObject
        {
            ["ModuleName"] = "EFR stand-in printer",
            ["ID"] = (string)Configuration["Trm"]?["Serial"] ?? "EFR-0001",
            ["ZI"] = ZIndex,
            ["SimpleState"] = new JObject { ["DayOpen"] = DayOpen, ["ZRequired"] = false, ["DrawerOpen"] = false, ["PaperNearEnd"] = false, ["PaperEnd"] = false, ["CoverOpen"] = false, ["MemAlmostFull"] = false, ["MemFull"] = false },
            ["CashRegisterCode"] = ConfigurationRn,
            ["PrinterWork"] = UsbMode ? "USB (peripherals)" : "EFR",
            ["StorageOnline"] = "true",
            ["MiddlewareVersion"] = "1.0-stand-in",
        };

        private void Print(string line)
        {
            Printed.Add(line);
            Console.WriteLine("EFR: " + line);
        }
    }
}
