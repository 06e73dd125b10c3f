/*
 * An exception with a short message plus a separate Details text for fuller information.
 */
using System;

namespace Daldevel.Launcher.Sources.Common
{
    public class WebClientException : Exception
    {
        public WebClientException(string message, string details) : base(message)
        {
            Details = details;
        }

        public string Details { get; }
    }
}
