using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AgentServerStub;
using aqua.ProcessEngine.UFT.AgentLogic;
using Xunit;

// The workers and the settings are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UFTAgent.Tests
{
    /// <summary>
    /// Points the agent's settings at the server stand-in, started in-process on a free port with a data folder that knows agent A1.
    /// </summary>
    public abstract class AgentTest : IDisposable
    {
        protected readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", Guid.NewGuid().ToString("N"));

        protected readonly string Agent;

        private readonly List<AgentServer> _Servers = new List<AgentServer>();

        protected AgentTest()
        {
            // The agent finds aquaAgentLog.config in the current directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Agent = Directory.CreateDirectory(Path.Combine(Data, "A1")).FullName;
            AgentConfiguration.AgentCode = "A1";
            AgentConfiguration.AquaServiceUrl = Serve(null) + "AgentService";
            AgentConfiguration.TempDirectory = Directory.CreateDirectory(Path.Combine(Data, "temp")).FullName;
            AgentConfiguration.KeepAliveSendingFrequencyMs = 300;
            AgentConfiguration.ProxyHost = null;
        }

        protected static int FreePort()
        {
            TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
            _Listener.Start();
            int _Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
            _Listener.Stop();
            return _Port;
        }

        /// <summary>
        /// Starts a server stand-in (on every host name, so that it answers proxied requests too) and returns its URL.
        /// </summary>
        protected string Serve(string serverVersion)
        {
            int _Port = FreePort();
            AgentServer _Server = new AgentServer("http://*:" + _Port + "/", Data, serverVersion);
            _Server.Start();
            _Servers.Add(_Server);
            return "http://localhost:" + _Port + "/";
        }

        protected string[] Lines(string file)
        {
            string _Path = Path.Combine(Agent, file);
            return File.Exists(_Path) ? File.ReadAllLines(_Path) : new string[0];
        }

        protected static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime _End = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < _End, "Timed out.");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            _Servers.ForEach(s => s.Stop());
        }
    }
}
