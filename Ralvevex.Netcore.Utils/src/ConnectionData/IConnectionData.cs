namespace Ralvevex.Netcore.Utils.ConnectionData
{
    /// <summary>
    /// Where a command goes: the connection type written into its header and, for a WebSocket,
    /// the peer's URI.
    /// </summary>
    public interface IConnectionData
    {
        ConnectionType connectionType { get; }
        string Hostname { get; }
    }
}
