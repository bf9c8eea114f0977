// Stand-in for UFT's automation server, which can't be had here (no UFT, no COM). It plays an opened
// test from its *.mts scripts: the run lasts the sum of their "Wait N" lines and fails with the first
// line holding micFail, else passes; it writes one results file into the results location.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace QuickTest
{
    public class ApplicationClass : Application, Test, LastRunResults, ParameterDefinitions, Parameters, Options, RunOptions, AutoExportReportConfigOptions
    {
        private string _TestPath, _ResultsPath, _Status, _LastError;

        private DateTime _End;

        private bool _Launched;

        /// <summary>
        /// How many instances are launched and not quit, as UFT processes left running would be.
        /// </summary>
        public static int Running;

        /// <summary>
        /// OpenInReadOnlyMode and SaveCurrent are ignored here; the real Open uses them to lock the
        /// test and to save the test already open.
        /// </summary>
        public void Open(string TestPath, bool OpenInReadOnlyMode, bool SaveCurrent)
        {
            if (!File.Exists(System.IO.Path.Combine(TestPath, "Test.tsp")))
            {
                throw new FileNotFoundException("Cannot open the test: no Test.tsp in " + TestPath);
            }
            _TestPath = TestPath;
        }

        /// <summary>
        /// The Parameters argument is ignored in this stub, whereas the real Run passes it to the
        /// test as its input parameters.
        /// </summary>
        public void Run(object ResultsOptions, bool WaitOnReturn, object Parameters)
        {
            _ResultsPath = ((RunResultsOptions)ResultsOptions).ResultsLocation;
            Directory.CreateDirectory(_ResultsPath);
            string[] _Lines = Directory.GetFiles(_TestPath, "*.mts", SearchOption.AllDirectories).SelectMany(File.ReadAllLines).Select(l => l.Trim()).ToArray();
            int _Seconds = _Lines.Select(l => Regex.Match(l, @"^Wait\W*(\d+)", RegexOptions.IgnoreCase)).Where(m => m.Success).Sum(m => int.Parse(m.Groups[1].Value));
            _LastError = _Lines.FirstOrDefault(l => l.Contains("micFail"));
            File.WriteAllText(System.IO.Path.Combine(_ResultsPath, "Results.txt"), "Test: " + _TestPath + Environment.NewLine + "Started: " + DateTime.Now + Environment.NewLine);
            _Status = "Running";
            _End = DateTime.Now.AddSeconds(_Seconds);
            while (WaitOnReturn && IsRunning)
            {
                Thread.Sleep(100);
            }
        }

        public bool IsRunning
        {
            get
            {
                if (_Status == "Running" && DateTime.Now >= _End)
                {
                    _Status = _LastError == null ? "Passed" : "Failed";
                }
                return _Status == "Running";
            }
        }

        public void Stop()
        {
            if (IsRunning)
            {
                _Status = "Stopped";
            }
        }

        public string Status
        {
            get { return IsRunning ? "Running" : _Status; }
        }

        string LastRunResults.Path { get { return _ResultsPath; } }

        public string LastError { get { return _LastError; } }

        public Test Test { get { return this; } }

        public LastRunResults LastRunResults { get { return this; } }

        public ParameterDefinitions ParameterDefinitions { get { return this; } }

        public Parameters GetParameters() { return this; }

        public IEnumerator GetEnumerator() { return new object[0].GetEnumerator(); }

        public Options Options { get { return this; } }

        RunOptions Options.Run { get { return this; } }

        public AutoExportReportConfigOptions AutoExportReportConfig { get { return this; } }

        /// <summary>
        /// Launch only counts instances here, whereas the real Launch starts the application
        /// process.
        /// </summary>
        public void Launch()
        {
            if (!_Launched)
            {
                _Launched = true;
                Interlocked.Increment(ref Running);
            }
        }

        public void Quit()
        {
            if (_Launched)
            {
                _Launched = false;
                Interlocked.Decrement(ref Running);
            }
        }

        /// <summary>
        /// This property and the settings below are only stored here; the real ones change the
        /// application's window and its run and report behaviour.
        /// </summary>
        public bool Visible { get; set; }

        public string RunMode { get; set; }

        public bool ViewResults { get; set; }

        public string ImageCaptureForTestResults { get; set; }

        public bool AutoExportResults { get; set; }

        public bool StepDetailsReport { get; set; }

        public bool DataTableReport { get; set; }

        public bool LogTrackingReport { get; set; }
    }

    public class RunResultsOptionsClass : RunResultsOptions
    {
        public string ResultsLocation { get; set; }
    }
}
