/*
 * One 64-byte vertex whose float fields are pinned to explicit byte offsets. The size and each
 * group's start offset are also exposed as constants, so code that addresses vertex data by byte
 * can use the same layout as the struct.
 */
using System.Runtime.InteropServices;

namespace Daldevel.Launcher.Misc
{
    [StructLayout(LayoutKind.Explicit)]
    public struct Vertex
    {
        /// <summary>
        /// Position takes 16 bytes (0–15), Normal 12 (16–27), Color 16 (28–43), each texture pair 8
        /// (44–51 and 52–59) and Padding 4 (60–63), which sums to 64. Change a field's FieldOffset
        /// and its matching constant together.
        /// </summary>
        public const int SizeInBytes = 64;
        public const int PositionOffset = 0;
        public const int NormalOffset = 16;
        public const int ColorOffset = 28;
        public const int Texture0Offset = 44;
        public const int Texture1Offset = 52;
        public const int PaddingOffset = 60;

        [FieldOffset(0)]
        public float PositionX;

        [FieldOffset(4)]
        public float PositionY;

        [FieldOffset(8)]
        public float PositionZ;

        [FieldOffset(12)]
        public float PositionW;

        [FieldOffset(16)]
        public float NormalX;

        [FieldOffset(20)]
        public float NormalY;

        [FieldOffset(24)]
        public float NormalZ;

        [FieldOffset(28)]
        public float ColorR;

        [FieldOffset(32)]
        public float ColorG;

        [FieldOffset(36)]
        public float ColorB;

        [FieldOffset(40)]
        public float ColorA;

        [FieldOffset(44)]
        public float Texture0X;

        [FieldOffset(48)]
        public float Texture0Y;

        [FieldOffset(52)]
        public float Texture1X;
        
        [FieldOffset(56)]
        public float Texture1Y;

        /// <summary>
        /// Padding ends the struct at byte 64, which matches SizeInBytes.
        /// </summary>
        [FieldOffset(60)]
        public float Padding;
    }
}
