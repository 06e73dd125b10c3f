/*
 * Binds the player functions of the native DaldevelProtocols library through P/Invoke with the
 * cdecl convention. CreateContext returns an opaque pointer built from a terminal context, and
 * every other call except GetSessionInfo takes such a context as its first argument.
 * GetSessionInfo instead takes a path pointer and fills a SessionInfo object.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
	internal static class PlayerNativeAPI
	{
		[DllImport("DaldevelProtocols", EntryPoint = "PlayerTurnOn", CallingConvention = CallingConvention.Cdecl)]
		public static extern short TurnOn(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerMoveTo", CallingConvention = CallingConvention.Cdecl)]
		public static extern void MoveTo(IntPtr context, long time);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerStart", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Start(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerStop", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Stop(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerReset", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Reset(IntPtr context);

		/// <summary>
		/// The flag is passed as a byte, 1 or 0, rather than a bool, whose default P/Invoke
		/// marshaling is a four-byte value.
		/// </summary>
		[DllImport("DaldevelProtocols", EntryPoint = "PlayerFrameAdvance", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FrameAdvance(IntPtr context, byte isReverse);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerTurnOff", CallingConvention = CallingConvention.Cdecl)]
		public static extern void TurnOff(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerLockBuffer", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr LockBuffer(IntPtr context, uint size);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerUnlockBuffer", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr UnlockBuffer(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerGetTotalTime", CallingConvention = CallingConvention.Cdecl)]
		public static extern long GetTotalTime(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerRelease", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr Release(IntPtr context);

		[DllImport("DaldevelProtocols", EntryPoint = "PlayerNew", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr CreateContext(IntPtr terminalContext, byte isLogToTerminal);

		/// <summary>
		/// SessionInfo is a class, so it is passed by pointer, and [Out] copies the values written
		/// by native code back into the managed object after the call.
		/// </summary>
		[DllImport("DaldevelProtocols", EntryPoint = "PlayerGetSessionInfo", CallingConvention = CallingConvention.Cdecl)]
		public static extern int GetSessionInfo(IntPtr playPath, [Out] SessionInfo info);

		/// <summary>
		/// Sequential layout keeps the fields in declared order, a 64-bit TotalTime followed by six
		/// 32-bit counts, which has to match the native structure field for field.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class SessionInfo
        {
			public long TotalTime;
			public int InitialColumnCount;
			public int InitialRowCount;
			public int MaxColumnCount;
			public int MaxRowCount;
			public int MinColumnCount;
			public int MinRowCount;
		}
	}
}
