/*
 * Turns a caught exception into an Exception-type Command that answers the given command. The
 * payload holds a numeric type code, the failed command's text, the exception's full type name and
 * its message. After these come four parallel strings of stack frame classes, methods, line
 * numbers and file names, each entry ended by a pipe. Frames from the Ralvevex.Clr namespaces are
 * left out. ExceptionThrower reads these payload slots back by position, so their order must not
 * change.
 */
using System;
using Ralvevex.Clr.Utils;
using System.Text;
using System.Diagnostics;

namespace Ralvevex.Clr.Core
{
    public class ExceptionSerializer
    {
        /// <summary>
        /// Wire codes for exception types; getExceptionType in ExceptionThrower maps the same
        /// numbers back, so a change here must be mirrored there.
        /// </summary>
        const int IOException = 1;
        const int FileNotFoundException = 2;
        const int SystemException = 3;
        const int ArithmeticException = 4;
        const int ArgumentException = 5;
        const int IndexOutOfRangeException = 6;
        const int NullReferenceException = 7;
        const int GenericException = 0;
        const int DivideByZeroException = 8;
        public static Command serializeException(Exception exception, Command command)
        {
            var exceptionCommand = new Command(command.RuntimeName, CommandType.Exception);
            exceptionCommand = exceptionCommand.AddArgToPayload(getExceptionCode(exception));
            exceptionCommand = exceptionCommand.AddArgToPayload(command.ToString());
            exceptionCommand = exceptionCommand.AddArgToPayload(exception.GetType().FullName);
            exceptionCommand = exceptionCommand.AddArgToPayload(exception.Message);
            var stackTraceClasses = new StringBuilder();
            var stackTraceMethods = new StringBuilder();
            var stackTraceLines = new StringBuilder();
            var stackTraceFiles = new StringBuilder();
            // Passing true asks for file names and line numbers; without debug symbols the file
            // name is null and the line is 0.
            var localStackTrace = new StackTrace(exception, true);
            for (int i = 0; i < localStackTrace.FrameCount; i++)
            {
                int frameLineNumber = localStackTrace.GetFrame(i).GetFileLineNumber();
                var frameClass = localStackTrace.GetFrame(i).GetMethod().DeclaringType.FullName ?? "undefined";
                var frameMethod = localStackTrace.GetFrame(i).GetMethod().Name ?? "undefined";
                var frameFile = localStackTrace.GetFrame(i).GetFileName() ?? "undefined";
                // Skips frames of this library's own classes, so the four lists hold only outside
                // frames and stay aligned entry for entry.
                if (frameClass.Contains("Ralvevex.Clr")) continue;
                stackTraceClasses.Append(frameClass);
                stackTraceMethods.Append(frameMethod);
                stackTraceLines.Append(frameLineNumber);
                stackTraceFiles.Append(frameFile);
                // Every entry, the last included, is followed by a pipe, so two frames give
                // "A|B|"; the reader relies on this trailing separator.
                stackTraceClasses.Append("|");
                stackTraceMethods.Append("|");
                stackTraceLines.Append("|");
                stackTraceFiles.Append("|");
            }
            exceptionCommand = exceptionCommand.AddArgToPayload(stackTraceClasses.ToString());
            exceptionCommand = exceptionCommand.AddArgToPayload(stackTraceMethods.ToString());
            exceptionCommand = exceptionCommand.AddArgToPayload(stackTraceLines.ToString());
            exceptionCommand = exceptionCommand.AddArgToPayload(stackTraceFiles.ToString());
            return exceptionCommand;
        }

        /// <summary>
        /// Matches the exact full type name, so an unlisted subclass such as
        /// ArgumentOutOfRangeException falls to the generic code 0, while ArgumentNullException
        /// shares code 5 with ArgumentException.
        /// </summary>
        static object getExceptionCode(Exception exception)
        {
            switch (exception.GetType().FullName)
            {
                case "System.IO.IOException":
                    return IOException;
                case "System.IO.FileNotFoundException":
                    return FileNotFoundException;
                case "System.SystemException":
                    return SystemException;
                case "System.ArithmeticException":
                    return ArithmeticException;
                case "System.ArgumentException":
                case "System.ArgumentNullException":
                    return ArgumentException;
                case "System.IndexOutOfRangeException":
                    return IndexOutOfRangeException;
                case "System.NullReferenceException":
                    return NullReferenceException;
                case "System.Exception":
                    return GenericException;
                case "System.DivideByZeroException":
                    return DivideByZeroException;
                default:
                    return GenericException;
            }
        }
    }
}
