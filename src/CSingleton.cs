namespace FenbeRex.SAAgentCommon
{
    /// <summary>
    /// Holds the one instance of T for the whole agent. The queue's thread and its callers share it,
    /// so the instance is made under a lock on the first call.
    /// </summary>
    public class CSingleton<T> where T : new()
    {
        private static T m_Instance;
        private static bool m_bCreated = false;
        private static object m_Guard = new object();

        public static T CreateInstance()
        {
            lock (m_Guard)
            {
                if (!m_bCreated)
                {
                    m_Instance = new T();
                    m_bCreated = true;
                }
                return m_Instance;
            }
        }
    }
}
