/*
 * A log4net appender that forwards each message above Debug to the LogText delegate assigned by
 * AgentLogicController.InitializeLogging; while no delegate is set, events are dropped.
 */
using log4net.Appender;
using log4net.Core;

namespace aqua.ProcessEngine.UFT.AgentLogic
{
    /// <summary>
    /// Custom Logger appends log entries to controls.
    /// </summary>
    public class CustomLogger : AppenderSkeleton
    {
        private LogText logText;

        public LogText LogTextMethod
        {
            get { return logText; }
            set { logText = value; }
        }

        public CustomLogger()
        {
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (logText != null)
            {
                // Only Info counts as success; Warn, Error and Fatal pass false.
                bool _IsSuccess = loggingEvent.Level == Level.Info;

                if (loggingEvent.MessageObject != null && loggingEvent.Level != Level.Debug)
                {
                    logText(loggingEvent.MessageObject.ToString(), _IsSuccess);
                }
            }
        }
    }
}
