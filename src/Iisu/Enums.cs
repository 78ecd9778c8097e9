/*
 * Flag enums for node attributes and device state. The attribute enums occupy separate bit ranges,
 * so one value of each can be OR-ed into a single mask and recovered again with AND.
 */
namespace Iisu
{
    using System;

    [Flags]
    public enum Synchronicity
    {
        System = 0x1000000,
        InterPulse = 0x2000000
    }

    [Flags]
    public enum Lifecycle
    {
        Transient = 16,
        Serializable = 32
    }
    [Flags]
    public enum Ownership
    {
        Internal = 0x1000,
        External = 0x2000
    }
    [Flags]
    public enum Accessibility
    {
        Private = 1,
        Public = 2
    }

    [Flags]
    public enum Permission
    {
        ReadOnly = 0x100,
        ReadWrite = 0x200
    }

    [Flags]
    public enum Consistence
    {
        Constant = 0x100000,
        Volatile = 0x200000,
        Mutable = 0x400000
    }

    [Flags]
    public enum NodeType
    {
        Data = 0x10000,
        Parameter = 0x20000,
        Command = 0x40000,
        Event = 0x80000,
        /// <summary>
        /// Mask is 0xf0000, the OR of the four node types, so value &amp; Mask isolates the
        /// node-type bits; for 0x20200 it gives 0x20000, Parameter.
        /// </summary>
        Mask = 0xf0000
    }

    [Flags]
    public enum DeviceStatus
    {
        /// <summary>
        /// Invalid is 0, so test it by equality; HasFlag(Invalid) is true for every value.
        /// </summary>
        Invalid = 0,
        Initialized = 1,
        DataValid = 2,
        Playing = 4,
        Finished = 8,
        Error = 0x10
    }
}
