/*
 * Wraps one packed 32-bit attribute word and exposes seven 4-bit fields of it as enums, each read
 * by masking one hexadecimal digit. The word is fixed at construction, and equality compares the
 * raw words.
 */
using System;

namespace Iisu.PInvoke
{
    internal class AttributeImpl : IAttributes, IEquatable<IAttributes>
    {
        uint _attributes;

        /// <summary>
        /// Each mask keeps its nibble in place without shifting, so the result keeps its position:
        /// 0x00000230 read through LifecycleMask gives 0x30, not 3.
        /// </summary>
        internal uint AccessibilityMask = 0x0000000F;
        internal uint LifecycleMask     = 0x000000F0;
        internal uint PermissionMask    = 0x00000F00;
        internal uint OwnershipMask     = 0x0000F000;
        internal uint NodeTypeMask      = 0x000F0000;
        internal uint ConsistenceMask   = 0x00F00000;
        /// <summary>
        /// No mask covers the top nibble, so bits 28 to 31 reach no property but still count in
        /// Equals.
        /// </summary>
        internal uint SynchronicityMask = 0x0F000000;

        public AttributeImpl(uint attributes)
        {
            _attributes = attributes;
        }

        public Accessibility Accessibility
        {
            get
            {
                return (Accessibility)(_attributes & AccessibilityMask);
            }
        }

        public Lifecycle Lifecycle
        {
            get
            {
                return (Lifecycle)(_attributes & LifecycleMask);
            }
        }

        public Permission Permission
        {
            get
            {
                return (Permission)(_attributes & PermissionMask);
            }
        }

        public Ownership Ownership
        {
            get
            {
                return (Ownership)(_attributes & OwnershipMask);
            }
        }

        public NodeType NodeType
        {
            get
            {
                return (NodeType)(_attributes & NodeTypeMask);
            }
        }

        public Consistence Consistence
        {
            get 
            {
                return (Consistence)(_attributes & ConsistenceMask);
            }
        }

        public Synchronicity Synchronicity
        {
            get
            {
                return (Synchronicity)(_attributes & SynchronicityMask);
            }
        }

        #region IEquatable<IAttributes> Members

        /// <summary>
        /// Only another AttributeImpl can be equal; null or any other IAttributes implementation
        /// gives false, even if every field reads the same.
        /// </summary>
        public bool Equals(IAttributes other)
        {
            AttributeImpl impl = other as AttributeImpl;
            if (impl == null)
                return false;
            return impl._attributes == _attributes;
        }
        #endregion
    }
}
