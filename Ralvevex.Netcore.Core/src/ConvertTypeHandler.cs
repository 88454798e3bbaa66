/*
 * Resolves the type name in payload element 0 through TypesConverter.ConvertJTypeToType and
 * returns the result. An empty payload is rejected with ArgumentException before any conversion is
 * attempted.
 */
using System;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    internal class ConvertTypeHandler : AbstractHandler
    {
        private int requiredParametersCount = 1;

        internal override object Process(Command command)
        {
            try
            {
                ValidateCommand(command);
                // A non-string element fails this cast with InvalidCastException.
                var jTypeName = (string)command.Payload[0];
                return TypesConverter.ConvertJTypeToType(jTypeName);
            }
            catch
            {
                throw;
            }
        }

        private void ValidateCommand(Command command)
        {
            if (command.Payload.Length < requiredParametersCount)
            {
                throw new ArgumentException(GetType().Name + " parameters mismatch");
            }
        }
    }
}
