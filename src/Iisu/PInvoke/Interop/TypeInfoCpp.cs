/*
 * Native type descriptor laid out sequentially: a TypeInfoC id, a name held as SkStringCpp, then
 * the characteristic bits.
 */
using System.Runtime.InteropServices;
using Iisu;

namespace Iisu.PInvoke.Interop
{
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    internal struct TypeInfoCpp
    {
        public TypeInfoC TypeID;
        public SkStringCpp Name;
        public TypeInfoCharacteristic Characteristics;
    }
}
