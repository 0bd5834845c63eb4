using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using BusinessLogic;
using Common;
using Communication;
using Communication.Internet;
using Xunit;
using EndPoint = Common.EndPoint;
using IHub = Communication.IHub;

namespace Sellaza.Tests.Integration
{
    /// <summary>
    /// The hub stand-in (stubs/Hub) run as its own process on 127.0.0.1:27779, with its relay on
    /// 27778; what it prints is kept so a test can see what reached it. It runs under a locale
    /// whose minus sign is not ASCII, as a user's machine may.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string Serial = "102000000042";
        private readonly Process m_process;
        private readonly BlockingCollection<string> m_output = new BlockingCollection<string>();

        public StandIn(params string[] args)
        {
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.Environment["LANG"] = "sv_SE.UTF-8";
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "HubStandIn.dll"), "--serial", Serial }.Concat(args))
            {
                info.ArgumentList.Add(arg);
            }
            m_process = Process.Start(info);
            m_process.OutputDataReceived += (s, e) => { if (e.Data != null) m_output.Add(e.Data); };
            m_process.BeginOutputReadLine();
            Assert.NotNull(WaitFor("Relay stand-in listening"));
        }

        /// <summary>The first printed line that matches the pattern, or null after the wait.</summary>
        public string WaitFor(string pattern, int waitMs = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(waitMs);
            string line;
            while (m_output.TryTake(out line, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                if (Regex.IsMatch(line, pattern)) return line;
            }
            return null;
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
            {
                m_process.Kill();
                m_process.WaitForExit();
            }
        }
    }

    /// <summary>
    /// AppBase joined as the app (003, App) joins it: HubConnector over Communication.Internet.Client,
    /// HubConnectionManager with the Scheduler; settings are kept in memory.
    /// </summary>
    public class TestApp : AppBase
    {
        public readonly IdMapper Ids = new IdMapper();
        private EndPoint m_endPoint;

        protected override void CurrentHubLogic_NewClientEncryptionKey(object sender, NewClientEncryptionKeyEventArgs e) { }
        protected override void SetEndPoint(EndPoint endPoint) { m_endPoint = endPoint; }
        protected override EndPoint GetEndPoint() { return m_endPoint; }

        public override IHubConnectionManager Create(IHub hub, EndPoint endPoint, byte[] clientKey)
        {
            return new HubConnectionManager(new HubConnector(() => endPoint, () => new Client(global::BusinessLogic.Globals.ClientId, clientKey)), hub, new Scheduler());
        }

        public override IHub Create()
        {
            return CreateHub(Ids, null, _ => { }, _ => { });
        }
    }

    /// <summary>
    /// A stand-in started with the given options and an app session started against it, from the
    /// hub saved on the local route, with the given client key (default: none).
    /// </summary>
    public sealed class StandInSession : IDisposable
    {
        public StandIn StandIn;
        public readonly TestApp App = new TestApp();
        public readonly SemaphoreSlim Started = new SemaphoreSlim(0);

        public StandInSession(byte[] clientKey = null, params string[] standInArgs)
        {
            StandIn = new StandIn(standInArgs);
            App.Core.SessionStarted += (s, e) => Started.Release();
            App.Core.Start(new EndPoint(IPAddress.Loopback, 27779, StandIn.Serial), clientKey ?? new byte[16]);
            if (!Started.Wait(10000))
            {
                Dispose();
                Assert.Fail("session not started");
            }
        }

        public static bool Until(Func<bool> condition, int waitMs = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(waitMs);
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            App.Core.Stop();
            StandIn.Dispose();
        }
    }
}
