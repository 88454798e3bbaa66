/*
 * Rebuilds a local exception from an Exception Command produced by ExceptionSerializer. The
 * numeric code chooses the exception type, and the message is joined with a stack trace text
 * rebuilt from the four pipe-separated frame strings.
 */
using Ralvevex.Clr.Utils;
using System;
using System.Text;

namespace Ralvevex.Clr.Core
{
    public class ExceptionThrower
    {
        /// <summary>
        /// Reads payload slots by position and returns the new exception rather than throwing it,
        /// leaving the throw to the caller.
        /// </summary>
        public static Exception throwException(Command exceptionCommand)
        {
            var exceptionData = exceptionCommand.Payload;

            // The cast needs slot 0 to hold a boxed int; any other numeric type fails the
            // unboxing.
            var exceptionCode = (int)exceptionData[0];

            var exceptionCall = (string)exceptionData[1];
            var exceptionTypeName = (string)exceptionData[2];

            string exceptionMessage = (string)exceptionData[3];

            var exceptionStackTrace = getLocalStackTrace((string)exceptionData[4], (string)exceptionData[5],
                (string)exceptionData[6], (string)exceptionData[7]);

            // Activator picks the constructor taking one string, so every type returned by
            // getExceptionType must have one.
            return (Exception)Activator.CreateInstance(getExceptionType(exceptionCode), exceptionMessage + " \n" + exceptionStackTrace);
        }

        static string getLocalStackTrace(string stackTraceClasses, string stackTraceMethods, string stackTraceLines, string stackTraceFiles)
        {
            var stackTraceClassesArray = stackTraceClasses.Split('|');
            var stackTraceMethodsArray = stackTraceMethods.Split('|');
            var stackTraceLinesArray = stackTraceLines.Split('|');
            var stackTraceFilesArray = stackTraceFiles.Split('|');
            var stringBuilder = new StringBuilder();
            // Stops one short because each list ends with a pipe, leaving an empty last element:
            // "A|B|" splits into three items and two frames are written.
            for (var i = 0; i < stackTraceClassesArray.Length - 1; i++)
            {
                stringBuilder.AppendFormat("   at {0}.{1}() in {2}:line {3}\n", stackTraceClassesArray[i], stackTraceMethodsArray[i],
                    stackTraceFilesArray[i], stackTraceLinesArray[i]);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Inverse of the serializer's codes; an unknown code yields a plain Exception.
        /// </summary>
        static Type getExceptionType(int exceptionCode)
        {
            switch (exceptionCode)
            {
                case 1:
                    return typeof(System.IO.IOException);
                case 2:
                    return typeof(System.IO.FileNotFoundException);
                case 3:
                    return typeof(SystemException);
                case 4:
                    return typeof(ArithmeticException);
                case 5:
                    return typeof(ArgumentException);
                case 6:
                    return typeof(IndexOutOfRangeException);
                case 7:
                    return typeof(NullReferenceException);
                case 0:
                    return typeof(Exception);
                case 8:
                    return typeof(System.DivideByZeroException);
                default:
                    return typeof(Exception);
            }
        }
    }
}
