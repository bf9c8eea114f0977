/*
 * Runs one background poller thread that asks the web service for a task for this agent code,
 * unpacks the task's script files into a per-execution temp directory, drives the test Application
 * through COM in hidden mode and reports status and result files back. StartExecutionPoller must
 * run first: it checks the configuration, creates the shared _WebService and starts
 * ExecutionThread. StopExecution clears _KeepExecuting and waits for _StillWorking to fall. While
 * a test runs, a timer sends in-progress updates, and an abort request for the same execution id
 * sets _aborted, which the wait loop checks. The keepalive worker's AgentStatus is Busy during a
 * task and Ready otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using aqua.ProcessEngine.CommonLib;
using aqua.ProcessEngine.WebServiceProxy;
using aqua.Utils;
using log4net;
using QuickTest;

namespace aqua.ProcessEngine.UFT.AgentLogic
{
    /// <summary>
    /// Gets tasks and executes them. 
    /// Reports update back while running and after execution.
    /// </summary>
    public class UFTExecutionWorker
    {
        /// <summary>
        /// Logging instance of this class.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof (UFTExecutionWorker));

        /// <summary>
        /// Private key (of the key pair).
        /// </summary>
        private const string _PrivateKeyString = "<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";

        /// <summary>
        /// Indicator to for variables inside file.
        /// </summary>
        private const string _VariableMarker = "&";

        /// <summary>
        /// Is working on a task (still running?).
        /// </summary>
        private static volatile bool _StillWorking = false;

        /// <summary>
        /// When true keep Execution running.
        /// </summary>
        private static volatile bool _KeepExecuting = false;

        /// <summary>
        /// Service reference.
        /// </summary>
        private static aquaAgentWebservice _WebService;

        /// <summary>
        /// Here the execution poller thread is kept.
        /// </summary>
        private static Thread _ExecutionPollerThread;

        /// <summary>
        /// Abort due to server request
        /// </summary>
        private static volatile bool _aborted;

        /// <summary>
        /// Startup execution poller.
        /// </summary>
        public static void StartExecutionPoller()
        {
            // On a bad configuration no thread starts and _WebService stays null; StopExecution
            // then returns at once because _StillWorking is still false.
            if (!AgentConfiguration.CheckConfigurationIsOK())
            {
                _Log.Error("Error in Configuration, check log for details.");
                return;
            }

            // This single proxy is shared by the poller thread and the abort-check timer
            // callbacks.
            _WebService = new aquaAgentWebservice();
            _WebService.Url = AgentConfiguration.AquaServiceUrl;

            _ExecutionPollerThread = new Thread(ExecutionThread);
            // Set before Start so the new thread's loop condition is already true on its first
            // check.
            _KeepExecuting = true;
            _ExecutionPollerThread.Start();

            _Log.Info("Execution Thread started.");
        }

        /// <summary>
        /// Stop the execution poller
        /// </summary>
        public static void StopExecution()
        {
            // This only ends the loop after the current iteration; a running test is not
            // interrupted, so this call can block until the test, its reporting and its uploads
            // finish.
            _KeepExecuting = false;
            while (_StillWorking)
            {
                Thread.Sleep(100);
            }

            _Log.Info("Execution Thread stopped.");
        }

        /// <summary>
        /// Thread method to execute polling.
        /// </summary>
        private static void ExecutionThread()
        {
            // Cleared only after the loop exits, which is what StopExecution waits for.
            _StillWorking = true;
            // Counts every iteration, busy or idle; "No Task available" is logged only when _i is
            // a multiple of 10, e.g. 0, 10, 20.
            int _i = 0;

            while (_KeepExecuting)
            {
                UFTTaskWeb utask = null;
                try
                {
                    // A service error leaves utask null, so this pass takes the idle branch and
                    // retries after one second.
                    utask = _WebService.GetUFTTask(AgentConfiguration.AgentCode);
                }
                catch (Exception ex)
                {
                    _Log.Error("Exception during getting of task.", ex);
                }

                if (utask != null)
                {
                    System.Threading.Timer toCheckAborted = null;
                    Application uft = null;
                    try
                    {
                        // Bound to this execution id; used below to download the script files and
                        // upload the results.
                        AquaCallbackHelper callbackHelper = new AquaCallbackHelper(AgentConfiguration.AgentCode, _WebService, utask.ProcessElementExecutionId);
                        _Log.Info("Received Task.");

                        UFTKeepaliveWorker.AgentStatus = AgentServerExecutionStatus.Busy;
                        // Reset for each task so an abort of the previous task does not stop this
                        // one.
                        _aborted = false;
                        
                        // Start processing of a new UFT test
                        // Create corresponding Directories in TempDirectory
                        String tempDir = AgentConfiguration.TempDirectory + Path.DirectorySeparatorChar + "PEE" + utask.ProcessElementExecutionId;
                        // With TempDirectory C:\tmp and execution id 42 this gives C:\tmp\PEE42
                        // and C:\tmp\PEE42\Upload; every file left in Upload is attached after the
                        // run.
                        String resDir = tempDir + Path.DirectorySeparatorChar + "Upload";

                        if (Directory.Exists(tempDir))
                        {
                            // Leftovers from an earlier run with the same execution id are removed
                            // recursively before extraction.
                            Directory.Delete(tempDir, true);
                        }
                        Directory.CreateDirectory(tempDir);
                        Directory.CreateDirectory(resDir);
                        // Extract files from UFT Archive and Save in Directory
                        Boolean zipfile = true;
                        // Order matters: the first script file is unpacked as a zip into tempDir,
                        // and all later ones are written as plain files by name.
                        foreach (AttachedScriptFileInfoWeb attachedScriptFileInfoWeb in utask.ProcessElement.ScriptFiles)
                        {
                            AttachedScriptFileWeb attachedfile = callbackHelper.GetAttachedFileForInfo(attachedScriptFileInfoWeb);
                            // First file expected to be a zip archive
                            if (zipfile)
                            {
                                CompressionHelper.ExpandFilesFromZip(tempDir, attachedfile.Data);
                                zipfile = false;
                            }
                            else
                            {
                                // ResolvePathInside throws IOException for a name that leads
                                // outside tempDir; the catch below then reports the task as
                                // Failed.
                                File.WriteAllBytes(ResolvePathInside(tempDir, attachedfile.FileName), attachedfile.Data);
                            }
                        }
                        // Running is reported before the Application is launched.
                        SendStatusUpdateWithLogMessage(utask.ProcessElementExecutionId, ProcessElementExecutionStatus.Running, "Starting execution", ExecutionLogMessageType.Info);

                        // start UFT locally in hidden mode
                        uft = new Application();
                        // Launches the Application, hides it and opens the test from the extracted
                        // directory.
                        uft.Launch();
                        uft.Visible = false;
                        uft.Open(tempDir);

                        // Parameters come from the test's own definitions and are passed back
                        // unchanged to Test.Run.
                        Parameters args = uft.Test.ParameterDefinitions.GetParameters();
                        // Screenshots are captured only on error, the run mode is Fast, and the
                        // results are not shown when the run ends.
                        uft.Options.Run.ImageCaptureForTestResults = "OnError";
                        uft.Options.Run.RunMode = "Fast";
                        uft.Options.Run.ViewResults = false;

                        RunResultsOptions resultsOpt = new RunResultsOptions();
                        // Results go to tempDir\Res1; the actual path is read back later through
                        // LastRunResults.Path.
                        resultsOpt.ResultsLocation = tempDir + Path.DirectorySeparatorChar + "Res1";

                        AutoExportReportConfigOptions reportConf = uft.Options.Run.AutoExportReportConfig;
                        reportConf.AutoExportResults = true;
                        reportConf.StepDetailsReport = true;
                        reportConf.DataTableReport = true;
                        reportConf.LogTrackingReport = true;

                        // start test
                        uft.Test.Run(resultsOpt, false, args);
                        // Reports progress and turns a server's abort request for this execution into _aborted.
                        toCheckAborted = new System.Threading.Timer(state => { if (SendInProgressStatusAndCheckForAbort(utask.ProcessElementExecutionId, new List<ExecutionLogMessage>())) _aborted = true; },
                                                                   null, AgentConfiguration.KeepAliveSendingFrequencyMs, AgentConfiguration.KeepAliveSendingFrequencyMs);

                        
                        // wait for execution to finish
                        while (uft.Test.IsRunning && !_aborted)
                        {
                            // Checks once per second; the loop ends when the run stops or when the
                            // timer has set _aborted. The timer first fires after
                            // KeepAliveSendingFrequencyMs (30000 by default), so an abort can take
                            // that long plus about one second to be noticed.
                            Console.WriteLine(uft.Test.LastRunResults.Status);
                            Thread.Sleep(1000);
                        }

                        // On abort no final status is sent from here; Stop errors are ignored, and
                        // the partial results are still zipped and uploaded below.
                        if (_aborted)
                        {
                            try
                            {
                                uft.Test.Stop();
                            }
                            catch (Exception)
                            {
                            }
                            _Log.Info("Task has been aborted by the user.");
                        }
                        else
                        {

                            // The prefix match ignores case, so "Passed" or "PASS" count as
                            // success and any other status goes to the else branch.
                            if (uft.Test.LastRunResults.Status.StartsWith("pass", StringComparison.InvariantCultureIgnoreCase))
                            {
                                SendStatusUpdateWithLogMessage(utask.ProcessElementExecutionId, ProcessElementExecutionStatus.Finished, "Script finished with status 'Pass'", ExecutionLogMessageType.Success);
                            }
                            else
                            {
                                // Two updates are sent: the first keeps the status Running and
                                // logs the final status text, the second sets Failed with
                                // LastError.
                                SendStatusUpdateWithLogMessage(utask.ProcessElementExecutionId, ProcessElementExecutionStatus.Running, String.Format("Script finished with status '{0}'", uft.Test.LastRunResults.Status), ExecutionLogMessageType.Ignore);
                                SendStatusUpdateWithLogMessage(utask.ProcessElementExecutionId, ProcessElementExecutionStatus.Failed, String.Format("Reported error: {0}", uft.Test.LastRunResults.LastError), ExecutionLogMessageType.Ignore);

                            }

                            _Log.Info("Task execution has been finished.");
                        }
            


                    // Process Results
                        string resultPath = uft.Test.LastRunResults.Path;
                        // The results path is taken from the Application before Quit, then the
                        // whole directory is zipped and attached as UFTResult.zip.
                        uft.Quit();
                        callbackHelper.AddExecutionAttachment(CompressionHelper.CompressAllFiles(resultPath), "UFTResult.zip", ".zip");
                        // Send all files as attachments
                        DirectoryInfo dirInfo = new DirectoryInfo(resDir);
                        // Every file under Upload, including files in subdirectories, is attached
                        // by its full path.
                        foreach (var f in dirInfo.GetFiles("*", SearchOption.AllDirectories))
                        {
                            callbackHelper.AddExecutionAttachment(f.FullName);
                        }
                        // Ready is set only after all uploads; the catch sets it for the failure
                        // path.
                        UFTKeepaliveWorker.AgentStatus = AgentServerExecutionStatus.Ready;
                    }
                    catch (Exception ex)
                    {
                        // uft is still null when the failure came before the Application was
                        // created, e.g. during download or extraction.
                        if (uft != null)
                        {
                            try
                            {
                                // Quits UFT when the error came before the normal Quit; an error
                                // from quitting it again is ignored.
                                uft.Quit();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Any exception, including one from the uploads, reports the execution as
                        // Failed with the exception message; a failed send is only logged.
                        UFTKeepaliveWorker.AgentStatus = AgentServerExecutionStatus.Ready;
                        SendStatusUpdateWithLogMessage(utask.ProcessElementExecutionId, ProcessElementExecutionStatus.Failed,
                                                             "A problem occured while executing the UFT script:\n" + ex.Message, ExecutionLogMessageType.HasError);
                        _Log.Error("A problem occured while the UFT script: " + ex.Message, ex);
                    }
                    finally
                    {
                        // The timer is null if the failure came before Test.Run; disposing it
                        // stops further in-progress updates for this execution.
                        if (toCheckAborted != null)
                        {
                            toCheckAborted.Dispose();
                        }
                    }
                }
                else
                {
                    if (_i % 10 == 0)
                    {
                        _Log.Info("No Task available.");
                    }

                    // The one-second pause applies only when there is no task; after a task the
                    // next poll follows at once.
                    Thread.Sleep(1000);
                }

                _i++;
            }

            // Reached only after _KeepExecuting is false and the current iteration has finished.
            _StillWorking = false;
        }

        /// <summary>
        /// Combines a directory and a file name and makes sure the result lies within that directory.
        /// </summary>
        /// <param name="baseDir">Directory the file has to be placed in.</param>
        /// <param name="fileName">Relative file name.</param>
        private static string ResolvePathInside(string baseDir, string fileName)
        {
            // The base is normalized to end in exactly one separator, so C:\tmp\PEE4\ does not
            // match C:\tmp\PEE42\a.txt as a prefix.
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments: base C:\tmp\PEE42\ with "..\x.txt" becomes
            // C:\tmp\x.txt, which fails the check below.
            string fullPath = Path.GetFullPath(basePath + fileName);
            // The comparison ignores case, as Windows paths do.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Attached file name points outside the working directory: " + fileName);
            }
            return fullPath;
        }

        /// <summary>
        /// Send status update with one log message.
        /// </summary>
        /// <param name="id">Id of process element execution in server.</param>
        /// <param name="status">Current status</param>
        /// <param name="msgText">Text for message to log.</param>
        /// <param name="level">Trace level.</param>
        private static void SendStatusUpdateWithLogMessage(int id, ProcessElementExecutionStatus status, string msgText, ExecutionLogMessageType level)
        {            
            // Builds an update carrying exactly one log message, stamped with local time and the
            // category "UFT agent".
            UFTProcessElementStatusUpdateWeb _Update = new UFTProcessElementStatusUpdateWeb();
            _Update.ProcessElementExecutionId = id;
            _Update.ExecutionStatus = status;

            ExecutionLogMessage _LogMessage = new ExecutionLogMessage();
            _LogMessage.Message = msgText;
            _LogMessage.OccurrenceTime = DateTime.Now;
            _LogMessage.Type = level;
            _LogMessage.Category = "UFT agent";

            _Update.ExecutionLogMessages = new ExecutionLogMessage[] { _LogMessage };

            try
            {
                // The returned execution request is ignored here; abort requests are only acted on
                // through SendInProgressStatusAndCheckForAbort.
                _WebService.SendUpdateUFT(AgentConfiguration.AgentCode, _Update);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a lost update never ends the task.
                _Log.Error("Error during sending of status update for process element execution id :" + _Update.ProcessElementExecutionId.ToString(), ex);
            }
        }

        /// <summary>
        /// Sends a status update (for executing in status, mostly stdout, stderr) and check for an execution request (e.g. abort) from server.
        /// </summary>
        /// <param name="executionId">Execution ID in server system.</param>
        /// <param name="logMessages">Log messages to send.</param>
        private static bool SendInProgressStatusAndCheckForAbort(int executionId, List<ExecutionLogMessage> logMessages)
        {
            UFTProcessElementStatusUpdateWeb _Update = new UFTProcessElementStatusUpdateWeb();
            // The timer passes an empty list, so these updates carry no messages and mainly serve
            // to ask the server for requests.
            _Update.ExecutionLogMessages = logMessages.ToArray();
            _Update.ExecutionStatus = ProcessElementExecutionStatus.Running;
            _Update.ProcessElementExecutionId = executionId;

            try
            {
                ExecutionRequest _UFTExecutionRequest = _WebService.SendUpdateUFT(AgentConfiguration.AgentCode, _Update);
                if (_UFTExecutionRequest != null)
                {
                    _Log.Info("Received execution request");
                    // It counts as an abort only when the type is Abort and the ids match; any
                    // other request is logged and ignored.
                    if (_UFTExecutionRequest.Type == ExecutionRequestType.Abort && _UFTExecutionRequest.ProcessElementExecutionId == executionId)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed call counts as no abort; the next timer tick tries again.
                _Log.Error("Error during sending of status update for process element execution id :" + _Update.ProcessElementExecutionId.ToString(), ex);
            }

            return false;
        }
    }
}
