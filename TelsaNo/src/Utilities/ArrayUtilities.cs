/*
 * Supplies shared big- and little-endian converters, each created on first use and cached in a
 * static field. It also offers a SubArray copy helper and a process-wide switch that picks the
 * converter for sensor data. The status, error and directory parsers read through
 * BigEndianConverter, while SensorBitConverter follows SensorsLittleEndian.
 */
using BitConverter;
using System;

namespace TelsaNo.Utilities
{
    public static class ArrayUtilities
    {
        static EndianBitConverter bigEndianConverter = null;
        static EndianBitConverter littleEndianConverter = null;
        
        public static EndianBitConverter BigEndianConverter
        {
            get
            {
                return bigEndianConverter ?? (bigEndianConverter = EndianBitConverter.BigEndian);
            }
        }

        public static EndianBitConverter LittleEndianConverter
        {
            get
            {
                return littleEndianConverter ?? (littleEndianConverter = EndianBitConverter.LittleEndian);
            }
        }

        /// <summary>
        /// The copy is done by Array.Copy, which throws ArgumentException when data is shorter than
        /// index plus length; for example, (payload, 16, 16) needs at least 32 bytes.
        /// </summary>
        public static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// The default true matches the little-endian initial value of SensorBitConverter, so the
        /// two agree before the setter is ever used.
        /// </summary>
        private static bool sensorsLittleEndian = true;

        /// <summary>
        /// The setter also swaps SensorBitConverter, which starts as the little-endian converter.
        /// </summary>
        public static bool SensorsLittleEndian
        {
            get
            {
                return sensorsLittleEndian;
            }

            set
            {
                sensorsLittleEndian = value;
                SensorBitConverter = value ? LittleEndianConverter : BigEndianConverter;
            }
        }

        /// <summary>
        /// Static initializers run in textual order, so the null assignments of the cached fields
        /// above run before this line fills littleEndianConverter through the getter.
        /// </summary>
        public static EndianBitConverter SensorBitConverter { get; private set; } = LittleEndianConverter;
    }
}
