namespace FenbeRex.AgentObjectsManager.PresentationManager
{
    /// <summary>
    /// Who the agent is to the server.
    /// </summary>
    public class loginInformationType
    {
        public string SenderID { get; set; }
    }
}
