/*
 * Stand-in for the native iisuSDK middleware of the depth camera, a host that is not rebuilt here.
 * It exports the entry points the .NET wrapper imports, with the struct layouts its declarations
 * expect, and simulates one device per handle: data paths computed at each frame from the frame
 * number, the device configuration and the parameters; parameters that keep what is set; events
 * raised to registered cdecl listeners; commands whose return values are computed from their
 * arguments. Failures come back as an ErrorC record (code, module, message).
 */
#include <ctype.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t size; char *ptr; } SkString;
typedef struct { int32_t code; int32_t module; char message[1024]; } ErrorC;
typedef struct { float x, y, z; } Vec3;
typedef struct { uint32_t width, height, channels, depth, pixelType; } ImgInfo;
typedef struct { ImgInfo info; void *raw; } SkImage;
typedef struct { uint32_t count, elemSize; char *data; } SkArray;
typedef struct { uint32_t id; SkString name; } SkEnumValue;
/* An error as an event passes it (destructor, message, module, code, success, child), and a raw
   datum: a pointer to a value with the type info, type name and characteristics of that value. */
typedef struct { void *destructor; SkString message; uint32_t module, code; int32_t success; void *child; } ErrorCpp;
typedef struct { void *data; struct { uint32_t id; SkString name; uint32_t characteristics; } type; void *counter; } RawData;
typedef struct { uint32_t count; SkEnumValue *values; } SkEnumMapper;
typedef struct { SkString description; int count; SkString names[2], values[2]; } SkMetaInfo;
typedef struct { char isLocal; SkString remoteIP; int32_t remotePort; SkString configFileName, binDir, paramSettingFile, layersToLoad;
                 char logToStdout; SkString logFileName; void *objects[6]; } HandleConfig;
typedef struct { char isAsynchronous, startServer, needExtraBuffer; SkString moviePath, cameraName; void *objects[2]; } DeviceConfig;

enum { E_INVALID_INDEX = 0x102, E_INVALID_CONFIG_PARAMETER = 0x302, E_INVALID_DEVICE = 0x400, E_DEVICE_START_FAILED = 0x402,
       E_INVALID_PATH = 0x500, E_REGISTRATION_FAILED = 0x501, E_INVALID_DATA_PATH = 0x502, E_INVALID_DATA_TYPE = 0x503,
       E_INVALID_HANDLE = 0x504, E_COMMAND_FAILED = 0x505, E_FILE_WRITE_FAILED = 0x603 };
enum { T_BOOL = 1000000, T_FLOAT = 1000020, T_INT8 = 1000030, T_INT16 = 1000040, T_INT32 = 1000050, T_UINT32 = 1000090,
       T_COLOR4C = 1000110, T_ENUM = 1000130, T_FRAME = 1000140, T_IMAGE = 1000150, T_MATRIX4 = 1000170, T_STRING = 1000190,
       T_VECTOR2 = 1000200, T_VECTOR2I = 1000210, T_VECTOR3 = 1000220, T_ATTRIBUTES = 2000000, T_ERROR = 2000020,
       T_FUNCTIONTYPEINFO = 2000030, T_RAWDATA = 2000060, T_TYPEINFO = 2000170 };
/* A type info is the type id in the low 24 bits, with its characteristics above. */
#define CONST_REF 0x01000000u
#define ARRAY 0x02000000u
#define RETURN 0x04000000u
#define ID_MASK 0x00FFFFFFu
/* DeviceStatus flags and attribute bits as the wrapper reads them. */
enum { S_INITIALIZED = 1, S_DATA_VALID = 2, S_PLAYING = 4 };
#define A_DATA (2 | 16 | 0x100)
#define A_PARAMETER (2 | 32 | 0x200)
#define A_PUBLIC 2

static ErrorC result(int code, const char *format, ...)
{
    ErrorC e;
    memset(&e, 0, sizeof e);
    e.code = code;
    if (format) {
        va_list args;
        va_start(args, format);
        vsnprintf(e.message, sizeof e.message, format, args);
        va_end(args);
    }
    return e;
}
#define OK result(0, NULL)

/* ---- strings ---- */
static void str_set(SkString *s, const char *src, size_t n)
{
    char *p = malloc(n + 1);
    memcpy(p, src, n);
    p[n] = 0;
    free(s->ptr);
    s->ptr = p;
    s->size = (uint32_t)n;
}
static const char *str_of(const SkString *s) { return s && s->ptr ? s->ptr : ""; }
SkString *iisu_createString(void) { return calloc(1, sizeof(SkString)); }
void iisu_destroyString(SkString *s) { if (s) { free(s->ptr); free(s); } }
const char *SkString_ptr(SkString *s) { return str_of(s); }
uint32_t SkString_size(SkString *s) { return s->size; }
void SkString_copyFrom(SkString *s, const char *src, int32_t size) { str_set(s, src, (size_t)size); }
void SkString_resize(SkString *s, uint32_t size)
{
    s->ptr = realloc(s->ptr, size + 1);
    if (size > s->size) memset(s->ptr + s->size, 0, size - s->size);
    s->ptr[size] = 0;
    s->size = size;
}

/* ---- type infos ---- */
typedef struct { uint32_t id; const char *name; uint32_t size; char code; } TypeDef;
static const TypeDef TYPES[] = {
    {0, "void", 0, 'v'}, {T_BOOL, "bool", 1, 'b'}, {T_FLOAT, "float", 4, 'f'}, {T_INT8, "int8_t", 1, 'c'},
    {T_INT16, "int16_t", 2, 'h'}, {T_INT32, "int32_t", 4, 'i'}, {T_UINT32, "uint32_t", 4, 'u'},
    {T_COLOR4C, "Color4c", 4, 'C'}, {T_ENUM, "Enum", 4, 'E'}, {T_FRAME, "Frame", 8, 'M'}, {T_IMAGE, "Image", sizeof(SkImage), 'I'},
    {T_MATRIX4, "Matrix4", 64, '4'}, {T_STRING, "String", sizeof(SkString), 'S'}, {T_VECTOR2, "Vector2", 8, 'V'},
    {T_VECTOR2I, "Vector2i", 8, 'w'}, {T_VECTOR3, "Vector3", 12, '3'}, {T_ATTRIBUTES, "Attributes", 4, 'A'},
    {T_ERROR, "Error", sizeof(ErrorC), 'e'}, {T_FUNCTIONTYPEINFO, "FunctionTypeInfo", 4, 'F'}, {T_RAWDATA, "RawData", sizeof(RawData), 'R'},
    {T_TYPEINFO, "TypeInfo", 4, 'T'},
};
#define COUNT(a) (sizeof(a) / sizeof((a)[0]))
static const TypeDef *type_def(uint32_t t)
{
    for (size_t i = 0; i < COUNT(TYPES); ++i)
        if (TYPES[i].id == (t & ID_MASK)) return &TYPES[i];
    return NULL;
}
uint32_t SkTypeInfo_getTypeID(uint32_t t) { return t & ID_MASK; }
uint32_t SkTypeInfo_getCharacteristics(uint32_t t)
{
    uint32_t c = ((t & CONST_REF) ? 2u : 0u) | ((t & ARRAY) ? 64u : 0u);
    return c ? c : 1u;
}
uint32_t SkTypeInfo_removeReturn(uint32_t t) { return t & ~RETURN; }
uint32_t SkTypeInfo_removeArray(uint32_t t) { return t & ~ARRAY; }
uint32_t SkTypeInfo_removeConstRef(uint32_t t) { return t & ~CONST_REF; }
static void type_name(uint32_t t, char *out, size_t n)
{
    const TypeDef *d = type_def(t);
    snprintf(out, n, "%s%s", d ? d->name : "unknown", (t & ARRAY) ? "[]" : "");
}
void SkTypeInfo_getName(uint32_t t, SkString *name)
{
    char buffer[64];
    type_name(t, buffer, sizeof buffer);
    str_set(name, buffer, strlen(buffer));
}

/* ---- function type infos: return type then parameters, 'a' marks an array ---- */
static const char *const SIGNATURES[] = {
    [9] = "vS", [10] = "bb", [11] = "bS", [12] = "i", [13] = "ib", [14] = "ub", [15] = "iST", [16] = "aS", [17] = "aSS",
    [18] = "aVSS", [19] = "awSS", [20] = "AS", [21] = "bb", [22] = "bi", [23] = "bS", [24] = "FS", [25] = "iS",
    [26] = "iST", [27] = "iSTb", [28] = "RiT", [29] = "S", [30] = "SS", [31] = "vaSS", [32] = "vb", [33] = "vib",
    [34] = "viR", [35] = "viT", [36] = "vi", [37] = "vS", [38] = "vSS", [39] = "vSSb", [40] = "vSSf", [41] = "vSSw",
    [42] = "vSSV", [43] = "v", [44] = "RST", [45] = "SS", [46] = "Su", [47] = "Sub", [48] = "TS", [49] = "u", [50] = "uS",
    [51] = "uSS", [52] = "v", [53] = "vb", [54] = "vi", [55] = "vii", [56] = "vi3", [57] = "vc", [58] = "vcc", [59] = "vE",
    [60] = "vSE", [61] = "vSE3", [62] = "vSSb", [63] = "vSSaRF", [64] = "vSeb", [65] = "vSi", [66] = "vSiE", [67] = "vSi3",
    [68] = "vSi3i", [69] = "vSc", [70] = "vScc", [71] = "vSS", [72] = "vSu", [73] = "Si", [74] = "i", [75] = "bSS",
    [76] = "wSS", [77] = "fSS", [78] = "VSS", [79] = "vh", [80] = "vh3", [81] = "vE", [82] = "vSaiaR", [83] = "vaM",
    [84] = "vSfEu", [85] = "vSEi33", [86] = "vSEu", [87] = "vSiiu",
};
enum { F_VOID_STRING = 9, F_RETURNBOOL_INT32T = 22, F_RETURNINT32T_STRING = 25, F_RETURNSTRING_STRING = 30,
       F_RETURNVOID_STRING = 37, F_VOID_STRING_ENUM = 60, F_VOID_STRING_STRING_ARRAYRAWDATA_FUNCTIONTYPEINFO = 63,
       F_VOID_STRING_ERROR_BOOL = 64, F_VOID_STRING_INT32T_VECTOR3 = 67, F_VOID_STRING_UINT32T = 72 };

static const char *signature(uint32_t f) { return f < COUNT(SIGNATURES) ? SIGNATURES[f] : NULL; }
/* Type info of token i of a signature (0 is the return type); 0 with *found unset past the end. */
static uint32_t signature_type(uint32_t f, uint32_t index, int *found)
{
    const char *s = signature(f);
    *found = 0;
    for (uint32_t i = 0; s && *s; ++i, ++s) {
        uint32_t flags = 0;
        if (*s == 'a') { flags = ARRAY; ++s; }
        if (i != index) continue;
        for (size_t k = 0; k < COUNT(TYPES); ++k) {
            if (TYPES[k].code != *s) continue;
            *found = 1;
            if (i == 0) return TYPES[k].id | flags | RETURN;
            if (!flags && !strchr("bfchiu", *s)) flags = CONST_REF;
            return TYPES[k].id | flags;
        }
    }
    return 0;
}
uint32_t SkFunctionTypeInfo_getTypeID(uint32_t f) { return signature(f) ? f : 0; }
uint32_t SkFunctionTypeInfo_getReturnTypeInfo(uint32_t f) { int found; return signature_type(f, 0, &found); }
uint32_t SkFunctionTypeInfo_getParameterTypeInfo(uint32_t f, uint32_t index) { int found; return signature_type(f, index + 1, &found); }
uint32_t SkFunctionTypeInfo_getNumberOfParameter(uint32_t f)
{
    int found = 1;
    uint32_t n = 0;
    while (signature(f) && (signature_type(f, n + 1, &found), found)) ++n;
    return n;
}
static void function_name(uint32_t f, char *buffer)
{
    char part[64];
    int found;
    type_name(signature_type(f, 0, &found), buffer, 64);
    strcat(buffer, "(");
    for (uint32_t i = 0; i < SkFunctionTypeInfo_getNumberOfParameter(f); ++i) {
        type_name(signature_type(f, i + 1, &found), part, sizeof part);
        if (i) strcat(buffer, ",");
        strcat(buffer, part);
    }
    strcat(buffer, ")");
}
void SkFunctionTypeInfo_getName(uint32_t f, SkString *name)
{
    char buffer[256];
    function_name(f, buffer);
    str_set(name, buffer, strlen(buffer));
}

/* ---- arrays, images, enum mappers, meta infos ---- */
static uint32_t element_size(uint32_t t) { const TypeDef *d = type_def(t); return d ? d->size : 0; }
SkArray *iisu_createArray(uint32_t t)
{
    SkArray *a = calloc(1, sizeof(SkArray));
    a->elemSize = element_size(t);
    return a;
}
static void array_resize(SkArray *a, uint32_t count)
{
    a->data = realloc(a->data, (size_t)count * a->elemSize);
    a->count = count;
}
void iisu_destroyArray(SkArray *a, uint32_t t)
{
    if (!a) return;
    if ((t & ID_MASK) == T_STRING)
        for (uint32_t i = 0; i < a->count; ++i) free(((SkString *)a->data)[i].ptr);
    free(a->data);
    free(a);
}
uint32_t SkArray_getSize(SkArray *a, uint32_t t) { (void)t; return a->count; }
void *SkArray_getPtr(SkArray *a, uint32_t t) { (void)t; return a->data; }
void *SkArray_getElementPtr(SkArray *a, uint32_t t, int index) { (void)t; return a->data + (size_t)index * a->elemSize; }

static const uint32_t BYTES_DEPTH[] = {1, 1, 1, 2, 2, 4, 4};
static size_t image_bytes(const ImgInfo *i) { return (size_t)i->width * i->height * i->channels * BYTES_DEPTH[i->depth % 7]; }
SkImage *iisu_createImage(void) { return calloc(1, sizeof(SkImage)); }
void iisu_destroyImage(SkImage *img) { if (img) { free(img->raw); free(img); } }
void SkImage_getImageInfos(SkImage *img, ImgInfo *infos) { *infos = img->info; }
void *SkImage_getRAW(SkImage *img) { return img->raw; }
void SkImage_resize(SkImage *img, ImgInfo *infos, int forceReallocation)
{
    if (forceReallocation || image_bytes(infos) > image_bytes(&img->info)) {
        free(img->raw);
        img->raw = calloc(1, image_bytes(infos) + 1);
    }
    img->info = *infos;
}
void SkImage_copyImage(SkImage *src, SkImage *dst)
{
    SkImage_resize(dst, &src->info, 0);
    memcpy(dst->raw, src->raw, image_bytes(&src->info));
}

SkEnumMapper *iisu_createEnumMapper(void) { return calloc(1, sizeof(SkEnumMapper)); }
void iisu_destroyEnumMapper(SkEnumMapper *m)
{
    if (!m) return;
    for (uint32_t i = 0; i < m->count; ++i) free(m->values[i].name.ptr);
    free(m->values);
    free(m);
}
void SkEnumMapper_add(SkEnumMapper *m, uint32_t id, SkString *name)
{
    m->values = realloc(m->values, (m->count + 1) * sizeof(SkEnumValue));
    SkEnumValue *v = &m->values[m->count++];
    memset(v, 0, sizeof *v);
    v->id = id;
    str_set(&v->name, str_of(name), strlen(str_of(name)));
}
ErrorC SkEnumMapper_getName(SkEnumMapper *m, uint32_t id, SkString *name)
{
    for (uint32_t i = 0; i < m->count; ++i)
        if (m->values[i].id == id) { str_set(name, m->values[i].name.ptr, m->values[i].name.size); return OK; }
    return result(E_INVALID_INDEX, "no enum value with id %u", id);
}
ErrorC SkEnumMapper_getID(SkEnumMapper *m, SkString *name, uint32_t *id)
{
    for (uint32_t i = 0; i < m->count; ++i)
        if (!strcmp(m->values[i].name.ptr, str_of(name))) { *id = m->values[i].id; return OK; }
    return result(E_INVALID_INDEX, "no enum value named '%s'", str_of(name));
}
SkEnumValue *SkEnumMapper_getEnum(SkEnumMapper *m, uint32_t index) { return index < m->count ? &m->values[index] : NULL; }
uint32_t SkEnumMapper_getNumID(SkEnumMapper *m) { return m->count; }

static SkMetaInfo *meta_info(const char *description, uint32_t type)
{
    char buffer[256];
    SkMetaInfo *m = calloc(1, sizeof(SkMetaInfo));
    str_set(&m->description, description, strlen(description));
    if (signature(type)) function_name(type, buffer); /* events and commands have a function type */
    else type_name(type, buffer, sizeof buffer);
    str_set(&m->names[0], "type", 4);
    str_set(&m->values[0], buffer, strlen(buffer));
    m->count = 1;
    return m;
}
void iisu_destroyMetaInfo(SkMetaInfo *m)
{
    if (!m) return;
    free(m->description.ptr);
    for (int i = 0; i < m->count; ++i) { free(m->names[i].ptr); free(m->values[i].ptr); }
    free(m);
}
SkString *SkMetaInfo_getDescription(SkMetaInfo *m) { return &m->description; }
int SkMetaInfo_getNumberOfAttributes(SkMetaInfo *m) { return m->count; }
SkString *SkMetaInfo_getAttributeName(SkMetaInfo *m, int index) { return &m->names[index]; }
SkString *SkMetaInfo_getAttributeValue(SkMetaInfo *m, int index) { return &m->values[index]; }

/* ---- the simulated device: its data, parameters, events and commands ---- */
typedef struct { const char *name; uint32_t type; const char *description; } Node;
enum { D_FRAME_NUMBER, D_CAMERA_NAME, D_DEPTH_IMAGE, D_CENTROID, D_POSE, D_COLOR, D_CORNERS, DATA_COUNT };
static const Node DATA[] = {
    {"SOURCE.FrameNumber", T_INT32, "number of the frame the data belongs to"},
    {"SOURCE.CameraName", T_STRING, "camera name of the device configuration, after the SOURCE.Label parameter"},
    {"SOURCE.DepthImage", T_IMAGE, "4x3 depth image in millimetres"},
    {"SCENE.Centroid", T_VECTOR3, "SCENE.Origin moved along x by SCENE.Speed at each frame"},
    {"SCENE.Pose", T_MATRIX4, "transform that translates to SCENE.Centroid"},
    {"SCENE.Color", T_COLOR4C, "colour that changes with the frame number"},
    {"SCENE.Corners", T_VECTOR3 | ARRAY, "corners of the unit square around SCENE.Centroid"},
};
enum { P_SPEED, P_MIRROR, P_LABEL, P_ORIGIN, PARAMETER_COUNT };
static const Node PARAMETERS[] = {
    {"SCENE.Speed", T_FLOAT, "distance SCENE.Centroid moves at each frame"},
    {"SOURCE.Mirror", T_BOOL, "moves SCENE.Centroid towards negative x"},
    {"SOURCE.Label", T_STRING, "prefix of SOURCE.CameraName"},
    {"SCENE.Origin", T_VECTOR3, "position of SCENE.Centroid at frame 0"},
};
enum { EV_DATA_FRAME, EV_MOVED, EV_STATUS, EV_MESSAGE, EV_ERROR, EV_EVENT, EVENT_COUNT };
static const Node EVENTS[] = {
    {"DEVICE.DataFrame", F_VOID_STRING_UINT32T, "raised by each frame update with the camera name and the new frame id"},
    {"SCENE.Moved", F_VOID_STRING_INT32T_VECTOR3, "raised by each frame update with the path, frame number and SCENE.Centroid"},
    {"DEVICE.Status", F_VOID_STRING_ENUM, "raised by start and stop with the camera name and the device status"},
    {"DEVICE.Message", F_VOID_STRING, "raised by the DEVICE.Notify command with its text"},
    {"SYSTEM.Error", F_VOID_STRING_ERROR_BOOL, "raised when a device call fails, with the camera name and the error it returns"},
    {"SYSTEM.Event", F_VOID_STRING_STRING_ARRAYRAWDATA_FUNCTIONTYPEINFO,
     "raised with each other event, with the camera name, the event's name, its arguments as raw data and its type"},
};
enum { C_NOTIFY, C_IS_EVEN, C_LENGTH, C_UPPER, COMMAND_COUNT };
static const Node COMMANDS[] = {
    {"DEVICE.Notify", F_RETURNVOID_STRING, "raises DEVICE.Message with the given text"},
    {"MATH.IsEven", F_RETURNBOOL_INT32T, "tells whether the number is even"},
    {"TEXT.Length", F_RETURNINT32T_STRING, "number of characters of the text"},
    {"TEXT.Upper", F_RETURNSTRING_STRING, "the text in upper case"},
};
static int find_node(const Node *nodes, int count, const SkString *name)
{
    for (int i = 0; i < count; ++i)
        if (!strcmp(nodes[i].name, str_of(name))) return i;
    return -1;
}
static ErrorC node_name(const Node *nodes, int count, int index, SkString *name, const char *what)
{
    if (index < 0 || index >= count) return result(E_INVALID_INDEX, "no %s at index %d", what, index);
    str_set(name, nodes[index].name, strlen(nodes[index].name));
    return OK;
}
static ErrorC node_type(const Node *nodes, int count, const SkString *path, uint32_t *type, int code, const char *what)
{
    int node = find_node(nodes, count, path);
    if (node < 0) return result(code, "unknown %s '%s'", what, str_of(path));
    *type = nodes[node].type;
    return OK;
}

typedef struct { int event; void *function; uint32_t type; } Listener;
typedef struct { uint64_t id; uint32_t type; int32_t number; SkString text; } Pending;
typedef struct Handle Handle;
typedef struct { Handle *handle; } Manager;
/* A registered data path keeps its own copy of the value, refreshed by the frames while it is
   auto-updated. */
typedef struct { int node, active, autoUpdate; union { int32_t number; Vec3 vector; float matrix[16]; uint8_t color[4]; } value;
                 SkString text; SkImage image; SkArray array; } Slot;
typedef struct {
    Handle *handle;
    char cameraName[256];
    int32_t status, frameId, locked;
    float speed; int32_t mirror; SkString label; Vec3 origin;
    Slot *slots; int slotCount;
} Device;
struct Handle {
    int references;
    char *keys[64], *values[64];
    int configCount;
    Device *device;
    Manager events, commands;
    Listener listeners[64];
    int listenerCount;
    Pending pending[64];
    int pendingCount;
    uint64_t lastCallerId;
};

static Vec3 centroid(const Device *d)
{
    Vec3 v = d->origin;
    v.x += d->speed * (float)d->frameId * (d->mirror ? -1.0f : 1.0f);
    return v;
}
static void compute(Device *d, Slot *s)
{
    Vec3 c = centroid(d);
    switch (s->node) {
    case D_FRAME_NUMBER: s->value.number = d->frameId; break;
    case D_CAMERA_NAME: {
        char buffer[600];
        snprintf(buffer, sizeof buffer, "%s%s%s", str_of(&d->label), d->label.size ? "/" : "", d->cameraName);
        str_set(&s->text, buffer, strlen(buffer));
        break;
    }
    case D_DEPTH_IMAGE: {
        ImgInfo info = {4, 3, 1, 3, 0}; /* 16-bit unsigned, gray */
        SkImage_resize(&s->image, &info, 0);
        for (uint32_t y = 0; y < 3; ++y)
            for (uint32_t x = 0; x < 4; ++x) ((uint16_t *)s->image.raw)[y * 4 + x] = (uint16_t)(1000 + 10 * d->frameId + 4 * y + x);
        break;
    }
    case D_CENTROID: s->value.vector = c; break;
    case D_POSE:
        memset(s->value.matrix, 0, sizeof s->value.matrix);
        s->value.matrix[0] = s->value.matrix[5] = s->value.matrix[10] = s->value.matrix[15] = 1.0f;
        s->value.matrix[3] = c.x; s->value.matrix[7] = c.y; s->value.matrix[11] = c.z;
        break;
    case D_COLOR:
        s->value.color[0] = (uint8_t)(d->frameId * 16); s->value.color[1] = (uint8_t)(255 - d->frameId * 16);
        s->value.color[2] = d->mirror ? 255 : 0; s->value.color[3] = 255;
        break;
    case D_CORNERS:
        s->array.elemSize = sizeof(Vec3);
        array_resize(&s->array, 4);
        for (int i = 0; i < 4; ++i) {
            Vec3 corner = {c.x + ((i & 1) ? 0.5f : -0.5f), c.y + ((i & 2) ? 0.5f : -0.5f), c.z};
            ((Vec3 *)s->array.data)[i] = corner;
        }
        break;
    }
}
static void *slot_value(Slot *s)
{
    switch (s->node) {
    case D_CAMERA_NAME: return &s->text;
    case D_DEPTH_IMAGE: return &s->image;
    case D_CORNERS: return &s->array;
    default: return &s->value;
    }
}

typedef void (*DataFrameListener)(SkString *, uint32_t);
typedef void (*MovedListener)(SkString *, int32_t, const Vec3 *);
typedef void (*StatusListener)(SkString *, const uint32_t *);
typedef void (*TextListener)(SkString *);
typedef void (*ErrorListener)(SkString *, const ErrorCpp *, uint8_t);
typedef void (*GenericListener)(SkString *, SkString *, SkArray *, const uint32_t *);
/* args points to each argument of the event, in the order of its signature. */
static void call_listeners(Handle *h, int event, void **args)
{
    for (int i = 0; i < h->listenerCount; ++i) {
        Listener *l = &h->listeners[i];
        if (l->event != event) continue;
        switch (event) {
        case EV_DATA_FRAME: ((DataFrameListener)l->function)(args[0], *(uint32_t *)args[1]); break;
        case EV_MOVED: ((MovedListener)l->function)(args[0], *(int32_t *)args[1], args[2]); break;
        case EV_STATUS: ((StatusListener)l->function)(args[0], args[1]); break;
        case EV_MESSAGE: ((TextListener)l->function)(args[0]); break;
        case EV_ERROR: ((ErrorListener)l->function)(args[0], args[1], *(uint8_t *)args[2]); break;
        case EV_EVENT: ((GenericListener)l->function)(args[0], args[1], args[2], args[3]); break;
        }
    }
}
/* Raises the event, then SYSTEM.Event with its name and its arguments as raw data. */
static void raise_event(Handle *h, int event, void **args)
{
    uint32_t type = EVENTS[event].type, count = SkFunctionTypeInfo_getNumberOfParameter(type);
    const char *camera = h->device ? h->device->cameraName : "";
    SkString source = {0, NULL}, name = {0, NULL};
    SkArray array = {0, sizeof(RawData), NULL};
    void *generic[] = {&source, &name, &array, &type};
    call_listeners(h, event, args);
    array_resize(&array, count);
    memset(array.data, 0, count * sizeof(RawData));
    for (uint32_t i = 0; i < count; ++i) {
        RawData *r = &((RawData *)array.data)[i];
        r->data = args[i];
        r->type.id = SkFunctionTypeInfo_getParameterTypeInfo(type, i);
        r->type.characteristics = SkTypeInfo_getCharacteristics(r->type.id);
        SkTypeInfo_getName(r->type.id, &r->type.name);
    }
    str_set(&source, camera, strlen(camera));
    str_set(&name, EVENTS[event].name, strlen(EVENTS[event].name));
    call_listeners(h, EV_EVENT, generic);
    for (uint32_t i = 0; i < count; ++i) free(((RawData *)array.data)[i].type.name.ptr);
    free(array.data); free(source.ptr); free(name.ptr);
}
/* Raises an event whose first argument is the given text and whose others are next and last. */
static void raise_text(Handle *h, int event, const char *text, void *next, void *last)
{
    SkString s = {0, NULL};
    void *args[] = {&s, next, last};
    str_set(&s, text, strlen(text));
    raise_event(h, event, args);
    free(s.ptr);
}
/* A failed device call raises SYSTEM.Error with the error it returns. */
static ErrorC device_error(Device *d, ErrorC e)
{
    ErrorCpp error = {NULL, {0, NULL}, (uint32_t)e.module, (uint32_t)e.code, 0, NULL};
    uint8_t isFatal = 0;
    str_set(&error.message, e.message, strlen(e.message));
    raise_text(d->handle, EV_ERROR, d->cameraName, &error, &isFatal);
    free(error.message.ptr);
    return e;
}

/* ---- context and handles ---- */
static int context;
ErrorC iisu_getContext(void **c) { *c = &context; return OK; }
ErrorC SkContext_flushLogs(void *c) { (void)c; fflush(stdout); return OK; }
ErrorC SkContext_finalize(void *c) { (void)c; return OK; }
ErrorC SkContext_registerHandle(void *c, Handle *h) { (void)c; return h ? OK : result(E_INVALID_HANDLE, "no handle to register"); }

static void config_set(Handle *h, const char *key, const char *value)
{
    int i = 0;
    while (i < h->configCount && strcmp(h->keys[i], key)) ++i;
    if (i == COUNT(h->keys)) return;
    if (i == h->configCount) h->keys[h->configCount++] = strdup(key);
    else free(h->values[i]);
    h->values[i] = strdup(value);
}
static const char *config_get(Handle *h, const char *key)
{
    for (int i = 0; i < h->configCount; ++i)
        if (!strcmp(h->keys[i], key)) return h->values[i];
    return NULL;
}
ErrorC SkContext_createHandle(void *c, HandleConfig *config, Handle **handle)
{
    (void)c;
    if (!config) return result(E_INVALID_CONFIG_PARAMETER, "no handle configuration");
    Handle *h = calloc(1, sizeof(Handle));
    h->references = 1;
    h->events.handle = h->commands.handle = h;
    config_set(h, "ConfigFileName", str_of(&config->configFileName));
    config_set(h, "IisuBinDir", str_of(&config->binDir));
    config_set(h, "ParamSettingFile", str_of(&config->paramSettingFile));
    config_set(h, "LayersToLoad", str_of(&config->layersToLoad));
    config_set(h, "LogFileName", str_of(&config->logFileName));
    *handle = h;
    return OK;
}
ErrorC SkContext_createHandleFromConfig(void *c, void **configurator, Handle **handle)
{
    return SkContext_createHandle(c, configurator ? configurator[0] : NULL, handle);
}
ErrorC SkContext_destroyHandle(void *c, Handle *h)
{
    (void)c;
    if (!h) return result(E_INVALID_HANDLE, "no handle to destroy");
    if (--h->references > 0) return OK;
    for (int i = 0; i < h->configCount; ++i) { free(h->keys[i]); free(h->values[i]); }
    for (int i = 0; i < h->pendingCount; ++i) free(h->pending[i].text.ptr);
    if (h->device) {
        for (int i = 0; i < h->device->slotCount; ++i) {
            Slot *s = &h->device->slots[i];
            free(s->text.ptr); free(s->image.raw); free(s->array.data);
        }
        free(h->device->slots);
        free(h->device->label.ptr);
        free(h->device);
    }
    free(h);
    return OK;
}
ErrorC SkContext_destroyHandleAndFreeLibrary(void *c, Handle *h) { return SkContext_destroyHandle(c, h); }
ErrorC iisuHandle_shareHandle(Handle *h, Handle **shared) { ++h->references; *shared = h; return OK; }
ErrorC iisuHandle_getVersion(Handle *h, SkString *version) { (void)h; str_set(version, "3.0.0", 5); return OK; }
ErrorC iisuHandle_getEventManager(Handle *h, Manager **m) { *m = &h->events; return OK; }
ErrorC iisuHandle_getCommandManager(Handle *h, Manager **m) { *m = &h->commands; return OK; }
ErrorC iisuHandle_isDeviceInitialized(Handle *h, int32_t *status) { *status = h->device != NULL; return OK; }
ErrorC iisuHandle_getDevice(Handle *h, Device **d)
{
    *d = h->device;
    return h->device ? OK : result(E_INVALID_DEVICE, "the device is not initialized");
}
ErrorC iisuHandle_getConfigPathCount(Handle *h, int32_t *count) { *count = h->configCount; return OK; }
ErrorC iisuHandle_getConfigPath(Handle *h, int32_t index, SkString *path)
{
    if (index < 0 || index >= h->configCount) return result(E_INVALID_INDEX, "no config path %d", index);
    str_set(path, h->keys[index], strlen(h->keys[index]));
    return OK;
}
ErrorC iisuHandle_getConfigString(Handle *h, SkString *path, SkString *value)
{
    const char *v = config_get(h, str_of(path));
    if (!v) return result(E_INVALID_PATH, "unknown config path '%s'", str_of(path));
    str_set(value, v, strlen(v));
    return OK;
}
ErrorC iisuHandle_saveConfigFile(Handle *h)
{
    const char *file = config_get(h, "ConfigFileName");
    FILE *f = file && *file ? fopen(file, "w") : NULL;
    if (!f) return result(E_FILE_WRITE_FAILED, "cannot write config file '%s'", file ? file : "");
    for (int i = 0; i < h->configCount; ++i) fprintf(f, "%s=%s\n", h->keys[i], h->values[i]);
    fclose(f);
    return OK;
}
ErrorC iisuHandle_setConfigString(Handle *h, SkString *path, SkString *value, int32_t updateConfigFile)
{
    if (!path->size) return result(E_INVALID_PATH, "empty config path");
    config_set(h, str_of(path), str_of(value));
    return updateConfigFile ? iisuHandle_saveConfigFile(h) : OK;
}
ErrorC iisuHandle_initializeDevice(Handle *h, DeviceConfig *config, Device **device)
{
    if (h->device) return result(E_INVALID_DEVICE, "the device is already initialized");
    Device *d = calloc(1, sizeof(Device));
    d->handle = h;
    d->status = S_INITIALIZED;
    d->speed = 1.0f;
    if (config) snprintf(d->cameraName, sizeof d->cameraName, "%s", str_of(&config->cameraName));
    h->device = *device = d;
    return OK;
}
ErrorC iisuHandle_initializeDeviceFromConfig(Handle *h, void **configurator, Device **device)
{
    return iisuHandle_initializeDevice(h, configurator ? configurator[1] : NULL, device);
}

/* ---- device ---- */
ErrorC SkDevice_getCommandManager(Device *d, Manager **m) { *m = &d->handle->commands; return OK; }
ErrorC SkDevice_getEventManager(Device *d, Manager **m) { *m = &d->handle->events; return OK; }
ErrorC SkDevice_getStatus(Device *d, int32_t *status) { *status = d->status; return OK; }
ErrorC SkDevice_getFrameId(Device *d, int32_t *frameId) { *frameId = d->frameId; return OK; }
ErrorC SkDevice_start(Device *d)
{
    if (d->status & S_PLAYING) return device_error(d, result(E_DEVICE_START_FAILED, "the device is already started"));
    d->status |= S_PLAYING;
    raise_text(d->handle, EV_STATUS, d->cameraName, &d->status, NULL);
    return OK;
}
ErrorC SkDevice_stop(Device *d, int32_t waitForStopped)
{
    (void)waitForStopped;
    if (!(d->status & S_PLAYING)) return device_error(d, result(E_INVALID_DEVICE, "the device is not started"));
    d->status &= ~S_PLAYING;
    raise_text(d->handle, EV_STATUS, d->cameraName, &d->status, NULL);
    return OK;
}
ErrorC SkDevice_updateFrame(Device *d, int32_t waitForNewFrame)
{
    (void)waitForNewFrame;
    if (!(d->status & S_PLAYING)) return device_error(d, result(E_INVALID_DEVICE, "the device is not started"));
    if (d->locked) return device_error(d, result(E_INVALID_DEVICE, "the frame is locked: release it first"));
    ++d->frameId;
    d->status |= S_DATA_VALID;
    for (int i = 0; i < d->slotCount; ++i)
        if (d->slots[i].active && d->slots[i].autoUpdate) compute(d, &d->slots[i]);
    Vec3 c = centroid(d);
    raise_text(d->handle, EV_DATA_FRAME, d->cameraName, &d->frameId, NULL);
    raise_text(d->handle, EV_MOVED, DATA[D_CENTROID].name, &d->frameId, &c);
    return OK;
}
ErrorC SkDevice_lockFrame(Device *d)
{
    if (!(d->status & S_PLAYING)) return device_error(d, result(E_INVALID_DEVICE, "the device is not started"));
    d->locked = 1;
    return OK;
}
ErrorC SkDevice_releaseFrame(Device *d) { d->locked = 0; return OK; }

static Slot *slot(Device *d, int id) { return id >= 0 && id < d->slotCount && d->slots[id].active ? &d->slots[id] : NULL; }
static int registered(Device *d, int index)
{
    for (int i = 0; i < d->slotCount; ++i)
        if (d->slots[i].active && index-- == 0) return d->slots[i].node;
    return -1;
}
ErrorC SkDevice_getDataCount(Device *d, int32_t onlyRegisteredData, int32_t *count)
{
    *count = 0;
    if (!onlyRegisteredData) *count = DATA_COUNT;
    else for (int i = 0; i < d->slotCount; ++i) *count += d->slots[i].active;
    return OK;
}
ErrorC SkDevice_getDataName(Device *d, int32_t index, int32_t onlyRegisteredData, SkString *name)
{
    if (!onlyRegisteredData) return node_name(DATA, DATA_COUNT, index, name, "data");
    int node = registered(d, index);
    if (node < 0) return result(E_INVALID_INDEX, "no registered data at index %d", index);
    str_set(name, DATA[node].name, strlen(DATA[node].name));
    return OK;
}
ErrorC SkDevice_getDataType(Device *d, SkString *path, uint32_t *type)
{
    (void)d;
    return node_type(DATA, DATA_COUNT, path, type, E_INVALID_DATA_PATH, "data path");
}
ErrorC SkDevice_getDataTypeName(Device *d, SkString *path, SkString *name)
{
    uint32_t type;
    ErrorC e = SkDevice_getDataType(d, path, &type);
    if (!e.code) SkTypeInfo_getName(type, name);
    return e;
}
ErrorC SkDevice_registerData(Device *d, SkString *path, uint32_t type, int32_t *id)
{
    int node = find_node(DATA, DATA_COUNT, path);
    if (node < 0) return result(E_INVALID_DATA_PATH, "unknown data path '%s'", str_of(path));
    if (type != DATA[node].type) return result(E_INVALID_DATA_TYPE, "data '%s' is not of the given type", DATA[node].name);
    d->slots = realloc(d->slots, (d->slotCount + 1) * sizeof(Slot));
    Slot *s = &d->slots[d->slotCount];
    memset(s, 0, sizeof *s);
    s->node = node;
    s->active = s->autoUpdate = 1;
    compute(d, s);
    *id = d->slotCount++;
    return OK;
}
ErrorC SkDevice_unregisterData(Device *d, int32_t id)
{
    Slot *s = slot(d, id);
    if (!s) return result(E_REGISTRATION_FAILED, "no registered data with id %d", id);
    s->active = 0;
    return OK;
}
ErrorC SkDevice_setDataAutoUpdateFlag(Device *d, int32_t id, int32_t autoUpdate)
{
    Slot *s = slot(d, id);
    if (!s) return result(E_REGISTRATION_FAILED, "no registered data with id %d", id);
    s->autoUpdate = autoUpdate != 0;
    return OK;
}
ErrorC SkDevice_isDataAutoUpdated(Device *d, int32_t id, int32_t *autoUpdated)
{
    Slot *s = slot(d, id);
    if (!s) return result(E_REGISTRATION_FAILED, "no registered data with id %d", id);
    *autoUpdated = s->autoUpdate;
    return OK;
}
ErrorC SkDevice_getData(Device *d, int32_t id, uint32_t type, void **data)
{
    Slot *s = slot(d, id);
    if (!s) return result(E_REGISTRATION_FAILED, "no registered data with id %d", id);
    if (type != DATA[s->node].type) return result(E_INVALID_DATA_TYPE, "data '%s' is not of the given type", DATA[s->node].name);
    if (!(d->status & S_DATA_VALID)) return result(E_INVALID_DEVICE, "no frame yet: start the device and update a frame");
    *data = slot_value(s);
    return OK;
}

ErrorC SkDevice_getParameterCount(Device *d, int32_t *count) { (void)d; *count = PARAMETER_COUNT; return OK; }
ErrorC SkDevice_getParameterName(Device *d, int32_t index, SkString *name)
{
    (void)d;
    return node_name(PARAMETERS, PARAMETER_COUNT, index, name, "parameter");
}
ErrorC SkDevice_getParameterType(Device *d, SkString *path, uint32_t *type)
{
    (void)d;
    return node_type(PARAMETERS, PARAMETER_COUNT, path, type, E_INVALID_PATH, "parameter path");
}
ErrorC SkDevice_registerParameter(Device *d, SkString *path, uint32_t type, int32_t *id)
{
    (void)d;
    int node = find_node(PARAMETERS, PARAMETER_COUNT, path);
    if (node < 0) return result(E_INVALID_PATH, "unknown parameter path '%s'", str_of(path));
    if (type != PARAMETERS[node].type) return result(E_INVALID_DATA_TYPE, "parameter '%s' is not of the given type", str_of(path));
    *id = node;
    return OK;
}
static void *parameter(Device *d, int32_t id)
{
    switch (id) {
    case P_SPEED: return &d->speed;
    case P_MIRROR: return &d->mirror;
    case P_LABEL: return &d->label;
    case P_ORIGIN: return &d->origin;
    default: return NULL;
    }
}
ErrorC SkDevice_getParameter(Device *d, int32_t id, uint32_t type, void *value)
{
    void *p = parameter(d, id);
    if (!p) return result(E_INVALID_INDEX, "no parameter with id %d", id);
    if (type != PARAMETERS[id].type) return result(E_INVALID_DATA_TYPE, "parameter '%s' is not of the given type", PARAMETERS[id].name);
    if (id == P_LABEL) str_set(value, str_of(p), d->label.size);
    else memcpy(value, p, id == P_ORIGIN ? sizeof(Vec3) : 4);
    return OK;
}
ErrorC SkDevice_setParameter(Device *d, int32_t id, void *value, uint32_t type)
{
    void *p = parameter(d, id);
    if (!p) return result(E_INVALID_INDEX, "no parameter with id %d", id);
    if (type != PARAMETERS[id].type) return result(E_INVALID_DATA_TYPE, "parameter '%s' is not of the given type", PARAMETERS[id].name);
    if (id == P_LABEL) str_set(p, str_of(value), strlen(str_of(value)));
    else memcpy(p, value, id == P_ORIGIN ? sizeof(Vec3) : 4);
    return OK;
}
static ErrorC node_meta_info(const Node *nodes, int count, SkString *path, SkMetaInfo **meta)
{
    int node = find_node(nodes, count, path);
    if (node < 0) return result(E_INVALID_PATH, "unknown path '%s'", str_of(path));
    *meta = meta_info(nodes[node].description, nodes[node].type);
    return OK;
}
ErrorC SkDevice_getMetaInfo(Device *d, SkString *path, SkMetaInfo **meta)
{
    (void)d;
    return find_node(DATA, DATA_COUNT, path) >= 0 ? node_meta_info(DATA, DATA_COUNT, path, meta)
                                                   : node_meta_info(PARAMETERS, PARAMETER_COUNT, path, meta);
}
ErrorC SkDevice_getAttributes(Device *d, SkString *path, uint32_t *attributes)
{
    (void)d;
    if (find_node(DATA, DATA_COUNT, path) >= 0) *attributes = A_DATA;
    else if (find_node(PARAMETERS, PARAMETER_COUNT, path) >= 0) *attributes = A_PARAMETER;
    else return result(E_INVALID_PATH, "unknown path '%s'", str_of(path));
    return OK;
}

/* ---- events ---- */
ErrorC SkEventManager_getEventCount(Manager *m, int32_t *count) { (void)m; *count = EVENT_COUNT; return OK; }
ErrorC SkEventManager_getEventName(Manager *m, uint32_t index, SkString *name)
{
    (void)m;
    return node_name(EVENTS, EVENT_COUNT, (int)index, name, "event");
}
ErrorC SkEventManager_getEventType(Manager *m, SkString *name, uint32_t *type)
{
    (void)m;
    return node_type(EVENTS, EVENT_COUNT, name, type, E_INVALID_PATH, "event");
}
ErrorC SkEventManager_registerCDeclEventListener(Manager *m, SkString *name, void *function, uint32_t type)
{
    Handle *h = m->handle;
    int event = find_node(EVENTS, EVENT_COUNT, name);
    if (event < 0) return result(E_INVALID_PATH, "unknown event '%s'", str_of(name));
    if (type != EVENTS[event].type) return result(E_INVALID_DATA_TYPE, "event '%s' is not of the given type", str_of(name));
    if (h->listenerCount == (int)COUNT(h->listeners)) return result(E_REGISTRATION_FAILED, "too many listeners");
    Listener l = {event, function, type};
    h->listeners[h->listenerCount++] = l;
    return OK;
}
ErrorC SkEventManager_unregisterCDeclEventListener(Manager *m, SkString *name, void *function, uint32_t type)
{
    Handle *h = m->handle;
    int event = find_node(EVENTS, EVENT_COUNT, name);
    for (int i = 0; i < h->listenerCount; ++i) {
        Listener *l = &h->listeners[i];
        if (l->event == event && l->function == function && l->type == type) {
            *l = h->listeners[--h->listenerCount];
            return OK;
        }
    }
    return result(E_REGISTRATION_FAILED, "no such listener on event '%s'", str_of(name));
}
ErrorC SkEventManager_getMetaInfo(Manager *m, SkString *name, SkMetaInfo **meta) { (void)m; return node_meta_info(EVENTS, EVENT_COUNT, name, meta); }
ErrorC SkEventManager_getAttributes(Manager *m, SkString *name, uint32_t *attributes)
{
    (void)m;
    if (find_node(EVENTS, EVENT_COUNT, name) < 0) return result(E_INVALID_PATH, "unknown event '%s'", str_of(name));
    *attributes = A_PUBLIC;
    return OK;
}

/* ---- commands: each is run when it is sent; its return value waits under the caller id ---- */
ErrorC SkCommandManager_getCommandCount(Manager *m, int32_t *count) { (void)m; *count = COMMAND_COUNT; return OK; }
ErrorC SkCommandManager_getCommandName(Manager *m, int32_t index, SkString *name)
{
    (void)m;
    return node_name(COMMANDS, COMMAND_COUNT, index, name, "command");
}
ErrorC SkCommandManager_getCommandType(Manager *m, SkString *name, uint32_t *type)
{
    (void)m;
    return node_type(COMMANDS, COMMAND_COUNT, name, type, E_COMMAND_FAILED, "command");
}
ErrorC SkCommandManager_sendCommand(Manager *m, SkString *name, uint32_t type, void **parameters, int32_t dropReturn, uint64_t *callerId)
{
    Handle *h = m->handle;
    int command = find_node(COMMANDS, COMMAND_COUNT, name);
    if (command < 0) return result(E_COMMAND_FAILED, "unknown command '%s'", str_of(name));
    if (type != COMMANDS[command].type) return result(E_COMMAND_FAILED, "command '%s' is not of the given type", str_of(name));
    if (h->pendingCount == (int)COUNT(h->pending)) return result(E_COMMAND_FAILED, "too many return values waiting");
    Pending p;
    memset(&p, 0, sizeof p);
    p.id = *callerId = ++h->lastCallerId;
    p.type = SkFunctionTypeInfo_getReturnTypeInfo(type) & ~RETURN;
    switch (command) {
    case C_NOTIFY: raise_text(h, EV_MESSAGE, str_of(parameters[0]), NULL, NULL); break;
    case C_IS_EVEN: p.number = *(int32_t *)parameters[0] % 2 == 0; break;
    case C_LENGTH: p.number = (int32_t)strlen(str_of(parameters[0])); break;
    case C_UPPER:
        str_set(&p.text, str_of(parameters[0]), strlen(str_of(parameters[0])));
        for (uint32_t i = 0; i < p.text.size; ++i) p.text.ptr[i] = (char)toupper((unsigned char)p.text.ptr[i]);
        break;
    }
    if (dropReturn || p.type == 0) free(p.text.ptr);
    else h->pending[h->pendingCount++] = p;
    return OK;
}
ErrorC SkCommandManager_isReturnValueReady(Manager *m, uint64_t callerId, int32_t *ready)
{
    *ready = 0;
    for (int i = 0; i < m->handle->pendingCount; ++i) *ready |= m->handle->pending[i].id == callerId;
    return OK;
}
ErrorC SkCommandManager_waitForReturnValue(Manager *m, uint32_t type, uint64_t *callerId, void *value)
{
    Handle *h = m->handle;
    for (int i = 0; i < h->pendingCount; ++i) {
        Pending *p = &h->pending[i];
        if (p->id != *callerId) continue;
        if (type != p->type) return result(E_INVALID_DATA_TYPE, "the return value of command %llu is not of the given type", (unsigned long long)p->id);
        if (type == T_STRING) str_set(value, str_of(&p->text), p->text.size);
        else memcpy(value, &p->number, element_size(type));
        free(p->text.ptr);
        *p = h->pending[--h->pendingCount];
        return OK;
    }
    return result(E_COMMAND_FAILED, "no return value waits for command %llu", (unsigned long long)*callerId);
}
ErrorC SkCommandManager_tryGetReturnValue(Manager *m, uint32_t type, uint64_t *callerId, void *value)
{
    return SkCommandManager_waitForReturnValue(m, type, callerId, value);
}
ErrorC SkCommandManager_getMetaInfo(Manager *m, SkString *name, SkMetaInfo **meta) { (void)m; return node_meta_info(COMMANDS, COMMAND_COUNT, name, meta); }
ErrorC SkCommandManager_getAttributes(Manager *m, SkString *name, uint32_t *attributes)
{
    (void)m;
    if (find_node(COMMANDS, COMMAND_COUNT, name) < 0) return result(E_COMMAND_FAILED, "unknown command '%s'", str_of(name));
    *attributes = A_PUBLIC;
    return OK;
}
