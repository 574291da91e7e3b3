using System;
using System.IO;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.MivoZo.DAL;
using EfrService;
using HostExample;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brarovo.Front.Api.MivoZo.Tests
{
    [CollectionDefinition("plugin")]
    public sealed class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }

    /// <summary>
    /// The plug-in holds its container in a static, so one plug-in serves every test of the
    /// process: created by the host example, talking to an EFR stand-in on a free loopback port
    /// (configurations kept per terminal), with a running device and an open cafe session.
    /// </summary>
    public sealed class PluginFixture : IDisposable
    {
        public PluginFixture()
        {
            Environment.SetEnvironmentVariable("Logging__LogLevel__Default", "Warning");
            Efr = new EfrServer(EfrServer.FreePort(), rnPerTerminal: true);
            Efr.Start();
            var testContext = SynchronizationContext.Current;
            Program = new HostProgram(Output, Path.Combine(Path.GetTempPath(), "mivozo-tests-" + Guid.NewGuid()), TextWriter.Null);
            SynchronizationContext.SetSynchronizationContext(testContext);
            Run($"device create BaseUrl=http://127.0.0.1:{Efr.Port}", "device start", "session open");
        }

        public EfrServer Efr { get; }
        public HostProgram Program { get; }
        public StringWriter Output { get; } = new StringWriter();
        public PosHost Host => Program.Host;
        internal IStorage Storage { get; } = new Storage();

        /// <summary>
        /// Performs host commands and returns what they printed.
        /// </summary>
        public string Run(params string[] lines)
        {
            Output.GetStringBuilder().Clear();
            foreach (var line in lines)
                Program.Execute(line);
            return Output.ToString();
        }

        /// <summary>
        /// Restores what the tests rely on: a reachable service, a running device and an open cafe
        /// session.
        /// </summary>
        public void Ready()
        {
            if (!Efr.Listening)
                Efr.Start();
            if (Program.Device.GetDeviceInfo().State != State.Running)
                Run("device start");
            if (Host.Session == null)
                Run("session open");
        }

        public JObject LastReceipt => (JObject)Efr.Journal.Last()["ESR"];

        public JObject LastCompletion => (JObject)Efr.Journal.Last()["TraC"];

        /// <summary>
        /// The result object a command printed last ("=> {...}").
        /// </summary>
        public static JObject Result(string output)
            => JObject.Parse(output.Split('\n').Last(l => l.StartsWith("=> {")).Substring(3));

        public void Dispose()
        {
            Program.Dispose();
            Efr.Dispose();
        }
    }
}
