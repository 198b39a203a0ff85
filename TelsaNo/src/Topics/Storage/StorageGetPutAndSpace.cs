/*
 * Prepares and encodes storage file transfers and decodes storage replies. StorageFileSendData
 * cuts a file into numbered blocks, gives each block its own CRC and also computes a CRC of the
 * whole file. StoragePutStart sends that file's transaction id, sizes, CRC and name, and
 * StoragePutDone sends the same id alone. The get messages share one transaction id:
 * StorageGetStart carries a path and block size, StorageGetDataRequest carries a block number,
 * StorageGetDataResponse decodes one block and checks its CRC, and StorageGetDone sends only the
 * id. StorageSpaceRequest and StorageSpaceResponse ask for and decode storage usage figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    /// <summary>
    /// Holds a file prepared for upload. TransactionId and BlockSize must be set before
    /// CreateDataBlocks, because each block copies the id and block sizes come from BlockSize.
    /// TotalSize is not filled in by this class.
    /// </summary>
    public class StorageFileSendData
    {
        public uint TransactionId { get; set; }
        public uint TotalSize { get; set; }
        public uint BlockSize { get; set; }
        public ushort FileCrc16 { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// Runs only after all blocks exist, and sets each block's CRC from that block's own
        /// ByteBuffer.
        /// </summary>
        private void CalculateBlockCrcData()
        {
            foreach (StorageFileDataBlock block in this.BlocksToSend)
            {
               block.DataBlockCrc16 = Crc16.CalculateCrc(block.ByteBuffer);
            }
            
        }


        /// <summary>
        /// Splits the file into BlockSize pieces numbered from 0, with a shorter final block for
        /// any remainder. Example: 10 bytes with BlockSize 4 give blocks 0 and 1 of 4 bytes and
        /// block 2 of 2 bytes. Blocks are appended to BlocksToSend, so calling this twice
        /// duplicates them. A BlockSize of 0 makes the integer division throw
        /// DivideByZeroException.
        /// </summary>
        public void CreateDataBlocks(byte[] fileDataBytes)
        {
            int NumFullBlocks = (int)(fileDataBytes.Length / BlockSize);
            long NumPartialBlockBytes = (fileDataBytes.Length % BlockSize);

            for(int i = 0; i < NumFullBlocks; i++ )
            {
                StorageFileDataBlock block = new StorageFileDataBlock()
                {
                    ActualSize = (ushort)(this.BlockSize),
                    BlockNumber = (uint)i,
                    TransactionId = TransactionId
                };
                // The offset is the block number times the block size; for example, block 1 of
                // size 4 starts at byte 4.
                block.ByteBuffer = fileDataBytes.Skip(i * block.ActualSize).Take(block.ActualSize).ToArray();

                BlocksToSend.Add(block);
            }

            // This step is skipped when the length is an exact multiple of BlockSize, so no empty
            // trailing block is made. An empty file yields no blocks at all.
            if(NumPartialBlockBytes != 0)
            {
                StorageFileDataBlock block = new StorageFileDataBlock()
                {
                    ActualSize = (ushort)(NumPartialBlockBytes),
                    BlockNumber = (uint)NumFullBlocks,
                    TransactionId = TransactionId,
                    ByteBuffer = fileDataBytes.Skip(NumFullBlocks * (int)BlockSize).ToArray()
                };

                BlocksToSend.Add(block);
            }

            // The whole-file CRC is computed from the unsplit bytes, so it does not depend on how
            // the blocks are cut.
            this.FileCrc16 = Crc16.CalculateCrc(fileDataBytes);

            CalculateBlockCrcData();

        }


        public List<StorageFileDataBlock> BlocksToSend { get; set; } = new List<StorageFileDataBlock>();

   
    }




    

    /// <summary>
    /// Asks for one block of a get transaction: the transaction id and then the block number, each
    /// through BigEndianConverter.
    /// </summary>
    public class StorageGetDataRequest : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/get/data/req";

        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public uint TransactionId { get; set; }
        public uint BlockNumber { get; set; }


        public byte[] PayloadBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.TransactionId));
            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.BlockNumber));

            return bytes.ToArray();

        }

      
    }

 
    public class StorageGetDataResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/storage/get/data/rsp";
        public StorageFileDataBlock FileDataBlock { get; set;}
        public bool ValidData { get; set; }

        public MQTTnet.MqttApplicationMessage Message { get; set; }

        /// <summary>
        /// The payload holds the transaction id at offset 0, block number at 4, size at 8, block
        /// CRC at 10 and data from 12 to the end. ActualSize comes from the header, while
        /// ByteBuffer takes every remaining byte. CheckCrc runs after every field is set, and its
        /// result becomes ValidData.
        /// </summary>
        public void ParseMessagePayload()
        {
            byte[] payload = this.Message.Payload;

            FileDataBlock.TransactionId = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(payload, 0);
            FileDataBlock.BlockNumber = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(payload, 4);
            FileDataBlock.ActualSize = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload, 8);
            FileDataBlock.DataBlockCrc16 = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload,10);
            FileDataBlock.ByteBuffer = new byte[payload.Length - 12];
            payload.Skip(12).ToArray().CopyTo(FileDataBlock.ByteBuffer,0);
            ValidData = FileDataBlock.CheckCrc();
        }


        /// <summary>
        /// FileDataBlock is created here because ParseMessagePayload writes into it rather than
        /// replacing it.
        /// </summary>
        public StorageGetDataResponse(MQTTnet.MqttApplicationMessage msg)
        {
            this.Message = msg;
            this.FileDataBlock = new StorageFileDataBlock();
        }
    }


    public class StorageGetDone : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/get/done";

        public string ResponseTopic { get; set; }

        public bool HasPayload =>true;

        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public uint TransactionId { get; set; }

        public byte[] PayloadBytes()
        {
            return Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.TransactionId);
        }
    }



    public class StorageGetStart : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/get/start";

        public string ResponseTopic { get; set; }

        public bool HasPayload =>true;

        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public uint TransactionId { get; set; }
        public uint BlockSize { get; set; }
        public string FilePathToGet { get; set; }  //firmware expects keys as strings without length

        /// <summary>
        /// The payload holds the transaction id, the block size, then the path as ASCII bytes
        /// filling the rest. Encoding.ASCII turns non-ASCII characters into '?'.
        /// </summary>
        public byte[] PayloadBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.TransactionId));
            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.BlockSize));
            bytes.AddRange(Encoding.ASCII.GetBytes(this.FilePathToGet));
            return bytes.ToArray();
            
        }
    }

    public class StoragePutDone : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/put/done";
        public string ResponseTopic { get; set; }
        public bool HasPayload => true;
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public uint TransactionId { get; set; }
        /// <summary>
        /// The payload is the transaction id alone.
        /// </summary>
        public byte[] PayloadBytes()
        {
            return Utilities.ArrayUtilities.BigEndianConverter.GetBytes(TransactionId);
        }
    }



    public class StoragePutStart : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/put/start";
        public string ResponseTopic { get; set; }
        public bool HasPayload => true;
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;

        public StorageFileSendData FileToSend { get; set; }



        /// <summary>
        /// FileToSend needs CreateDataBlocks to have run so that FileCrc16 is set, and TotalSize
        /// must be set by the caller. The name fills the rest of the payload after the 14-byte
        /// header.
        /// </summary>
        public byte[] PayloadBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.FileToSend.TransactionId));             //Transaction (4)
            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.FileToSend.TotalSize));                //Total Size (4)
            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.FileToSend.BlockSize));                //Block Size (4)
            bytes.AddRange(Utilities.ArrayUtilities.BigEndianConverter.GetBytes(this.FileToSend.FileCrc16));                //File CRC (2)
            bytes.AddRange(Encoding.ASCII.GetBytes(this.FileToSend.FileName));                                         //File Name (n)
            return bytes.ToArray();
        }
    }

    public class StorageSpaceRequest : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/space/req";
        public string ResponseTopic { get; set; }
        public bool HasPayload => true;
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoS => MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
        /// <summary>
        /// This default area name is sent as plain ASCII with nothing before or after it.
        /// </summary>
        public string StorageAreaName { get; set; } = "/default/";

        public byte[] PayloadBytes()
        {
            return Encoding.ASCII.GetBytes(this.StorageAreaName);
        }
    }

    public class StorageSpaceResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/storage/space/rsp";

        public StorageFileInfo StorageFileInfo { get; set; }
        public MQTTnet.MqttApplicationMessage Message { get; set; }

        /// <summary>
        /// Reads four 32-bit values at offsets 0, 4, 8 and 12, so the payload needs at least 16
        /// bytes. Free space is derived rather than received; for example, TotalSize 1000 and
        /// KBytesInUse 250 give FreeSpaceKbytes 750.
        /// </summary>
        public void ParseMessagePayload()
        {
            this.StorageFileInfo.TotalSize = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(Message.Payload, 0);
            this.StorageFileInfo.KBytesInUse = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(Message.Payload, 4);
            this.StorageFileInfo.FreeSpaceKbytes = this.StorageFileInfo.TotalSize - this.StorageFileInfo.KBytesInUse;
            this.StorageFileInfo.PutSize = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(Message.Payload, 8);
            this.StorageFileInfo.GetSize = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(Message.Payload, 12);
        }

        /// <summary>
        /// StorageFileInfo is created here because parsing assigns into its fields.
        /// </summary>
        public StorageSpaceResponse(MQTTnet.MqttApplicationMessage msg)
        {
            this.StorageFileInfo = new StorageFileInfo();
            this.Message = msg;
        }
    }

}
