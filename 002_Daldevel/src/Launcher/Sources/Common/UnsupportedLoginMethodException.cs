/*
 * Raised for a LoginMethod that is not handled. It keeps that method for callers and puts its name
 * in the message.
 */
using System;
using Daldevel.Launcher.Sources.Authentication;

namespace Daldevel.Launcher.Sources.Common
{
    public class UnsupportedLoginMethodException : Exception
    {
        public LoginMethod LoginMethod { get; }
        public UnsupportedLoginMethodException(LoginMethod loginMethod) : base($"Login method {loginMethod} is not supported")
        {
            this.LoginMethod = loginMethod;
        }
    }
}
