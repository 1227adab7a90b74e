// Plays the agent's part: sends a POST, a GET and a RemoteAccess.jsp status through PostToServerMsgQ.
// dotnet run -- <server URL> [<relay URL> <relay name>]
using System;
using System.Text;
using System.Threading;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.AgentWorker.Network;
using FenbeRex.SAAgentCommon;
using FenbeRex.SAInfrastructure.AgentConfiguration;

public static class Program
{
    public static int Main(string[] args)
    {
        // Exactly one argument (the server) or three (server, relay URL, relay name) are accepted.
        // Any other count prints usage and exits with 2, which keeps it apart from the 1 returned
        // when Init fails.
        if (args.Length != 1 && args.Length != 3)
        {
            Console.Error.WriteLine("usage: SendMessages <server URL> [<relay URL> <relay name>]");
            return 2;
        }
        // The configuration is a process-wide singleton that the queue reads, so it must be filled
        // in before Init. The 5000 ms timeout replaces the default of 0, which would keep each
        // request's own timeout.
        AgentHttpConfig l_oHttpConfig = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentHttpConfig;
        l_oHttpConfig.HttpTimeOut = 5000;
        l_oHttpConfig.FenbeRexServerNetworkParameters.URL = args[0];
        if (args.Length == 3)
        {
            l_oHttpConfig.FenbeRexRdsNetworkParameters.URL = args[1];
            l_oHttpConfig.FenbeRexRdsName = args[2];
        }
        // The tests show that a RemoteAccess.jsp status is not sent while SenderID is empty. They
        // also show that the ID travels escaped in its URL.
        CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.SenderID = "agent-1";

        PostToServerMsgQ l_oQueue = new PostToServerMsgQ();
        HttpGetReqHandler l_oHandler = CSingleton<HttpGetReqHandler>.CreateInstance();
        if (!l_oQueue.Init(ref l_oHandler))
        {
            return 1;
        }
        // The relay settings are read into a ServerRDSUrlConfig and handed to the queue through
        // NotifyUrl before Listen, the same order the tests use. Without relay arguments,
        // FenbeRexRdsName stays empty, and the tests show that both flags then come back false.
        ServerRDSUrlConfig l_oRdsConfig = new ServerRDSUrlConfig();
        bool bUseRds = true;
        bool bRdsConfigured = true;
        l_oRdsConfig.ReadFenbeRexRDSConfiguration(ref bUseRds, ref bRdsConfigured);
        l_oRdsConfig.m_CurrentServerRDSConf.m_UseRds = bUseRds;
        l_oRdsConfig.m_CurrentServerRDSConf.m_RdsConfigured = bRdsConfigured;
        l_oQueue.NotifyUrl(ref l_oRdsConfig.m_CurrentServerRDSConf);
        l_oQueue.Listen();

        // The POST and the GET call back; the RemoteAccess.jsp status does not.
        CountdownEvent l_oCallbacks = new CountdownEvent(2);
        // The POST and the GET share this delegate. Each call signals once, so Wait returns after
        // both have answered, whether they succeeded or failed.
        PostFinalizeOperation l_oPrint = delegate (object pResponse, bool bSuccess)
        {
            Console.WriteLine("callback: success={0} answer={1}", bSuccess, pResponse);
            l_oCallbacks.Signal();
        };
        // The tests show that m_AddRdsNameToUrlTail appends "&RdsName=" and the escaped relay name
        // to the tail, and that this happens even when the relay is unreachable and the message
        // falls back to the server.
        l_oQueue.Enqueue(new HwImplPostStructure { m_ServletName = "AgentServlet", m_UrlTail = "?action=report", m_bPost = true,
            m_bUseRds = true, m_AddRdsNameToUrlTail = true, m_HandlerData = Encoding.UTF8.GetBytes("<report>hello</report>"),
            m_ActionDescription = "report", PostFinalizeOperationDelegate = l_oPrint });
        // With m_bPost left false, this message goes as a GET.
        l_oQueue.Enqueue(new HwImplPostStructure { m_ServletName = "AgentServlet", m_UrlTail = "?action=poll", m_bUseRds = true,
            m_ActionDescription = "poll", PostFinalizeOperationDelegate = l_oPrint });
        // With no delegate set, this message never signals the countdown.
        l_oQueue.Enqueue(new HwImplPostStructure { m_ServletName = "RemoteAccess.jsp", m_HandlerData = Encoding.ASCII.GetBytes("enabled"),
            m_ActionDescription = "remote access status" });
        l_oCallbacks.Wait();
        // The exit code is 0 when Stop succeeds and 1 otherwise.
        return l_oQueue.Stop() ? 0 : 1;
    }
}
