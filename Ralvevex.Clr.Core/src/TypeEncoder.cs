/*
 * Builds the tagged byte form of each value that CommandEncoder writes and CommandDecoder reads
 * back. Each primitive is a JType tag byte, a size byte and the value in little-endian order,
 * produced by explicit shifts. A string instead carries an encoding mode and a 4-byte byte length.
 * A command writes only its 7-byte header, and the caller appends its payload after it.
 * EncodePrimitive chooses the encoder from the value's runtime type.
 */
using System;
using System.IO;
using System.Text;
using Ralvevex.Clr.Utils;

namespace Ralvevex.Clr.Core {
    public class TypeEncoder {
        public static byte[] EncodePrimitive(object obj) {
            // Type patterns match only the exact boxed type, so short, sbyte or decimal reach the
            // default and throw ArgumentException; null throws ArgumentNullException.
            switch (obj) {
                case string str:
                    return EncodeString(str);
                case int i:
                    return EncodeInt(i);
                case bool b:
                    return EncodeBool(b);
                case float f:
                    return EncodeFloat(f);
                case byte b:
                    return EncodeByte(b);
                case char c:
                    return EncodeChar(c);
                case long l:
                    return EncodeLong(l);
                case double d:
                    return EncodeDouble(d);
                case ulong ul:
                    return EncodeUnsignedLongLong(ul);
                case uint ui:
                    return EncodeUnsignedInt(ui);
                case null:
                    throw new ArgumentNullException(nameof(obj));
                default:
                    throw new ArgumentException(nameof(obj));
            }
        }

        public static byte[] EncodeInt(int val) {
            // Example: 258 gives tag, 4, 0x02, 0x01, 0x00, 0x00. For -1 the masks with 255 trim
            // the sign-extended shifts, giving four 0xFF bytes.
            return new byte[] {
                (byte) JType.Int,
                4,
                (byte) val,
                (byte) ((val >> 8) & 255),
                (byte) ((val >> 16) & 255),
                (byte) ((val >> 24) & 255)
            };
        }

        /// <summary>
        /// Untagged 4-byte little-endian form, used for string lengths and payload counts.
        /// </summary>
        public static byte[] EncodeIntValue(int val) {
            return new byte[] {
                (byte) val,
                (byte) ((val >> 8) & 255),
                (byte) ((val >> 16) & 255),
                (byte) ((val >> 24) & 255)
            };
        }

        public static byte[] EncodeCommand(Command command) {
            MemoryStream memoryStream = new MemoryStream();
            using (BinaryWriter bw = new BinaryWriter(memoryStream)) {
                bw.Write((byte) JType.Command);
                // Counts only the direct payload items; a nested command counts as one item.
                bw.Write(EncodeIntValue(command.Payload.Length));
                bw.Write((byte) command.RuntimeName);
                bw.Write((byte) command.CommandType);
            }

            // ToArray still works after disposing the writer has closed the stream.
            return memoryStream.ToArray();
        }

        public static byte[] EncodeString(string val) {
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter bw = new BinaryWriter(ms)) {
                // The length written is in UTF-8 bytes, not chars: "é" has length 2.
                byte[] b = Encoding.UTF8.GetBytes(val);
                bw.Write((byte) JType.String);
                bw.Write((byte) StringEncodingMode.UTF_8);
                bw.Write(EncodeIntValue(b.Length));
                // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix.
                bw.Write(b);
            }

            return ms.ToArray();
        }

        public static byte[] EncodeFloat(float floatValue) {
            // Reinterprets the float's bits as an int: 1.0f is 0x3F800000 and is stored 00 00 80
            // 3F.
            int floatAsInt = BitConverter.ToInt32(BitConverter.GetBytes(floatValue), 0);
            return new byte[] {
                (byte) JType.Float,
                4,
                (byte) floatAsInt,
                (byte) ((floatAsInt >> 8) & 255),
                (byte) ((floatAsInt >> 16) & 255),
                (byte) ((floatAsInt >> 24) & 255)
            };
        }

        public static byte[] EncodeBool(bool boolValue) {
            // Writes 1 or 0, and the decoder treats only 1 as true.
            byte boolAsByte = (byte) (boolValue ? 1 : 0);
            return new byte[] {
                (byte) JType.Boolean,
                1,
                boolAsByte
            };
        }

        public static byte[] EncodeByte(byte byteValue) {
            return new byte[] {
                (byte) JType.Byte,
                1,
                byteValue
            };
        }

        /// <summary>
        /// The cast keeps only the low 8 bits of the UTF-16 code unit: 'A' (0x41) stays 0x41, while
        /// U+0100 becomes 0x00.
        /// </summary>
        public static byte[] EncodeChar(char charValue) {
            return new byte[] {
                (byte) JType.Char,
                1,
                (byte) charValue
            };
        }

        public static byte[] EncodeLong(long longValue) {
            return new byte[] {
                (byte) JType.Long,
                8,
                (byte) ((longValue) & 255),
                (byte) ((longValue >> 8) & 255),
                (byte) ((longValue >> 16) & 255),
                (byte) ((longValue >> 24) & 255),
                (byte) ((longValue >> 32) & 255),
                (byte) ((longValue >> 40) & 255),
                (byte) ((longValue >> 48) & 255),
                (byte) ((longValue >> 56) & 255)
            };
        }

        public static byte[] EncodeDouble(double doubleValue) {
            // DoubleToInt64Bits keeps the exact IEEE 754 bits: 1.0 is 0x3FF0000000000000 and is
            // stored 00 00 00 00 00 00 F0 3F.
            long doubleAsLong = BitConverter.DoubleToInt64Bits(doubleValue);
            return new byte[] {
                (byte) JType.Double,
                8,
                (byte) ((doubleAsLong) & 255),
                (byte) ((doubleAsLong >> 8) & 255),
                (byte) ((doubleAsLong >> 16) & 255),
                (byte) ((doubleAsLong >> 24) & 255),
                (byte) ((doubleAsLong >> 32) & 255),
                (byte) ((doubleAsLong >> 40) & 255),
                (byte) ((doubleAsLong >> 48) & 255),
                (byte) ((doubleAsLong >> 56) & 255)
            };
        }

        /// <summary>
        /// Shifts on an unsigned value fill with zeros, so no sign bits need masking; the &amp; 255
        /// only selects each byte.
        /// </summary>
        public static byte[] EncodeUnsignedInt(uint uintValue) {
            return new byte[] {
                (byte) JType.UnsignedInt,
                4,
                (byte) ((uintValue) & 255),
                (byte) ((uintValue >> 8) & 255),
                (byte) ((uintValue >> 16) & 255),
                (byte) ((uintValue >> 24) & 255)
            };
        }

        public static byte[] EncodeUnsignedLongLong(ulong ulongValue) {
            return new byte[] {
                (byte) JType.UnsignedLongLong,
                8,
                (byte) ((ulongValue) & 255),
                (byte) ((ulongValue >> 8) & 255),
                (byte) ((ulongValue >> 16) & 255),
                (byte) ((ulongValue >> 24) & 255),
                (byte) ((ulongValue >> 32) & 255),
                (byte) ((ulongValue >> 40) & 255),
                (byte) ((ulongValue >> 48) & 255),
                (byte) ((ulongValue >> 56) & 255)
            };
        }
    }
}
