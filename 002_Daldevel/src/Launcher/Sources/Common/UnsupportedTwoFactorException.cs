/*
 * Raised for a TwoFactorType that is not handled. It exposes that type and names it in the
 * exception message.
 */
using System;
using Daldevel.Launcher.TwoFactor;

namespace Daldevel.Launcher.Sources.Common
{
    public class UnsupportedTwoFactorException : Exception
    {
        public UnsupportedTwoFactorException(TwoFactorType twoFactorType) : base($"Two factor type {twoFactorType} is not supported")
        {
            this.TwoFactorType = twoFactorType;
        }

        public TwoFactorType TwoFactorType { get; }
    }
}
