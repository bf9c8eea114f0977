using System.IO;
using aqua.ProcessEngine.WebServiceProxy;

namespace aqua.ProcessEngine.CommonLib
{
    /// <summary>
    /// Calls back to the server on behalf of one process element execution.
    /// </summary>
    public class AquaCallbackHelper
    {
        private readonly string _AgentCode;

        private readonly aquaAgentWebservice _WebService;

        private readonly int _ProcessElementExecutionId;

        public AquaCallbackHelper(string agentCode, aquaAgentWebservice webService, int processElementExecutionId)
        {
            _AgentCode = agentCode;
            _WebService = webService;
            _ProcessElementExecutionId = processElementExecutionId;
        }

        /// <summary>
        /// Fetches the script file that the info names.
        /// </summary>
        public AttachedScriptFileWeb GetAttachedFileForInfo(AttachedScriptFileInfoWeb info)
        {
            return _WebService.GetAttachedScriptFile(_AgentCode, _ProcessElementExecutionId, info.Id);
        }

        /// <summary>
        /// Uploads data as an attachment of the execution.
        /// </summary>
        public void AddExecutionAttachment(byte[] data, string fileName, string fileType)
        {
            _WebService.AddExecutionAttachment(_AgentCode, _ProcessElementExecutionId, fileName, fileType, data);
        }

        /// <summary>
        /// Uploads a file under its name and extension.
        /// </summary>
        public void AddExecutionAttachment(string filePath)
        {
            AddExecutionAttachment(File.ReadAllBytes(filePath), Path.GetFileName(filePath), Path.GetExtension(filePath));
        }
    }
}
