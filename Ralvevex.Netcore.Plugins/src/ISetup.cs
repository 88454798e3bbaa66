namespace Ralvevex.Netcore.Plugins;

/// <summary>
/// Implemented in a user's setup DLL; SetupResolver runs it once when the first Receiver starts.
/// </summary>
public interface ISetup
{
    void Execute();
}
