/*
 * Sends HTTP GET and POST requests to a server and hands back the whole response body as a string,
 * reporting the outcome as a bool and logging failures instead of throwing them. Each public
 * method creates an HttpWebRequest with keep-alive off and the process's default credentials. It
 * then calls ConfigureInnerTimeout to set the timeout from the agent configuration singleton, then
 * ApplyProxySettingIfNeeded to attach a proxy built by a helper, and returns false at once if
 * either step fails. Exceptions from any step are caught, logged with the last Win32 error code
 * and the message, and turned into false. The only instance state is m_HttpTimeOut, which is
 * overwritten every time a timeout is configured.
 */
using System;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using FenbeRex.SAAgentCommon;
using FenbeRex.SAInfrastructure.AgentConfiguration;
using FenbeRex.SAInfrastructure.UnmanagedInterface;


namespace FenbeRex.AgentWorker.Network
{
    public class HttpGetAndPostMethods
    {
        /// <summary>
        /// Timeout in milliseconds last applied to a request; each request on this instance
        /// replaces it, so it holds no value before the first call.
        /// </summary>
        private int m_HttpTimeOut;
        public HttpGetAndPostMethods()
        {
            
        }
        /// <summary>
        /// Posts a_pBuffer as the request body and stores the full reply in pResponse; pResponse is
        /// left as the caller passed it when any step before the read fails, and a null buffer
        /// throws at ContentLength and ends in false.
        /// </summary>
        public bool PostToServer(string URLNoProxy, NetworkParameters a_pNetworkParameters, byte[] a_pBuffer, ref string pResponse)
        {
            // retVal starts true and takes each step's result in turn, so the method returns true
            // only when every step succeeds.
            bool retVal = true;
            HttpWebRequest myWebRequest;
            HttpWebResponse myresponse = null;
            string communicationLog;

            try
            {

                myWebRequest = null;
                myresponse = null;
                myWebRequest = (HttpWebRequest)WebRequest.Create(URLNoProxy);
                myWebRequest.Method = "POST";
                myWebRequest.KeepAlive = false;
                myWebRequest.Credentials = CredentialCache.DefaultCredentials;
                // Set before GetRequestStream, because the request length can't change once the
                // stream is open; it must equal the number of bytes written below.
                myWebRequest.ContentLength = a_pBuffer.Length;

                // Timeout comes before proxy setup, and either early return leaves the request
                // unsent.
                retVal = ConfigureInnerTimeout(ref myWebRequest);
                if (!retVal)
                {
                    communicationLog = String.Format("Error: in function ConfigureInnerTimeout");
                    Log4cplus.ERROR_LogMessage(communicationLog);
                    return retVal;
                }
                retVal = ApplyProxySettingIfNeeded(myWebRequest, a_pNetworkParameters);
                if (!retVal)
                {
                    communicationLog = String.Format("Error: Failed to  apply proxy setting ProxyUrl {0}, ProxyPort = {1}",
                                                        a_pNetworkParameters.ProxyAddress, a_pNetworkParameters.ProxyPort);
                    Log4cplus.ERROR_LogMessage(communicationLog);
                    return retVal;
                }
                using (Stream streamTowriteRequest = myWebRequest.GetRequestStream())
                {
                    // a_pBuffer is never null here, since a null buffer has already thrown at
                    // ContentLength.
                    communicationLog = String.Format("Info: Url:{0} ProxyUrl:{1} ProxyPort:{2} Is Buffer:{3} ",URLNoProxy,
                                                    a_pNetworkParameters.ProxyAddress,
                                                    a_pNetworkParameters.ProxyPort,a_pBuffer != null);
                    Log4cplus.INFO_LogMessage(communicationLog);
                    streamTowriteRequest.Write(a_pBuffer, 0, a_pBuffer.Length);
                    streamTowriteRequest.Flush();
                    streamTowriteRequest.Close();
                }
                // GetResponse throws WebException for 4xx and 5xx statuses as well as network
                // faults, so error replies reach the catch and return false rather than a body.
                myresponse = (HttpWebResponse)myWebRequest.GetResponse();

                using (StreamReader streamReader = new StreamReader(myresponse.GetResponseStream()))
                {
                    pResponse = streamReader.ReadToEnd();
                }
                communicationLog = String.Format("Info: Server response {0}", pResponse);
                Log4cplus.INFO_LogMessage(communicationLog);
            }
            
            catch (Exception e)
            {
                // The exception is swallowed here, so callers see only false; the Win32 code is
                // whatever the last platform call recorded, not something read from e.
                communicationLog = String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(communicationLog);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Fetches pCurServerUrl and returns its body in pResponse, which is cleared first so every
        /// failure path leaves it empty.
        /// </summary>
        public bool GetRequest(String pCurServerUrl, NetworkParameters a_pNetworkParameters, ref String pResponse)
        {
            bool retVal = true;
            HttpWebRequest myWebRequest = null;
            HttpWebResponse myresponse = null;
            Stopwatch sw = null;
            string communicationLog;

            try
            {
                pResponse = string.Empty;
                // For a non-HTTP URL such as ftp, Create returns another WebRequest type and this
                // cast throws InvalidCastException, which the catch turns into false.
                myWebRequest = (HttpWebRequest)WebRequest.Create(pCurServerUrl);
                if (myWebRequest == null)
                {
                    retVal = false;
                    communicationLog = String.Format("Failed :HttpWebRequest.Create");
                    Log4cplus.ERROR_LogMessage(communicationLog);
                    return retVal;
                }
                myWebRequest.Method = "GET";
                myWebRequest.KeepAlive = false;
                myWebRequest.Credentials = CredentialCache.DefaultCredentials;

                retVal = ConfigureInnerTimeout(ref myWebRequest);
                if (!retVal)
                {
                    communicationLog = String.Format("Error: in function ConfigureInnerTimeout");
                    Log4cplus.ERROR_LogMessage(communicationLog);
                    return retVal;
                }
                retVal = ApplyProxySettingIfNeeded(myWebRequest, a_pNetworkParameters);
                if (!retVal)
                {
                    communicationLog = String.Format("Failed :ApplyProxySettingIfNeeded");
                    Log4cplus.ERROR_LogMessage(communicationLog);
                    return retVal;
                }
                // Timing starts only after timeout and proxy setup succeed, so it measures the
                // wait for the response plus the body read; when sw stays null, finally logs no
                // time.
                sw = new Stopwatch();
                sw.Start();
                myresponse = (HttpWebResponse)myWebRequest.GetResponse();
                using (StreamReader sr = new StreamReader(myresponse.GetResponseStream()))
                {
                    pResponse = sr.ReadToEnd();
                }
                myresponse.Close();
                myWebRequest = null;
            }
            catch (Exception e)
            {
                communicationLog = String.Format("error Code {0},exception Description {1}", 
                                                        Marshal.GetLastWin32Error(), 
                                                            e.Message);
                Log4cplus.ERROR_LogMessage(communicationLog);
                retVal = false;
            }
            finally
            {
                // Runs on the early returns and on exceptions too, so the response is closed and
                // its connection released on every path.
                if (myresponse != null)
                {
                    myresponse.Close();
                    myresponse = null;
                }
                if (sw != null)
                {
                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    // Prints hundredths of a second: 1.234 s elapsed gives Milliseconds 234, then
                    // 234 / 10 = 23, logged as 00:00:01.23.
                    communicationLog = String.Format("Info: GetRequest elapsed time  {0:00}:{1:00}:{2:00}.{3:00}",
                                                                         ts.Hours, ts.Minutes, ts.Seconds,
                                                                         ts.Milliseconds / 10);
                    Log4cplus.INFO_LogMessage(communicationLog);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Asks ExamineProxyAvailabilityHelper to build an IWebProxy from the network parameters
        /// and assigns it only when the helper reports success; if the helper leaves it null, a
        /// null Proxy makes the request connect directly, bypassing the system default proxy.
        /// </summary>
        private bool ApplyProxySettingIfNeeded(HttpWebRequest myWebRequest,NetworkParameters a_pNetworkParameters)
        {
            bool retVal = true;
            string communicationLog = string.Empty;
            ExamineProxyAvailabilityHelper l_oExamineProxyAvailabilityHelper = null;
            IWebProxy lBuildProxyObject = null;
            try
            {
                l_oExamineProxyAvailabilityHelper = new ExamineProxyAvailabilityHelper();
                retVal = l_oExamineProxyAvailabilityHelper.BuildProxyObjectHelper(a_pNetworkParameters, ref lBuildProxyObject);
                if (!retVal)
                {
                    communicationLog = String.Format("Error: Failed build proxy object");
                    Log4cplus.ERROR_LogMessage(communicationLog);
                    retVal = false;
                    return retVal;
                }
                myWebRequest.Proxy = lBuildProxyObject;
            }
            catch (Exception e)
            {
                communicationLog = String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(communicationLog);
                retVal = false;
            }
            return retVal;
        }
        /// <summary>
        /// Has the RemoteCertificateValidationCallback signature; it accepts a server certificate
        /// only when there is no name mismatch, no chain error and the certificate is present.
        /// </summary>
        protected bool ValidateRemoteCertificate(object sender, X509Certificate cert, 
                                                            X509Chain chain, SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Reads HttpTimeOut from the AgentConfig singleton and applies it to the request. A
        /// configured 30000 gives a 30-second timeout. A configured 0 keeps the request's existing
        /// Timeout, which is 100000 ms on a new HttpWebRequest.
        /// </summary>
        protected bool ConfigureInnerTimeout(ref HttpWebRequest l_oHttpWebRequest)
        {
            bool retVal = true;
            string communicationLog;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                AgentConfig l_oAgentConfig = SAAgentCommon.CSingleton<AgentConfig>.CreateInstance();
                this.m_HttpTimeOut = l_oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.HttpTimeOut;
                if (this.m_HttpTimeOut == 0)//zero mean not configured properly set to default
                {
                    this.m_HttpTimeOut = l_oHttpWebRequest.Timeout;
                }
                communicationLog = String.Format("http inner timeout default timeout {0} agent timeout configured to: {1}",
                                                l_oHttpWebRequest.Timeout, this.m_HttpTimeOut);

                // The setter throws ArgumentOutOfRangeException for negative values other than -1
                // (infinite), and the catch turns that into false.
                l_oHttpWebRequest.Timeout = this.m_HttpTimeOut;
                Log4cplus.DEBUG_LogMessage(communicationLog);
            }
            catch (Exception e)
            {
                communicationLog = String.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                 Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(communicationLog);
                retVal = false;
            }
            // Logged on both the success and the exception path, because the catch doesn't return.
            Log4cplus.DEBUG_LogMessage("Leave");
            return retVal;
        }
    }
}
