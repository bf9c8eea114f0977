using System;
using System.Drawing;
using System.Windows.Forms;
using aqua.ProcessEngine.UFT.AgentLogic;

namespace aqua.ProcessEngine.UFT.Agent
{
    /// <summary>
    /// Shows the agent's log and runs the worker threads while it is open.
    /// </summary>
    public class MainForm : Form
    {
        private readonly ListView _LogList = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None };

        public MainForm()
        {
            Text = AgentConfiguration.WindowTitle;
            Size = new Size(800, 450);
            _LogList.Columns.Add("Log", 780);
            Controls.Add(_LogList);
        }

        /// <summary>
        /// Appends a log line (highlighted as success, else as failure), dropping the oldest past the maximum.
        /// </summary>
        public void AppendLog(string text, bool highlight)
        {
            // Posted, as workers log from their threads, even while the window waits for them to stop.
            BeginInvoke((Action)(() =>
            {
                _LogList.Items.Add(new ListViewItem(text) { ForeColor = highlight ? Color.DarkGreen : Color.Red }).EnsureVisible();
                while (_LogList.Items.Count > AgentConfiguration.MaxGUILogEntries)
                {
                    _LogList.Items.RemoveAt(0);
                }
            }));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            AgentLogicController.InitializeLogging(AppendLog);
            string _Explanation;
            if (!AgentLogicController.CheckVersion(out _Explanation))
            {
                MessageBox.Show(_Explanation, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                BeginInvoke((Action)Close);
                return;
            }
            AgentLogicController.InitializeWorkerThreads();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            AgentLogicController.ShutDownWorkerThreads();
            base.OnFormClosing(e);
        }
    }
}
