/*
 * Copies the configured sender ID into a new loginInformationType and exposes it as
 * LoginInformationType. Init returns false after logging any exception, rather than throwing.
 */
using System;
using System.Runtime.InteropServices;
using FenbeRex.AgentObjectsManager.PresentationManager;
using FenbeRex.SAAgentCommon;
using FenbeRex.SAInfrastructure.AgentConfiguration;
using FenbeRex.SAInfrastructure.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.AgentLogic
{
    public class MessageFunctions
    {
        public loginInformationType LoginInformationType;

        /// <summary>
        /// Builds LoginInformationType from the agent configuration.
        /// </summary>
        public bool Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRc = true;
            try
            {
                // The object is filled before it is assigned, so LoginInformationType changes only
                // on success. It copies SenderID once, and a later change to the configuration is
                // not seen until Init runs again.
                loginInformationType l_oLoginInformation = new loginInformationType();
                l_oLoginInformation.SenderID = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.SenderID;
                LoginInformationType = l_oLoginInformation;
            }
            catch (Exception e)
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
}
