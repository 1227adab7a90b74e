using System;
using System.Net;
using System.Runtime.InteropServices;
using FenbeRex.SAInfrastructure.AgentConfiguration;
using FenbeRex.SAInfrastructure.UnmanagedInterface;

namespace FenbeRex.AgentWorker.Network
{
    public class ExamineProxyAvailabilityHelper
    {
        /// <summary>
        /// Builds the proxy for a request. With no proxy address, pProxy is null, a direct
        /// connection. Returns false when the proxy can't be built.
        /// </summary>
        public bool BuildProxyObjectHelper(NetworkParameters a_pNetworkParameters, ref IWebProxy pProxy)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool retVal = true;
            try
            {
                if (string.IsNullOrEmpty(a_pNetworkParameters.ProxyAddress))
                {
                    pProxy = null;
                }
                else
                {
                    pProxy = new WebProxy(a_pNetworkParameters.ProxyAddress, a_pNetworkParameters.ProxyPort);
                }
            }
            catch (Exception e)
            {
                string communicationLog = String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(communicationLog);
                retVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }
    }
}
