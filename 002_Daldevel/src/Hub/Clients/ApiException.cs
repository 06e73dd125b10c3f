using System;

namespace Daldevel.Hub.Clients
{
    /// <summary>
    /// A Hub answer outside 2xx: its status code and its body as sent.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int statusCode, string response) : base($"The Hub answered {statusCode}: {response}")
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }
}
