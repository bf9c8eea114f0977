using System;
using System.IO;
using log4net;

namespace aqua.ProcessEngine.UFT.AgentLogic
{
    /// <summary>
    /// Agent Configuration.
    /// </summary>
    public class AgentConfiguration
    {
        /// <summary>
        /// Logging instance of this class.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof (AgentConfiguration));

        /// <summary>
        /// Agent Code
        /// </summary>
        public static string AgentCode { get; set; }

        /// <summary>
        /// aqua Agent Service URL
        /// </summary>
        public static string AquaServiceUrl { get; set; }

        /// <summary>
        /// KeepAlive Frequency in Milliseconds
        /// </summary>
        public static int KeepAliveSendingFrequencyMs { get; set; }

        /// <summary>
        /// Is Configuration OK
        /// </summary>
        private static bool _ConfigurationOK = true;

        /// <summary>
        /// Proxy Host URL
        /// </summary>
        public static string ProxyHost { get; set; }

        /// <summary>
        /// Port number on proxy server
        /// </summary>
        public static int ProxyPort { get; set; }

        /// <summary>
        /// Username for Proxy Authentication.
        /// </summary>
        public static string ProxyUsername { get; set; }

        /// <summary>
        /// Password for Proxy Authentication.
        /// </summary>
        public static string ProxyPassword { get; set; }

        /// <summary>
        /// Max GUI Log Entries.
        /// </summary>
        public static int MaxGUILogEntries { get; set; }

        /// <summary>
        /// Temporary directory for UFT operations.
        /// </summary>
        public static string TempDirectory { get; set; }

        /// <summary>
        /// Window Title
        /// </summary>
        public static string WindowTitle { get; set; }

        /// <summary>
        /// Read app settings.
        /// </summary>
        static AgentConfiguration()
        {
            // Runs once, on first access to any member, so settings changed in the config file
            // afterwards are not seen until the process restarts.
            InitConfiguration();
        }

        /// <summary>
        /// Read app settings
        /// </summary>
        private static void InitConfiguration()
        {
            AgentCode = System.Configuration.ConfigurationManager.AppSettings["agentCode"];
            AquaServiceUrl = System.Configuration.ConfigurationManager.AppSettings["aquaServiceUrl"];

            int _KeepAliveSendingFrequencyMs;
            // A missing or non-numeric value falls back to 30000 ms; zero or negative values are
            // taken as they are.
            if (Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["keepAliveSendingFrequencyMs"], out _KeepAliveSendingFrequencyMs))
            {
                KeepAliveSendingFrequencyMs = _KeepAliveSendingFrequencyMs;
            }
            else
            {
                KeepAliveSendingFrequencyMs = 30000;
            }

            ProxyHost = System.Configuration.ConfigurationManager.AppSettings["proxyHost"];
            int _ProxyPort;
            // A missing or non-numeric port falls back to 80.
            if (Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["proxyPort"], out _ProxyPort))
            {
                ProxyPort = _ProxyPort;
            }
            else
            {
                ProxyPort = 80;
            }

            ProxyUsername = System.Configuration.ConfigurationManager.AppSettings["proxyUsername"];
            ProxyPassword = System.Configuration.ConfigurationManager.AppSettings["proxyPassword"];

            int _MaxGUILogEntries;
            // A missing or non-numeric value falls back to 30 entries.
            if (Int32.TryParse(System.Configuration.ConfigurationManager.AppSettings["maxGUILogEntries"], out _MaxGUILogEntries))
            {
                MaxGUILogEntries = _MaxGUILogEntries;
            }
            else
            {
                MaxGUILogEntries = 30;
            }

            TempDirectory = System.Configuration.ConfigurationManager.AppSettings["tempDirectory"];

            // The agent code is always appended, so the title reads e.g. "aqua UFT agent
            // (AgentCode: A1)"; with no agent code it ends in "(AgentCode: )".
            WindowTitle = System.Configuration.ConfigurationManager.AppSettings["windowTitle"] ?? "aqua UFT agent";
            WindowTitle = WindowTitle + " (AgentCode: " + AgentCode + ")";
        }

        /// <summary>
        /// Result of the last configuration check.
        /// </summary>
        public static bool ConfigurationOK
        {
            // Starts true and only reflects failures found by CheckConfigurationIsOK; before that
            // check runs it reports true.
            get { return _ConfigurationOK; }
        }

        /// <summary>
        /// Checks config and resolves the temporary directory, else logs and sets the flag to false.
        /// </summary>
        public static bool CheckConfigurationIsOK()
        {
            // Each failed check only clears the flag, so every problem is logged in one pass
            // rather than stopping at the first.
            if (AgentCode == null || AgentCode.Length == 0)
            {
                _Log.Error("AgentCode in Configuration not set!");
                _ConfigurationOK = false;
            }

            if (AquaServiceUrl == null || AquaServiceUrl.Length == 0)
            {
                _Log.Error("Agent Service URL in Configuration not set!");
                _ConfigurationOK = false;
            }

            if (TempDirectory == null || TempDirectory.Length == 0)
            {
                _Log.Error("Temporary directory in Configuration not set!");
                _ConfigurationOK = false;
            }
            else
            {
                // Resolve to full path (relative path allowed!).
                if (!(Path.IsPathRooted(TempDirectory)))
                {
                    // A relative directory is created relative to the current working directory
                    // before being resolved to a full path.
                    if (!(Directory.Exists(TempDirectory)))
                    {
                        try
                        {
                            Directory.CreateDirectory(TempDirectory);
                        }
                        catch (Exception e)
                        {
                            // A failed create is only logged; the existence check below then
                            // clears the flag.
                            _Log.Error("Could not create Temporary directory.", e);
                        }
                    }
                    DirectoryInfo dirInfo = new DirectoryInfo(TempDirectory);
                    // Replaces the setting with the absolute path, so later callers build task
                    // folders from a full path.
                    TempDirectory = dirInfo.FullName;
                }

                // Rooted paths are never created here; they must already exist.
                if (!(Directory.Exists(TempDirectory)))
                {
                    _Log.Error("Temporary directory not found at configured path!");
                    _ConfigurationOK = false;
                }
            }

            // Once false, the flag never returns to true, even if a later call finds the settings
            // valid.
            return _ConfigurationOK;
        }
    }
}
