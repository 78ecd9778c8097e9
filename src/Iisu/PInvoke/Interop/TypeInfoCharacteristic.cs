/*
 * Bit values from 1 to 64, one bit each, so characteristics OR together; NONE is 1, not 0.
 */
namespace Iisu.PInvoke.Interop
{
    internal enum TypeInfoCharacteristic : uint
    {
        NONE = 1,
        IS_CONST_REF = 2,
        IS_METAINFO = 4,
        IS_EVENT = 8,
        IS_IISU_DATA = 16,
        IS_SERIALIZABLE = 32,
        IS_ARRAY = 64
    }
}
