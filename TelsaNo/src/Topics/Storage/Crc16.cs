/*
 * Computes a 16-bit CRC, most significant bit first, with polynomial 0x1021, initial value zero
 * and no final XOR. An empty array gives 0.
 */
using System;

namespace TelsaNo.Topics.Storage
{
    public static class Crc16
    {
        public static UInt16 CalculateCrc(byte[] data)
        {
            UInt16 crc = 0;
            foreach (var datum in data)
            {
                // The shift binds tighter than XOR, so each byte is folded into the high half of
                // the CRC.
                crc = (ushort)(crc ^ datum << 8);
                for (var i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    else
                        crc = (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
