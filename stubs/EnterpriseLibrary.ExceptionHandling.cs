// Stand-in for the Enterprise Library Exception Handling block, which no registry serves. Every
// policy acts as a logging-only policy: it writes the exception to the trace and asks for a rethrow.
using System;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public static class ExceptionPolicy
    {
        /// <returns>true: the caller rethrows.</returns>
        public static bool HandleException(Exception exceptionToHandle, string policyName)
        {
            Trace.WriteLine(string.Format("{0}: {1}", policyName, exceptionToHandle));
            return true;
        }
    }
}
