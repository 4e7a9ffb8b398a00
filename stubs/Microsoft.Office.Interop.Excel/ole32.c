/* Stand-in for Excel through COM: built as libole32.so, whose CoCreateInstance serves Excel.Application's
   CLSID with the interfaces that Excel.cs beside this file declares. Mono finds it on LD_LIBRARY_PATH.
   Each call prints one line beginning "Excel stand-in:" on stdout. */
#include <iconv.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { uint16_t vt, reserved[3]; void *value[2]; } VARIANT;

#define OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define CLASS_NOT_REGISTERED ((HRESULT)0x80040154)
#define EXCEL_ERROR ((HRESULT)0x800A03EC)

#define OFFICE_GUID(d1) { d1, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } }
#define STAND_IN_GUID(n) { 0x6E0A1C31, 0x5B7D, 0x4C2E, { 0x9F, 0x1A, 0x3D, 0x8B, 0x2E, 0x7C, 0x4A, n } }
static const GUID IID_IUnknown = OFFICE_GUID(0), CLSID_Excel = OFFICE_GUID(0x00024500);
static const GUID IID_Application = STAND_IN_GUID(1), IID_Workbooks = STAND_IN_GUID(2),
    IID_Workbook = STAND_IN_GUID(3), IID_AddIns = STAND_IN_GUID(4), IID_AddIn = STAND_IN_GUID(5);

typedef struct Obj {
    void **vtbl;
    long refs;
    const GUID *iid;
    struct Obj *owner;   /* the object this one came from, kept alive while this one lives */
    int workbooks;       /* Application: how many workbooks are open */
    char path[4096];     /* AddIn: its file */
} Obj;

static void say(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    printf("Excel stand-in: ");
    vprintf(format, args);
    printf("\n");
    fflush(stdout);
    va_end(args);
}

static unsigned long AddRef(Obj *o) { return __sync_add_and_fetch(&o->refs, 1); }

static unsigned long Release(Obj *o)
{
    long refs = __sync_sub_and_fetch(&o->refs, 1);
    if (refs == 0) {
        if (o->owner) Release(o->owner);
        free(o);
    }
    return refs;
}

static HRESULT QueryInterface(Obj *o, const GUID *riid, void **ppv)
{
    if (!ppv) return E_POINTER;
    *ppv = NULL;
    if (memcmp(riid, &IID_IUnknown, sizeof(GUID)) && memcmp(riid, o->iid, sizeof(GUID)))
        return E_NOINTERFACE;
    AddRef(o);
    *ppv = o;
    return OK;
}

static Obj *New(void **vtbl, const GUID *iid, Obj *owner)
{
    Obj *o = calloc(1, sizeof(Obj));
    o->vtbl = vtbl;
    o->refs = 1;
    o->iid = iid;
    o->owner = owner;
    if (owner) AddRef(owner);
    return o;
}

#define UNKNOWN (void *)QueryInterface, (void *)AddRef, (void *)Release
static void *WorkbookVtbl[] = { UNKNOWN };

static HRESULT Workbooks_Add(Obj *o, VARIANT template, Obj **workbook)
{
    say("Workbooks.Add: workbook %d added", ++o->owner->workbooks);
    *workbook = New(WorkbookVtbl, &IID_Workbook, o);
    return OK;
}
static void *WorkbooksVtbl[] = { UNKNOWN, (void *)Workbooks_Add };

static HRESULT AddIn_put_Installed(Obj *o, int16_t installed)
{
    say("AddIn.Installed = %s: %s", installed ? "True" : "False", o->path);
    return OK;
}
static void *AddInVtbl[] = { UNKNOWN, (void *)AddIn_put_Installed };

/* filename is a BSTR: UTF-16LE, with its length in bytes in the 4 bytes before it. */
static HRESULT AddIns_Add(Obj *o, uint16_t *filename, VARIANT copyFile, Obj **addIn)
{
    char path[4096] = "";
    char *in = (char *)filename, *out = path;
    size_t inLeft = filename ? ((uint32_t *)filename)[-1] : 0, outLeft = sizeof path - 1;
    iconv_t utf8 = iconv_open("UTF-8", "UTF-16LE");
    iconv(utf8, &in, &inLeft, &out, &outLeft);
    iconv_close(utf8);
    *out = 0;

    FILE *file = fopen(path, "rb");
    int readable = file && fgetc(file) != EOF;
    if (file) fclose(file);
    if (!readable) {
        say("AddIns.Add: cannot read %s", path);
        *addIn = NULL;
        return EXCEL_ERROR;
    }
    *addIn = New(AddInVtbl, &IID_AddIn, o);
    strcpy((*addIn)->path, path);
    say("AddIns.Add: add-in added: %s", path);
    return OK;
}
static void *AddInsVtbl[] = { UNKNOWN, (void *)AddIns_Add };

static HRESULT Application_get_Workbooks(Obj *o, Obj **workbooks)
{
    *workbooks = New(WorkbooksVtbl, &IID_Workbooks, o);
    return OK;
}

static HRESULT Application_get_AddIns(Obj *o, Obj **addIns)
{
    *addIns = New(AddInsVtbl, &IID_AddIns, o);
    return OK;
}

static HRESULT Application_Quit(Obj *o)
{
    say("Application.Quit with %d workbook(s) open", o->workbooks);
    return OK;
}
static void *ApplicationVtbl[] = { UNKNOWN, (void *)Application_get_Workbooks, (void *)Application_get_AddIns,
    (void *)Application_Quit };

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *riid, void **ppv)
{
    if (memcmp(clsid, &CLSID_Excel, sizeof(GUID))) {
        *ppv = NULL;
        return CLASS_NOT_REGISTERED;
    }
    Obj *app = New(ApplicationVtbl, &IID_Application, NULL);
    HRESULT hr = QueryInterface(app, riid, ppv);
    Release(app);
    if (hr == OK) say("Excel.Application created");
    return hr;
}
