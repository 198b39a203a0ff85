using System;

namespace TelsaNo.Topics.Storage
{
    /// <summary>
    /// storage space response
    /// </summary>
    public class StorageFileInfo
    {
        /// <summary>
        /// IN KBYTES
        /// </summary>
        public UInt32 TotalSize { get; set; }

        /// <summary>
        /// IN KBYTES
        /// </summary>
        public UInt32 KBytesInUse { get; set; }

        /// <summary>
        /// Unlike the other sizes, the unit here is given only by the name: kilobytes.
        /// </summary>
        public UInt32 FreeSpaceKbytes { get; set; }

        /// <summary>
        /// IN KBYTES
        /// </summary>
        public UInt32 PutSize { get; set; }

        /// <summary>
        /// IN KBYTES
        /// </summary>
        public UInt32 GetSize { get; set; }
    }
}
