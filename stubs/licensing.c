/*
 * Stand-in for the licensing service and its native libraries (lmgract and FNP_Act_Installer),
 * outside code that is not rebuilt here. It always refuses: the library and its handles open,
 * but trusted storage holds no product licence, no feature can be checked out and nothing is
 * activated. build.sh builds this one file under both library names.
 */
#include <stdint.h>
#include <stdlib.h>

typedef struct { uint32_t majorError, minorErrorNo, systemErrorNo; } ActivationError;
enum { FLEX_FALSE = 0, FLEX_TRUE = 1 };
enum { FNP_SUCCESS = 0, FNP_FAILED = 1 };

static const char *refusal = "no licence: this stand-in for the licensing service refuses every request";
static int handle, licenseSpecification;

/* activation service installer */
uint8_t fnpActSvcInstallWin(const char *publisher, const char *product) { (void)publisher; (void)product; return 1; }
uint8_t fnpActSvcUninstallWin(const char *publisher, const char *product) { (void)publisher; (void)product; return 1; }
uint32_t fnpActSvcGetLastErrorWin(void) { return 0; }

/* activation library: it opens, but trusted storage is empty */
uint32_t flxActCommonLibraryInit(const char *runtimePath) { (void)runtimePath; return 0; }
void flxActCommonLibraryCleanup(void) {}
uint32_t flxActCommonHandleOpen(void **h, uint32_t mode, ActivationError *error)
{
    (void)mode;
    error->majorError = error->minorErrorNo = error->systemErrorNo = 0;
    *h = &handle;
    return FLEX_TRUE;
}
uint32_t flxActCommonHandleClose(void *h) { return h == &handle ? FLEX_TRUE : FLEX_FALSE; }
void flxActCommonHandleGetError(void *h, ActivationError *error) { (void)h; error->majorError = error->minorErrorNo = error->systemErrorNo = 0; }
const char *flxActCommonHandleGetLastOpsErrorString(void *h) { (void)h; return refusal; }
/* No licence server is reached: the remote server, communication and proxy settings are refused. */
uint32_t flxActCommonHandleSetRemoteServer(void *h, const char *server) { (void)h; (void)server; return FLEX_FALSE; }
const char *flxActCommonHandleGetRemoteServer(void *h) { (void)h; return ""; }
uint32_t flxActCommonHandleSetCommType(void *h, uint32_t type) { (void)h; (void)type; return FLEX_FALSE; }
uint32_t flxActCommonHandleGetCommType(void *h) { (void)h; return 0; }
uint32_t flxActCommonHandleSetStatusCallback(void *h, void *callback, void *data) { (void)h; (void)callback; (void)data; return FLEX_FALSE; }
uint32_t flxActCommonHandleSetProxyDetails(void *h, uint64_t port, const char *host, const char *user, const char *password)
{
    (void)h; (void)port; (void)host; (void)user; (void)password;
    return FLEX_FALSE;
}
uint32_t flxActCommonLicSpcCreate(void *h, void **specification) { (void)h; *specification = &licenseSpecification; return FLEX_TRUE; }
void flxActCommonLicSpcDelete(void *specification) { (void)specification; }
uint32_t flxActCommonLicSpcPopulateAllFromTS(void *specification) { (void)specification; return FLEX_TRUE; }
uint32_t flxActCommonLicSpcGetNumberProducts(void *specification) { (void)specification; return 0; }
void *flxActCommonLicSpcGet(void *specification, uint32_t index) { (void)specification; (void)index; return NULL; }
/* With no product there is nothing to read from a product licence specification. */
const char *flxActCommonProdLicSpcFeatureLineGet(void *p) { (void)p; return NULL; }
const char *flxActCommonProdLicSpcFulfillmentIdGet(void *p) { (void)p; return NULL; }
uint32_t flxActCommonProdLicSpcTrustFlagsGet(void *p) { (void)p; return 0; }
uint32_t flxActCommonProdLicSpcFulfillmentTypeGet(void *p) { (void)p; return 0; }
const char *flxActCommonProdLicSpcProductIdGet(void *p) { (void)p; return NULL; }
const char *flxActCommonProdLicSpcEntitlementIdGet(void *p) { (void)p; return NULL; }
const char *flxActCommonProdLicSpcSuiteIdGet(void *p) { (void)p; return NULL; }
const char *flxActCommonProdLicSpcExpDateGet(void *p) { (void)p; return NULL; }
uint32_t flxActCommonProdLicSpcIsDisabled(void *p) { (void)p; return 1; }

/* feature checkout: the job opens, every checkout is refused */
uint32_t FNP_InitHandle(void) { return FNP_SUCCESS; }
uint32_t FNP_CleanupHandle(void) { return FNP_SUCCESS; }
uint32_t FNP_CreateJob(void) { return FNP_SUCCESS; }
uint32_t FNP_FreeJob(void) { return FNP_SUCCESS; }
uint32_t FNP_SetAttr(const char *path) { (void)path; return FNP_SUCCESS; }
uint32_t FNP_checkout(const char *feature, const char *version, int count) { (void)feature; (void)version; (void)count; return FNP_FAILED; }
uint32_t FNP_checkin(const char *feature) { (void)feature; return FNP_FAILED; }
uint32_t FNP_heartbeat(void) { return FNP_FAILED; }
const char *FNP_errstring(void) { return refusal; }
uint32_t FNP_perror(const char *text) { (void)text; return FNP_SUCCESS; }
const char *FNP_GetVersion(void) { return "0"; }
