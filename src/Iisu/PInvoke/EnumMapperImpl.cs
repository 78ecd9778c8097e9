/*
 * Copies a native enum mapper's id-to-name pairs into a managed dictionary at construction, then
 * creates enum objects by id or name from that table alone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
    internal class EnumMapperImpl : IEnumMapper
    {
        public EnumMapperImpl(IntPtr enumMapper)
        {
            UInt32 nNumID = EnumMapperFunctions.SkEnumMapper_getNumID(enumMapper);

            for (UInt32 i = 0; i < nNumID; ++i)
            {
                IntPtr pEnum = EnumMapperFunctions.SkEnumMapper_getEnum(enumMapper, i);
                SkEnumValue_C enumData = (SkEnumValue_C)Marshal.PtrToStructure(pEnum, typeof(SkEnumValue_C));

                uint id = enumData.id;
                string name = Marshal.PtrToStringAnsi(enumData.name.ptr);

                // Add throws on a repeated id, so duplicate native ids make construction fail.
                _Mapping.Add(id, name);
            }
        }

        public IEnum CreateEnum(uint id)
        {
            return new EnumImpl(id, this);
        }

        /// <summary>
        /// Linear search, so the first matching name wins; an unknown name returns null.
        /// </summary>
        public IEnum CreateEnum(string name) {
            foreach ( KeyValuePair<uint, string> entry in _Mapping) {
                if (entry.Value == name) {
                    return new EnumImpl(entry.Key, this);
                }
            }

            return null;
        }

        public Dictionary<uint, string> Mapping
        {
            get
            {
                // Returns a copy, so callers cannot change the internal table.
                return new Dictionary<uint, string>(_Mapping);
            }
        }

        private Dictionary<UInt32, string> _Mapping = new Dictionary<UInt32, string>();

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct SkEnumValue_C
        {
            public UInt32 id;
            public SkStringCpp name;
        };
    }
}
