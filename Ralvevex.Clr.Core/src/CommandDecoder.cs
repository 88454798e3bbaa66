/*
 * Turns a byte array written by CommandEncoder back into a Command tree. The constructor takes the
 * runtime name from byte 0 and the command type from byte 10, and reading starts at byte 11, just
 * past the fixed header. Decode then reads one tagged value after another until the buffer is used
 * up. ReadObject picks each reader by the value's first byte. A nested command tag reads a count
 * and then that many following values into a new Command, which may nest again. All readers share
 * and advance Position, so values are consumed strictly in buffer order.
 */
using System.Linq;
using Ralvevex.Clr.Utils;

namespace Ralvevex.Clr.Core {
    public class CommandDecoder {
        /// <summary>
        /// Index of the next unread byte; each reader starts at the tag byte here and leaves
        /// Position just past the value it consumed.
        /// </summary>
        private int Position;
        private byte[] Buffer;
        /// <summary>
        /// Top-level command that Decode grows one argument at a time; the Command returned by
        /// AddArgToPayload replaces it on every step.
        /// </summary>
        private Command Command;

        public CommandDecoder(byte[] buffer) {
            Buffer = buffer;
            // Only byte 0 and byte 10 of the header are read here, and bytes 1 to 9 are passed
            // over; a buffer shorter than 11 bytes throws IndexOutOfRangeException from the array
            // index.
            Command = new Command((RuntimeName) buffer[0], (CommandType) buffer[10], new object[0]);
            Position = 11;
        }

        private bool IsAtEnd() {
            return Buffer.Length == Position;
        }

        private void EnsureAvailable(int offset, int count) {
            // Comparing offset with Length - count avoids computing offset + count, which could
            // overflow for a large count. Example: with length 10, offset 8 and count 4, 8 > 6
            // throws, while offset 6 passes and covers bytes 6 to 9.
            if (count < 0 || offset < 0 || offset > Buffer.Length - count) {
                throw new System.IndexOutOfRangeException("Command buffer is too short for the encoded value");
            }
        }

        public Command Decode() {
            // A buffer holding only the header returns the header command with an empty payload; a
            // buffer that ends in the middle of a value throws from the reader.
            while (!IsAtEnd()) {
                Command = Command.AddArgToPayload(ReadObject(Buffer[Position]));
            }
            return Command;
        }

        /// <summary>
        /// Does not move Position itself; each reader reads the tag and size bytes again from
        /// Position. An unknown tag throws NotImplementedException.
        /// </summary>
        private object ReadObject(int typeNum) {

            switch ((JType) (byte) typeNum) {
                case JType.Command:
                    return ReadCommand();
                case JType.Int:
                    return ReadInt32();
                case JType.String:
                    return ReadString();
                case JType.Boolean:
                    return ReadBoolean();
                case JType.Float:
                    return ReadFloat();
                case JType.Byte:
                    return ReadByte();
                case JType.Char:
                    return ReadChar();
                case JType.Long:
                    return ReadLong();
                case JType.Double:
                    return ReadDouble();
                case JType.UnsignedLongLong:
                    return ReadUnsignedLongLong();
                case JType.UnsignedInt:
                    return ReadUnsignedInteger();
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// The header is 7 bytes: tag, 4-byte payload count, runtime name and command type, the
        /// same layout TypeEncoder.EncodeCommand writes.
        /// </summary>
        private Command ReadCommand() {
            int position = Position ;
            EnsureAvailable(position, 7);

            int numberOfElementsInPayload = TypeDecoder.DecodeInt(Buffer.Skip(position + 1).Take(4).ToArray());
            if (numberOfElementsInPayload < 0) {
                throw new System.IndexOutOfRangeException("Command payload count is negative");
            }
            RuntimeName runtimename = (RuntimeName) Buffer[position + 5];
            CommandType commandType = (CommandType) Buffer[position + 6];

            // Position must pass the header before the children are read, so the first child read
            // starts on its own tag byte.
            Position += 7;

            Command initialCommand = new Command(runtimename, commandType, new object[0]);
            return ReadCommandRecursively(numberOfElementsInPayload, initialCommand);

        }

        /// <summary>
        /// Reads exactly the given number of values in order and adds them to this inner command,
        /// not to the outer one. Deeper nesting comes from ReadObject calling ReadCommand again, so
        /// a child command's own values are consumed before this loop moves on. Example: a count of
        /// 2 followed by int 5 and string "a" yields payload [5, "a"]; a count of 0 returns the
        /// empty command.
        /// </summary>
        private Command ReadCommandRecursively(int numberOfElementsInPayloadLeft, Command command) {
            while (numberOfElementsInPayloadLeft > 0) {
                int position = Position;
                EnsureAvailable(position, 1);

                command = command.AddArgToPayload(ReadObject(Buffer[position]));

                numberOfElementsInPayloadLeft--;
            }

            return command;
        }

        private int ReadInt32() {
            // Skips the tag byte and the size byte, so the value starts 2 bytes past the tag; this
            // call takes 6 bytes in all.
            int position = Position += 2;
            EnsureAvailable(position, 4);

            // BitConverter reads the 4 bytes in the host's byte order.
            int intValue = TypeDecoder.DecodeInt(Buffer.Skip(position).Take(4).ToArray());
            Position += 4;

            return intValue;
        }

        private string ReadString() {
            int position = Position;
            // A string header is 6 bytes: tag, encoding mode and a 4-byte length.
            EnsureAvailable(position, 6);

            StringEncodingMode stringEncodingMode = (StringEncodingMode) Buffer[position + 1];
            int length = TypeDecoder.DecodeInt(Buffer.Skip(position + 2).Take(4).ToArray());
            int start = position + 6;
            // The length is a byte count, not a char count, and a negative length makes
            // EnsureAvailable throw. Example: at Position 20 with length 3, the text is bytes 26
            // to 28 and Position ends at 29.
            EnsureAvailable(start, length);

            string stringToReturn = TypeDecoder.DecodeString(stringEncodingMode, Buffer.Skip(start).Take(length).ToArray());
            Position += 6 + length;

            return stringToReturn;
        }

        private bool ReadBoolean() {
            int start = Position;
            EnsureAvailable(start, 3);

            // The value byte sits 2 past the tag; only exactly 1 gives true, and any other value
            // gives false.
            bool boolean = Buffer[start + 2] == 1;
            Position += 3;

            return boolean;
        }

        private float ReadFloat() {
            int position = Position += 2;
            EnsureAvailable(position, 4);

            float floatValue = TypeDecoder.DecodeFloat(Buffer.Skip(position).Take(4).ToArray());
            Position += 4;

            return floatValue;
        }

        private byte ReadByte() {
            // Byte, Char and Boolean values each take 3 bytes: tag, size and one value byte.
            int position = Position += 2;
            EnsureAvailable(position, 1);

            byte byteValue = Buffer[position];
            Position += 1;

            return byteValue;
        }

        private char ReadChar() {
            int position = Position += 2;
            EnsureAvailable(position, 1);

            // A single byte maps to a char in the range U+0000 to U+00FF.
            char charValue = TypeDecoder.DecodeChar(Buffer[position]);
            Position += 1;

            return charValue;
        }

        private long ReadLong() {
            int position = Position += 2;
            // Long, Double and UnsignedLongLong values each take 2 + 8 = 10 bytes.
            EnsureAvailable(position, 8);

            long longValue = TypeDecoder.DecodeLong(Buffer.Skip(position).Take(8).ToArray());
            Position += 8;

            return longValue;
        }

        private double ReadDouble() {
            int position = Position += 2;
            EnsureAvailable(position, 8);

            double doubleValue = TypeDecoder.DecodeDouble(Buffer.Skip(position).Take(8).ToArray());
            Position += 8;

            return doubleValue;
        }

        private ulong ReadUnsignedLongLong() {
            int position = Position += 2;
            EnsureAvailable(position, 8);

            ulong uLongLong = TypeDecoder.DecodeUnsignedLongLong(Buffer.Skip(position).Take(8).ToArray());
            Position += 8;

            return uLongLong;
        }

        private uint ReadUnsignedInteger() {
            int position = Position += 2;
            EnsureAvailable(position, 4);

            uint uInt = TypeDecoder.DecodeUnsignedInteger(Buffer.Skip(position).Take(4).ToArray());
            Position += 4;

            return uInt;
        }
        
    }
}
