/*
 * Loads either the RDS or the main server connection settings from the agent configuration
 * singleton into one shared CurrentServerRDSConf object, then exposes its URL, proxy, name and
 * flags through read-only properties. Both read methods overwrite the same object, so the
 * properties reflect whichever method ran last. Each read copies the network parameters and picks
 * a name. It clears the caller's flags when required settings are empty and drops a proxy that is
 * incomplete or out of range. Writers and property getters share the m_RdsGuard lock, so a getter
 * never runs in the middle of a read.
 */
using System;
using System.Runtime.InteropServices;

namespace FenbeRex.AgentWorker.Network
{
    public class ServerRDSUrlConfig
    {
        #region Manage CurrentServerRDSConf parameters

        /// <summary>
        /// Loads the RDS URL, proxy and name. The ref flags are only ever cleared here, never set
        /// to true, so callers must set their starting values. Both become false when the URL or
        /// the RDS name is empty. Returns false only after an exception has been caught and logged.
        /// </summary>
        public bool ReadFenbeRexRDSConfiguration(ref bool bUseRds, ref bool ServerConfigured)
        {
            FenbeRex.SAInfrastructure.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            SAInfrastructure.AgentConfiguration.AgentCommunicationConfig oAgentCommunication;
            bool retVal = true;
            string strInputToLog;
            try
            {
                // The lock covers both loading and proxy cleanup, so a getter cannot see an
                // unvalidated proxy between SetNetworkParameters and the reset below.
                lock (m_RdsGuard)
                {
                    oAgentCommunication = SAAgentCommon.CSingleton<SAInfrastructure.AgentConfiguration.AgentConfig>.CreateInstance().m_AgentCommunication;
                    m_CurrentServerRDSConf.SetNetworkParameters(oAgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters);
                    m_CurrentServerRDSConf.m_CurrentRdsName = oAgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName;

                    if (string.IsNullOrEmpty(m_CurrentServerRDSConf.CurrentParameters.URL) || m_CurrentServerRDSConf.CurrentParameters.URL.Length < 1 ||
                        m_CurrentServerRDSConf.m_CurrentRdsName.Length < 1)
                    {
                        ServerConfigured = false;
                        bUseRds = false;
                    }
                    else
                    {
                        // A proxy is kept only with a non-empty address and a port from 1 to
                        // IPEndPoint.MaxPort (65535). For example, port 0 or 70000 clears both
                        // fields, leaving a null address and port 0 as the no-proxy state.
                        if (string.IsNullOrEmpty(m_CurrentServerRDSConf.CurrentParameters.ProxyAddress) || m_CurrentServerRDSConf.CurrentParameters.ProxyAddress.Length < 1 ||
                            (m_CurrentServerRDSConf.CurrentParameters.ProxyPort <= 0 || m_CurrentServerRDSConf.CurrentParameters.ProxyPort > System.Net.IPEndPoint.MaxPort))
                        {
                            m_CurrentServerRDSConf.CurrentParameters.ProxyAddress = null;
                            m_CurrentServerRDSConf.CurrentParameters.ProxyPort = 0;
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Records the last Win32 error code with the exception message. Fields already
                // written before the exception are not rolled back.
                strInputToLog = string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                FenbeRex.SAInfrastructure.UnmanagedInterface.Log4cplus.ERROR_LogMessage(strInputToLog);
                retVal = false;
            }
            FenbeRex.SAInfrastructure.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        /// <summary>
        /// Loads the main server settings into the same shared object, replacing anything
        /// ReadFenbeRexRDSConfiguration stored. Only bServerConfigured is touched, and only to
        /// clear it when the URL is empty.
        /// </summary>
        public bool ReadFenbeRexServerConfiguration(ref bool bServerConfigured)
        {
            FenbeRex.SAInfrastructure.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            bool retVal = true;
            SAInfrastructure.AgentConfiguration.AgentConfig oAgentConfig;
            SAInfrastructure.AgentConfiguration.AgentCommunicationConfig oAgentCommunication;
            string strInputToLog;
            try
            {
                lock (m_RdsGuard)
                {
                    oAgentConfig = SAAgentCommon.CSingleton<SAInfrastructure.AgentConfiguration.AgentConfig>.CreateInstance();
                    oAgentCommunication = oAgentConfig.m_AgentCommunication;
                    m_CurrentServerRDSConf.SetNetworkParameters(oAgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters);
                    // This default name remains when the URL is missing. When a URL exists, it is
                    // replaced by the configured RDS name if that name is non-empty.
                    m_CurrentServerRDSConf.m_CurrentRdsName = "FenbeRex Server";

                    if (string.IsNullOrEmpty(m_CurrentServerRDSConf.CurrentParameters.URL) || m_CurrentServerRDSConf.CurrentParameters.URL.Length < 1)
                    {
                        bServerConfigured = false;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(oAgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName))
                        {
                            m_CurrentServerRDSConf.m_CurrentRdsName = "FenbeRex Server";
                        }
                        else
                        {
                            m_CurrentServerRDSConf.m_CurrentRdsName = oAgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName;
                        }

                        // Same proxy rule as the RDS read: an empty address or a port outside 1 to
                        // 65535 resets the address to null and the port to 0.
                        if (string.IsNullOrEmpty(m_CurrentServerRDSConf.CurrentParameters.ProxyAddress) || m_CurrentServerRDSConf.CurrentParameters.ProxyAddress.Length < 1 ||
                            (m_CurrentServerRDSConf.CurrentParameters.ProxyPort <= 0 || m_CurrentServerRDSConf.CurrentParameters.ProxyPort > System.Net.IPEndPoint.MaxPort))
                        {
                            m_CurrentServerRDSConf.CurrentParameters.ProxyAddress = null;
                            m_CurrentServerRDSConf.CurrentParameters.ProxyPort = 0;
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                strInputToLog = string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                FenbeRex.SAInfrastructure.UnmanagedInterface.Log4cplus.ERROR_LogMessage(strInputToLog);
                retVal = false;
            }
            FenbeRex.SAInfrastructure.UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }

        #endregion

        #region Class Properties

        /// <summary>
        /// Each getter takes m_RdsGuard, so its value is never read while one of the read methods
        /// is updating the configuration.
        /// </summary>
        public string CurrentServerUrl
        {
            get
            {
                string retVal = null;
                lock (m_RdsGuard)
                {
                    retVal = m_CurrentServerRDSConf.CurrentParameters.URL;
                }
                return retVal;
            }
        }

        public string CurrentServerProxyURL
        {
            get
            {
                string retVal = null;
                lock (m_RdsGuard)
                {
                    retVal = m_CurrentServerRDSConf.CurrentParameters.ProxyAddress;
                }
                return retVal;
            }
        }

        /// <summary>
        /// After either read, 0 means no usable proxy, because invalid ports are reset to 0.
        /// </summary>
        public int CurrentServerProxyPort
        {
            get
            {
                int retVal = 0;
                lock (m_RdsGuard)
                {
                    retVal = m_CurrentServerRDSConf.CurrentParameters.ProxyPort;
                }
                return retVal;
            }
        }

        public string CurrentRdsName
        {
            get
            {
                string retVal = null;
                lock (m_RdsGuard)
                {
                    retVal = m_CurrentServerRDSConf.m_CurrentRdsName;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Reports the flag stored on the shared configuration object. The ref flags cleared by
        /// ReadFenbeRexRDSConfiguration are the caller's own variables and do not change it.
        /// </summary>
        public bool UseRds
        {
            get
            {
                bool retVal = false;
                lock (m_RdsGuard)
                {
                    retVal = m_CurrentServerRDSConf.m_UseRds;
                }
                return retVal;
            }
        }

        public bool RdsConfigured
        {
            get
            {
                bool retVal = false;
                lock (m_RdsGuard)
                {
                    retVal = m_CurrentServerRDSConf.m_RdsConfigured;
                }
                return retVal;
            }
        }

        #endregion

        #region Local Variables

        /// <summary>
        /// Shared by both read methods, which overwrite its network parameters and name in place
        /// rather than replacing the object.
        /// </summary>
        public CurrentServerRDSConf m_CurrentServerRDSConf = new CurrentServerRDSConf();

        /// <summary>
        /// Single lock guarding every read and write of m_CurrentServerRDSConf in this class.
        /// </summary>
        private object m_RdsGuard = new object();
        #endregion
    }
}
