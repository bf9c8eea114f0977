/*
 * Entry point that enables visual styles and then runs MainForm's message loop until the window
 * closes.
 */
using System;
using System.Windows.Forms;

namespace aqua.ProcessEngine.UFT.Agent
{
    /// <summary>
    /// Starts the agent's window.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WinForms needs a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
