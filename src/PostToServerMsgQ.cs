/*
 * Queues outgoing agent messages and sends them from one background thread to either an RDS
 * address or the main server. Producers call Enqueue, which stores the object under a lock and
 * sets an event. Run wakes on that event or on a stop event and drains the queue through
 * HandleMessage. Each message is dropped if the agent is disabled and the message is not flagged
 * to force sending; RemoteAccess.jsp GETs go to GetMsgRemoteAccess, and everything else goes to
 * PostToServer. PostToServer builds the URL, retries once on the main server after an RDS failure,
 * and then fires the message's callback. NotifyUrl stages a new RDS configuration, which
 * CheckAndCopyNewHttpServerUrl adopts before each send; Init loads the main server configuration
 * used as the fallback.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using FenbeRex.AgentObjectsManager.AgentLogic;
using FenbeRex.AgentObjectsManager.PresentationManager;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.SAInfrastructure.UnmanagedInterface;
using FenbeRex.SAInfrastructure.AgentConfiguration;
using FenbeRex.SAAgentCommon;


namespace FenbeRex.AgentWorker.Network
{
	/// <summary>
	/// The worker thread is created in the constructor but started only by Listen; a Thread can be
	/// started once, so Listen must be called only once per instance.
	/// </summary>
	public class PostToServerMsgQ
	{
		private Thread					m_MainThread;
		/// <summary>
		/// Items are cast to HwImplPostStructure in HandleMessage; any other type throws there, and
		/// the exception ends that drain pass.
		/// </summary>
		private Queue<object>			m_MainMsgQueue;
		/// <summary>
		/// Makes the first CheckAndCopyNewHttpServerUrl call adopt the staged configuration even
		/// when both UseRds flags already match.
		/// </summary>
		private bool					m_bFirstTime = true;
		/// <summary>
		/// Set after a successful fallback to the main server, so the next
		/// CheckAndCopyNewHttpServerUrl copies the staged configuration again.
		/// </summary>
		private bool					m_ForceCheckRDS = true;
		/// <summary>
		/// AutoResetEvent: several Sets before the worker wakes collapse into one wake-up, which is
		/// why HandleMessage drains the whole queue rather than one item.
		/// </summary>
		private AutoResetEvent			m_MsgEnqueueSignal = new AutoResetEvent(false);
		/// <summary>
		/// Listed first in Run's wait array; WaitAny reports the lowest signalled index, so a stop
		/// wins when both events are set.
		/// </summary>
		private AutoResetEvent			m_MainThreadStopSignal = new AutoResetEvent(false);
		/// <summary>
		/// Loop condition for Run; cleared by Stop and by the stop case in Run.
		/// </summary>
		private bool					m_bMainThreadContinue = true;
		/// <summary>
		/// Static, so every instance of this class serializes its queue access on the same lock.
		/// </summary>
		private static object			m_Guard = new object();
		/// <summary>
		/// Guards the staged and current RDS configuration between NotifyUrl on a caller's thread
		/// and CheckAndCopyNewHttpServerUrl on the worker.
		/// </summary>
		private static object			m_GuardServerUrl = new object();
		/// <summary>
		/// Staged by NotifyUrl; not used for sending until copied into m_pCurrentServerRDSConf.
		/// </summary>
		CurrentServerRDSConf			m_pCurrentServerRDSConfTemp = new CurrentServerRDSConf();
		/// <summary>
		/// Configuration used for sends. A fresh instance has m_UseRds true with default network
		/// parameters until a staged one is copied in.
		/// </summary>
		CurrentServerRDSConf			m_pCurrentServerRDSConf = new CurrentServerRDSConf();
		/// <summary>
		/// Main server configuration, filled by Init and used whenever RDS is not used or the RDS
		/// attempt fails.
		/// </summary>
		CurrentServerRDSConf			m_pFenbeRexServerConf = new CurrentServerRDSConf();

		public PostToServerMsgQ()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			m_MainMsgQueue = new Queue<object>();
			m_MainThread = new Thread(Run);
			Log4cplus.DEBUG_LogMessage("Leave");
		}
		/// <summary>
		/// If reading fails, this returns false and leaves the default main configuration in place;
		/// an exception is logged and also returns false.
		/// </summary>
		public bool Init(ref HttpGetReqHandler pHttpGetReqHandler)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			bool bRc = true;
			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");
				ServerRDSUrlConfig pReadHttpConf = new ServerRDSUrlConfig();
				bool bServerNotConfigured = false;
				bRc = pReadHttpConf.ReadFenbeRexServerConfiguration (ref bServerNotConfigured);

				if (bRc == false)
				{
					bRc = false;
				}
				else
				{
					m_pFenbeRexServerConf = pReadHttpConf.m_CurrentServerRDSConf;
				}
				Log4cplus.DEBUG_LogMessage("Leave");
				return bRc;
			}
			catch(Exception e)
			{
				string szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
				bRc = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;
		}

		/// <summary>
		/// Always returns true; a second call throws ThreadStateException out of this method.
		/// </summary>
		public bool Listen()
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			m_MainThread.Start();

			Log4cplus.DEBUG_LogMessage("Leave");
			return true;
		}

		/// <summary>
		/// Runs on the worker thread. Each pass takes one item under m_Guard, and the loop ends
		/// when Dequeue yields null, meaning the queue is empty.
		/// </summary>
		public bool HandleMessage(ref string sReadMessage)
		{
			bool bRc = true;

			Log4cplus.DEBUG_LogMessage("Enter");

			object pBuffer = null;

			HwImplPostStructure pDequeuedObj = null;

			try
			{
				do
				{
					// Monitor locks are re-entrant, so Dequeue taking m_Guard again on the same
					// thread does not block.
					lock(m_Guard)
					{
						bRc = Dequeue(ref pBuffer);
						if (bRc == false)
						{
							string szSysMsgPlusErrMsg = string.Format(
								"Error: Dequeue function failed");
							Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
							bRc = false;
						}
						pDequeuedObj = (HwImplPostStructure)pBuffer;
					}

					// Sending happens outside the lock, so Enqueue callers are not held up by
					// network calls.
					if(pDequeuedObj != null)
					{
						// Read for every message, so a configuration change applies between
						// messages. The match ignores case: "yes" becomes "YES" and counts as
						// disabled. A null setting throws at ToUpper, and the catch below ends
						// this drain pass.
						string strDisableAgent = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent;
						string strDisableAgentUpper = strDisableAgent.ToUpper();
						bool bAgentDisabled = (strDisableAgentUpper == "Y" ||
												strDisableAgentUpper == "1" ||
												strDisableAgentUpper == "YES");

						// A dropped message is only logged; its callback is never invoked, because
						// callbacks run only inside PostToServer.
						if(bAgentDisabled && !pDequeuedObj.m_bForceSendRequestInDisableAgentState)
						{
							string strLogMsg = string.Format(
								"Info: Agent is disabled the message will not be posted:\n" +
								"Decription:{0}\nurlTail:{1}\nServletName:{2}", pDequeuedObj.m_ActionDescription, pDequeuedObj.m_UrlTail, pDequeuedObj.m_ServletName);
							Log4cplus.INFO_LogMessage(strLogMsg);
						}
						else
						{
							if(bAgentDisabled && pDequeuedObj.m_bForceSendRequestInDisableAgentState)
							{
								string strLogMsg = string.Format(
									"Info: Agent is in disabled  mode but the message is labled as must sent therefore message will be delivered :\n" +
									"Decription:{0}\nurlTail:{1}\nServletName:{2}", pDequeuedObj.m_ActionDescription, pDequeuedObj.m_UrlTail, pDequeuedObj.m_ServletName);
								Log4cplus.INFO_LogMessage(strLogMsg);
							}
							// Adopts any staged RDS configuration before each send.
							CheckAndCopyNewHttpServerUrl();
							if(pDequeuedObj.m_bPost == false)
							{
								// These GETs always go to the main server configuration, never
								// RDS. The ASCII payload becomes the msg value, and the response
								// and result are discarded without a callback.
								if(pDequeuedObj.m_ServletName == "RemoteAccess.jsp")
								{
									string szServletNameRemoteAccess = "RemoteAccess.jsp";
									string szRemoteControlStatus = System.Text.Encoding.ASCII.GetString(pDequeuedObj.m_HandlerData);	
									string szResponse = string.Empty;	
									GetMsgRemoteAccess(m_pFenbeRexServerConf, szServletNameRemoteAccess, szRemoteControlStatus, ref szResponse);

									// In a do-while, continue jumps to the loop condition;
									// pDequeuedObj is non-null, so draining goes on.
									continue;
								} //if RemoteAccess.jsp messge
							} //if Get Messge
							PostToServer(pDequeuedObj);
						} //If Agent Disabled
					}
				}
				while( pDequeuedObj != null );
			}
			catch(Exception e)
			{
				// Messages still queued stay there until the next Enqueue signal starts another
				// drain.
				bRc = false;
				string szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
			}
			Log4cplus.DEBUG_LogMessage("Leave");

			return bRc;
		}


		/// <summary>
		/// Returns true with pBuffer set to null when the queue is empty; false only when an
		/// exception was caught.
		/// </summary>
		public bool Dequeue(ref object pBuffer)
		{
			bool  bRc = true;
			Log4cplus.DEBUG_LogMessage("Enter");
			try
			{
				lock(m_Guard)
				{
					if (m_MainMsgQueue.Count > 0)
					{
						pBuffer = m_MainMsgQueue.Dequeue();
					}
					else
					{
						pBuffer = null;
					}
				}
			}
			catch( Exception e)
			{
				bRc = false;
				string szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return bRc;
		}

		/// <summary>
		/// Returns true even when the message is dropped at the cap, so callers cannot detect the
		/// drop from the return value.
		/// </summary>
		public bool Enqueue(object pBuffer)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			bool bRc = true;
			try
			{
				lock(m_Guard)
				{
					// The check is Count >= 100, so the queue holds at most 100 messages. Any
					// message beyond that is logged and thrown away, not queued.
					if (m_MainMsgQueue.Count >= 100)
					{
						string szSysMsgPlusErrMsg = string.Format("Error:Number of elements in m_MainMsgQueue has been exceeded:{0}", 100);
						Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
					}
					else
					{
						m_MainMsgQueue.Enqueue (pBuffer);
					}
					// Set even when the message was dropped, which only causes an extra drain of
					// what is already queued.
					m_MsgEnqueueSignal.Set();
				}
			}
			catch(Exception e)
			{
				bRc = false;
				string szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;
		}

		private void Run()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			// The switch below compares WaitAny's index with EnumPostMessageThreadSignal values,
			// so this array's order must match that enum's END_THREAD and MESSAGE_ENQUEUE values.
			WaitHandle[] MainThreadWaitHandles = {m_MainThreadStopSignal, m_MsgEnqueueSignal};
			int nEvent;

			do
			{
				// The 5000 ms timeout lets the loop re-check m_bMainThreadContinue even when no
				// event is set.
				nEvent = WaitHandle.WaitAny(MainThreadWaitHandles, 5000);
				switch (nEvent)
				{
					case (int)EnumPostMessageThreadSignal.END_THREAD :
						m_bMainThreadContinue = false;
						break;

					case (int)EnumPostMessageThreadSignal.MESSAGE_ENQUEUE:
						string sMessage = null;
						this.HandleMessage(ref sMessage);
						break;

					case(int)EnumPostMessageThreadSignal.SERVER_STATE_CHANGED:
						m_bMainThreadContinue = true;
						break;
					default:
						break;
				} //switch

			} while(m_bMainThreadContinue);
			Log4cplus.DEBUG_LogMessage("Leave");
		}
		/// <summary>
		/// The do-while(false) block acts as a breakable scope: each break skips the rest of the
		/// send, but the callback step after it still runs.
		/// </summary>
		private bool PostToServer(HwImplPostStructure pDequeuedObj)
		{
			string szResponse = string.Empty;
			string szSysMsgPlusErrMsg = string.Empty;
			string szLogMessage = string.Empty;
			Log4cplus.DEBUG_LogMessage("Enter");
			bool bRc = true;
			try
			{
				do
				{
					HttpGetAndPostMethods pHttpPostReq = new HttpGetAndPostMethods();
					bool bUseRdsConf = CSingleton<HttpGetReqHandler>.CreateInstance().UseRds;
					bool bIsConfigRead = CSingleton<HttpGetReqHandler>.CreateInstance().ReadHttpConf;
					string szFullUrl = String.Empty;
					NetworkParameters pNetworkParams = null;

					try
					{
						bRc = true;
						if(m_pCurrentServerRDSConf.m_UseRds && pDequeuedObj.m_bUseRds)
						{
							szFullUrl = String.Format("{0}/rds{1}{2}",
								m_pCurrentServerRDSConf.CurrentParameters.URL,  //Server or Rds url
								pDequeuedObj.m_ServletName,			// servelt name and url tail - come from the message
								pDequeuedObj.m_UrlTail);
							//prepare the network parameters object from the pCurrentServerRDSConf


							pNetworkParams = m_pCurrentServerRDSConf.CurrentParameters;
						}
						else
						{
							szFullUrl = String.Format("{0}/{1}{2}",
								m_pFenbeRexServerConf.CurrentParameters.URL,  //Server or Rds url
								pDequeuedObj.m_ServletName,			// servelt name and url tail - come from the message
								pDequeuedObj.m_UrlTail);
							pNetworkParams = m_pFenbeRexServerConf.CurrentParameters;

						}

						// The current RDS name is appended even when the main server URL was
						// chosen.
						if (true == pDequeuedObj.m_AddRdsNameToUrlTail)
						{
							string sszFullUrlResult = string.Empty;
							bRc = AddRdsNameParameterToUrlTail(szFullUrl, m_pCurrentServerRDSConf.m_CurrentRdsName, ref sszFullUrlResult);
							if (bRc == false)
							{
								szSysMsgPlusErrMsg = string.Format("Error:Failed in adding RdsName parameter \"{0}\"= {1}", "RdsName", m_pCurrentServerRDSConf.m_CurrentRdsName);
								Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
								// Leaves the block with bRc false and no request sent; the
								// callback is then told of failure.
								break;
							}
							szFullUrl = sszFullUrlResult;
						}
					}
					catch(Exception e)
					{
						szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
							Marshal.GetLastWin32Error(), e.Message);
						Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
						bRc = false;
					}

					try
					{
						// A null tail skips both the request and the fallback below.
						if(pDequeuedObj.m_UrlTail == null)
						{
							szLogMessage = string.Format("Error: missing url Tail for action {0} ", pDequeuedObj.m_ActionDescription);
							Log4cplus.ERROR_LogMessage(szLogMessage);
							bRc = false;
							break;
						}

						szLogMessage = string.Format("Info: Connection to {0}\nCurrent server proxy address = {1}\nCurrent server proxy port = {2}"+
							"\nCurrent Server Proxy User Name= {3}\nUseRdsConf = {4}\nUseRdsMessage = {5}\nPost Method = {6}\nGet Method = {7}",
							szFullUrl,  pNetworkParams.ProxyAddress, pNetworkParams.ProxyPort,pNetworkParams.ProxyUserName, m_pCurrentServerRDSConf.m_UseRds, 
							pDequeuedObj.m_bUseRds, pDequeuedObj.m_bPost, !pDequeuedObj.m_bPost);
						Log4cplus.INFO_LogMessage(szLogMessage);

						if(pDequeuedObj.m_bPost)
						{
							bRc = pHttpPostReq.PostToServer(szFullUrl, pNetworkParams, 
								pDequeuedObj.m_HandlerData, ref szResponse);
						}
						else
						{
							bRc = pHttpPostReq.GetRequest(szFullUrl, pNetworkParams, ref szResponse);
						}
					}
					catch(Exception e)
					{
						szSysMsgPlusErrMsg = string.Format("Exception: Got exception in pHttpPostReq.PostToServer RDS = {0} server = {1}", m_pCurrentServerRDSConf.m_UseRds, m_pCurrentServerRDSConf.m_UseRds);
						Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
						szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
							Marshal.GetLastWin32Error(), e.Message);
						Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
						bRc = false;
					}

					// The fallback runs only when the current configuration uses RDS. If the
					// message itself opted out of RDS, the first attempt already went to the main
					// server, so this repeats the same request once.
					if (bRc == false)
					{
						szLogMessage= string.Format("Error:Failed in Http Post request PostToServer");
						Log4cplus.ERROR_LogMessage(szLogMessage);
						if (m_pCurrentServerRDSConf.m_UseRds == true)
						{
							szLogMessage = string.Format("Error:Trying to flip from RDS to Fenberex Server");
							Log4cplus.ERROR_LogMessage(szLogMessage);
							szFullUrl = String.Format("{0}/{1}{2}",
								m_pFenbeRexServerConf.CurrentParameters.URL,  //Server or Rds url
								pDequeuedObj.m_ServletName,			// servelt name and url tail - come from the message
								pDequeuedObj.m_UrlTail);
							pNetworkParams = m_pFenbeRexServerConf.CurrentParameters;
							// Cleared so that nothing from the failed attempt is carried into the
							// retry.
							szResponse = null;
							if (pDequeuedObj.m_AddRdsNameToUrlTail == true)
							{
								string sszFullUrlResult = string.Empty;
								bRc = AddRdsNameParameterToUrlTail(szFullUrl, m_pCurrentServerRDSConf.m_CurrentRdsName, ref sszFullUrlResult);
								if (bRc == false)
								{
									szSysMsgPlusErrMsg = string.Format("Error:Failed in adding RdsName parameter \"{0}\"= {1}", "RdsName", m_pCurrentServerRDSConf.m_CurrentRdsName);
									Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
									break;
								}
								szFullUrl = sszFullUrlResult;
							}
							szLogMessage = string.Format("Info: Connection to {0}\nCurrent server proxy address = {1}\nCurrent server proxy port = {2}"+
								"\nCurrent server proxy user name = {3}\nUse rds conf = {4}\nUse rds message = {5}\nPost method = {6}\nGet method = {7} ",
								szFullUrl,  pNetworkParams.ProxyAddress, pNetworkParams.ProxyPort,pNetworkParams.ProxyUserName,
								m_pCurrentServerRDSConf.m_UseRds, pDequeuedObj.m_bUseRds, pDequeuedObj.m_bPost, !pDequeuedObj.m_bPost);
							Log4cplus.INFO_LogMessage(szLogMessage);
							if(pDequeuedObj.m_bPost)
							{
								bRc = pHttpPostReq.PostToServer(szFullUrl, pNetworkParams, 
									pDequeuedObj.m_HandlerData, ref szResponse);
							}
							else
							{
								bRc = pHttpPostReq.GetRequest(szFullUrl, pNetworkParams, ref szResponse);
							}
							if (bRc == false)
							{
								szLogMessage = string.Format("Error:Failed Flipping to to Fenberex Server pHttpPostReq.PostToServer ");
								Log4cplus.ERROR_LogMessage(szLogMessage);
							}
							else
							{
								//clean the RDS url since it is not reachable
								m_pCurrentServerRDSConf.m_UseRds = false;
								// The next CheckAndCopyNewHttpServerUrl call recopies the staged
								// configuration.
								m_ForceCheckRDS = true;
							}
						}
						else
						{
							szLogMessage = string.Format("Error:Failed to connect Fenberex Server pHttpPostReq.PostToServer ");
							Log4cplus.ERROR_LogMessage(szLogMessage);
						}
					}
				} while (false);
			}
			catch(Exception e)
			{
				szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
				bRc = false;
			}
			// Runs however the block above ended, including after exceptions. bRc is then replaced
			// by the callback's result, so a failed send with a successful callback returns true.
			try
			{
				bool bPostRc = bRc;
				bRc = ActivateCallBackIfExistes(pDequeuedObj, ref szResponse, bPostRc);
				if(bRc == false)
				{
					szLogMessage = string.Format("Error: failed in ActivateCallBackIfExistes, in {0} ", pDequeuedObj.m_ActionDescription);
					Log4cplus.ERROR_LogMessage(szLogMessage);
					bRc = false;
				}
			}
			catch(Exception e)
			{
				szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
				bRc = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;
		}
		protected bool AddRdsNameParameterToUrlTail(string szCurrentUrl, string szRDSName, ref string szCurrentUrlOut)
		{
			bool bRc = true;
			string szSysMsgPlusErrMsg = string.Empty;
			string szInfoMsg = string.Empty;

			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");
				szCurrentUrlOut = string.Empty;
				if(string.IsNullOrEmpty(szRDSName))
				{
					szInfoMsg = string.Format("Warn: RDS Name was Encoded as null");
					Log4cplus.WARN_LogMessage(szInfoMsg);
				}

				string szRdsNameEncoded = Uri.EscapeDataString(szRDSName);

				szCurrentUrlOut =  string.Format("{0}&{1}={2}", szCurrentUrl, "RdsName", szRdsNameEncoded);
			}
			catch(Exception e)
			{
				szSysMsgPlusErrMsg = string.Format("Exception occurred, System Error {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
				bRc = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;
		}

		/// <summary>
		/// A failed send passes an empty string instead of any response. With no delegate set,
		/// nothing happens and the method returns true.
		/// </summary>
		private bool ActivateCallBackIfExistes(HwImplPostStructure pDequeuedObj, ref string pResponse, bool bSuccess)
		{
			bool bRc = true;
			Log4cplus.DEBUG_LogMessage("Enter");
			try
			{
				if(pDequeuedObj.PostFinalizeOperationDelegate != null)
				{
					if(bSuccess)
					{
						pDequeuedObj.PostFinalizeOperationDelegate(pResponse, bSuccess);
					}
					else
					{
						pDequeuedObj.PostFinalizeOperationDelegate(String.Empty, bSuccess);
					}
				}
			}
			catch(Exception e)
			{
				string szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
				bRc = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;
		}
		/// <summary>
		/// Stores the caller's object itself, not a copy; it takes effect when the worker calls
		/// CheckAndCopyNewHttpServerUrl before its next message.
		/// </summary>
		public bool NotifyUrl(ref CurrentServerRDSConf pReadHttpConf)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool  bRc = true;
			lock(m_GuardServerUrl)
			{
				m_pCurrentServerRDSConfTemp = pReadHttpConf;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;
		}

		/// <summary>
		/// Builds "{URL}/{ServletName}?agentMsg={escaped SenderID}&amp;msg={status}"; the status is
		/// inserted without escaping. If the escaped sender ID is empty, no request is made and the
		/// method still returns true.
		/// </summary>
		public bool GetMsgRemoteAccess(CurrentServerRDSConf pFenbeRexServerConf, string ServletName, 
			string szRemoteControlStatus, ref string szResponse)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool bRc = true;
			string szGetCommand = string.Empty;
			try
			{
				HttpGetAndPostMethods pHttpPostReq = new HttpGetAndPostMethods();
				loginInformationType pLoginInformation = null;
				MessageFunctions pMessageFunctions = CSingleton<MessageFunctions>.CreateInstance();
				bRc = pMessageFunctions.Init();
				if (bRc == false)
				{
					string szSysMsgPlusErrMsg = string.Format(
						"Error: Failed in  pMessageFunctions.Init");
					Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
				}
				else
				{
					pLoginInformation = pMessageFunctions.LoginInformationType;
					string szSenderIdEncoded = string.Empty;
					szSenderIdEncoded = Uri.EscapeDataString(pLoginInformation.SenderID);
					if(string.IsNullOrEmpty(szSenderIdEncoded))
					{
						string szSysMsgPlusErrMsg = string.Format(
							"Error: szSenderIdEncoded SenderID was encoded to null");
						Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
					}
					else
					{
						szGetCommand = pFenbeRexServerConf.CurrentParameters.URL;
						szGetCommand += string.Format("/{0}?agentMsg={1}&msg={2}",
							ServletName, szSenderIdEncoded, szRemoteControlStatus);

						Log4cplus.INFO_LogMessage(string.Format("Info: GetRequest, Url {0}", szGetCommand));
						bRc = pHttpPostReq.GetRequest(szGetCommand, pFenbeRexServerConf.CurrentParameters, ref szResponse);
					}
				}
			}
			catch(Exception e)
			{
				string szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
				bRc = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;
		}

		/// <summary>
		/// Copies only when the UseRds flags differ, on first use, or when forced; a staged change
		/// of URL alone with the same UseRds flag is not adopted.
		/// </summary>
		public bool CheckAndCopyNewHttpServerUrl()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool  bRc = true;
			lock(m_GuardServerUrl)
			{
				if(m_pCurrentServerRDSConf.m_UseRds != m_pCurrentServerRDSConfTemp.m_UseRds ||
					m_bFirstTime ||
					m_ForceCheckRDS)
				{
					m_bFirstTime = false;
					m_ForceCheckRDS = false;
					// This is a reference assignment, so both fields point to one object until
					// NotifyUrl stages another. Clearing m_UseRds after a fallback therefore also
					// changes the staged object.
					m_pCurrentServerRDSConf = m_pCurrentServerRDSConfTemp;
					Log4cplus.INFO_LogMessage(string.Format("INFO: RDS/Server link has been changed: "));
					m_pCurrentServerRDSConf.Print();
				}
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;

		}
		/// <summary>
		/// Waits up to 5000 ms for Run to exit and aborts the thread after that. Calling this
		/// before Listen makes Join throw ThreadStateException, which is logged and returns false.
		/// </summary>
		public bool Stop()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool bRc = true;
			try
			{
				m_bMainThreadContinue = false;
				m_MainThreadStopSignal.Set();

				bRc = m_MainThread.Join(5000);

				if(false == bRc)
				{
					m_MainThread.Abort();
					string szSysMsgPlusErrMsg = string.Format(	"Error:Stop Thread timeout = {0} abort thread ", 5000);
					Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
					bRc = false;
				}
			}
			catch(Exception e)
			{
				string szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
				bRc = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;
		}
	}

	/// <summary>
	/// A fresh instance reports m_UseRds and m_RdsConfigured as true with a NetworkParameters whose
	/// ProxyPort is 0.
	/// </summary>
	public class CurrentServerRDSConf
	{
		protected NetworkParameters m_pNetworkParameters;
		public bool m_UseRds = true;
		public bool m_RdsConfigured = true;
		public string m_CurrentRdsName;

		public CurrentServerRDSConf()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			m_pNetworkParameters = new NetworkParameters();
			m_pNetworkParameters.ProxyPort = 0;
			Log4cplus.DEBUG_LogMessage("Leave");
		}
		/// <summary>
		/// Stores a clone, so later changes to the caller's object do not reach this configuration.
		/// A null argument is caught, returns false, and keeps the previous parameters.
		/// </summary>
		public bool SetNetworkParameters(NetworkParameters a_pNetworkParameters)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			string szSysMsgPlusErrMsg = string.Empty;
			string szLogMsg = string.Empty;
			bool bRc = true;
			try
			{
				m_pNetworkParameters = (NetworkParameters)a_pNetworkParameters.Clone();
				szLogMsg = string.Format("Info: New Network parameters set in the Http Communication");
				Log4cplus.INFO_LogMessage(szLogMsg);
			}
			catch(Exception e)
			{
				szSysMsgPlusErrMsg = string.Format("Exception: Occurred errCode {0}, System Description {1}",
					Marshal.GetLastWin32Error(), e.Message);
				Log4cplus.ERROR_LogMessage(szSysMsgPlusErrMsg);
				bRc = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return bRc;
		}
		/// <summary>
		/// Returns the stored object itself, so a caller that changes it changes this
		/// configuration.
		/// </summary>
		public NetworkParameters CurrentParameters
		{
			get
			{
				return m_pNetworkParameters;
			}
		}
		/// <summary>
		/// Logs the server URL, proxy address and port, RDS name and UseRds flag; the proxy user
		/// name is not logged.
		/// </summary>
		public void Print()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			string szLogMsg = string.Format(
				"Info: ServerUrl = {0} \n ProxyURL = {1} ProxyPort = {2} \n m_CurrentRdsName = {3} \n UseRds = {4}",
				m_pNetworkParameters.URL, m_pNetworkParameters.ProxyAddress, m_pNetworkParameters.ProxyPort,
				m_CurrentRdsName, m_UseRds);
			Log4cplus.INFO_LogMessage(szLogMsg);
			Log4cplus.DEBUG_LogMessage("Leave");
		}
	}
}
