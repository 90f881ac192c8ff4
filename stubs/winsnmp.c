/*
 * Stand-in for the Windows SNMP DLLs that the program imports (Mgmtapi.DLL, Snmpapi.DLL,
 * WSNMP32.DLL and Kernel32's GetLastError), which Linux does not have. It does real SNMPv1
 * over UDP with Debian's net-snmp library. The build compiles it into the program's output
 * folder as libwinsnmp.so, and the dllmap entries of SNMPApplication.exe.config point Mono at
 * it. Only the functions that the program calls are here.
 *
 * Traps are received on UDP port 162, or on the port named by SNMP_TRAP_PORT.
 */
#include <net-snmp/net-snmp-config.h>
#include <net-snmp/net-snmp-includes.h>
#include <errno.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* The structures as the C# declarations lay them out under Mono. */
typedef struct {
    uint32_t idLength;
    uint32_t *ids;
} AsnObjectIdentifier;

typedef struct {
    uint8_t *stream;
    uint32_t length;
    int32_t dynamic;
} AsnOctetString;

#pragma pack(push, 4)
typedef struct {
    uint8_t asnType;
    union {
        int32_t number;
        uint32_t unsigned32;
        int64_t counter64;
        AsnOctetString str;
        AsnObjectIdentifier oid;
    } u;
} AsnAny;

typedef struct {
    AsnObjectIdentifier name;
    AsnAny value;
} SnmpVarBind;

typedef struct {
    SnmpVarBind *list;
    uint32_t len;
} SnmpVarBindList;
#pragma pack(pop)

_Static_assert(sizeof(AsnObjectIdentifier) == 16 && offsetof(AsnObjectIdentifier, ids) == 8, "oid");
_Static_assert(sizeof(AsnOctetString) == 16 && offsetof(AsnOctetString, dynamic) == 12, "octets");
_Static_assert(sizeof(AsnAny) == 20 && offsetof(AsnAny, u) == 4, "any");
_Static_assert(sizeof(SnmpVarBind) == 36 && offsetof(SnmpVarBind, value) == 16, "varbind");
_Static_assert(offsetof(SnmpVarBindList, len) == 8, "varbindlist");

#define SNMP_MGMTAPI_TIMEOUT 40
#define SNMP_MGMTAPI_SELECT_FDERRORS 41
#define SNMP_MGMTAPI_TRAP_ERRORS 42
#define SNMP_MGMTAPI_TRAP_DUPINIT 43
#define SNMP_MGMTAPI_NOTRAPS 44

/* Kept for GetLastError, and put in errno, which the runtime keeps for an import with SetLastError. */
static __thread int32_t last_error;

int32_t GetLastError(void)
{
    return last_error;
}

void *SnmpUtilMemAlloc(uint32_t n)
{
    return calloc(1, n ? n : 1);
}

void SnmpUtilMemFree(void *p)
{
    free(p);
}

void SnmpUtilOidFree(AsnObjectIdentifier *oid)
{
    free(oid->ids);
    oid->ids = NULL;
    oid->idLength = 0;
}

/* Frees the names, the values that own a buffer, and the list itself. */
void SnmpUtilVarBindListFree(SnmpVarBindList *list)
{
    for (uint32_t i = 0; i < list->len; i++) {
        AsnAny *a = &list->list[i].value;

        SnmpUtilOidFree(&list->list[i].name);
        if (a->asnType == ASN_OBJECT_ID)
            SnmpUtilOidFree(&a->u.oid);
        else if ((a->asnType == ASN_OCTET_STR || a->asnType == ASN_OPAQUE || a->asnType == ASN_IPADDRESS)
                 && a->u.str.dynamic)
            free(a->u.str.stream);
    }
    free(list->list);
    list->list = NULL;
    list->len = 0;
}

static pthread_once_t init_once = PTHREAD_ONCE_INIT;

static void init_library(void)
{
    init_snmp("winsnmp");
}

/* A manager session and the buffers that it put into the caller's list. */
typedef struct {
    void *sess;
    void **owned;
    size_t owned_count;
} MgrSession;

static void free_owned(MgrSession *m)
{
    for (size_t i = 0; i < m->owned_count; i++)
        free(m->owned[i]);
    free(m->owned);
    m->owned = NULL;
    m->owned_count = 0;
}

void *SnmpMgrOpen(const char *agent, const char *community, int32_t timeout, int32_t retries)
{
    netsnmp_session s;
    MgrSession *m;

    pthread_once(&init_once, init_library);
    snmp_sess_init(&s);
    s.version = SNMP_VERSION_1;
    s.peername = (char *)agent;
    s.community = (u_char *)(community ? community : "");
    s.community_len = strlen((char *)s.community);
    s.timeout = (long)timeout * 1000;
    s.retries = retries;
    m = calloc(1, sizeof(*m));
    m->sess = snmp_sess_open(&s);
    if (m->sess == NULL) {
        free(m);
        errno = last_error = SNMP_MGMTAPI_SELECT_FDERRORS;
        return NULL;
    }
    return m;
}

int32_t SnmpMgrClose(void *session)
{
    MgrSession *m = session;

    if (m == NULL)
        return 0;
    snmp_sess_close(m->sess);
    free_owned(m);
    free(m);
    return 1;
}

static size_t to_oid(const AsnObjectIdentifier *in, oid *out, size_t max)
{
    size_t n = in->idLength < max ? in->idLength : max;

    for (size_t i = 0; i < n; i++)
        out[i] = in->ids[i];
    return n;
}

static void *own(void ***list, size_t *count, size_t n)
{
    void *p = SnmpUtilMemAlloc(n);

    *list = realloc(*list, (*count + 1) * sizeof(void *));
    (*list)[(*count)++] = p;
    return p;
}

static void from_oid(AsnObjectIdentifier *out, const oid *in, size_t n, void ***list, size_t *count)
{
    out->idLength = n;
    out->ids = own(list, count, n * sizeof(uint32_t));
    for (size_t i = 0; i < n; i++)
        out->ids[i] = (uint32_t)in[i];
}

/* Puts one net-snmp variable into a var bind, in the union member that the C# reads for its tag. */
static void from_variable(SnmpVarBind *vb, const netsnmp_variable_list *v, void ***list, size_t *count)
{
    from_oid(&vb->name, v->name, v->name_length, list, count);
    memset(&vb->value, 0, sizeof(vb->value));
    vb->value.asnType = v->type;
    switch (v->type) {
    case ASN_INTEGER:
        vb->value.u.number = (int32_t)*v->val.integer;
        break;
    case ASN_OCTET_STR:
    case ASN_OPAQUE:
    case ASN_IPADDRESS:
        vb->value.u.str.stream = own(list, count, v->val_len);
        memcpy(vb->value.u.str.stream, v->val.string, v->val_len);
        vb->value.u.str.length = v->val_len;
        vb->value.u.str.dynamic = 1;
        break;
    case ASN_OBJECT_ID:
        from_oid(&vb->value.u.oid, v->val.objid, v->val_len / sizeof(oid), list, count);
        break;
    case ASN_COUNTER:
    case ASN_GAUGE:
    case ASN_TIMETICKS:
    case ASN_UINTEGER:
        vb->value.u.unsigned32 = (uint32_t)*v->val.integer;
        break;
    case ASN_COUNTER64:
        vb->value.u.counter64 = ((int64_t)v->val.counter64->high << 32) | v->val.counter64->low;
        break;
    }
}

/* Adds one var bind to a request: its value for a SET, NULL otherwise. */
static void add_variable(netsnmp_pdu *pdu, const SnmpVarBind *vb, int set)
{
    oid name[MAX_OID_LEN], value[MAX_OID_LEN];
    size_t len = to_oid(&vb->name, name, MAX_OID_LEN);
    const AsnAny *a = &vb->value;
    long number;

    if (!set) {
        snmp_add_null_var(pdu, name, len);
        return;
    }
    switch (a->asnType) {
    case ASN_OCTET_STR:
    case ASN_OPAQUE:
    case ASN_IPADDRESS:
        snmp_pdu_add_variable(pdu, name, len, a->asnType, a->u.str.stream, a->u.str.length);
        break;
    case ASN_OBJECT_ID:
        snmp_pdu_add_variable(pdu, name, len, a->asnType, value,
                              to_oid(&a->u.oid, value, MAX_OID_LEN) * sizeof(oid));
        break;
    case ASN_INTEGER:
        number = a->u.number;
        snmp_pdu_add_variable(pdu, name, len, a->asnType, &number, sizeof(number));
        break;
    case ASN_COUNTER:
    case ASN_GAUGE:
    case ASN_TIMETICKS:
    case ASN_UINTEGER:
        number = a->u.unsigned32;
        snmp_pdu_add_variable(pdu, name, len, a->asnType, &number, sizeof(number));
        break;
    default:
        snmp_add_null_var(pdu, name, len);
        break;
    }
}

int32_t SnmpMgrRequest(void *session, uint8_t type, SnmpVarBindList *list,
                       int32_t *errorStatus, int32_t *errorIndex)
{
    MgrSession *m = session;
    netsnmp_pdu *pdu, *response = NULL;
    netsnmp_variable_list *v;
    void **owned = NULL;
    size_t owned_count = 0;
    uint32_t i;
    int status;

    pdu = snmp_pdu_create(type);
    for (i = 0; i < list->len; i++)
        add_variable(pdu, &list->list[i], type == SNMP_MSG_SET);
    status = snmp_sess_synch_response(m->sess, pdu, &response);
    if (status != STAT_SUCCESS || response == NULL) {
        if (response)
            snmp_free_pdu(response);
        errno = last_error = status == STAT_TIMEOUT ? SNMP_MGMTAPI_TIMEOUT : SNMP_MGMTAPI_SELECT_FDERRORS;
        return 0;
    }
    *errorStatus = response->errstat;
    *errorIndex = response->errindex;
    if (response->errstat == SNMP_ERR_NOERROR) {
        for (i = 0, v = response->variables; i < list->len && v; i++, v = v->next_variable)
            from_variable(&list->list[i], v, &owned, &owned_count);
        free_owned(m);
        m->owned = owned;
        m->owned_count = owned_count;
    }
    snmp_free_pdu(response);
    return 1;
}

int32_t SnmpMgrStrToOid(const char *text, AsnObjectIdentifier *out)
{
    oid name[MAX_OID_LEN];
    size_t len = MAX_OID_LEN;

    pthread_once(&init_once, init_library);
    if (!read_objid(text, name, &len))
        return 0;
    out->idLength = len;
    out->ids = SnmpUtilMemAlloc(len * sizeof(uint32_t));
    for (size_t i = 0; i < len; i++)
        out->ids[i] = (uint32_t)name[i];
    return 1;
}

int32_t SnmpMgrOidToStr(const AsnObjectIdentifier *in, char **text)
{
    oid name[MAX_OID_LEN];
    char buf[SPRINT_MAX_LEN];
    size_t len = to_oid(in, name, MAX_OID_LEN);

    pthread_once(&init_once, init_library);
    snprint_objid(buf, sizeof(buf), name, len);
    *text = SnmpUtilMemAlloc(strlen(buf) + 1);
    strcpy(*text, buf);
    return 1;
}

/* The text is in a buffer of the library's own, which the next call on the thread overwrites. */
char *SnmpUtilOidToA(const AsnObjectIdentifier *in)
{
    static __thread char text[MAX_OID_LEN * 11 + 1];
    char *p = text;

    *p = '\0';
    for (uint32_t i = 0; i < in->idLength && i < MAX_OID_LEN; i++)
        p += sprintf(p, i ? ".%u" : "%u", in->ids[i]);
    return text;
}

/* Traps: a listening thread queues each v1 trap and then calls the WinSNMP session's callback. */
typedef intptr_t (*TrapCallback)(void *session, void *hWnd, uint32_t wMsg, uint32_t wParam,
                                 uint32_t lParam, uint32_t clientData);

typedef struct Trap {
    struct Trap *next;
    AsnObjectIdentifier enterprise;
    AsnOctetString address;
    int32_t generic, specific;
    uint32_t timeStamp;
    SnmpVarBindList bindings;
} Trap;

static pthread_mutex_t trap_lock = PTHREAD_MUTEX_INITIALIZER;
static Trap *trap_head, *trap_tail;
static TrapCallback trap_callback;
static void *trap_session;
static int trap_received;

static int on_trap(int op, netsnmp_session *s, int reqid, netsnmp_pdu *pdu, void *magic)
{
    Trap *t;
    netsnmp_variable_list *v;
    void **owned = NULL;
    size_t owned_count = 0, i = 0;

    if (op != NETSNMP_CALLBACK_OP_RECEIVED_MESSAGE || pdu->command != SNMP_MSG_TRAP)
        return 1;
    t = calloc(1, sizeof(*t));
    from_oid(&t->enterprise, pdu->enterprise, pdu->enterprise_length, &owned, &owned_count);
    t->address.stream = SnmpUtilMemAlloc(4);
    memcpy(t->address.stream, pdu->agent_addr, 4);
    t->address.length = 4;
    t->generic = pdu->trap_type;
    t->specific = pdu->specific_type;
    t->timeStamp = pdu->time;
    for (v = pdu->variables; v; v = v->next_variable)
        t->bindings.len++;
    t->bindings.list = SnmpUtilMemAlloc(t->bindings.len * sizeof(SnmpVarBind));
    for (v = pdu->variables; v; v = v->next_variable)
        from_variable(&t->bindings.list[i++], v, &owned, &owned_count);
    free(owned); /* the trap's buffers go to the caller of SnmpMgrGetTrap */
    pthread_mutex_lock(&trap_lock);
    if (trap_tail)
        trap_tail->next = t;
    else
        trap_head = t;
    trap_tail = t;
    pthread_mutex_unlock(&trap_lock);
    trap_received++;
    return 1;
}

/* Calls the callback on a thread of its own that then ends: .NET takes a thread that enters managed
 * code from native code for a background thread, while Mono waits at exit for one that lives on. */
static void *deliver_trap(void *unused)
{
    trap_callback(trap_session, NULL, 0, 0, 0, 0);
    return NULL;
}

static void *listen_traps(void *sess)
{
    for (;;) {
        int fds = 0, block = 1, n;
        fd_set set;
        struct timeval tv;

        FD_ZERO(&set);
        snmp_sess_select_info(sess, &fds, &set, &tv, &block);
        n = select(fds, &set, NULL, NULL, block ? NULL : &tv);
        if (n > 0)
            snmp_sess_read(sess, &set);
        else if (n == 0)
            snmp_sess_timeout(sess);
        for (; trap_received > 0; trap_received--) {
            pthread_t thread;

            if (trap_callback && pthread_create(&thread, NULL, deliver_trap, NULL) == 0)
                pthread_join(thread, NULL);
        }
    }
    return NULL;
}

int32_t SnmpMgrTrapListen(void **trapAvailable)
{
    static int listening;
    char spec[64];
    const char *port = getenv("SNMP_TRAP_PORT");
    netsnmp_transport *transport;
    netsnmp_session s;
    void *sess;
    pthread_t thread;

    if (listening) {
        errno = last_error = SNMP_MGMTAPI_TRAP_DUPINIT;
        return 0;
    }
    pthread_once(&init_once, init_library);
    snprintf(spec, sizeof(spec), "udp:%s", port && *port ? port : "162");
    transport = netsnmp_transport_open_server("snmptrap", spec);
    if (transport == NULL) {
        errno = last_error = SNMP_MGMTAPI_TRAP_ERRORS;
        return 0;
    }
    snmp_sess_init(&s);
    s.peername = SNMP_DEFAULT_PEERNAME;
    s.callback = on_trap;
    sess = snmp_sess_add(&s, transport, NULL, NULL);
    if (sess == NULL || pthread_create(&thread, NULL, listen_traps, sess) != 0) {
        errno = last_error = SNMP_MGMTAPI_TRAP_ERRORS;
        return 0;
    }
    listening = 1;
    *trapAvailable = sess;
    return 1;
}

int32_t SnmpMgrGetTrap(AsnObjectIdentifier *enterprise, AsnOctetString *address, int32_t *generic,
                       int32_t *specific, uint32_t *timeStamp, SnmpVarBindList *bindings)
{
    Trap *t;

    pthread_mutex_lock(&trap_lock);
    t = trap_head;
    if (t) {
        trap_head = t->next;
        if (trap_head == NULL)
            trap_tail = NULL;
    }
    pthread_mutex_unlock(&trap_lock);
    if (t == NULL) {
        errno = last_error = SNMP_MGMTAPI_NOTRAPS;
        return 0;
    }
    *enterprise = t->enterprise;
    *address = t->address;
    *generic = t->generic;
    *specific = t->specific;
    *timeStamp = t->timeStamp;
    *bindings = t->bindings;
    free(t);
    return 1;
}

/* WinSNMP: only what the trap handler uses; the session keeps the callback for the traps. */
intptr_t SnmpStartup(uint32_t *major, uint32_t *minor, uint32_t *level, uint32_t *translate,
                     uint32_t *retransmit)
{
    *major = 2;
    *minor = 0;
    *level = 0;
    *translate = 0;
    *retransmit = 0;
    return 1;
}

void *SnmpCreateSession(void *hWnd, uint32_t wMsg, TrapCallback callback, void *clientData)
{
    trap_callback = callback;
    trap_session = &trap_callback;
    return trap_session;
}

uint32_t SnmpRegister(void *session, void *src, void *dst, void *context, void *notification,
                      uint32_t state)
{
    return 1;
}

#define SNMPAPI_SESSION_INVALID 13

static uint32_t winsnmp_error;

uint32_t SnmpGetLastError(void *session)
{
    return winsnmp_error;
}

uint32_t SnmpClose(void *session)
{
    if (session == NULL || session != trap_session) {
        winsnmp_error = SNMPAPI_SESSION_INVALID;
        return 0;
    }
    trap_callback = NULL;
    trap_session = NULL;
    return 1;
}

uint32_t SnmpCleanup(void)
{
    return 1;
}
