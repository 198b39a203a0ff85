/*
 * Plain data holder for one sensor's identifier, rate, configuration bytes and a countdown that
 * the constructor sets to zero.
 */
namespace TelsaNo.Topics
{
    public class SensorCommonItems
    {
        public uint SensorId { get; set; }
        public uint RateHz { get; set; }
        public byte[] SensorConfigurationBytes { get; set; }
        public uint SensorCountDown { get; set; }

        public SensorCommonItems()
        {
            SensorCountDown = 0;
        }
    }
}
