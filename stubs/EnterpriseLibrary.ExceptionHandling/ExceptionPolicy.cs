// Stand-in for Enterprise Library's Exception Handling Application Block, which no registry serves
// here: only the member that the service calls. A policy is a key of the "exceptionHandling"
// section (System.Configuration.NameValueSectionHandler) of the application's configuration file;
// its value is the post-handling action, NotifyRethrow or None.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public static class ExceptionPolicy
    {
        /// <summary>
        /// Writes the exception to Trace as an error; true tells the caller to rethrow.
        /// </summary>
        public static bool HandleException(Exception exceptionToHandle, string policyName)
        {
            var policies = ConfigurationManager.GetSection("exceptionHandling") as NameValueCollection;
            var postHandlingAction = policies == null ? null : policies[policyName];
            if (postHandlingAction == null)
                throw new ConfigurationErrorsException("The exception policy '" + policyName + "' is not configured.");

            Trace.TraceError(exceptionToHandle.ToString());
            return postHandlingAction == "NotifyRethrow";
        }
    }
}
