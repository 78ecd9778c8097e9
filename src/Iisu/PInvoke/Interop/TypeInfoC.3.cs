namespace Iisu.PInvoke.Interop
{
	/// <summary>
	/// Value wrapper around a native type-info id. No results are cached, so every property read
	/// calls into the native side, and ToString makes at least eight such calls.
	/// </summary>
	struct TypeInfoC
	{
		uint _typeinfoID;
		
		/// <summary>
		/// Returns the identifier of the registered typeinfo.
		/// </summary>
		public uint TypeID
		{
			get
			{
                uint r = SKTypeInfoFunctions.SkTypeInfo_getTypeID(_typeinfoID);
				return r;
			}
		}

		/// <summary>
		/// "The meta info is a special type used by the streaming layer to stream other type's meta infos.
		///  In the SDK data layer, it is used to stream the meta informations of the setProperty command to every device"
		/// </summary>
		public bool IsMetaInfo
		{
			get
			{
				TypeInfoCharacteristic charac = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				// Characteristics are bit flags, and a type can have several set at once. Each
				// property tests only its own bit.
				bool ret = (charac & TypeInfoCharacteristic.IS_METAINFO) != 0;
				return ret;
			}
		}

		/// <summary>
		/// Returns whether a command or returned value is made to retrieve a const
		/// element in memory, and write is performed on the user's side.  It is used to
		/// generate commands to allocate lists of result without performing copies.
		/// </summary>
		public bool IsConstRef
		{
			get
			{
				TypeInfoCharacteristic charac = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				bool ret = (charac & TypeInfoCharacteristic.IS_CONST_REF) != 0;
				return ret;
			}
		}

		/// <summary>
		/// Returns whether this data is used by the iisu event subsystem to
		/// differentiate events from other streamed data types.
		/// </summary>
		public bool IsEvent
		{
			get
			{
                TypeInfoCharacteristic charac = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				bool ret = (charac & TypeInfoCharacteristic.IS_EVENT) != 0;
				return ret;
			}
		}

		/// <summary>
		/// Returns whether this data type is used by the iisu command subsystem to
		/// differentiate commands from other streamed data types.
		/// </summary>
		public bool IsIisuData
		{
			get
			{
                TypeInfoCharacteristic charac = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				bool ret = (charac & TypeInfoCharacteristic.IS_IISU_DATA) != 0;
				return ret;
			}
		}
		
		/// <summary>
		/// Tells if the typeinfo is serializable, which it always should be.
		/// </summary>
		public bool IsSerializable
		{
			get
			{
                TypeInfoCharacteristic charac = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				bool ret = (charac & TypeInfoCharacteristic.IS_SERIALIZABLE) != 0;
				return ret;
			}
		}

		/// <summary>
		/// Returns whether a command or returned value is an array of elements of its
        /// type. If it is set to true, the array members will be accessible via
        /// STypeInfo_getTupleInfo.
		/// </summary>
		public bool IsArray
		{
			get
			{
				TypeInfoCharacteristic charac = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				bool ret = (charac & TypeInfoCharacteristic.IS_ARRAY) != 0;
				return ret;
			}
		}
		
        public bool IsReturn
        {
            get
            {
                // A type counts as a return type when stripping the return qualifier yields a
                // different id.
                return RemoveReturn()._typeinfoID != this._typeinfoID;
            }
        }

		/// <summary>
		/// Gets the name of the typeinfo. Usually, the name is
        /// the return type name but might not be an actual C++ type name
        /// for array types. In any case, it can be safely used for
        /// UI purposes.
		/// </summary>
		public string Name
		{
			get
			{
                string typeInfoName = SKTypeInfoFunctions.SkTypeInfo_getName(_typeinfoID);
				return typeInfoName;
			}
		}

        public override string ToString()
        {
            return string.Format("[TypeInfoC] Name:\"{0}\" TypeID:{1} IsMetaInfo:{2}, IsConstRef:{3}, IsEvent:{4}, IsIisuData:{5}, IsSerializable:{6}, IsArray:{7}",
                    Name, TypeID, IsMetaInfo, IsConstRef, IsEvent, IsIisuData, IsSerializable, IsArray);
        }

		/// <summary>
		/// Returns a new typeInfo with the component type's characteristics.  
		/// </summary>
		/// <returns></returns>
		public TypeInfoC RemoveReturn()
		{
            // Each Remove method returns a new value for the stripped id and leaves this one
            // unchanged.
            uint ret = SKTypeInfoFunctions.SkTypeInfo_removeReturn(_typeinfoID);
            TypeInfoC r = new TypeInfoC() { _typeinfoID = ret };
			return r;
		}

		public TypeInfoC RemoveArray()
		{
            uint ret = SKTypeInfoFunctions.SkTypeInfo_removeArray(_typeinfoID);
            TypeInfoC r = new TypeInfoC() { _typeinfoID = ret };
			return r;
		}

		public TypeInfoC RemoveConstRef()
		{
            uint ret = SKTypeInfoFunctions.SkTypeInfo_removeConstRef(_typeinfoID);
            TypeInfoC r = new TypeInfoC() { _typeinfoID = ret };
			return r;
		}
	}
}
