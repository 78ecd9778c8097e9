/*
 * Wraps an unmanaged enum value as its numeric id together with the mapper given for it, and
 * checks neither of them.
 */
using Iisu;

namespace Iisu.PInvoke
{
    /// <summary>
    /// Implementation class for IEnum, encapsulating an unmanaged enum value.
    /// </summary>
    internal class EnumImpl : IEnum
    {
        public EnumImpl(uint id, IEnumMapper mapper)
        {
            Value = id;
            EnumMapper = mapper;
        }

        public uint Value { get; private set; }

        public IEnumMapper EnumMapper { get; internal set; }
    }
}
