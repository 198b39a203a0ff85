/*
 * Kinds of result data, stored as a 16-bit unsigned value: results alone or results with features.
 */
using static TelsaNo.Utilities.ArrayUtilities;

// ReSharper disable CheckNamespace

namespace TelsaNo.Topics.Results
{
    public enum ResultDataType : ushort
    {
        ResultsOnly         = 1,
        ResultsWithFeatures = 2
    }
}
