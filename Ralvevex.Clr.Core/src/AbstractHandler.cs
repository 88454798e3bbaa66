using Ralvevex.Clr.Utils;

namespace Ralvevex.Clr.Core
{
    /// <summary>
    /// Subclasses turn one command into the result object returned for it.
    /// </summary>
    public abstract class AbstractHandler
    {
        internal abstract object Process(Command command);
    }
}
