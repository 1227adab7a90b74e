using System;

namespace FenbeRex.SAInfrastructure.AgentConfiguration
{
    /// <summary>
    /// The agent's configuration, held through CSingleton and filled in by the agent. A fresh one can
    /// send: every part exists, and the timeout of 0 keeps the request's own default.
    /// </summary>
    public class AgentConfig
    {
        public AgentCommunicationConfig m_AgentCommunication = new AgentCommunicationConfig();
    }

    public class AgentCommunicationConfig
    {
        public AgentHttpConfig m_oAgentHttpConfig = new AgentHttpConfig();
        public AgentSettingsConfig m_oAgentSettingsConfig = new AgentSettingsConfig();
    }

    public class AgentHttpConfig
    {
        /// <summary>
        /// Timeout of one request in milliseconds. 0 keeps the request's own default.
        /// </summary>
        public int HttpTimeOut { get; set; } = 0;
        public NetworkParameters FenbeRexServerNetworkParameters { get; set; } = new NetworkParameters();
        public NetworkParameters FenbeRexRdsNetworkParameters { get; set; } = new NetworkParameters();
        public string FenbeRexRdsName { get; set; } = string.Empty;
    }

    public class AgentSettingsConfig
    {
        /// <summary>
        /// "Y", "1" or "YES", in any letter case, disables the agent.
        /// </summary>
        public string DisableAgent { get; set; } = string.Empty;
        public string SenderID { get; set; } = string.Empty;
    }

    /// <summary>
    /// Address of one server and the proxy that leads to it. No proxy address means a direct
    /// connection.
    /// </summary>
    public class NetworkParameters : ICloneable
    {
        public string URL { get; set; }
        public string ProxyAddress { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
