/*
 * These tests cover CheckVersion, which returns true with a null explanation when the agent
 * matches the service. Otherwise it returns false with text naming the cause, here a version
 * mismatch, an unknown agent code or no answer. Each test changes one AgentConfiguration value to
 * provoke its case. The last test checks the keepalive worker's timing through keepalive.log.
 */
using aqua.ProcessEngine.UFT.AgentLogic;
using Xunit;

namespace UFTAgent.Tests
{
    public class ServerTests : AgentTest
    {
        [Fact]
        public void CompatibleVersionPasses()
        {
            string _Explanation;
            Assert.True(AgentLogicController.CheckVersion(out _Explanation));
            Assert.Null(_Explanation);
        }

        [Fact]
        public void IncompatibleVersionIsExplained()
        {
            AgentConfiguration.AquaServiceUrl = Serve("9.9.9.9");
            string _Explanation;
            Assert.False(AgentLogicController.CheckVersion(out _Explanation));
            Assert.Contains("Expected version: 9.9.9.9, agent version: " + AgentLogicController.GetExecutingAssemblyVersion(), _Explanation);
        }

        [Fact]
        public void UnknownAgentCodeIsReported()
        {
            AgentConfiguration.AgentCode = "B2";
            string _Explanation;
            Assert.False(AgentLogicController.CheckVersion(out _Explanation));
            Assert.StartsWith("Incorrect agent code.", _Explanation);
        }

        [Fact]
        public void ServerThatDoesNotAnswerIsReported()
        {
            // FreePort supplies the port, so the call reaches no service and the communication
            // error is expected.
            AgentConfiguration.AquaServiceUrl = "http://localhost:" + FreePort() + "/";
            string _Explanation;
            Assert.False(AgentLogicController.CheckVersion(out _Explanation));
            Assert.StartsWith("Not possible to communicate with server.", _Explanation);
        }

        [Fact]
        public void CallsGoThroughTheConfiguredProxy()
        {
            // The proxy is aimed at the working service's host and port.
            AgentConfiguration.ProxyHost = "localhost";
            AgentConfiguration.ProxyPort = new System.Uri(AgentConfiguration.AquaServiceUrl).Port;
            // A .invalid host never resolves, so success can only come through the proxy.
            AgentConfiguration.AquaServiceUrl = "http://agent-server.invalid/AgentService";
            string _Explanation;
            // The explanation is passed as the assertion message so that a failure shows why.
            Assert.True(AgentLogicController.CheckVersion(out _Explanation), _Explanation);
        }

        [Fact]
        public void KeepalivesAreSentAtStartThenEveryPeriodUntilStopped()
        {
            AgentConfiguration.KeepAliveSendingFrequencyMs = 1000;
            UFTKeepaliveWorker.StartKeepingAlive();
            try
            {
                // The first keepalive is written at start, before any period passes; it holds the
                // agent version, "Both" and "Ready".
                Assert.Equal(new[] { AgentLogicController.GetExecutingAssemblyVersion() + "\tBoth\tReady" }, Lines("keepalive.log"));
                // A second line appears after one 1000 ms period.
                WaitFor(() => Lines("keepalive.log").Length == 2, 5);
            }
            finally
            {
                UFTKeepaliveWorker.StopKeepAlive();
            }
            // Sleeping 1.5 periods after stopping shows that no third keepalive follows.
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(2, Lines("keepalive.log").Length);
        }
    }
}
