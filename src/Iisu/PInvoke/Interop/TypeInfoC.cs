/*
 * Holds a single uint identifier and, through sequential layout, crosses the native boundary as
 * that identifier alone. Every property asks the native library afresh: TypeID and Name use
 * dedicated calls, and each Is… flag fetches the characteristics bitmask and tests one bit. The
 * Remove… methods ask the native side for the identifier of a variant without one characteristic
 * and wrap it in a new value, leaving the original unchanged. IsReturn is derived from
 * RemoveReturn rather than from a flag.
 */
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
	///<summary>This structure identifies a type registered in the SDK and gives access to its characteristics.</summary> 
	[StructLayout(LayoutKind.Sequential)]
	internal struct TypeInfoC
	{
		/// <summary>
		/// This is the only field, so the struct's native form is exactly this uint. Adding a field
		/// would change what every native call taking or returning TypeInfoC receives.
		/// </summary>
		uint _typeinfoID;

        /// <summary>
        /// returns the ID of the type is nothing is known
        /// </summary>
		public uint TypeID
		{
			get
			{
				return SKTypeInfoFunctions.SkTypeInfo_getTypeID(_typeinfoID);
			}
		}


        /// <summary>
        /// Returns wether the type info represents a type that was registered as an iisu data type 
        /// </summary>
		public bool IsMetaInfo
		{
			get
			{
				// Each Is… property makes one native call and masks one bit. Reading several flags
				// therefore costs one call per flag; the bitmask is not cached.
				TypeInfoCharacteristic characteristics = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				return (characteristics & TypeInfoCharacteristic.IS_METAINFO) != 0;
			}
		}


        /// <summary>
        /// Returns wether the type of the type info is a "const&" reference 
        /// </summary>
		public bool IsConstRef
		{
			get
			{
				TypeInfoCharacteristic characteristics = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				return (characteristics & TypeInfoCharacteristic.IS_CONST_REF) != 0;
			}
		}


        /// <summary>
        /// Returns wether the type is the return type (not an argument) of a command or an event .
        /// <remarks>TypeInfo for arguments are automatically decorated with the information of being an return <br/>
        /// Using RemoveReturn you can get the "argument" type.</remarks>
        /// </summary>
		public bool IsEvent
		{
			get
			{
				TypeInfoCharacteristic characteristics = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				return (characteristics & TypeInfoCharacteristic.IS_EVENT) != 0;
			}
		}

        /// <summary>
        /// Returns wether the type is a "well known type" derived from the iisu::Data  base class.
        /// </summary>
		public bool IsIisuData
		{
			get
			{
				TypeInfoCharacteristic characteristics = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				return (characteristics & TypeInfoCharacteristic.IS_IISU_DATA) != 0;
			}
		}

        /// <summary>
        /// Returns wether the type is a type that was registered as serializable (where and inlined mecanism can be used to read/write it)  
        /// </summary>
		public bool IsSerializable
		{
			get
			{
				TypeInfoCharacteristic characteristics = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				return (characteristics & TypeInfoCharacteristic.IS_SERIALIZABLE) != 0;
			}
		}

        /// <summary>
        /// Returns wether the type is an "array of" a given type 
        /// </summary>
		public bool IsArray
		{
			get
			{
				TypeInfoCharacteristic characteristics = SKTypeInfoFunctions.SkTypeInfo_getCharacteristics(_typeinfoID);
				return (characteristics & TypeInfoCharacteristic.IS_ARRAY) != 0;
			}
		}

		public bool IsReturn
		{
			// True when removing the return characteristic yields a different identifier, meaning
			// the original carried it. An identifier that the native side returns unchanged reads
			// as false. Each read costs one native call.
			get { return RemoveReturn()._typeinfoID != _typeinfoID; }
		}

        /// <summary>
        /// returns the name of the type info. 
        /// </summary>

		public string Name
		{
			get
			{
				return SKTypeInfoFunctions.SkTypeInfo_getName(_typeinfoID);
			}
		}

		public override string ToString()
		{
			// Every read here goes back to the native side: the name lookup with its temporary
			// string, the TypeID lookup and six separate characteristic reads.
			return string.Format("[TypeInfoC] Name:\"{0}\" TypeID:{1} IsMetaInfo:{2}, IsConstRef:{3}, IsEvent:{4}, IsIisuData:{5}, IsSerializable:{6}, IsArray:{7}", 
				Name, TypeID, IsMetaInfo, IsConstRef, IsEvent, IsIisuData, IsSerializable, IsArray);
        }




        /// <summary>
        /// Returns a copy of the current TypeInfo with the ReturnEvent characteristic removed. 
        /// </summary>
        public TypeInfoC RemoveReturn()
        {
            uint tyID = SKTypeInfoFunctions.SkTypeInfo_removeReturn(_typeinfoID);
            // The object initializer can set the private field because it runs inside the struct.
            // The result is a new value, and this instance keeps its own identifier.
            return new TypeInfoC { _typeinfoID = tyID };
        }


        /// <summary>
        /// Returns a copy of the current TypeInfo with the array characteristic removed.
        /// </summary>
        public TypeInfoC RemoveArray()
        {
            uint tyID = SKTypeInfoFunctions.SkTypeInfo_removeArray(_typeinfoID);
            return new TypeInfoC { _typeinfoID = tyID };
        }


        /// <summary>
        /// Returns a copy of the current TypeInfo with the ConstRef characteristic removed. 
        /// </summary>
        public TypeInfoC RemoveConstRef()
        {   
            uint tyID = SKTypeInfoFunctions.SkTypeInfo_removeConstRef(_typeinfoID);
            return new TypeInfoC { _typeinfoID = tyID };
        }



	}
}
