/*
 * Static helpers that turn raw byte slices from CommandDecoder into values. Numbers are read with
 * BitConverter from index 0 in the host's byte order. Each array needs at least 4 or 8 bytes, and
 * any extra bytes are ignored.
 */
using System;
using System.Text;
using Ralvevex.Clr.Utils;

namespace Ralvevex.Clr.Core
{
    public class TypeDecoder
    {
        public static string DecodeString(StringEncodingMode stringEncodingMode, byte[] bytes)
        {
            switch (stringEncodingMode)
            {
                case StringEncodingMode.ASCII:
                    return Encoding.ASCII.GetString(bytes);
                case StringEncodingMode.UTF_8:
                    return Encoding.UTF8.GetString(bytes);
                case StringEncodingMode.UTF_16:
                    // Encoding.Unicode is little-endian UTF-16.
                    return Encoding.Unicode.GetString(bytes);
                case StringEncodingMode.UTF_32:
                    return Encoding.UTF32.GetString(bytes);
                default:
                    // Any other mode byte read from the buffer ends up here.
                    throw new ArgumentOutOfRangeException("stringEncodingMode");
            }
        }

        public static Char DecodeChar(byte byteVal)
        {
            // Widens the byte, so the result is always in the range U+0000 to U+00FF.
            return ((char)byteVal);
        }

        public static int DecodeInt(byte[] bytes)
        {
            return BitConverter.ToInt32(bytes, 0);
        }

        public static long DecodeLong(byte[] bytes)
        {
            return BitConverter.ToInt64(bytes, 0);
        }

        public static float DecodeFloat(byte[] bytes)
        {
            return BitConverter.ToSingle(bytes, 0);
        }

        public static double DecodeDouble(byte[] bytes)
        {
            return BitConverter.ToDouble(bytes, 0);

        }

        public static ulong DecodeUnsignedLongLong(byte[] bytes)
        {
            return BitConverter.ToUInt64(bytes, 0);
        }

        public static uint DecodeUnsignedInteger(byte[] bytes)
        {
            return BitConverter.ToUInt32(bytes, 0);
        }

    }
}
