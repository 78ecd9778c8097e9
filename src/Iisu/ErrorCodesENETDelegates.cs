/*
 * Part of the Error class that turns a raw error value into an ErrorCodes member and a text name.
 * Both Code and Message mask the stored error with 0x0000FFFF before using it. Bits above the low
 * 16 are therefore ignored, and two raw values that differ only there give the same code and
 * message. Message keeps no state of its own and recomputes the mask and switch on every read.
 */
using System.Diagnostics.CodeAnalysis;
using Iisu;

namespace Iisu
{
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public partial class Error
    {
        /* automatically generated */
        public ErrorCodes Code {
            // Keeps only the lower 16 bits. For example, 0x12345678 gives 0x5678.
            get { return (ErrorCodes) (0x0000FFFF & this.error); }
        }
        /// <summary>
        /// Returns the name of the ErrorCodes member matching the masked code as a string, or
        /// string.Empty when no case matches. Example: a raw error of 0x00030203 masks to 0x0203,
        /// matches LicenseExpired and returns "LicenseExpired".
        /// </summary>
        public string Message {
            get {
                // Repeats the mask that Code applies instead of reading Code. Code and Message
                // agree only while both use the same mask, so change the two together.
                switch((ErrorCodes) (0x0000FFFF & this.error)) {
                    // Success is 0, so any raw value whose low 16 bits are all zero, such as
                    // 0x00050000, reports "Success" here even though the full value is non-zero.
                    case ErrorCodes.Success:
                        return "Success";
                    case ErrorCodes.Internal:
                        return "Internal";
                    case ErrorCodes.MemoryAllocationError:
                        return "MemoryAllocationError";
                    case ErrorCodes.InvalidIndex:
                        return "InvalidIndex";
                    case ErrorCodes.LicenseNotFound:
                        return "LicenseNotFound";
                    case ErrorCodes.InvalidFeature:
                        return "InvalidFeature";
                    case ErrorCodes.InvalidFeatureVersion:
                        return "InvalidFeatureVersion";
                    case ErrorCodes.LicenseExpired:
                        return "LicenseExpired";
                    case ErrorCodes.LicenseWindback:
                        return "LicenseWindback";
                    case ErrorCodes.LicenseError:
                        return "LicenseError";
                    case ErrorCodes.ConfigNotFound:
                        return "ConfigNotFound";
                    case ErrorCodes.InvalidConfig:
                        return "InvalidConfig";
                    case ErrorCodes.InvalidConfigParameter:
                        return "InvalidConfigParameter";
                    case ErrorCodes.DeviceCreationFailed:
                        return "DeviceCreationFailed";
                    case ErrorCodes.InvalidDevice:
                        return "InvalidDevice";
                    // Names come back with the enum's exact spelling and casing, as in
                    // IisudllNotFound, so any comparison of Message against a literal must match
                    // it character for character.
                    case ErrorCodes.IisudllNotFound:
                        return "IisudllNotFound";
                    case ErrorCodes.DeviceStartFailed:
                        return "DeviceStartFailed";
                    case ErrorCodes.InitialisationFailed:
                        return "InitialisationFailed";
                    case ErrorCodes.InvalidPath:
                        return "InvalidPath";
                    case ErrorCodes.RegistrationFailed:
                        return "RegistrationFailed";
                    case ErrorCodes.InvalidDataPath:
                        return "InvalidDataPath";
                    case ErrorCodes.InvalidDataType:
                        return "InvalidDataType";
                    case ErrorCodes.InvalidHandle:
                        return "InvalidHandle";
                    case ErrorCodes.CommandFailed:
                        return "CommandFailed";
                    case ErrorCodes.InvalidFileFormat:
                        return "InvalidFileFormat";
                    case ErrorCodes.FileCreationFailed:
                        return "FileCreationFailed";
                    case ErrorCodes.FileOpenFailed:
                        return "FileOpenFailed";
                    case ErrorCodes.FileWriteFailed:
                        return "FileWriteFailed";
                    case ErrorCodes.FileReadFailed:
                        return "FileReadFailed";
                    case ErrorCodes.FileNotFound:
                        return "FileNotFound";
                    case ErrorCodes.ConnectionFailed:
                        return "ConnectionFailed";
                    case ErrorCodes.ConnectionLost:
                        return "ConnectionLost";
                    case ErrorCodes.UnknownMessage:
                        return "UnknownMessage";
                    case ErrorCodes.InvalidMessage:
                        return "InvalidMessage";
                    case ErrorCodes.InvalidMovieFormat:
                        return "InvalidMovieFormat";
                    case ErrorCodes.InvalidMovieConfiguration:
                        return "InvalidMovieConfiguration";
                    case ErrorCodes.MovieDecodingFailed:
                        return "MovieDecodingFailed";
                    case ErrorCodes.MovieDllNotFound:
                        return "MovieDllNotFound";
                    case ErrorCodes.MovieDllLoadingFailed:
                        return "MovieDllLoadingFailed";
                    case ErrorCodes.CameraUnknown:
                        return "CameraUnknown";
                    case ErrorCodes.InvalidCameraConfiguration:
                        return "InvalidCameraConfiguration";
                    case ErrorCodes.CameraNotFound:
                        return "CameraNotFound";
                    case ErrorCodes.UnsupportedCamera:
                        return "UnsupportedCamera";
                    case ErrorCodes.UnsupportedCameraVersion:
                        return "UnsupportedCameraVersion";
                    case ErrorCodes.CameraDdlNotFound:
                        return "CameraDdlNotFound";
                    case ErrorCodes.CameraDllLoadingFailed:
                        return "CameraDllLoadingFailed";
                    case ErrorCodes.ProcessPulseFrameFailed:
                        return "ProcessPulseFrameFailed";
                    case ErrorCodes.IisuDllLoadingFailed:
                        return "IisuDllLoadingFailed";
                    case ErrorCodes.ServerConnectionFailed:
                        return "ServerConnectionFailed";
                    case ErrorCodes.IncompatibleIisuVersion:
                        return "IncompatibleIisuVersion";
                    // Reached for masked values not listed above; a raw 0x00000999 masks to 0x0999
                    // and lands here. Callers get an empty string, not a number, so an empty
                    // Message means the code had no case in this switch.
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
