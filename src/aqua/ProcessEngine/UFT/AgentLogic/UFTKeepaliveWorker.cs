using System;
using System.Threading;
using aqua.ProcessEngine.WebServiceProxy;
using log4net;

namespace aqua.ProcessEngine.UFT.AgentLogic
{
    /// <summary>
    /// Sends keep alive messages in a defined interval as long as started.
    /// </summary>
    public class UFTKeepaliveWorker
    {
        /// <summary>
        /// Logging instance of this class.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof (UFTKeepaliveWorker));

        /// <summary>
        /// Timer instance.
        /// </summary>
        private static Timer _Timer;

        /// <summary>
        /// Is working with a keepalive (still running?).
        /// </summary>
        private static volatile bool _StillWorking = false;

        /// <summary>
        /// Current agent status (busy, ready...etc.)
        /// </summary>
        private static volatile AgentServerExecutionStatus _AgentServerExecutionStatus;

        /// <summary>
        /// Set agent status for sending on next keep alive.
        /// </summary>
        public static AgentServerExecutionStatus AgentStatus { set { _AgentServerExecutionStatus = value; } }

        /// <summary>
        /// Keep alive period in milliseconds.
        /// </summary>
        private static int _KeepalivePeriod;

        /// <summary>
        /// Starts up keep alive thread and wires up timer and service.
        /// </summary>
        public static void StartKeepingAlive()
        {
            // Without valid configuration no timer is created, so StopKeepAlive then returns at
            // once.
            if (!AgentConfiguration.CheckConfigurationIsOK())
            {
                _Log.Error("Error in Configuration.");
                return;
            }

            _KeepalivePeriod = AgentConfiguration.KeepAliveSendingFrequencyMs;

            TimerCallback _TimerCallback = new TimerCallback(PeriodicalKeepAlive);

            // Cleared so a flag left by an earlier run cannot make the first call skip.
            _StillWorking = false;
            _AgentServerExecutionStatus = AgentServerExecutionStatus.Ready;

            // Do first record here, else Keepalive will not be marked as active in portal...
            PeriodicalKeepAlive(null);

            // The first timer call comes after a full period, since one keepalive was sent just
            // above.
            _Timer = new Timer(_TimerCallback, null, _KeepalivePeriod, _KeepalivePeriod);

            _Log.Info("Keepalive Thread started.");
        }

        /// <summary>
        /// Stop keep alive
        /// </summary>
        public static void StopKeepAlive()
        {
            _Log.Info("Stopping keep alives.");
            if (_Timer != null)
            {
                // Dispose does not wait for a callback already running, hence the loop below.
                _Timer.Dispose();
                while (_StillWorking)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Method periodically executed by Timer to send keepalive to webservice.
        /// </summary>
        private static void PeriodicalKeepAlive(object obj)
        {
            // Check and set are not atomic, so overlapping callbacks only mostly skip; a slow call
            // is never queued, just dropped.
            if (!_StillWorking)
            {
                _StillWorking = true;
                aquaAgentWebservice svcConnection = null;
                try
                {
                    svcConnection = new aquaAgentWebservice();
                    KeepAlive _KeepAlive = new KeepAlive();
                    _KeepAlive.AgentCode = AgentConfiguration.AgentCode;
                    _KeepAlive.AgentVersion = AgentLogicController.GetExecutingAssemblyVersion();
                    _KeepAlive.Capability = AquaAgentJobTypes.Both;
                    // Sends whatever status the execution worker last set; changes show up on the
                    // next keepalive.
                    _KeepAlive.Status = _AgentServerExecutionStatus;
                    svcConnection.Url = AgentConfiguration.AquaServiceUrl;
                    svcConnection.SendKeepAlive(_KeepAlive.AgentCode, _KeepAlive);
                    _Log.Info("Sent keepalive with status:" + _KeepAlive.Status.ToString());
                }
                catch (Exception ex)
                {
                    _Log.Error("Exception during keepalive sent.", ex);
                }
                finally
                {
                    // Always cleared, even on failure, so one error does not block every later
                    // keepalive.
                    _StillWorking = false;
                    if (svcConnection != null)
                    {
                        svcConnection.Dispose();
                    }
                }
            }
            else
            {
                _Log.Info("Keepalive from last time not done yet, skipping...");
            }
        }
    }
}
