using System;
using System.Net;
using System.Net.Sockets;
using FenbeRex.SAAgentCommon;
using FenbeRex.SAInfrastructure.AgentConfiguration;
using FenbeRexServer;
using Xunit;

// The agent's configuration is one singleton, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenbeRex.AgentWorker.Network.Tests
{
    /// <summary>
    /// Starts the stand-in server on a loopback port and gives each test a fresh configuration.
    /// </summary>
    public abstract class StandInTestBase : IDisposable
    {
        protected StandInServer m_Server = new StandInServer();
        protected string m_ServerUrl;
        protected AgentCommunicationConfig m_Config = new AgentCommunicationConfig();

        protected StandInTestBase()
        {
            m_ServerUrl = "http://127.0.0.1:" + FreePort();
            m_Server.Start(m_ServerUrl + "/");
            CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication = m_Config;
        }

        public virtual void Dispose()
        {
            m_Server.Stop();
        }

        /// <summary>
        /// A loopback URL where nothing listens.
        /// </summary>
        protected static string ClosedUrl()
        {
            return "http://127.0.0.1:" + FreePort();
        }

        private static int FreePort()
        {
            TcpListener l_oListener = new TcpListener(IPAddress.Loopback, 0);
            l_oListener.Start();
            int port = ((IPEndPoint)l_oListener.LocalEndpoint).Port;
            l_oListener.Stop();
            return port;
        }
    }
}
