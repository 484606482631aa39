/*
 * Exception for a process parameter that is missing or invalid; a null value prints as empty text
 * in the message.
 */
using System;

namespace Welnevel.ProcessRegistry.Model.Exceptions
{
    public class ProcessParameterException : Exception
    {
        public ProcessParameterException(string parameterName, string parameterValue = null)
            : base(string.Format("Konfigurační parametr '{0}' procesu není definován nebo nemá validní hodnotu: {1}", parameterName, parameterValue)) { }
    }//ProcessParameterException
    
}//ns
