/*
 * Managed mirrors of native VNC and ARD types: numeric enums whose values go to the native
 * library, and byte-packed structs whose field order and sizes must match the native layout
 * exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Launcher.Native.FreeVnc
{
    public enum FreeVncAuthenticationType
    {
        Invalid = 0,
        None = 1,
        Vnc = 2,

        Ultra = 17,
        Ard = 30,
        ArdAskObserve = 31,
        ArdAskControl = 32,

        MsLogon = 113
    }

    public enum FreeVncConnectionMode
    {
        Vnc = 1,
        Ard = 2
    }

    /// <summary>
    /// Packed with no padding: a 20-byte header followed by 25 fixed slots of FreeVncDisplay2 at 29
    /// bytes each, 745 bytes in total. The array always has 25 slots, whatever numberOfDisplays
    /// holds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FreeVncDisplayInfo2
    {
        public UInt16 version;
        public UInt16 globalDisplayWidth;
        public UInt16 globalDisplayHeight;
        public UInt16 globalBackingWidth;
        public UInt16 globalBackingHeight;
        public Int32 displayId;
        public UInt32 displayFlags;
        public UInt16 numberOfDisplays;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public FreeVncDisplay2[] displays;
    }

    /// <summary>
    /// One display of a FreeVncDisplayInfo2: its id, its place on the desktop, its size in pixels
    /// and its scale.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FreeVncDisplay2
    {
        public UInt32 DisplayID;
        public Int32 DisplayLeft;
        public Int32 DisplayTop;
        public Int32 Width;
        public Int32 Height;
        public double DisplayScaleFactor;

        /// <summary>
        /// Marshalled as one byte instead of the default 4-byte BOOL, which is what makes each
        /// display 29 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool IsPrimary;
    }

    /// <summary>
    /// These numbers are the RFB encoding type values.
    /// </summary>
    public enum FreeVncEncoding
    {
        Raw = 0,
        Hextile = 5,
        Zlib = 6,
        Tight = 7,
        Zrle = 16
    }

    public enum FreeVncQuality
    {
        Low = 1,
        Medium = 2,
        High = 3,
        Full = 4
    }

    public enum FreeVncSessionRequestType
    {
        AskToShare = 0,
        Share = 1,
        Virtual = 2
    }

    /// <summary>
    /// Takes 16 bytes packed: four single-byte fields, three ushort maxima, three shift bytes and 3
    /// bytes of padding, which is the RFB pixel format layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PixelFormat
    {
        public byte bitsPerPixel;
        public byte depth;
        public byte bigEndian;
        public byte trueColor;

        public UInt16 redMax;
        public UInt16 greenMax;
        public UInt16 blueMax;

        public byte redShift;
        public byte greenShift;
        public byte blueShift;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] padding;
    }
}
