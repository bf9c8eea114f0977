/*
 * Tests how AgentConfiguration reads and checks its appSettings. Check calls
 * CheckConfigurationIsOK inside a throwaway AppDomain that uses the given configuration file.
 * Inside that domain, log4net writes to a MemoryAppender and the current directory points at a new
 * empty temp folder. Check then returns eight fixed values followed by the logged messages. Config
 * writes a minimal configuration file that holds only the given appSettings. The facts compare
 * slices of that array: indices 0 to 5 against expected values, 6 against 7, and from 8 on the
 * log.
 */
using System;
using System.IO;
using System.Linq;
using aqua.ProcessEngine.UFT.AgentLogic;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace UFTAgent.Tests
{
    /// <summary>
    /// AgentConfiguration reads its settings once and never resets its failure flag: each case runs in an AppDomain of its own.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// Checks the settings of the given config file, from a fresh current directory; returns the result, the settings and what was logged.
        /// </summary>
        private static string[] Check(string configFile)
        {
            // The new domain's configuration file is the one given, so configuration read inside
            // it comes from that file and not from the test assembly's.
            AppDomain _Domain = AppDomain.CreateDomain("settings", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            // The lambda captures no locals, which lets DoCallBack run it inside the other domain.
            _Domain.DoCallBack(() =>
            {
                MemoryAppender _Memory = new MemoryAppender();
                BasicConfigurator.Configure(_Memory);
                string _Previous = Environment.CurrentDirectory;
                // A fresh, empty folder shows where a relative temp directory is resolved and
                // created; the first fact expects it at this folder plus Temp.
                Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
                bool _Ok = AgentConfiguration.CheckConfigurationIsOK();
                // The facts read these positions as fixed: 0 is the check result, 6 the temp
                // directory, 7 the current directory, and log messages start at 8.
                string[] _Values = { _Ok.ToString(), AgentConfiguration.AgentCode, AgentConfiguration.AquaServiceUrl, AgentConfiguration.WindowTitle,
                    AgentConfiguration.KeepAliveSendingFrequencyMs.ToString(), AgentConfiguration.MaxGUILogEntries.ToString(), AgentConfiguration.TempDirectory, Environment.CurrentDirectory };
                // The current directory belongs to the process, not to the domain, so it is put
                // back before the other tests run.
                Environment.CurrentDirectory = _Previous;
                AppDomain.CurrentDomain.SetData("result", _Values.Concat(_Memory.GetEvents().Select(e => e.RenderedMessage)).ToArray());
            });
            string[] _Result = (string[])_Domain.GetData("result");
            // Unloading drops the domain's static configuration state, so the next case starts
            // fresh.
            AppDomain.Unload(_Domain);
            return _Result;
        }

        private static string Config(string appSettings)
        {
            // GetTempFileName creates an empty file, which is then overwritten with the
            // configuration.
            string _Path = Path.GetTempFileName();
            File.WriteAllText(_Path, "<configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            return _Path;
        }

        [Fact]
        public void ShippedSettingsAreReadAndTheRelativeTempDirectoryIsCreated()
        {
            string[] _Result = Check(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UFTAgent.exe.config"));
            // Only the first six values are fixed; the temp and current directories differ on
            // every run, so they are compared below.
            Assert.Equal(new[] { "True", "UFT1", "http://localhost:8090/AgentService", "aqua UFT agent (AgentCode: UFT1)", "30000", "30" }, _Result.Take(6));
            Assert.Equal(Path.Combine(_Result[7], "Temp"), _Result[6]);
            Assert.True(Directory.Exists(_Result[6]));
        }

        [Fact]
        public void EachMissingSettingIsLoggedAndFails()
        {
            string[] _Result = Check(Config(""));
            Assert.Equal("False", _Result[0]);
            // The log must hold exactly these three messages, in this order, with nothing else.
            Assert.Equal(new[] { "AgentCode in Configuration not set!", "Agent Service URL in Configuration not set!", "Temporary directory in Configuration not set!" }, _Result.Skip(8));
        }

        [Fact]
        public void RootedTempDirectoryThatDoesNotExistFails()
        {
            string _Missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string[] _Result = Check(Config("<add key='agentCode' value='A1'/><add key='aquaServiceUrl' value='http://localhost/'/><add key='tempDirectory' value='" + _Missing + "'/>"));
            // Joining the result with the log means exactly one log message is expected.
            Assert.Equal(new[] { "False", "Temporary directory not found at configured path!" }, new[] { _Result[0] }.Concat(_Result.Skip(8)));
            // A rooted temp directory that is missing must not be created, unlike the relative one
            // in the first fact.
            Assert.False(Directory.Exists(_Missing));
        }
    }
}
