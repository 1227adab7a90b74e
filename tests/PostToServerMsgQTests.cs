/*
 * Drives PostToServerMsgQ end to end: the configuration singleton is pointed at m_Server or at a
 * closed port, then Init, optional NotifyUrl and Listen run, and messages are enqueued. Each
 * message's callback pushes "success answer" into m_Callbacks. The tests then compare those
 * strings and m_Server.Lines to prove what was sent, where, with which URL and in which order.
 */
using System.Collections.Concurrent;
using System.Text;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.SAAgentCommon;
using Xunit;

namespace FenbeRex.AgentWorker.Network.Tests
{
    public class PostToServerMsgQTests : StandInTestBase
    {
        private PostToServerMsgQ m_Queue = new PostToServerMsgQ();
        private BlockingCollection<string> m_Callbacks = new BlockingCollection<string>();

        /// <summary>
        /// The queue is stopped before the base class closes the server.
        /// </summary>
        public override void Dispose()
        {
            m_Queue.Stop();
            base.Dispose();
        }

        /// <summary>
        /// Sets the queue going as the agent does: Init with the server, the relay if any through
        /// NotifyUrl, then Listen.
        /// </summary>
        private void StartQueue(string szServerUrl, string szRelayUrl)
        {
            // SenderID contains a space and a slash, so escaping shows in the RemoteAccess.jsp
            // URL: "agent 1/a" arrives as "agent%201%2Fa".
            m_Config.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.URL = szServerUrl;
            m_Config.m_oAgentSettingsConfig.SenderID = "agent 1/a";
            HttpGetReqHandler l_oHandler = CSingleton<HttpGetReqHandler>.CreateInstance();
            Assert.True(m_Queue.Init(ref l_oHandler));
            // The relay is read and notified after Init but before Listen.
            if (szRelayUrl != null)
            {
                m_Config.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters.URL = szRelayUrl;
                m_Config.m_oAgentHttpConfig.FenbeRexRdsName = "relay 1";
                ServerRDSUrlConfig l_oReadHttpConf = new ServerRDSUrlConfig();
                bool bUseRds = true;
                bool bConfigured = true;
                Assert.True(l_oReadHttpConf.ReadFenbeRexRDSConfiguration(ref bUseRds, ref bConfigured));
                l_oReadHttpConf.m_CurrentServerRDSConf.m_UseRds = bUseRds;
                l_oReadHttpConf.m_CurrentServerRDSConf.m_RdsConfigured = bConfigured;
                m_Queue.NotifyUrl(ref l_oReadHttpConf.m_CurrentServerRDSConf);
            }
            Assert.True(m_Queue.Listen());
        }

        private HwImplPostStructure Message(string szUrlTail, bool bPost)
        {
            return new HwImplPostStructure
            {
                m_ServletName = "AgentServlet",
                m_UrlTail = szUrlTail,
                m_bPost = bPost,
                m_HandlerData = Encoding.UTF8.GetBytes("<report/>"),
                PostFinalizeOperationDelegate = delegate (object pResponse, bool bSuccess) { m_Callbacks.Add(bSuccess + " " + pResponse); }
            };
        }

        private HwImplPostStructure RemoteAccessStatus(string szStatus)
        {
            // A status carries no delegate and no tail, so a test can only observe it through
            // m_Server.Lines.
            return new HwImplPostStructure { m_ServletName = "RemoteAccess.jsp", m_HandlerData = Encoding.ASCII.GetBytes(szStatus) };
        }

        private string NextCallback()
        {
            string szCallback = null;
            // Waits up to 20000 ms, so a missing callback fails the test instead of hanging it.
            Assert.True(m_Callbacks.TryTake(out szCallback, 20000), "no callback");
            return szCallback;
        }

        [Fact]
        public void QueuedPostAndGetCallBackWithTheServersAnswers()
        {
            StartQueue(m_ServerUrl, null);
            Assert.True(m_Queue.Enqueue(Message("?action=report", true)));
            Assert.True(m_Queue.Enqueue(Message("?action=poll", false)));
            // The callbacks arrive in enqueue order: POST first, then GET.
            Assert.Equal("True POST /AgentServlet?action=report <report/>", NextCallback());
            Assert.Equal("True GET /AgentServlet?action=poll ", NextCallback());
            Assert.True(m_Queue.Stop());
        }

        [Fact]
        public void AMessageThatCannotBeSentCallsBackFailedWithAnEmptyAnswer()
        {
            StartQueue(ClosedUrl(), null);
            m_Queue.Enqueue(Message("?action=report", true));
            // A send to a closed port calls back with success false and an empty answer.
            Assert.Equal("False ", NextCallback());
        }

        [Fact]
        public void ARelayMessageGoesToTheRelayWithItsName()
        {
            StartQueue(ClosedUrl(), m_ServerUrl);
            HwImplPostStructure l_oMessage = Message("?action=report", true);
            l_oMessage.m_bUseRds = true;
            l_oMessage.m_AddRdsNameToUrlTail = true;
            m_Queue.Enqueue(l_oMessage);
            // The relay is m_Server and the server is closed. The servlet path gains an "rds"
            // prefix, and "relay 1" is escaped to "relay%201".
            Assert.Equal("True POST /rdsAgentServlet?action=report&RdsName=relay%201 <report/>", NextCallback());
        }

        [Fact]
        public void WithTheRelayUnreachableAMessageGoesToTheServerWithTheRelaysName()
        {
            StartQueue(m_ServerUrl, ClosedUrl());
            HwImplPostStructure l_oMessage = Message("?action=report", true);
            l_oMessage.m_bUseRds = true;
            l_oMessage.m_AddRdsNameToUrlTail = true;
            m_Queue.Enqueue(l_oMessage);
            // Here the relay is closed and the server is up. The message falls back to the
            // server's own servlet path but keeps the &RdsName parameter.
            Assert.Equal("True POST /AgentServlet?action=report&RdsName=relay%201 <report/>", NextCallback());
        }

        [Fact]
        public void ADisabledAgentDropsMessagesThatAreNotForced()
        {
            StartQueue(m_ServerUrl, null);
            // DisableAgent is set after Listen, so it is read as each message is sent. Lowercase
            // "yes" counts, since case is ignored.
            m_Config.m_oAgentSettingsConfig.DisableAgent = "yes";
            m_Queue.Enqueue(Message("?action=dropped", true));
            HwImplPostStructure l_oForced = Message("?action=forced", true);
            l_oForced.m_bForceSendRequestInDisableAgentState = true;
            m_Queue.Enqueue(l_oForced);
            // The forced message must give the first callback, and Lines proves that the dropped
            // one never reached the server.
            Assert.Equal("True POST /AgentServlet?action=forced <report/>", NextCallback());
            Assert.Equal(new[] { "POST /AgentServlet?action=forced <report/>" }, m_Server.Lines);
        }

        [Fact]
        public void ARemoteAccessStatusCarriesTheEscapedSenderIdAndIsNotSentWithoutOne()
        {
            StartQueue(m_ServerUrl, null);
            m_Queue.Enqueue(RemoteAccessStatus("on"));
            m_Queue.Enqueue(Message("?action=first", true));
            // The status has no callback, so the test waits on the message queued after it.
            // Because sending keeps order, the status has been handled by then.
            NextCallback();
            // With SenderID cleared, the "off" status must not appear in Lines at all, while the
            // message after it still does.
            m_Config.m_oAgentSettingsConfig.SenderID = "";
            m_Queue.Enqueue(RemoteAccessStatus("off"));
            m_Queue.Enqueue(Message("?action=second", true));
            NextCallback();
            Assert.Equal(new[] { "GET /RemoteAccess.jsp?agentMsg=agent%201%2Fa&msg=on ",
                                 "POST /AgentServlet?action=first <report/>",
                                 "POST /AgentServlet?action=second <report/>" }, m_Server.Lines);
        }

        [Fact]
        public void EnqueueKeepsAtMost100Messages()
        {
            // The queue is never started, so nothing consumes the messages. Dequeue then drains
            // them directly, and the loop ends on a false return or a null buffer.
            for (int i = 0; i < 101; i++)
            {
                m_Queue.Enqueue(Message("?n=" + i, true));
            }
            int nQueued = 0;
            object pBuffer = null;
            while (m_Queue.Dequeue(ref pBuffer) && pBuffer != null)
            {
                nQueued++;
            }
            // 101 messages were enqueued, so one was not kept.
            Assert.Equal(100, nQueued);
        }
    }
}
