namespace FenbeRex.AgentObjectsManager.Configuration
{
    /// <summary>
    /// The agent's HTTP state, held through CSingleton.
    /// </summary>
    public class HttpGetReqHandler
    {
        public bool UseRds { get; set; }
        public bool ReadHttpConf { get; set; }
    }
}
