using System;

namespace Ralvevex.Netcore.Utils
{
    /// <summary>
    /// A null argument that still names its parameter type, so that overloads can be told apart.
    /// </summary>
    public class JNull
    {
        public Type Type { get; }

        public JNull(Type type)
        {
            Type = type;
        }
    }
}
