/*
 * Client proxy for the server's agent SOAP service, plus the data types it exchanges. Each public
 * method posts one document/literal call through SoapHttpClientProtocol.Invoke. The call is named
 * after the method and namespaced by Ns. Methods with a result cast the first element of the
 * returned array, and void calls discard it. The constructor reads the proxy settings from
 * AgentConfiguration once, so later changes to them don't reach an instance that already exists.
 * The classes and enums below are plain holders that XmlSerializer maps to elements named after
 * their properties.
 */
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using aqua.ProcessEngine.UFT.AgentLogic;

namespace aqua.ProcessEngine.WebServiceProxy
{
    /// <summary>
    /// SOAP client (document/literal, wrapped) of the server's agent web service.
    /// </summary>
    [WebServiceBinding(Name = "aquaAgentWebserviceSoap", Namespace = Ns)]
    public class aquaAgentWebservice : SoapHttpClientProtocol
    {
        /// <summary>
        /// XML namespace of every request and response.
        /// </summary>
        public const string Ns = "urn:aquaAgentWebservice";

        /// <summary>
        /// Sends every call through the configured HTTP proxy, when one is set.
        /// </summary>
        public aquaAgentWebservice()
        {
            // A null or empty host leaves the Proxy property untouched.
            if (!String.IsNullOrEmpty(AgentConfiguration.ProxyHost))
            {
                WebProxy _Proxy = new WebProxy(AgentConfiguration.ProxyHost, AgentConfiguration.ProxyPort);
                // Credentials are attached only when a username is given; the password is then
                // passed as it is, even if empty.
                if (!String.IsNullOrEmpty(AgentConfiguration.ProxyUsername))
                {
                    _Proxy.Credentials = new NetworkCredential(AgentConfiguration.ProxyUsername, AgentConfiguration.ProxyPassword);
                }
                Proxy = _Proxy;
            }
        }

        [SoapDocumentMethod(Ns + "/CheckAgentVersion", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public AgentVersionCheckResult CheckAgentVersion(string agentCode, string agentVersion)
        {
            // Invoke returns the response's values with the return value first, so index 0 is the
            // method's result.
            return (AgentVersionCheckResult)Invoke("CheckAgentVersion", new object[] { agentCode, agentVersion })[0];
        }

        [SoapDocumentMethod(Ns + "/SendKeepAlive", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void SendKeepAlive(string agentCode, KeepAlive keepAlive)
        {
            Invoke("SendKeepAlive", new object[] { agentCode, keepAlive });
        }

        /// <summary>
        /// The next task waiting for this agent, or null when none waits.
        /// </summary>
        [SoapDocumentMethod(Ns + "/GetUFTTask", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public UFTTaskWeb GetUFTTask(string agentCode)
        {
            return (UFTTaskWeb)Invoke("GetUFTTask", new object[] { agentCode })[0];
        }

        /// <summary>
        /// Reports a status update; returns a request of the server (e.g. abort), or null.
        /// </summary>
        [SoapDocumentMethod(Ns + "/SendUpdateUFT", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public ExecutionRequest SendUpdateUFT(string agentCode, UFTProcessElementStatusUpdateWeb update)
        {
            // A null result means the server asks for nothing and the execution goes on.
            return (ExecutionRequest)Invoke("SendUpdateUFT", new object[] { agentCode, update })[0];
        }

        [SoapDocumentMethod(Ns + "/GetAttachedScriptFile", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public AttachedScriptFileWeb GetAttachedScriptFile(string agentCode, int processElementExecutionId, int attachedScriptFileId)
        {
            // attachedScriptFileId is the Id of one AttachedScriptFileInfoWeb from the task's
            // ProcessElement.ScriptFiles.
            return (AttachedScriptFileWeb)Invoke("GetAttachedScriptFile", new object[] { agentCode, processElementExecutionId, attachedScriptFileId })[0];
        }

        [SoapDocumentMethod(Ns + "/AddExecutionAttachment", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void AddExecutionAttachment(string agentCode, int processElementExecutionId, string fileName, string fileType, byte[] data)
        {
            // The byte array is written as base64 text inside the request, so a large file makes
            // the message about a third bigger.
            Invoke("AddExecutionAttachment", new object[] { agentCode, processElementExecutionId, fileName, fileType, data });
        }
    }

    public class AgentVersionCheckResult
    {
        public bool CheckResult { get; set; }
        public string ServerVersion { get; set; }
        public string Explanation { get; set; }
    }

    public class KeepAlive
    {
        public string AgentCode { get; set; }
        public string AgentVersion { get; set; }
        public AquaAgentJobTypes Capability { get; set; }
        public AgentServerExecutionStatus Status { get; set; }
    }

    public class UFTTaskWeb
    {
        public int ProcessElementExecutionId { get; set; }
        public ProcessElementWeb ProcessElement { get; set; }
    }

    public class ProcessElementWeb
    {
        /// <summary>
        /// Only ids are listed here; each file's name and bytes are fetched separately through
        /// GetAttachedScriptFile.
        /// </summary>
        public AttachedScriptFileInfoWeb[] ScriptFiles { get; set; }
    }

    public class AttachedScriptFileInfoWeb
    {
        public int Id { get; set; }
    }

    public class AttachedScriptFileWeb
    {
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }

    public class UFTProcessElementStatusUpdateWeb
    {
        public int ProcessElementExecutionId { get; set; }
        public ProcessElementExecutionStatus ExecutionStatus { get; set; }
        public ExecutionLogMessage[] ExecutionLogMessages { get; set; }
    }

    public class ExecutionLogMessage
    {
        public string Message { get; set; }
        /// <summary>
        /// XmlSerializer writes this as an xs:dateTime value.
        /// </summary>
        public DateTime OccurrenceTime { get; set; }
        public ExecutionLogMessageType Type { get; set; }
        public string Category { get; set; }
    }

    /// <summary>
    /// Returned by SendUpdateUFT; ProcessElementExecutionId names the execution that the request
    /// targets.
    /// </summary>
    public class ExecutionRequest
    {
        public ExecutionRequestType Type { get; set; }
        public int ProcessElementExecutionId { get; set; }
    }

    /// <summary>
    /// XmlSerializer writes enum values by member name, so renaming a member changes what is sent
    /// and what is accepted.
    /// </summary>
    public enum AgentServerExecutionStatus { Ready, Busy }

    public enum AquaAgentJobTypes { Both }

    public enum ProcessElementExecutionStatus { Running, Finished, Failed }

    public enum ExecutionLogMessageType { Info, Success, Ignore, HasError }

    public enum ExecutionRequestType { Abort }
}
