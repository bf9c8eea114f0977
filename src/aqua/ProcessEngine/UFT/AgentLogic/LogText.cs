using System;

namespace aqua.ProcessEngine.UFT.AgentLogic
{
    /// <summary>
    /// The second argument asks the receiver to mark the text as highlighted.
    /// </summary>
    public delegate void LogText(String _text, bool _highlight);	// Defines a delegate type

}
