/*
 * Exception for a failed process registration, whose message names the process type that was not
 * found.
 */
using System;

namespace Welnevel.ProcessRegistry.Model.Exceptions
{
    public class ProcessRegistrationException : Exception
    {

        public ProcessRegistrationException(string processTypeName)
            : base(string.Format("Selhala registrace procesu, typ procesu {0} neexistuje", processTypeName)) { }

    }//ProcessRegistrationException
}//ns
