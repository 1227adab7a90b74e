namespace FenbeRex.AgentWorker.Network
{
    /// <summary>
    /// What woke PostToServerMsgQ's thread. The first two are indexes into its wait handles.
    /// </summary>
    public enum EnumPostMessageThreadSignal
    {
        END_THREAD = 0,
        MESSAGE_ENQUEUE = 1,
        SERVER_STATE_CHANGED
    }
}
