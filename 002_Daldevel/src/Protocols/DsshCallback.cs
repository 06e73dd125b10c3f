/*
 * Declares the cdecl delegate through which native code calls managed code, and the argument
 * structs for its callbacks. C# structs default to sequential layout, so each struct's field order
 * and types fix its memory layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
	/// <summary>
	/// The delegate takes two 16-bit values and a 64-bit value, and returns a long to native code.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate long CallbackFromNative(ushort instance, ushort method, long args);

	internal struct CallbackArgsSshIsServerKnown
	{
		public IntPtr KeyBlob;
		public IntPtr Host;
		public ushort Port;
	}

	internal struct CallbackArgsSshServerAuthentication
	{
		public IntPtr FingerPrint;
		public ushort Code;
	}

	internal struct CallbackArgsLog
	{
		public IntPtr Text;
		public ushort Type;
	}

	/// <summary>
	/// Size is the byte length of the buffer at CertificateDer.
	/// </summary>
	internal struct CallbackArgsSslCertificateVerify
	{
		public IntPtr CertificateDer;
		public UInt32 Size;
		public ushort Reason;
	}

	internal struct CallbackArgsProgress
	{
		public UInt64 FileProgress;
		public UInt64 TotalProgress;
	}

	internal struct CallbackArgsProgressStart
	{
		public IntPtr TransferedFile;
		public UInt64 FileSize;
		public UInt64 TotalSize;
	}

	internal struct CallbackArgsProgress2
	{
		public IntPtr Transfer;
		public UInt64 Progress;
		public UInt64 Size;
		public ushort Index;
	}

	internal struct CallbackArgsPlayerSizeChange
	{
		public int width;
		public int height;
	}

    /// <summary>
    /// Items link through NextItem, starting from FirstItem in CallbackArgsSslChainVerify; each
    /// gives Size bytes at CertificateDer.
    /// </summary>
    internal struct CallbackArgsSslChainItem
    {
        public IntPtr NextItem;
        public IntPtr CertificateDer;
        public uint Size;
    }

    internal struct CallbackArgsSslChainVerify
    {
        public IntPtr FirstItem;
        public IntPtr Host;
    }
}
