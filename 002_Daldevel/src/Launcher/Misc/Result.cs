/*
 * Carries an operation's outcome with optional data, message, details, code and exception, built
 * only through the static factories because the constructor is private.
 */
using System;

namespace Daldevel.Launcher.Misc
{
    public class Result<T> : Result
    {
        private Result()
        {
        }

        public T Data { get; protected set; }

        public static Result<T> FromException(Exception ex, string message = null, string details = null, int code = 0)
        {
            // Message and details default to the exception's message and stack trace; Succeeded is
            // left unset.
            return new Result<T>
            {
                Message = message ?? ex.Message,
                Details = details ?? ex.StackTrace,
                Exception = ex,
                Code = code,
            };
        }

        public static Result<T> FromSuccess(T data, string message = null, string details = null, int code = 0)
        {
            // The only factory that sets Succeeded to true; the message falls back to the resource
            // success text.
            return new Result<T>
            {
                Data = data,
                Message = message ?? MsgResources.Success,
                Details = details,
                Code = code,
                Succeeded = true
            };
        }

        public static Result<T> FromError(string message = null, string details = null, int code = 0)
        {
            // Unlike FromException, nothing is filled in, so an omitted message stays null.
            return new Result<T>
            {
                Message = message,
                Details = details,
                Code = code
            };
        }

        public static Result<T> FromResult(Result result)
        {
            // Copies the status fields of a non-generic result while Data stays default(T), which
            // lets a failure be passed on under a new data type.
            return new Result<T>
            {
                Code = result.Code,
                Details = result.Details,
                Exception = result.Exception,
                Message = result.Message,
                Succeeded = result.Succeeded
            };
        }

        public static implicit operator Result<T>(T data)
        {
            // Lets a method returning Result<T> return a plain T, which becomes a success with the
            // default message.
            return FromSuccess(data);
        }
    }
}
