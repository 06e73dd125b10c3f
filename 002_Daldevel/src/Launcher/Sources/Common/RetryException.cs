/*
 * Signals RestClient's response readers to rebuild and resend a request once.
 */
using System;

namespace Daldevel.Launcher.Sources.Common
{
    public class RetryException : Exception
    { }
}
