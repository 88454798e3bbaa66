/*
 * Converts the second payload item to the type in the first, converting element by element when
 * the value is an array.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

public class CastHandler : AbstractHandler
{
    private const int _requiredParametersCount = 2;

    internal override object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);
       var type = (Type)command.Payload[0];
       var value = command.Payload[1];


       // For an array value the target must be an array type, because its element type is used to
       // build the result. For example, object[] {1L, 2L} cast to int[] gives int[] {1, 2}.
       if (value is Array sourceArray)
       {
           var elementType = type.GetElementType();
           var convertedArray = Array.CreateInstance(elementType, sourceArray.Length);

           for (var i = 0; i < sourceArray.Length; i++)
           {
               convertedArray.SetValue(Convert.ChangeType(sourceArray.GetValue(i), elementType), i);
           }

           return convertedArray;
       }

       return Convert.ChangeType(value, type);
    }
}
