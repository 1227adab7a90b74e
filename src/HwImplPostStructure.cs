namespace FenbeRex.AgentObjectsManager
{
    /// <summary>
    /// Told the outcome of a sent message: the server's answer, or an empty string on failure.
    /// </summary>
    public delegate void PostFinalizeOperation(object pResponse, bool bSuccess);

    /// <summary>
    /// One message for PostToServerMsgQ. The URL is the server's or the relay's, then the servlet
    /// name, then the tail.
    /// </summary>
    public class HwImplPostStructure
    {
        public string m_ServletName;
        public string m_UrlTail;
        public byte[] m_HandlerData;
        public bool m_bPost;
        public bool m_bUseRds;
        public bool m_AddRdsNameToUrlTail;
        public bool m_bForceSendRequestInDisableAgentState;
        public string m_ActionDescription;
        public PostFinalizeOperation PostFinalizeOperationDelegate;
    }
}
