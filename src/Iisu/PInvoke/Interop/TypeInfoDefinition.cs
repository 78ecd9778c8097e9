/*
 * Numeric type ids in three bands. 0 to 8 cover void, unknown, internal and function placeholders.
 * From 1000000, ids rise in steps of 10 for primitive and math types, and from 2000000 for SDK
 * object types. Every value is set explicitly, so a new member can take an unused number between
 * steps without shifting the others.
 */
namespace Iisu.PInvoke.Interop
{
    internal enum TypeInfoDefinition : uint
    {
        VOID_TYPE_ID = 0,
        UNKNOWN_TYPE_ID = 1,
        INTERNAL_TYPE_ID = 2,
        UNKNOWN_TYPE_METAINFO_ID = 3,
        INTERNAL_TYPE_METAINFO_ID = 4,
        FUNCTION_UNKNOWN_TYPE_METAINFO_ID = 5,
        FUNCTION_INTERNAL_TYPE_METAINFO_ID = 6,
        FUNCTION_UNKNOWN_TYPE_ID = 7,
        FUNCTION_INTERNAL_TYPE_ID = 8,
        /// <summary>
        /// BOOL_ID opens the primitive band at 1000000; each following id adds 10, up to VERTEX_ID
        /// at 1000250.
        /// </summary>
        BOOL_ID = 1000000u,
        CHAR_ID = 1000010u,
        FLOAT_ID = 1000020u,
        INT8T_ID = 1000030u,
        INT16T_ID = 1000040u,
        INT32T_ID = 1000050u,
        INT64T_ID = 1000060u,
        UINT8T_ID = 1000070u,
        UINT16T_ID = 1000080u,
        UINT32T_ID = 1000090u,
        UINT64T_ID = 1000100u,
        COLOR4C_ID = 1000110u,
        COLOR4F_ID = 1000120u,
        ENUM_ID = 1000130u,
        FRAME_ID = 1000140u,
        IMAGE_ID = 1000150u,
        MATRIX3_ID = 1000160u,
        MATRIX4_ID = 1000170u,
        QUATERNION_ID = 1000180u,
        STRING_ID = 1000190u,
        VECTOR2_ID = 1000200u,
        VECTOR2I_ID = 1000210u,
        VECTOR3_ID = 1000220u,
        VECTOR3I_ID = 1000230u,
        VECTOR4_ID = 1000240u,
        VERTEX_ID = 1000250u,
        ATTRIBUTES_ID = 2000000u,
        ENUMMAPPER_ID = 2000010u,
        ERROR_ID = 2000020u,
        FUNCTIONTYPEINFO_ID = 2000030u,
        IMAGEINFOS_ID = 2000040u,
        IMAGESIZER_ID = 2000050u,
        RAWDATA_ID = 2000060u,
        RESULT_ID = 2000070u,
        /// <summary>
        /// TYPEINFO_ID jumps to 2000170 after RESULT_ID at 2000070, leaving 2000080 to 2000160
        /// unassigned.
        /// </summary>
        TYPEINFO_ID = 2000170u
    }
}
