/*
 * These tests check how log4net events reach the callback given to InitializeLogging. Info arrives
 * highlighted, Warn arrives unhighlighted, and Debug is dropped. They also check that MainForm's
 * list trims itself to AgentConfiguration.MaxGUILogEntries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using aqua.ProcessEngine.UFT.Agent;
using aqua.ProcessEngine.UFT.AgentLogic;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace UFTAgent.Tests
{
    public class LogTests : AgentTest
    {
        [Fact]
        public void InfoIsHighlightedWarnIsNotDebugNeverShows()
        {
            List<string> _Lines = new List<string>();
            // The callback records the highlight flag in front of the text, so the lines read like
            // "True info".
            AgentLogicController.InitializeLogging((text, highlight) => _Lines.Add(highlight + " " + text));
            ILog _Log = LogManager.GetLogger("test");
            ((Logger)_Log.Logger).Level = Level.Debug;
            _Log.Debug("debug");
            _Log.Info("info");
            _Log.Warn("warn");
            Assert.Equal(new[] { "True info", "False warn" }, _Lines);
        }

        [Fact]
        public void WindowKeepsTheNewestLinesInOrder()
        {
            AgentConfiguration.MaxGUILogEntries = 3;
            using (MainForm _Form = new MainForm())
            {
                // Reading Handle creates the form's window before anything is logged into it.
                Assert.NotEqual(System.IntPtr.Zero, _Form.Handle);
                AgentLogicController.InitializeLogging(_Form.AppendLog);
                for (int i = 1; i <= 5; i++)
                {
                    LogManager.GetLogger("test").Info("line " + i);
                }
                // Queued window messages are pumped before the list is read.
                Application.DoEvents();
                Assert.Equal(new[] { "line 3", "line 4", "line 5" }, ((ListView)_Form.Controls[0]).Items.Cast<ListViewItem>().Select(item => item.Text));
            }
            AgentLogicController.InitializeLogging(null);
        }
    }
}
