// A plain stand-in for the FenbeRex server and its relay (RDS), which can't be had here; not the
// real server. Every request, whatever its path, is printed as one line and answered 200 with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace FenbeRexServer
{
    public class StandInServer
    {
        private HttpListener m_Listener = new HttpListener();
        private List<string> m_Lines = new List<string>();

        /// <summary>
        /// Listens on a_Prefix, such as http://127.0.0.1:8080/. A http://+:PORT/ prefix also takes
        /// requests meant for other hosts, so the stand-in can serve as their proxy.
        /// </summary>
        public void Start(string a_Prefix)
        {
            m_Listener.Prefixes.Add(a_Prefix);
            m_Listener.Start();
            Thread l_oThread = new Thread(Serve);
            l_oThread.IsBackground = true;
            l_oThread.Start();
        }

        public void Stop()
        {
            m_Listener.Close();
        }

        /// <summary>
        /// The lines printed so far: the method, the URL as it arrived and the body.
        /// </summary>
        public string[] Lines
        {
            get
            {
                lock (m_Lines)
                {
                    return m_Lines.ToArray();
                }
            }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext l_oContext;
                try
                {
                    l_oContext = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    // Stop closed the listener.
                    return;
                }
                string szBody;
                using (StreamReader l_oReader = new StreamReader(l_oContext.Request.InputStream))
                {
                    szBody = l_oReader.ReadToEnd();
                }
                string szLine = string.Format("{0} {1} {2}", l_oContext.Request.HttpMethod, l_oContext.Request.RawUrl, szBody);
                lock (m_Lines)
                {
                    m_Lines.Add(szLine);
                }
                Console.WriteLine(szLine);
                byte[] l_Answer = Encoding.UTF8.GetBytes(szLine);
                l_oContext.Response.StatusCode = 200;
                l_oContext.Response.OutputStream.Write(l_Answer, 0, l_Answer.Length);
                l_oContext.Response.Close();
            }
        }
    }
}
