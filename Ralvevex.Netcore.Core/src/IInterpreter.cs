/*
 * A contract that turns a raw byte message into a Command.
 */
namespace Ralvevex.Netcore.Core
{
    public interface IInterpreter
    {
        Command Process(byte[] byteArray);
    }
}
