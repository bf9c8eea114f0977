using System;
using System.IO;
using System.Reflection;
using System.Text;
using aqua.ProcessEngine.WebServiceProxy;
using log4net;
using log4net.Config;

namespace aqua.ProcessEngine.UFT.AgentLogic
{
    /// <summary>
    /// Maintains Worker Threads.
    /// </summary>
    public class AgentLogicController
    {
        /// <summary>
        /// Logging instance of this class.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof (AgentLogicController));

        /// <summary>
        /// Check if this agent version is compatible with the server.
        /// </summary>
        public static bool CheckVersion(out string _explanation)
        {
            _explanation = null;
            AgentVersionCheckResult _agentVersionCheckResult = null;
            try
            {
                aquaAgentWebservice svcConnection = new aquaAgentWebservice();
                svcConnection.Url = AgentConfiguration.AquaServiceUrl;
                
                string assVersion = GetExecutingAssemblyVersion();

                // The server decides compatibility from the agent code and the full four-part
                // assembly version.
                _agentVersionCheckResult = svcConnection.CheckAgentVersion(AgentConfiguration.AgentCode, assVersion);
                if (!_agentVersionCheckResult.CheckResult)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("Agent version not compatible with server.\nExpected version: {0}, agent version: {1}", _agentVersionCheckResult.ServerVersion, GetExecutingAssemblyVersion());
                    sb.AppendLine();
                    sb.AppendFormat("Please download proper agent package.");
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendFormat("Additional details: {0}", _agentVersionCheckResult.Explanation);
                    _explanation = sb.ToString();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                StringBuilder sb = new StringBuilder();

                // The server's rejection of an unknown agent code is recognised only by this text
                // inside the exception, so changing the server message breaks this branch.
                if (ex.ToString().Contains("Agent not recognized"))
                {
                    sb.AppendFormat("Incorrect agent code. " + 
                                    "Please check whether agent code is correct in config file " +
                                    "and ensure agent definition exists in aqua.");
                }
                else
                {
                    // Any other failure, including a bad URL or network error, is reported with
                    // the full exception text.
                    sb.AppendFormat("Not possible to communicate with server. Please check server url in configuration file.\n\n{0}", ex.ToString());
                }

                _explanation = sb.ToString();
                return false;
            }
        }

        /// <summary>
        /// Internal method to read local assembly version.
        /// </summary>
        public static string GetExecutingAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        
        /// <summary>
        /// Initialize Worker Threads.
        /// </summary>
        public static void InitializeWorkerThreads()
        {
            // The keepalive starts first so the agent is marked active before the first task poll.
            UFTKeepaliveWorker.StartKeepingAlive();
            UFTExecutionWorker.StartExecutionPoller();
        }

        /// <summary>
        /// Calls log4net method to init logging with given xml configuration file.
        /// </summary>
        public static void InitializeLogging()
        {
            XmlConfigurator.Configure(new FileInfo("aquaAgentLog.config"));
        }
        
        /// <summary>
        /// Calls log4net method to init logging with given xml configuration file. Custom Logger uses delegate for sending log to dialogs.
        /// </summary>
        public static void InitializeLogging(LogText loggingMethod)
        {
            // Appenders only exist after the config file is loaded, so the delegate can be
            // attached only after this call.
            InitializeLogging();
            foreach (var _Appender in _Log.Logger.Repository.GetAppenders())
            {
                // Matches the exact type; subclasses of CustomLogger are not wired.
                if (_Appender.GetType() == typeof(CustomLogger))
                {
                    ((CustomLogger)_Appender).LogTextMethod = loggingMethod;
                }
            }
        }

        /// <summary>
        /// Wait for keepalive and execution finished...
        /// </summary>
        public static void ShutDownWorkerThreads()
        {
            _Log.Info("Shutting down worker threads.");
            // Keepalive stops first; the execution worker then waits for the current task, which
            // can take as long as the running test.
            UFTKeepaliveWorker.StopKeepAlive();
            UFTExecutionWorker.StopExecution();
        }
    }
}
