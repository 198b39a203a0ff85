/*
 * Holds one received storage file block with the CRC that came with it. CheckCrc recomputes Crc16
 * over ByteBuffer, stores whether it matches in ReceivedCrcMatches and returns that result.
 */
using System;

using TelsaNo.Utilities;


namespace TelsaNo.Topics.Storage
{
    /// <summary>
    /// File Data Block Description
    /// </summary>
    public class StorageFileDataBlock
    {
        public UInt32 TransactionId { get; set; }
        public UInt32 BlockNumber { get; set; }
        public UInt16 ActualSize { get; set; }
        public UInt16 DataBlockCrc16 { get; set; }
        public byte[] ByteBuffer { get; set; }
        public bool ReceivedCrcMatches { get; set; }

        public bool CheckCrc()
        {
            // The CRC covers every byte of ByteBuffer regardless of ActualSize, so the buffer must
            // hold exactly the block's data.
            UInt16 crc = Crc16.CalculateCrc(this.ByteBuffer);
            this.ReceivedCrcMatches = (crc == this.DataBlockCrc16);
            return this.ReceivedCrcMatches;
        }
    }
}
