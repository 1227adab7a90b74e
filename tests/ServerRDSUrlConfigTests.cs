/*
 * Checks how ServerRDSUrlConfig reads the server and relay settings from the configuration
 * singleton into its Current getters and into the flags passed by ref. No network is involved:
 * each test sets NetworkParameters on a fresh AgentCommunicationConfig and inspects what was read.
 */
using FenbeRex.SAAgentCommon;
using FenbeRex.SAInfrastructure.AgentConfiguration;
using Xunit;

namespace FenbeRex.AgentWorker.Network.Tests
{
    public class ServerRDSUrlConfigTests
    {
        private AgentHttpConfig m_HttpConfig;
        private ServerRDSUrlConfig m_ReadHttpConf = new ServerRDSUrlConfig();

        public ServerRDSUrlConfigTests()
        {
            AgentCommunicationConfig l_oConfig = new AgentCommunicationConfig();
            // xUnit builds a new instance for each test, so this installs a new configuration each
            // time and no settings carry over between tests.
            CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication = l_oConfig;
            m_HttpConfig = l_oConfig.m_oAgentHttpConfig;
        }

        [Fact]
        public void TheServerConfigurationIsLoadedIntoTheGetters()
        {
            m_HttpConfig.FenbeRexServerNetworkParameters = new NetworkParameters { URL = "http://fenberex-server:8080", ProxyAddress = "proxy-host", ProxyPort = 3128 };
            bool bConfigured = true;
            Assert.True(m_ReadHttpConf.ReadFenbeRexServerConfiguration(ref bConfigured));
            Assert.True(bConfigured);
            Assert.Equal("http://fenberex-server:8080", m_ReadHttpConf.CurrentServerUrl);
            Assert.Equal("proxy-host", m_ReadHttpConf.CurrentServerProxyURL);
            Assert.Equal(3128, m_ReadHttpConf.CurrentServerProxyPort);
            // After a server read, CurrentRdsName is the fixed "FenbeRex Server", not a configured
            // relay name.
            Assert.Equal("FenbeRex Server", m_ReadHttpConf.CurrentRdsName);
        }

        [Fact]
        public void AServerProxyWithPortZeroIsClearedAndAServerWithoutUrlIsNotConfigured()
        {
            m_HttpConfig.FenbeRexServerNetworkParameters = new NetworkParameters { URL = "http://fenberex-server:8080", ProxyAddress = "proxy-host", ProxyPort = 0 };
            bool bConfigured = true;
            Assert.True(m_ReadHttpConf.ReadFenbeRexServerConfiguration(ref bConfigured));
            // A proxy with port 0 is treated as absent: CurrentServerProxyURL becomes null even
            // though an address was set.
            Assert.Null(m_ReadHttpConf.CurrentServerProxyURL);

            m_HttpConfig.FenbeRexServerNetworkParameters.URL = "";
            // The same parameters object is edited in place and read again. An empty URL is not an
            // error, since the call still returns true, but it sets bConfigured to false.
            Assert.True(m_ReadHttpConf.ReadFenbeRexServerConfiguration(ref bConfigured));
            Assert.False(bConfigured);
        }

        [Fact]
        public void TheRelayConfigurationIsLoadedAndAProxyWithPortZeroCleared()
        {
            m_HttpConfig.FenbeRexRdsNetworkParameters = new NetworkParameters { URL = "http://fenberex-relay:8443", ProxyAddress = "proxy-host", ProxyPort = 0 };
            m_HttpConfig.FenbeRexRdsName = "relay-1";
            bool bUseRds = true;
            bool bConfigured = true;
            // Reading the relay replaces the Current values with the relay's URL and name, and
            // ProxyPort 0 clears its proxy here as well.
            Assert.True(m_ReadHttpConf.ReadFenbeRexRDSConfiguration(ref bUseRds, ref bConfigured));
            Assert.True(bUseRds && bConfigured);
            Assert.Equal("http://fenberex-relay:8443", m_ReadHttpConf.CurrentServerUrl);
            Assert.Equal("relay-1", m_ReadHttpConf.CurrentRdsName);
            Assert.Null(m_ReadHttpConf.CurrentServerProxyURL);
        }

        [Fact]
        public void ARelayWithoutNameIsNeitherUsedNorConfigured()
        {
            // FenbeRexRdsName keeps its empty default.
            m_HttpConfig.FenbeRexRdsNetworkParameters = new NetworkParameters { URL = "http://fenberex-relay:8443" };
            bool bUseRds = true;
            bool bConfigured = true;
            // The read still succeeds, but a relay with a URL and no name turns both flags from
            // true to false.
            Assert.True(m_ReadHttpConf.ReadFenbeRexRDSConfiguration(ref bUseRds, ref bConfigured));
            Assert.False(bUseRds);
            Assert.False(bConfigured);
        }
    }
}
