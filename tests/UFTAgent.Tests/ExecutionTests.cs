/*
 * These tests drive the execution worker end to end. Each test queues task folders under the agent
 * directory and starts the poller through RunUntil until a condition on the written files holds.
 * It then checks the tab-separated status lines (state, severity, message) and the attachments
 * under executions/<n>. The tests expect executions to be numbered from 1 in the order their tasks
 * were queued: a, b and c become 1, 2 and 3.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using aqua.ProcessEngine.UFT.AgentLogic;
using Xunit;

namespace UFTAgent.Tests
{
    public class ExecutionTests : AgentTest
    {
        /// <summary>
        /// Queues a task: Script.zip holding Test.tsp and Action1/Script.mts (no zip when script is null, no Test.tsp when it is empty), and Upload/notes.txt.
        /// </summary>
        private void Queue(string task, string script)
        {
            // CreateDirectory makes the missing tasks/<task> parents as well, and Parent then
            // yields the task folder itself.
            string _Dir = Directory.CreateDirectory(Path.Combine(Agent, "tasks", task, "Upload")).Parent.FullName;
            File.WriteAllText(Path.Combine(_Dir, "Upload", "notes.txt"), "notes");
            if (script == null)
            {
                // A plain text file under the zip name cannot be opened as an archive, so the
                // execution fails before UFT runs.
                File.WriteAllText(Path.Combine(_Dir, "Script.zip"), "no zip");
                return;
            }
            using (ZipArchive _Zip = ZipFile.Open(Path.Combine(_Dir, "Script.zip"), ZipArchiveMode.Create))
            {
                // An empty script leaves out Test.tsp, so the archive holds an action but no
                // openable test.
                if (script != "")
                {
                    _Zip.CreateEntry("Test.tsp");
                }
                using (StreamWriter _Writer = new StreamWriter(_Zip.CreateEntry("Action1/Script.mts").Open()))
                {
                    // The script text becomes the body of Action1, for example "Wait 1" or a
                    // Reporter.ReportEvent call.
                    _Writer.WriteLine(script);
                }
            }
        }

        private string[] Status(int execution)
        {
            return Lines("executions/" + execution + "/status.log");
        }

        private string Attachment(int execution, string name)
        {
            return Path.Combine(Agent, "executions", execution.ToString(), "attachments", name);
        }

        /// <summary>
        /// Runs the execution worker until the condition holds, then stops it (which waits for the task in hand).
        /// </summary>
        private static void RunUntil(System.Func<bool> condition)
        {
            UFTExecutionWorker.StartExecutionPoller();
            try
            {
                WaitFor(condition, 60);
            }
            finally
            {
                // Stopping in finally keeps the poller from running on into the next test even
                // when WaitFor gives up.
                UFTExecutionWorker.StopExecution();
            }
        }

        [Fact]
        public void PassingTestIsReportedAndItsResultsAndUploadFilesAreUploaded()
        {
            Queue("t", "Wait 1");
            // Length > 1 waits for the line that follows the initial "Running" one.
            RunUntil(() => Status(1).Length > 1);
            Assert.Equal(new[] { "Running\tInfo\tStarting execution", "Finished\tSuccess\tScript finished with status 'Pass'" }, Status(1));
            Assert.Equal("notes", File.ReadAllText(Attachment(1, "notes.txt")));
            using (ZipArchive _Results = ZipFile.OpenRead(Attachment(1, "UFTResult.zip")))
            {
                // Single also asserts that the results archive holds exactly one entry.
                Assert.Equal("Results.txt", _Results.Entries.Single().FullName);
            }
        }

        [Fact]
        public void FailingTestReportsItsError()
        {
            Queue("t", "Reporter.ReportEvent micFail, \"Login\", \"wrong password\"");
            RunUntil(() => Status(1).Any(l => l.StartsWith("Failed")));
            // Skip(1) drops the "Starting execution" line. The Running/Ignore line carrying UFT's
            // status must come before the Failed line.
            Assert.Equal(new[] { "Running\tIgnore\tScript finished with status 'Failed'", "Failed\tIgnore\tReported error: Reporter.ReportEvent micFail, \"Login\", \"wrong password\"" }, Status(1).Skip(1));
        }

        [Fact]
        public void ErrorFailsTheTaskAndTheNextTaskRuns()
        {
            // The count is taken before the tasks run so that UFT instances from earlier tests
            // don't matter.
            int _Running = QuickTest.ApplicationClass.Running;
            Queue("a", null);
            Queue("b", "");
            Queue("c", "Wait 0");
            RunUntil(() => Status(3).Length > 1);
            // A broken Script.zip yields exactly one status line, with no "Running" line before
            // it.
            Assert.StartsWith("Failed\tHasError\tA problem occured while executing the UFT script", Status(1).Single());
            // The test can't be opened: UFT, launched by then, is quit.
            Assert.StartsWith("Failed\tHasError\tA problem occured while executing the UFT script: Cannot open the test", Status(2).Last());
            Assert.Equal(_Running, QuickTest.ApplicationClass.Running);
            Assert.StartsWith("Finished", Status(3).Last());
        }

        [Fact]
        public void AbortStopsTheRunningTestAndItsResultsAreStillUploaded()
        {
            // "Wait 60" runs far longer than the 30-second bound below, so only the abort can end
            // it in time.
            Queue("t", "Wait 60");
            ConcurrentQueue<string> _Log = new ConcurrentQueue<string>();
            AgentLogicController.InitializeLogging((text, highlight) => _Log.Enqueue(text));
            Stopwatch _Watch = Stopwatch.StartNew();
            RunUntil(() =>
            {
                if (Status(1).Any())
                {
                    // The abort file goes into the execution folder once the execution has logged
                    // a status line. It is rewritten on each check until the abort is logged.
                    File.WriteAllText(Path.Combine(Agent, "executions", "1", "abort"), "");
                }
                return _Log.Contains("Task has been aborted by the user.");
            });
            Assert.InRange(_Watch.Elapsed.TotalSeconds, 0, 30);
            // An aborted run must not report "Finished", yet UFTResult.zip is still expected.
            Assert.DoesNotContain(Status(1), l => l.StartsWith("Finished"));
            Assert.True(File.Exists(Attachment(1, "UFTResult.zip")));
            // Logging is reset so later tests don't feed this queue.
            AgentLogicController.InitializeLogging(null);
        }
    }
}
