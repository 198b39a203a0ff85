// ReSharper disable CheckNamespace

namespace TelsaNo.Topics.System
{
#pragma warning disable 1591
    /// <summary>
    /// Error codes with explicit values declared out of numeric order, so their order here says
    /// nothing about the numbers. Casting a received number to this enum does not fail for unlisted
    /// values, so use Enum.IsDefined to check it.
    /// </summary>
    public enum SystemErrorCodes
    {
        InvalidParameter     = 22,
        FileNotFound         = 2,
        IoError              = 5,
        NoDeviceOrSensor     = 19,
        OperationNotPermitted= 1,
        FileNameTooLong      = 63,
        DeviceBusy           = 16,
        FeatureNotImplemented= 78,
        FileOperationStale   = 70,
        TimeoutError         = 60,
        NotSupported         = 91,
        NoMediumFound        = 85,
        ReadOnlyFileSystem   = 30
    }
}
