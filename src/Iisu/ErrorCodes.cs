/*
 * Numeric error codes grouped by their high byte: 0x1xx general, 0x2xx licensing, 0x3xx
 * configuration, 0x4xx device, 0x5xx paths, data and commands, 0x6xx files, and 0x7xx connection,
 * movie and camera, followed by 0x800 and 0x900. Every value fits in 16 bits, which matches
 * Error.Code keeping only the low 16 bits of a raw error.
 */
namespace Iisu
{
    public enum ErrorCodes : uint
    {
        Success = 0,
        Internal = 0x100,
        MemoryAllocationError = 0x101,
        InvalidIndex = 0x102,
        LicenseNotFound = 0x200,
        InvalidFeature = 0x201,
        InvalidFeatureVersion = 0x202,
        LicenseExpired = 0x203,
        LicenseWindback = 0x204,
        LicenseError = 0x205,
        ConfigNotFound = 0x300,
        InvalidConfig = 0x301,
        InvalidConfigParameter = 0x302,
        DeviceCreationFailed = 0x303,
        InvalidDevice = 0x400,
        IisudllNotFound = 0x401,
        DeviceStartFailed = 0x402,
        InitialisationFailed = 0x403,
        InvalidPath = 0x500,
        RegistrationFailed = 0x501,
        InvalidDataPath = 0x502,
        InvalidDataType = 0x503,
        InvalidHandle = 0x504,
        CommandFailed = 0x505,
        InvalidFileFormat = 0x600,
        FileCreationFailed = 0x601,
        FileOpenFailed = 0x602,
        FileWriteFailed = 0x603,
        FileReadFailed = 0x604,
        FileNotFound = 0x605,
        ConnectionFailed = 0x700,
        ConnectionLost = 0x701,
        UnknownMessage = 0x702,
        InvalidMessage = 0x703,
        /// <summary>
        /// Movie codes start at 0x710 and camera codes at 0x720, so both share the 0x7xx range with
        /// the connection codes.
        /// </summary>
        InvalidMovieFormat = 0x710,
        InvalidMovieConfiguration = 0x711,
        MovieDecodingFailed = 0x712,
		MovieDllNotFound = 0x713,
		MovieDllLoadingFailed = 0x714,
        CameraUnknown = 0x720,
        InvalidCameraConfiguration = 0x721,
        CameraNotFound = 0x722,
        UnsupportedCamera = 0x723,
		UnsupportedCameraVersion = 0x724,
		CameraDdlNotFound = 0x725,
		CameraDllLoadingFailed = 0x726,
		CameraInitialisationFailed = 0x727,
        ProcessPulseFrameFailed = 0x800,
        IisuDllLoadingFailed = 0x900,
        ServerConnectionFailed = 0x901,
        IncompatibleIisuVersion = 0x902
    }

}
