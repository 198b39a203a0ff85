/*
 * Named indexes 0 to 2 for the storage-collection, live-stream and live-recognition status flags.
 */
using System.Net.NetworkInformation;
using static TelsaNo.Utilities.ArrayUtilities;

namespace TelsaNo.Topics.System
{
    internal enum StatusBitIndexes
    {
        StorageCollectionActive = 0,
        LiveStreamActive        = 1,
        LiveRecognitionActive   = 2
    }
}
