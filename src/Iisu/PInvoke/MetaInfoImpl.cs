/*
 * Builds a managed copy of a native meta info. The constructor reads the description, then walks
 * the attributes by index from zero to the native count. It converts each name and value from
 * SkString to string, so later reads never go back to native memory.
 */
using System;
using System.Collections.Generic;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
    /// <summary>
    /// Copies a native meta info on construction, so it stays readable after the native object is
    /// destroyed.
    /// </summary>
    internal class MetaInfoImpl : IMetaInfo
    {
        private readonly string _description;
        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();

        public MetaInfoImpl(IntPtr metaInfoPtr)
        {
            _description = SkStringFunctions.SkString_ptr(SkMetaInfoFunctions.SkMetaInfo_getDescription(metaInfoPtr));
            int count = SkMetaInfoFunctions.SkMetaInfo_getNumberOfAttributes(metaInfoPtr);
            // With a count of zero the dictionary stays empty.
            for (int i = 0; i < count; ++i)
            {
                // The indexer assignment overwrites, so a repeated attribute name keeps the last
                // value read. Values are stored as strings even though the dictionary is typed
                // object.
                _attributes[SkStringFunctions.SkString_ptr(SkMetaInfoFunctions.SkMetaInfo_getAttributeName(metaInfoPtr, i))] =
                    SkStringFunctions.SkString_ptr(SkMetaInfoFunctions.SkMetaInfo_getAttributeValue(metaInfoPtr, i));
            }
        }

        public string Description
        {
            get { return _description; }
        }

        public Dictionary<string, object> Attributes
        {
            get { return _attributes; }
        }
    }
}
