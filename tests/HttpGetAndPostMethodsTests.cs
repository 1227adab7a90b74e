/*
 * Calls HttpGetAndPostMethods directly against m_Server, whose answer echoes the method, the raw
 * URL and the body, so each expected string shows exactly what was sent. Failures are provoked
 * with ClosedUrl, a loopback port where nothing listens, and with a negative timeout.
 */
using System;
using System.Text;
using FenbeRex.SAInfrastructure.AgentConfiguration;
using Xunit;

namespace FenbeRex.AgentWorker.Network.Tests
{
    public class HttpGetAndPostMethodsTests : StandInTestBase
    {
        private HttpGetAndPostMethods m_Http = new HttpGetAndPostMethods();
        private byte[] m_Body = Encoding.UTF8.GetBytes("<report/>");

        [Fact]
        public void PostToServerReturnsTheAnswerToThePostedBody()
        {
            string szResponse = null;
            Assert.True(m_Http.PostToServer(m_ServerUrl + "/AgentServlet?a=1", new NetworkParameters(), m_Body, ref szResponse));
            // The echo is built as "method rawURL body": the POST body "<report/>" follows the
            // path and its query.
            Assert.Equal("POST /AgentServlet?a=1 <report/>", szResponse);

            Assert.False(m_Http.PostToServer(ClosedUrl() + "/AgentServlet", new NetworkParameters(), m_Body, ref szResponse));
        }

        [Fact]
        public void GetRequestReturnsTheAnswerAndAnEmptyOneWhenNothingListens()
        {
            string szResponse = null;
            Assert.True(m_Http.GetRequest(m_ServerUrl + "/AgentServlet?a=1", new NetworkParameters(), ref szResponse));
            // A GET carries no body, so the echo ends in a trailing space.
            Assert.Equal("GET /AgentServlet?a=1 ", szResponse);

            Assert.False(m_Http.GetRequest(ClosedUrl() + "/AgentServlet", new NetworkParameters(), ref szResponse));
            // A failed GET resets szResponse to empty and does not keep the earlier answer.
            Assert.Equal(string.Empty, szResponse);
        }

        [Fact]
        public void ARequestGoesThroughTheConfiguredProxy()
        {
            // Nothing listens at the target, so only the proxy can answer, and it sees the whole URL.
            NetworkParameters l_oProxy = new NetworkParameters { ProxyAddress = "127.0.0.1", ProxyPort = new Uri(m_ServerUrl).Port };
            // The proxy port is m_Server's, so the answer comes from m_Server.
            string szTarget = ClosedUrl() + "/AgentServlet";
            string szResponse = null;
            Assert.True(m_Http.GetRequest(szTarget, l_oProxy, ref szResponse));
            Assert.Equal("GET " + szTarget + " ", szResponse);
        }

        [Fact]
        public void ANegativeTimeoutFailsTheRequestBeforeItIsSent()
        {
            // m_Config is the fresh per-test configuration, so the negative timeout does not leak
            // into other tests. An empty m_Server.Lines shows that both calls fail before any
            // request arrives.
            m_Config.m_oAgentHttpConfig.HttpTimeOut = -5;
            string szResponse = null;
            Assert.False(m_Http.PostToServer(m_ServerUrl + "/AgentServlet", new NetworkParameters(), m_Body, ref szResponse));
            Assert.False(m_Http.GetRequest(m_ServerUrl + "/AgentServlet", new NetworkParameters(), ref szResponse));
            Assert.Empty(m_Server.Lines);
        }
    }
}
