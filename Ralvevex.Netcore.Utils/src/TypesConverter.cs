/*
 * Maps protocol type names to .NET types.
 */
using System;

namespace Ralvevex.Netcore.Utils
{
    public static class TypesConverter
    {
        /// <summary>
        /// The .NET type for a protocol type name, that is a JType member name such as "Int".
        /// </summary>
        public static Type ConvertJTypeToType(string jTypeName)
        {
            // Matching is on the exact, case-sensitive JType member name: "Int" gives int, but
            // "int" falls to the default case.
            switch (jTypeName)
            {
                case nameof(JType.Boolean): return typeof(bool);
                case nameof(JType.Byte): return typeof(byte);
                case nameof(JType.Char): return typeof(char);
                case nameof(JType.Int): return typeof(int);
                case nameof(JType.Long): return typeof(long);
                case nameof(JType.Float): return typeof(float);
                case nameof(JType.Double): return typeof(double);
                case nameof(JType.String): return typeof(string);
                case nameof(JType.UnsignedLongLong): return typeof(ulong);
                case nameof(JType.UnsignedInt): return typeof(uint);
                // This case also catches "Command", which maps to no .NET type here, and a null
                // name, since switching on a null string reaches default.
                default: throw new ArgumentException("Unknown type " + jTypeName);
            }
        }
    }
}
