namespace Ralvevex.Clr.Utils
{
    /// <summary>
    /// Written into byte 2 of the message header.
    /// </summary>
    public enum ConnectionType : byte
    {
        InMemory = 0,
        Tcp = 1,
        Websocket = 2
    }
}
