// Stand-in for the test-management server behind aquaAgentWebservice, which can't be had here. It answers
// the agent's SOAP calls from and into a data folder (README.md, "Server stand-in"):
//   mono AgentServer.exe <url-prefix> <data-folder> [serverVersion]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using aqua.ProcessEngine.WebServiceProxy;

namespace AgentServerStub
{
    public class AgentServer
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly HttpListener _Listener = new HttpListener();

        private readonly string _DataDir, _ServerVersion;

        public AgentServer(string prefix, string dataDir, string serverVersion = null)
        {
            _Listener.Prefixes.Add(prefix);
            _DataDir = dataDir;
            _ServerVersion = serverVersion ?? typeof(aquaAgentWebservice).Assembly.GetName().Version.ToString();
        }

        public static void Main(string[] args)
        {
            new AgentServer(args[0], args[1], args.Length > 2 ? args[2] : null).Start();
            Console.WriteLine("Agent server stand-in listening on " + args[0] + " with data in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _Listener.Start();
            _Listener.BeginGetContext(Accept, null);
        }

        private void Accept(IAsyncResult result)
        {
            HttpListenerContext _Context;
            try
            {
                _Context = _Listener.EndGetContext(result);
                _Listener.BeginGetContext(Accept, null);
            }
            catch (Exception)
            {
                return;
            }
            lock (_Listener)
            {
                Answer(_Context);
            }
        }

        public void Stop()
        {
            _Listener.Close();
        }

        /// <summary>
        /// Calls the method named by the request's body element, with its child elements as arguments.
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            XElement _Reply;
            try
            {
                XElement _Call = XDocument.Load(context.Request.InputStream).Descendants(XName.Get("Body", Soap)).Single().Elements().First();
                MethodInfo _Method = GetType().GetMethod(typeof(aquaAgentWebservice).GetMethod(_Call.Name.LocalName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Name);
                object[] _Args = _Method.GetParameters().Select(p => Read(_Call.Elements().FirstOrDefault(e => e.Name.LocalName == p.Name), p.ParameterType)).ToArray();
                Console.WriteLine(_Method.Name + " " + _Args[0]);
                object _Result = _Method.Invoke(this, _Args);
                _Reply = new XElement(XName.Get(_Method.Name + "Response", aquaAgentWebservice.Ns));
                if (_Result != null)
                {
                    // Through a StringWriter: Mono's XDocument writer cannot write base64.
                    StringWriter _Xml = new StringWriter();
                    Serializer(_Method.ReturnType, _Method.Name + "Result", aquaAgentWebservice.Ns).Serialize(_Xml, _Result);
                    _Reply.Add(XElement.Parse(_Xml.ToString()));
                }
            }
            catch (Exception ex)
            {
                string _Message = (ex is TargetInvocationException ? ex.InnerException : ex).Message;
                Console.WriteLine("Fault: " + _Message);
                context.Response.StatusCode = 500;
                _Reply = new XElement(XName.Get("Fault", Soap), new XElement("faultcode", "soap:Server"), new XElement("faultstring", _Message));
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            using (var _Out = context.Response.OutputStream)
            {
                new XElement(XName.Get("Envelope", Soap), new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(XName.Get("Body", Soap), _Reply)).Save(_Out);
            }
        }

        private static XmlSerializer Serializer(Type type, string element, string ns)
        {
            return new XmlSerializer(type, null, new Type[0], new XmlRootAttribute(element) { Namespace = ns }, ns);
        }

        private static object Read(XElement element, Type type)
        {
            // Through a StringReader: Mono's XNode.CreateReader() cannot read base64.
            return element == null ? null : Serializer(type, element.Name.LocalName, element.Name.NamespaceName).Deserialize(new StringReader(element.ToString()));
        }

        private string Agent(string agentCode)
        {
            string _Dir = Path.Combine(_DataDir, agentCode ?? "");
            if (String.IsNullOrEmpty(agentCode) || !Directory.Exists(_Dir))
            {
                throw new Exception("Agent not recognized: " + agentCode);
            }
            return _Dir;
        }

        private string Execution(string agentCode, int id)
        {
            return Path.Combine(Agent(agentCode), "executions", id.ToString());
        }

        /// <summary>
        /// The script files in an execution's folder, named by their path relative to it, in ordinal order.
        /// </summary>
        private static string[] ScriptFiles(string executionDir)
        {
            return Directory.GetFiles(executionDir, "*", SearchOption.AllDirectories).Select(f => f.Substring(executionDir.Length + 1).Replace('\\', '/'))
                .Where(f => f != "status.log" && f != "abort" && !f.StartsWith("attachments/")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        public AgentVersionCheckResult CheckAgentVersion(string agentCode, string agentVersion)
        {
            Agent(agentCode);
            bool _Ok = agentVersion == _ServerVersion;
            return new AgentVersionCheckResult { CheckResult = _Ok, ServerVersion = _ServerVersion, Explanation = _Ok ? null : "Expected agent version " + _ServerVersion + ", got " + agentVersion };
        }

        public void SendKeepAlive(string agentCode, KeepAlive keepAlive)
        {
            File.AppendAllText(Path.Combine(Agent(agentCode), "keepalive.log"), String.Join("\t", keepAlive.AgentVersion, keepAlive.Capability, keepAlive.Status) + "\n");
        }

        public UFTTaskWeb GetUFTTask(string agentCode)
        {
            string _Agent = Agent(agentCode);
            string _Tasks = Path.Combine(_Agent, "tasks");
            string _Task = Directory.Exists(_Tasks) ? Directory.GetDirectories(_Tasks).OrderBy(d => d, StringComparer.Ordinal).FirstOrDefault() : null;
            if (_Task == null)
            {
                return null;
            }
            DirectoryInfo _Executions = Directory.CreateDirectory(Path.Combine(_Agent, "executions"));
            int _Id = _Executions.GetDirectories().Select(d => { int n; return Int32.TryParse(d.Name, out n) ? n : 0; }).DefaultIfEmpty().Max() + 1;
            string _Execution = Path.Combine(_Executions.FullName, _Id.ToString());
            Directory.Move(_Task, _Execution);
            AttachedScriptFileInfoWeb[] _Files = ScriptFiles(_Execution).Select((f, i) => new AttachedScriptFileInfoWeb { Id = i }).ToArray();
            return new UFTTaskWeb { ProcessElementExecutionId = _Id, ProcessElement = new ProcessElementWeb { ScriptFiles = _Files } };
        }

        public AttachedScriptFileWeb GetAttachedScriptFile(string agentCode, int processElementExecutionId, int attachedScriptFileId)
        {
            string _Dir = Execution(agentCode, processElementExecutionId);
            string _Name = ScriptFiles(_Dir)[attachedScriptFileId];
            return new AttachedScriptFileWeb { FileName = _Name, Data = File.ReadAllBytes(Path.Combine(_Dir, _Name)) };
        }

        /// <summary>
        /// Logs the update's messages; answers Abort to a Running update while the execution's folder holds a file named abort.
        /// </summary>
        public ExecutionRequest SendUpdateUFT(string agentCode, UFTProcessElementStatusUpdateWeb update)
        {
            string _Dir = Execution(agentCode, update.ProcessElementExecutionId);
            foreach (ExecutionLogMessage _Message in update.ExecutionLogMessages ?? new ExecutionLogMessage[0])
            {
                File.AppendAllText(Path.Combine(_Dir, "status.log"), String.Join("\t", update.ExecutionStatus, _Message.Type, _Message.Message.Replace('\n', ' ')) + "\n");
            }
            if (update.ExecutionStatus == ProcessElementExecutionStatus.Running && File.Exists(Path.Combine(_Dir, "abort")))
            {
                return new ExecutionRequest { Type = ExecutionRequestType.Abort, ProcessElementExecutionId = update.ProcessElementExecutionId };
            }
            return null;
        }

        public void AddExecutionAttachment(string agentCode, int processElementExecutionId, string fileName, string fileType, byte[] data)
        {
            DirectoryInfo _Dir = Directory.CreateDirectory(Path.Combine(Execution(agentCode, processElementExecutionId), "attachments"));
            File.WriteAllBytes(Path.Combine(_Dir.FullName, Path.GetFileName(fileName)), data);
        }
    }
}
