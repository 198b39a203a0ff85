// Stand-in for the EndianBitConverter package, which is not served here: only the members that
// TelsaNo calls, the byte work handed to System.Buffers.Binary.BinaryPrimitives.
using System;
using System.Buffers.Binary;

namespace BitConverter
{
    public class EndianBitConverter
    {
        public static EndianBitConverter BigEndian { get; } = new EndianBitConverter(false);
        public static EndianBitConverter LittleEndian { get; } = new EndianBitConverter(true);

        private readonly bool isLittleEndian;

        private EndianBitConverter(bool isLittleEndian)
        {
            this.isLittleEndian = isLittleEndian;
        }

        public byte[] GetBytes(ushort value)
        {
            var bytes = new byte[2];
            if (isLittleEndian) BinaryPrimitives.WriteUInt16LittleEndian(bytes, value);
            else BinaryPrimitives.WriteUInt16BigEndian(bytes, value);
            return bytes;
        }

        public byte[] GetBytes(uint value)
        {
            var bytes = new byte[4];
            if (isLittleEndian) BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
            else BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            return bytes;
        }

        public short ToInt16(byte[] value, int startIndex)
        {
            var span = value.AsSpan(startIndex);
            return isLittleEndian ? BinaryPrimitives.ReadInt16LittleEndian(span) : BinaryPrimitives.ReadInt16BigEndian(span);
        }

        public ushort ToUInt16(byte[] value, int startIndex)
        {
            var span = value.AsSpan(startIndex);
            return isLittleEndian ? BinaryPrimitives.ReadUInt16LittleEndian(span) : BinaryPrimitives.ReadUInt16BigEndian(span);
        }

        public uint ToUInt32(byte[] value, int startIndex)
        {
            var span = value.AsSpan(startIndex);
            return isLittleEndian ? BinaryPrimitives.ReadUInt32LittleEndian(span) : BinaryPrimitives.ReadUInt32BigEndian(span);
        }

        public ulong ToUInt64(byte[] value, int startIndex)
        {
            var span = value.AsSpan(startIndex);
            return isLittleEndian ? BinaryPrimitives.ReadUInt64LittleEndian(span) : BinaryPrimitives.ReadUInt64BigEndian(span);
        }
    }
}
