using System;

namespace Daldevel.Launcher.Misc
{
    /// <summary>
    /// Outcome of an operation: success, or an error with a message, details, an optional
    /// exception and a code.
    /// </summary>
    public class Result
    {
        protected Result()
        {
        }

        public bool Succeeded { get; protected set; }
        public string Message { get; protected set; }
        public string Details { get; protected set; }
        public Exception Exception { get; protected set; }
        public int Code { get; protected set; }

        /// <summary>
        /// A new success with the default message on each read.
        /// </summary>
        public static Result Success => new Result { Message = MsgResources.Success, Succeeded = true };

        public static Result FromError(string message, string details, int code = 0)
        {
            return new Result
            {
                Message = message,
                Details = details,
                Code = code
            };
        }
    }
}
