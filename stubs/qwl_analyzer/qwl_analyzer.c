/*
 * Stand-in for qwl_analyzer, the native analysis engine that 010 SELDENO.QwlAnalyzer loads through
 * P/Invoke (NativeMethods.cs). The real engine is not served by any registry. This plain C library
 * exports the same 21 functions with the same ABI and computes its answers from its inputs: phrase
 * and sentence rules per configuration entity, units from the configured abbreviations, terms
 * shared by requirements, word-set similarity, an HTML report. The licence lock stays in force:
 * unlock always refuses. The built-in configuration is seldeno_configs.json, compiled in.
 */
#include <cjson/cJSON.h>
#include <ctype.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct { uint8_t *ptr; uint32_t len; uint32_t cap; } RustString;
typedef struct { int32_t id; } DocHandle;
typedef struct { int32_t status; DocHandle handle; RustString data; } NativeApiResult;
enum { ST_OK = 1, ST_ERR = 2 };

#define LATEST_SCHEMA "3.0"

/* The built-in configurations, a JSON array of configuration objects. */
__asm__(".section .rodata\n"
        ".global qwl_builtin_configs\n"
        "qwl_builtin_configs:\n"
        ".incbin \"seldeno_configs.json\"\n"
        ".byte 0\n"
        ".previous\n");
extern const char qwl_builtin_configs[];

/* ---------- problem types (names of 010/003 ProblemTypeIdentifier) ---------- */
static const char *PT[] = {
    "ExcessiveContinuances", "NoDirectives", "MultipleImperatives", "NoImperatives",
    "NegativeImperatives", "OptionalEscape", "VagueWords", "UniversalQuantifiers",
    "IncompleteSentences", "PassiveVoice", "Justification", "OptionalOpen",
    "Superfluous", "CrossReferencing", "Immeasurable", "NonSpecific"};
#define NPT 16
enum { PT_NODIRECTIVES = 1, PT_PASSIVE = 9 };
static int pt_of(const char *name) {
    for (int i = 0; name && i < NPT; i++) if (!strcmp(PT[i], name)) return i;
    return -1;
}
/* Warnings (the rest are alerts), as 003 ProblemTypeDetails colours them. */
static int is_warning(int pt) { return pt == 7 || pt == 8 || pt == 9 || pt == 10; }

/* ---------- strings handed to the managed side ---------- */
static RustString rs_take(char *p, size_t n) {
    if (!p) { p = malloc(1); n = 0; }
    RustString r = {(uint8_t *)p, (uint32_t)n, (uint32_t)(n ? n : 1)};
    return r;
}
static RustString rs_str(const char *s) {
    size_t n = strlen(s);
    char *p = malloc(n + 1);
    memcpy(p, s, n + 1);
    return rs_take(p, n);
}
static RustString rs_json(cJSON *j) {
    char *s = cJSON_PrintUnformatted(j);
    cJSON_Delete(j);
    return rs_take(s, strlen(s));
}
static NativeApiResult ok_json(cJSON *j) {
    NativeApiResult r = {ST_OK, {0}, rs_json(j)};
    return r;
}
static NativeApiResult ok_empty(int id) {
    NativeApiResult r = {ST_OK, {id}, rs_take(NULL, 0)};
    return r;
}
static NativeApiResult err(const char *code, cJSON *details, const char *fmt, ...) {
    char msg[512];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(msg, sizeof msg, fmt, ap);
    va_end(ap);
    cJSON *e = cJSON_CreateObject();
    cJSON_AddStringToObject(e, "code", code);
    cJSON_AddStringToObject(e, "message", msg);
    if (details) cJSON_AddItemToObject(e, "details", details); else cJSON_AddNullToObject(e, "details");
    NativeApiResult r = {ST_ERR, {0}, rs_json(e)};
    return r;
}

EXPORT void drop_str(uint8_t *ptr, uint32_t len, uint32_t cap) {
    (void)len; (void)cap;
    free(ptr);
}

/* ---------- growable text buffer ---------- */
typedef struct { char *p; size_t n, cap; } Buf;
static void bput(Buf *b, const char *s, size_t n) {
    if (b->n + n + 1 > b->cap) {
        b->cap = (b->n + n + 1) * 2;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = 0;
}
static void bputs(Buf *b, const char *s) { bput(b, s, strlen(s)); }
static void bprintf(Buf *b, const char *fmt, ...) {
    char tmp[256];
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(tmp, sizeof tmp, fmt, ap);
    va_end(ap);
    bput(b, tmp, n < (int)sizeof tmp ? (size_t)n : sizeof tmp - 1);
}
static void bhtml(Buf *b, const char *s, size_t n) {
    for (size_t i = 0; i < n; i++) {
        switch (s[i]) {
        case '<': bputs(b, "&lt;"); break;
        case '>': bputs(b, "&gt;"); break;
        case '&': bputs(b, "&amp;"); break;
        case '"': bputs(b, "&quot;"); break;
        default: bput(b, s + i, 1);
        }
    }
}

/* ---------- text helpers: byte spans, UTF-16 offsets ---------- */
typedef struct { size_t s, e; } BSpan;
typedef struct { BSpan *v; int n, cap; } Spans;
static void sp_add(Spans *a, size_t s, size_t e) {
    if (a->n == a->cap) { a->cap = a->cap ? a->cap * 2 : 8; a->v = realloc(a->v, a->cap * sizeof(BSpan)); }
    a->v[a->n].s = s;
    a->v[a->n++].e = e;
}
static int sp_cmp(const void *a, const void *b) {
    const BSpan *x = a, *y = b;
    return x->s != y->s ? (x->s < y->s ? -1 : 1) : (x->e < y->e ? -1 : x->e > y->e);
}
static void sp_sort_unique(Spans *a) {
    if (a->n) qsort(a->v, a->n, sizeof(BSpan), sp_cmp);
    int k = 0;
    for (int i = 0; i < a->n; i++)
        if (!k || a->v[i].s != a->v[k - 1].s || a->v[i].e != a->v[k - 1].e) a->v[k++] = a->v[i];
    a->n = k;
}

static int isw(unsigned char c) { return c >= 0x80 || isalnum(c) || c == '_'; }
static int isletter(unsigned char c) { return c >= 0x80 || isalpha(c); }

/* u16[i] = UTF-16 index of byte i of the UTF-8 text; u16[len] = UTF-16 length. */
static int *utf16_map(const char *t, size_t len) {
    int *m = malloc((len + 1) * sizeof(int));
    int c = 0;
    for (size_t i = 0; i < len; i++) {
        unsigned char b = (unsigned char)t[i];
        m[i] = c;
        if (b < 0x80 || (b >= 0xC0 && b < 0xF0)) c += 1;
        else if (b >= 0xF0) c += 2;
    }
    m[len] = c;
    return m;
}

static cJSON *span_json(const int *m, size_t s, size_t e) {
    cJSON *o = cJSON_CreateObject();
    cJSON_AddNumberToObject(o, "start", m[s]);
    cJSON_AddNumberToObject(o, "end", m[e]);
    return o;
}
static cJSON *trigger_json(const char *t, const int *m, size_t s, size_t e) {
    cJSON *o = cJSON_CreateObject();
    char *w = strndup(t + s, e - s);
    cJSON_AddStringToObject(o, "word", w);
    free(w);
    cJSON_AddItemToObject(o, "span", span_json(m, s, e));
    return o;
}

/* Whole-word, ASCII-case-insensitive occurrences of phrase p in t. */
static void find_phrase(const char *t, size_t tl, const char *p, Spans *out) {
    size_t pl = strlen(p);
    if (!pl || pl > tl) return;
    for (size_t i = 0; i + pl <= tl; i++) {
        if (strncasecmp(t + i, p, pl)) continue;
        if (isw((unsigned char)p[0]) && i > 0 && isw((unsigned char)t[i - 1])) continue;
        if (isw((unsigned char)p[pl - 1]) && i + pl < tl && isw((unsigned char)t[i + pl])) continue;
        sp_add(out, i, i + pl);
    }
}

static char *trim_dup(const char *s) {
    while (*s && isspace((unsigned char)*s)) s++;
    size_t n = strlen(s);
    while (n && isspace((unsigned char)s[n - 1])) n--;
    return strndup(s, n);
}

/* ---------- pipelines ---------- */
enum { K_OTHER, K_PHRASE, K_MULTI, K_SENTENCE, K_UNIT, K_LIST, K_GLOSSARY };
typedef struct { const char *name; int kind, enabled, pt; char **phr; int nphr; } Entity;
typedef struct { char id[37]; char *display, *text; double sort; long seq; } Req;
typedef struct {
    pthread_mutex_t mu;
    int features;
    cJSON *cfg;
    Entity *ent; int nent;
    cJSON **units; int nunits;     /* enabled unit resources */
    cJSON **gloss; int ngloss;     /* glossary resources */
    cJSON *excl;                   /* exclusion prefixes (array of strings) or NULL */
    char **dirs; int ndirs;        /* directive words */
    Req *req; int nreq, capreq; long seq;
} Pipe;

static pthread_mutex_t tab_mu = PTHREAD_MUTEX_INITIALIZER;
static Pipe **tab;
static int ntab;

/* Returns the pipe locked, or NULL for an unknown handle. */
static Pipe *pipe_get(int id) {
    Pipe *p = NULL;
    pthread_mutex_lock(&tab_mu);
    if (id > 0 && id <= ntab && tab[id - 1]) {
        p = tab[id - 1];
        pthread_mutex_lock(&p->mu);
    }
    pthread_mutex_unlock(&tab_mu);
    return p;
}
static void pipe_free(Pipe *p) {
    for (int i = 0; i < p->nent; i++) {
        for (int j = 0; j < p->ent[i].nphr; j++) free(p->ent[i].phr[j]);
        free(p->ent[i].phr);
    }
    for (int i = 0; i < p->ndirs; i++) free(p->dirs[i]);
    for (int i = 0; i < p->nreq; i++) { free(p->req[i].display); free(p->req[i].text); }
    free(p->ent); free(p->units); free(p->gloss); free(p->dirs); free(p->req);
    cJSON_Delete(p->cfg);
    pthread_mutex_destroy(&p->mu);
    free(p);
}

static const char *jstr(const cJSON *o, const char *key) {
    const cJSON *v = cJSON_GetObjectItemCaseSensitive(o, key);
    return cJSON_IsString(v) ? v->valuestring : NULL;
}
static cJSON *find_resource(cJSON *resl, const char *id) {
    cJSON *r;
    cJSON_ArrayForEach(r, resl) {
        const char *rid = jstr(r, "id");
        if (rid && id && !strcasecmp(rid, id)) return r;
    }
    return NULL;
}

typedef struct { const char *phrase; int ent; } PhraseRef;
static int pr_cmp(const void *a, const void *b) {
    const PhraseRef *x = a, *y = b;
    int c = strcasecmp(x->phrase, y->phrase);
    return c ? c : x->ent - y->ent;
}

/* A phrase standing in two enabled categories is an error. */
static int check_duplicates(Pipe *p, NativeApiResult *res) {
    int n = 0;
    for (int i = 0; i < p->nent; i++)
        if (p->ent[i].enabled && (p->ent[i].kind == K_PHRASE || p->ent[i].kind == K_MULTI)) n += p->ent[i].nphr;
    PhraseRef *v = malloc((n ? n : 1) * sizeof(PhraseRef));
    n = 0;
    for (int i = 0; i < p->nent; i++)
        if (p->ent[i].enabled && (p->ent[i].kind == K_PHRASE || p->ent[i].kind == K_MULTI))
            for (int j = 0; j < p->ent[i].nphr; j++) { v[n].phrase = p->ent[i].phr[j]; v[n++].ent = i; }
    qsort(v, n, sizeof(PhraseRef), pr_cmp);
    int found = 0;
    for (int i = 0; i < n && !found; i++) {
        int j = i + 1;
        while (j < n && !strcasecmp(v[i].phrase, v[j].phrase)) j++;
        cJSON *cats = cJSON_CreateArray();
        int ncat = 0;
        for (int k = i; k < j; k++) {
            const char *name = p->ent[v[k].ent].name;
            int seen = 0;
            for (int q = i; q < k; q++) if (!strcmp(p->ent[v[q].ent].name, name)) seen = 1;
            if (!seen) { cJSON_AddItemToArray(cats, cJSON_CreateString(name)); ncat++; }
        }
        if (ncat > 1) {
            cJSON *d = cJSON_CreateObject();
            cJSON_AddStringToObject(d, "phrase", v[i].phrase);
            cJSON_AddItemToObject(d, "categories", cats);
            *res = err("DuplicateTriggerWord", d, "The trigger word '%s' is used in more than one category.", v[i].phrase);
            found = 1;
        } else cJSON_Delete(cats);
        i = j - 1;
    }
    free(v);
    return found;
}

static int read_config(Pipe *p, NativeApiResult *res) {
    cJSON *data = cJSON_GetObjectItemCaseSensitive(p->cfg, "data");
    cJSON *ents = cJSON_GetObjectItemCaseSensitive(data, "analysisEntityList");
    cJSON *resl = cJSON_GetObjectItemCaseSensitive(data, "resourceList");
    if (!cJSON_IsArray(ents) || !cJSON_IsArray(resl)) {
        *res = err("JsonError", NULL, "The configuration lacks data.analysisEntityList or data.resourceList.");
        return 0;
    }
    p->nent = cJSON_GetArraySize(ents);
    p->ent = calloc(p->nent ? p->nent : 1, sizeof(Entity));
    int nres = cJSON_GetArraySize(resl);
    p->units = calloc(nres ? nres : 1, sizeof(cJSON *));
    p->gloss = calloc(nres ? nres : 1, sizeof(cJSON *));
    int i = 0;
    cJSON *e;
    cJSON_ArrayForEach(e, ents) {
        Entity *en = &p->ent[i++];
        const char *engine = jstr(e, "detectionEngine");
        en->name = jstr(e, "entityName");
        if (!en->name) en->name = "";
        en->enabled = cJSON_IsTrue(cJSON_GetObjectItemCaseSensitive(e, "enabled"));
        en->pt = pt_of(en->name);
        en->kind = !engine ? K_OTHER
                 : !strcmp(engine, "PhrasePattern") ? (!strcmp(en->name, "Glossary") ? K_GLOSSARY : K_PHRASE)
                 : !strcmp(engine, "MultiplePhrasePattern") ? K_MULTI
                 : !strcmp(engine, "SentencePattern") ? K_SENTENCE
                 : !strcmp(engine, "UnitPattern") ? K_UNIT
                 : !strcmp(engine, "ListPattern") ? K_LIST : K_OTHER;
        cJSON *rids = cJSON_GetObjectItemCaseSensitive(e, "resources"), *rid;
        int first = 1;
        cJSON_ArrayForEach(rid, rids) {
            cJSON *r = find_resource(resl, cJSON_IsString(rid) ? rid->valuestring : NULL);
            if (!r) {
                *res = err("UnknownEntity", NULL, "Entity '%s' names a resource that is not in the resource list.", en->name);
                return 0;
            }
            if (en->kind == K_PHRASE || en->kind == K_MULTI) {
                cJSON *ph, *phs = cJSON_GetObjectItemCaseSensitive(r, "phrases");
                en->phr = realloc(en->phr, (en->nphr + cJSON_GetArraySize(phs) + 1) * sizeof(char *));
                cJSON_ArrayForEach(ph, phs) {
                    if (!cJSON_IsString(ph)) continue;
                    char *s = trim_dup(ph->valuestring);
                    if (*s) en->phr[en->nphr++] = s; else free(s);
                }
            } else if (en->kind == K_UNIT && en->enabled) {
                cJSON *en_ = cJSON_GetObjectItemCaseSensitive(r, "enabled");
                if (cJSON_IsArray(cJSON_GetObjectItemCaseSensitive(r, "abbreviations")) && !cJSON_IsFalse(en_))
                    p->units[p->nunits++] = r;
            } else if (en->kind == K_LIST && en->enabled && first) {
                cJSON *l = cJSON_GetObjectItemCaseSensitive(r, "list");
                if (cJSON_IsArray(l)) p->excl = l;
            } else if (en->kind == K_GLOSSARY && en->enabled && jstr(r, "phrase")) {
                p->gloss[p->ngloss++] = r;
            }
            first = 0;
        }
    }
    /* Directive words: the MultipleImperatives phrases, else shall/must/will. */
    for (i = 0; i < p->nent; i++)
        if (p->ent[i].pt == 2 && p->ent[i].nphr) {
            p->dirs = malloc(p->ent[i].nphr * sizeof(char *));
            for (int j = 0; j < p->ent[i].nphr; j++) p->dirs[p->ndirs++] = strdup(p->ent[i].phr[j]);
            break;
        }
    if (!p->ndirs) {
        static const char *def[] = {"shall", "must", "will"};
        p->dirs = malloc(3 * sizeof(char *));
        for (int j = 0; j < 3; j++) p->dirs[p->ndirs++] = strdup(def[j]);
    }
    return !check_duplicates(p, res);
}

EXPORT NativeApiResult create_doc_pipe(const char *configJson, int32_t ioMode, int32_t featureFlags) {
    (void)ioMode; /* the text is taken as sent, whatever the mode */
    cJSON *cfg = configJson ? cJSON_Parse(configJson) : NULL;
    if (!cJSON_IsObject(cfg)) {
        cJSON_Delete(cfg);
        return err("JsonError", NULL, "The configuration is not a JSON object.");
    }
    Pipe *p = calloc(1, sizeof(Pipe));
    pthread_mutex_init(&p->mu, NULL);
    p->cfg = cfg;
    p->features = featureFlags;
    NativeApiResult res;
    if (!read_config(p, &res)) { pipe_free(p); return res; }
    pthread_mutex_lock(&tab_mu);
    tab = realloc(tab, (ntab + 1) * sizeof(Pipe *));
    tab[ntab++] = p;
    int id = ntab;
    pthread_mutex_unlock(&tab_mu);
    return ok_empty(id);
}

EXPORT NativeApiResult destroy_doc_pipe(DocHandle h) {
    Pipe *p = NULL;
    pthread_mutex_lock(&tab_mu);
    if (h.id > 0 && h.id <= ntab) { p = tab[h.id - 1]; tab[h.id - 1] = NULL; }
    pthread_mutex_unlock(&tab_mu);
    if (!p) return err("UnknownHandle", NULL, "Unknown pipeline handle %d.", h.id);
    pthread_mutex_lock(&p->mu); /* waits for a call still running on it */
    pthread_mutex_unlock(&p->mu);
    pipe_free(p);
    return ok_empty(0);
}

#define GET_PIPE(h) Pipe *p = pipe_get((h).id); \
    if (!p) return err("UnknownHandle", NULL, "Unknown pipeline handle %d.", (h).id)

/* ---------- commands ---------- */
static int is_guid(const char *s) {
    if (strlen(s) != 36) return 0;
    for (int i = 0; i < 36; i++) {
        if (i == 8 || i == 13 || i == 18 || i == 23) { if (s[i] != '-') return 0; }
        else if (!isxdigit((unsigned char)s[i])) return 0;
    }
    return 1;
}
static int req_find(Pipe *p, const char *id) {
    for (int i = 0; i < p->nreq; i++) if (!strcasecmp(p->req[i].id, id)) return i;
    return -1;
}

EXPORT NativeApiResult execute_cmds(DocHandle h, const char *changeJson) {
    cJSON *cmds = changeJson ? cJSON_Parse(changeJson) : NULL;
    if (!cJSON_IsObject(cmds)) {
        cJSON_Delete(cmds);
        return err("JsonError", NULL, "The commands are not a JSON object.");
    }
    Pipe *p = pipe_get(h.id);
    if (!p) { cJSON_Delete(cmds); return err("UnknownHandle", NULL, "Unknown pipeline handle %d.", h.id); }
    NativeApiResult res = ok_empty(h.id);
    cJSON *c;
    cJSON_ArrayForEach(c, cmds) {
        const char *text = jstr(c, "text");
        if (!is_guid(c->string) || !(cJSON_IsNull(c) || text)) {
            res = err("CmdError", NULL, "Bad command for '%s': a requirement id takes null or an object with a text.", c->string);
            break;
        }
        int i = req_find(p, c->string);
        if (cJSON_IsNull(c)) {
            if (i < 0) continue;
            free(p->req[i].display); free(p->req[i].text);
            memmove(&p->req[i], &p->req[i + 1], (p->nreq - i - 1) * sizeof(Req));
            p->nreq--;
            continue;
        }
        if (i < 0) {
            if (p->nreq == p->capreq) { p->capreq = p->capreq ? p->capreq * 2 : 16; p->req = realloc(p->req, p->capreq * sizeof(Req)); }
            i = p->nreq++;
            memset(&p->req[i], 0, sizeof(Req));
            for (int k = 0; k < 36; k++) p->req[i].id[k] = (char)tolower((unsigned char)c->string[k]);
            p->req[i].seq = p->seq++;
        }
        Req *r = &p->req[i];
        free(r->display); free(r->text);
        const char *d = jstr(c, "displayId");
        r->display = d ? strdup(d) : NULL;
        r->text = strdup(text);
        cJSON *sp = cJSON_GetObjectItemCaseSensitive(c, "sortPriority");
        r->sort = cJSON_IsNumber(sp) ? sp->valuedouble : 0;
    }
    pthread_mutex_unlock(&p->mu);
    cJSON_Delete(cmds);
    return res;
}

/* Requirements in sortPriority order, then in the order they came. */
static int req_cmp(const void *a, const void *b) {
    const Req *x = *(Req *const *)a, *y = *(Req *const *)b;
    if (x->sort != y->sort) return x->sort < y->sort ? -1 : 1;
    return x->seq < y->seq ? -1 : x->seq > y->seq;
}
static Req **sorted_reqs(Pipe *p) {
    Req **v = malloc((p->nreq + 1) * sizeof(Req *));
    for (int i = 0; i < p->nreq; i++) v[i] = &p->req[i];
    qsort(v, p->nreq, sizeof(Req *), req_cmp);
    return v;
}

/* Length of the text before its first exclusion prefix (prefixes tried in list order): all the
 * analyses leave out the text from there on. */
static size_t cut_len(Pipe *p, const char *t) {
    cJSON *x;
    cJSON_ArrayForEach(x, p->excl) {
        if (!cJSON_IsString(x) || !*x->valuestring) continue;
        const char *f = strstr(t, x->valuestring);
        if (f) return (size_t)(f - t);
    }
    return strlen(t);
}

/* ---------- quality ---------- */
static int word_at(const char *t, size_t tl, size_t i, const char *w) {
    size_t n = strlen(w);
    return i + n <= tl && !strncasecmp(t + i, w, n) && (i + n == tl || !isw((unsigned char)t[i + n]))
           && (i == 0 || !isw((unsigned char)t[i - 1]));
}

/* A form of "be" followed by a word ending in -ed. */
static void passive_rule(const char *t, size_t tl, Spans *out) {
    static const char *be[] = {"is", "are", "was", "were", "be", "been", "being"};
    for (size_t i = 0; i < tl; i++) {
        if (i > 0 && isw((unsigned char)t[i - 1])) continue;
        for (int k = 0; k < 7; k++) {
            if (!word_at(t, tl, i, be[k])) continue;
            size_t j = i + strlen(be[k]);
            if (j >= tl || t[j] != ' ') break;
            while (j < tl && t[j] == ' ') j++;
            size_t w = j;
            while (j < tl && isletter((unsigned char)t[j])) j++;
            if (j - w > 3 && !strncasecmp(t + j - 2, "ed", 2)) sp_add(out, i, j);
            break;
        }
    }
}

/* Sentences (split at . ! ? followed by a space or the end, and at line breaks). */
static void sentences(const char *t, size_t tl, Spans *out) {
    size_t s = 0;
    for (size_t i = 0; i <= tl; i++) {
        int end = i == tl || t[i] == '\n' || t[i] == '\r' || t[i] == '\v' ||
                  ((t[i] == '.' || t[i] == '!' || t[i] == '?') && (i + 1 == tl || isspace((unsigned char)t[i + 1])));
        if (!end) continue;
        size_t e = (i < tl && !isspace((unsigned char)t[i])) ? i + 1 : i;
        while (s < e && !isw((unsigned char)t[s])) s++;
        size_t k = e;
        while (k > s && isspace((unsigned char)t[k - 1])) k--;
        int has_word = 0;
        for (size_t q = s; q < k; q++) if (isw((unsigned char)t[q])) has_word = 1;
        if (has_word) sp_add(out, s, k);
        s = i + 1;
    }
}

/* A sentence without any directive word. */
static void no_directive_rule(Pipe *p, const char *t, size_t tl, Spans *out) {
    Spans ss = {0};
    sentences(t, tl, &ss);
    for (int i = 0; i < ss.n; i++) {
        Spans d = {0};
        for (int k = 0; k < p->ndirs && !d.n; k++)
            find_phrase(t + ss.v[i].s, ss.v[i].e - ss.v[i].s, p->dirs[k], &d);
        if (!d.n) sp_add(out, ss.v[i].s, ss.v[i].e);
        free(d.v);
    }
    free(ss.v);
}

/* EARS template by the opening words. */
static cJSON *ears(const char *t, size_t tl, const int *m) {
    static const char *kw[] = {"when", "while", "where", "if"};
    static const char *sec[] = {"trigger", "state", "feature", "unwanted condition"};
    static const char *tpl[] = {"Event-Driven", "State-Driven", "Optional Feature", "Unwanted Behaviors"};
    cJSON *o = cJSON_CreateObject(), *sections = cJSON_CreateArray();
    const char *problem = NULL;
    int clauses = 0, last = 0;
    size_t i = 0;
    while (i < tl && isspace((unsigned char)t[i])) i++;
    for (;;) {
        int k;
        for (k = 0; k < 4 && !word_at(t, tl, i, kw[k]); k++) ;
        if (k == 4) break;
        const char *comma = memchr(t + i, ',', tl - i);
        if (!comma) { problem = "A precondition clause must end with a comma."; break; }
        size_t s = i + strlen(kw[k]), e = (size_t)(comma - t);
        while (s < e && isspace((unsigned char)t[s])) s++;
        cJSON *sc = cJSON_CreateObject();
        cJSON_AddStringToObject(sc, "name", sec[k]);
        cJSON_AddItemToObject(sc, "span", span_json(m, s, e));
        cJSON_AddItemToArray(sections, sc);
        clauses++; last = k;
        i = e + 1;
        while (i < tl && isspace((unsigned char)t[i])) i++;
        if (k == 3 && word_at(t, tl, i, "then")) { i += 4; while (i < tl && isspace((unsigned char)t[i])) i++; }
    }
    size_t sh = i;
    while (!problem && sh < tl && !word_at(t, tl, sh, "shall")) sh++;
    if (!problem && sh >= tl) problem = "The requirement has no 'shall'.";
    size_t s = i, e = sh;
    if (!problem && word_at(t, tl, s, "the")) s += 3;
    while (s < e && isspace((unsigned char)t[s])) s++;
    while (e > s && isspace((unsigned char)t[e - 1])) e--;
    if (!problem && s == e) problem = "No system name stands before 'shall'.";
    size_t rs = sh + 5, re = tl;
    while (rs < re && isspace((unsigned char)t[rs])) rs++;
    while (re > rs && (isspace((unsigned char)t[re - 1]) || t[re - 1] == '.')) re--;
    if (!problem && rs >= re) problem = "No system response follows 'shall'.";
    for (size_t q = rs; !problem && q + 1 < re; q++)
        if ((t[q] == '.' || t[q] == '!' || t[q] == '?') && isspace((unsigned char)t[q + 1])) problem = "The requirement holds more than one sentence.";
    cJSON_AddStringToObject(o, "family", "EARS");
    if (problem) {
        cJSON_Delete(sections);
        cJSON_AddStringToObject(o, "template", "");
        cJSON_AddStringToObject(o, "description", "");
        cJSON_AddItemToObject(o, "sections", cJSON_CreateArray());
        cJSON *probs = cJSON_AddArrayToObject(o, "problems"), *pr = cJSON_CreateObject(), *sps = cJSON_CreateArray();
        cJSON_AddStringToObject(pr, "message", problem);
        cJSON_AddStringToObject(pr, "severity", "Required");
        cJSON_AddItemToArray(sps, span_json(m, 0, tl));
        cJSON_AddItemToObject(pr, "spans", sps);
        cJSON_AddItemToArray(probs, pr);
        cJSON_AddFalseToObject(o, "isCompliant");
        return o;
    }
    const char *name = clauses == 0 ? "Ubiquitous" : clauses == 1 ? tpl[last] : "Complex";
    char desc[160];
    snprintf(desc, sizeof desc, clauses == 0 ? "The <system name> shall <system response>."
             : clauses == 1 ? "%s <%s>, the <system name> shall <system response>." : "Several preconditions, then the <system name> shall <system response>.",
             clauses == 1 ? kw[last] : "", clauses == 1 ? sec[last] : "");
    desc[0] = (char)toupper((unsigned char)desc[0]);
    cJSON_AddStringToObject(o, "template", name);
    cJSON_AddStringToObject(o, "description", desc);
    const char *nm[] = {"system name", "system response"};
    size_t ss[] = {s, rs}, es[] = {e, re};
    for (int k = 0; k < 2; k++) {
        cJSON *sc = cJSON_CreateObject();
        cJSON_AddStringToObject(sc, "name", nm[k]);
        cJSON_AddItemToObject(sc, "span", span_json(m, ss[k], es[k]));
        cJSON_AddItemToArray(sections, sc);
    }
    cJSON_AddItemToObject(o, "sections", sections);
    cJSON_AddArrayToObject(o, "problems");
    cJSON_AddTrueToObject(o, "isCompliant");
    return o;
}

/* The AnalyzedRequirement JSON of one requirement; found[pt] is set for each problem type. */
static cJSON *analyze_req(Pipe *p, Req *r, int *score, int *found) {
    const char *t = r->text;
    size_t tl = cut_len(p, t);
    int *m = utf16_map(t, tl);
    cJSON *o = cJSON_CreateObject(), *probs = cJSON_CreateArray(), *gl = cJSON_CreateArray();
    int ntypes = 0;
    memset(found, 0, NPT * sizeof(int));
    for (int i = 0; i < p->nent; i++) {
        Entity *en = &p->ent[i];
        if (!en->enabled || en->pt < 0 || found[en->pt]) continue;
        Spans sp = {0};
        if (en->kind == K_PHRASE || en->kind == K_MULTI)
            for (int j = 0; j < en->nphr; j++) find_phrase(t, tl, en->phr[j], &sp);
        else if (en->kind == K_SENTENCE && en->pt == PT_PASSIVE) passive_rule(t, tl, &sp);
        else if (en->kind == K_SENTENCE && en->pt == PT_NODIRECTIVES) no_directive_rule(p, t, tl, &sp);
        sp_sort_unique(&sp);
        if (sp.n >= (en->kind == K_MULTI ? 2 : 1)) {
            cJSON *pr = cJSON_CreateObject(), *tw = cJSON_CreateArray();
            cJSON_AddStringToObject(pr, "type", PT[en->pt]);
            for (int j = 0; j < sp.n; j++) cJSON_AddItemToArray(tw, trigger_json(t, m, sp.v[j].s, sp.v[j].e));
            cJSON_AddItemToObject(pr, "triggerWords", tw);
            cJSON_AddItemToArray(probs, pr);
            found[en->pt] = 1;
            ntypes++;
        }
        free(sp.v);
    }
    for (int i = 0; i < p->ngloss; i++) {
        Spans sp = {0};
        char *ph = trim_dup(jstr(p->gloss[i], "phrase"));
        find_phrase(t, tl, ph, &sp);
        for (int j = 0; j < sp.n; j++) {
            cJSON *g = cJSON_CreateObject();
            cJSON_AddStringToObject(g, "id", jstr(p->gloss[i], "id"));
            cJSON_AddItemToObject(g, "span", span_json(m, sp.v[j].s, sp.v[j].e));
            cJSON_AddItemToArray(gl, g);
        }
        free(ph); free(sp.v);
    }
    *score = ntypes >= 4 ? 1 : 5 - ntypes;
    cJSON_AddNumberToObject(o, "score", *score);
    cJSON_AddItemToObject(o, "problems", probs);
    cJSON_AddItemToObject(o, "glossaryTerms", gl);
    if (p->features & 1) cJSON_AddItemToObject(o, "templateAnalysisResult", ears(t, tl, m));
    else cJSON_AddNullToObject(o, "templateAnalysisResult");
    cJSON_AddStringToObject(o, "requirementText", t);
    free(m);
    return o;
}

/* Runs the quality analysis; returns the QualityAnalysisResult, and the analysed requirements. */
static cJSON *quality(Pipe *p, Req **v, cJSON **items) {
    cJSON *res = cJSON_CreateObject(), *reqs = cJSON_AddObjectToObject(res, "requirements");
    int bins[5] = {0}, per[NPT] = {0}, found[NPT], warn = 0, alert = 0;
    double total = 0;
    for (int i = 0; i < p->nreq; i++) {
        int score, w = 0, a = 0;
        cJSON *ar = analyze_req(p, v[i], &score, found);
        if (items) items[i] = cJSON_Duplicate(ar, 1);
        cJSON_AddItemToObject(reqs, v[i]->id, ar);
        bins[score - 1]++;
        total += score;
        for (int k = 0; k < NPT; k++) if (found[k]) { per[k]++; if (is_warning(k)) w = 1; else a = 1; }
        warn += w; alert += a;
    }
    cJSON *sum = cJSON_AddObjectToObject(res, "summary");
    double overall = p->nreq ? total / p->nreq : 0;
    char disp[16];
    snprintf(disp, sizeof disp, "%.1f", overall);
    cJSON_AddNumberToObject(sum, "overallScore", overall);
    cJSON_AddStringToObject(sum, "overallScoreDisplay", p->nreq ? disp : "-");
    cJSON_AddNumberToObject(sum, "overallScoreBinIndex", p->nreq ? (int)(overall + 0.5) - 1 : -1);
    cJSON_AddNumberToObject(sum, "warningCount", warn);
    cJSON_AddNumberToObject(sum, "alertCount", alert);
    cJSON *ps = cJSON_AddObjectToObject(sum, "problemSummary"), *ws = cJSON_AddObjectToObject(sum, "warningSummary");
    cJSON *en = cJSON_AddArrayToObject(sum, "enabledProblemTypes");
    int listed[NPT] = {0};
    for (int i = 0; i < p->nent; i++) {
        int k = p->ent[i].pt;
        if (k < 0 || !p->ent[i].enabled || listed[k]) continue;
        listed[k] = 1;
        cJSON_AddItemToArray(en, cJSON_CreateString(PT[k]));
        cJSON_AddNumberToObject(is_warning(k) ? ws : ps, PT[k], per[k]);
    }
    cJSON *sb = cJSON_AddArrayToObject(sum, "scoreBins");
    for (int b = 0; b < 5; b++) {
        char d[16];
        snprintf(d, sizeof d, "Score %d", b + 1);
        cJSON *o = cJSON_CreateObject();
        cJSON_AddStringToObject(o, "description", d);
        cJSON_AddNumberToObject(o, "count", bins[b]);
        cJSON_AddItemToArray(sb, o);
    }
    return res;
}

EXPORT NativeApiResult quality_analysis(DocHandle h) {
    GET_PIPE(h);
    Req **v = sorted_reqs(p);
    cJSON *res = quality(p, v, NULL);
    free(v);
    pthread_mutex_unlock(&p->mu);
    return ok_json(res);
}

/* Runs one analysis over the requirements in order, on the locked pipe. */
static NativeApiResult run(DocHandle h, cJSON *(*analysis)(Pipe *, Req **)) {
    GET_PIPE(h);
    Req **v = sorted_reqs(p);
    cJSON *res = analysis(p, v);
    free(v);
    pthread_mutex_unlock(&p->mu);
    return ok_json(res);
}

/* ---------- units ---------- */
typedef struct { int unit, req; size_t s, e; } UMatch;

static cJSON *units(Pipe *p, Req **v) {
    UMatch *mv = NULL;
    int nm = 0, cap = 0;
    for (int r = 0; r < p->nreq; r++) {
        const char *t = v[r]->text;
        size_t tl = cut_len(p, t);
        for (size_t i = 0; i < tl; i++) {
            if (!isdigit((unsigned char)t[i]) || (i > 0 && isw((unsigned char)t[i - 1]))) continue;
            size_t j = i;
            while (j < tl && isdigit((unsigned char)t[j])) j++;
            if (j + 1 < tl && (t[j] == '.' || t[j] == ',') && isdigit((unsigned char)t[j + 1]))
                for (j++; j < tl && isdigit((unsigned char)t[j]); j++) ;
            size_t k = j < tl && t[j] == ' ' ? j + 1 : j;
            int best = -1;
            size_t bl = 0;
            for (int u = 0; u < p->nunits; u++) {
                cJSON *a;
                cJSON_ArrayForEach(a, cJSON_GetObjectItemCaseSensitive(p->units[u], "abbreviations")) {
                    if (!cJSON_IsString(a)) continue;
                    size_t al = strlen(a->valuestring);
                    if (!al || al <= bl || k + al > tl || strncmp(t + k, a->valuestring, al)) continue;
                    if (isw((unsigned char)a->valuestring[al - 1]) && k + al < tl && isw((unsigned char)t[k + al])) continue;
                    best = u; bl = al;
                }
            }
            if (best >= 0) {
                if (nm == cap) { cap = cap ? cap * 2 : 16; mv = realloc(mv, cap * sizeof(UMatch)); }
                mv[nm++] = (UMatch){best, r, k, k + bl};
            }
            i = j > i ? j - 1 : i;
        }
    }
    cJSON *res = cJSON_CreateObject(), *fu = cJSON_AddArrayToObject(res, "foundUnits");
    for (int u = 0; u < p->nunits; u++) {
        cJSON *f = NULL, *rums = NULL, *rum = NULL;
        int lastreq = -1;
        int *map = NULL;
        for (int i = 0; i < nm; i++) {
            if (mv[i].unit != u) continue;
            if (!f) {
                cJSON *ur = p->units[u], *un = cJSON_CreateObject(), *x;
                f = cJSON_CreateObject();
                cJSON_AddStringToObject(un, "id", jstr(ur, "id"));
                cJSON_AddStringToObject(un, "name", jstr(ur, "alias") ? jstr(ur, "alias") : "");
                cJSON_AddStringToObject(un, "quantityType", jstr(ur, "quantityType") ? jstr(ur, "quantityType") : "");
                cJSON_AddItemToObject(un, "abbreviations", cJSON_Duplicate(cJSON_GetObjectItemCaseSensitive(ur, "abbreviations"), 1));
                cJSON_AddTrueToObject(un, "enabled");
                x = cJSON_GetObjectItemCaseSensitive(ur, "unitSystems");
                cJSON_AddItemToObject(un, "unitSystems", cJSON_IsArray(x) ? cJSON_Duplicate(x, 1) : cJSON_CreateArray());
                cJSON_AddItemToObject(f, "unit", un);
                rums = cJSON_AddArrayToObject(f, "requirementUnitMatches");
                cJSON_AddItemToArray(fu, f);
            }
            if (mv[i].req != lastreq) {
                rum = cJSON_CreateObject();
                cJSON_AddStringToObject(rum, "requirementId", v[mv[i].req]->id);
                cJSON_AddArrayToObject(rum, "unitMatches");
                cJSON_AddItemToArray(rums, rum);
                lastreq = mv[i].req;
                free(map);
                const char *t = v[lastreq]->text;
                map = utf16_map(t, strlen(t));
            }
            cJSON_AddItemToArray(cJSON_GetObjectItemCaseSensitive(rum, "unitMatches"),
                                 trigger_json(v[lastreq]->text, map, mv[i].s, mv[i].e));
        }
        free(map);
    }
    free(mv);
    return res;
}
EXPORT NativeApiResult unit_analysis(DocHandle h) { return run(h, units); }

/* ---------- terms ---------- */
static const char *STOP[] = {
    "a", "about", "after", "all", "also", "an", "and", "any", "are", "as", "at", "be", "been", "before",
    "being", "between", "both", "but", "by", "can", "could", "do", "does", "each", "either", "every",
    "for", "from", "had", "has", "have", "he", "her", "his", "if", "in", "into", "is", "it", "its",
    "may", "might", "more", "most", "must", "no", "nor", "not", "of", "on", "only", "or", "other",
    "our", "out", "over", "per", "shall", "she", "should", "so", "some", "such", "than", "that", "the",
    "their", "them", "then", "there", "these", "they", "this", "those", "through", "to", "under",
    "until", "up", "upon", "via", "was", "we", "were", "when", "where", "which", "while", "who",
    "will", "with", "within", "without", "would", "you", "your"};
static int is_stop(const char *w) {
    int lo = 0, hi = (int)(sizeof STOP / sizeof *STOP) - 1;
    while (lo <= hi) {
        int mid = (lo + hi) / 2, c = strcmp(w, STOP[mid]);
        if (!c) return 1;
        if (c < 0) hi = mid - 1; else lo = mid + 1;
    }
    return 0;
}
typedef struct { char *lemma; int req, s, e; } Occ;
static int occ_cmp(const void *a, const void *b) {
    const Occ *x = a, *y = b;
    int c = strcmp(x->lemma, y->lemma);
    if (c) return c;
    return x->req != y->req ? x->req - y->req : x->s - y->s;
}
/* The one or two words of a lemma. */
typedef struct { char w[2][128]; int n; } Words;
static int shared_words(const Words *a, const Words *b) {
    int n = 0;
    for (int i = 0; i < a->n; i++)
        for (int j = 0; j < b->n; j++) if (!strcmp(a->w[i], b->w[j])) { n++; break; }
    return n;
}

static cJSON *terms(Pipe *p, Req **v) {
    Occ *oc = NULL;
    int no = 0, cap = 0;
    for (int r = 0; r < p->nreq; r++) {
        const char *t = v[r]->text;
        size_t tl = cut_len(p, t);
        int *m = utf16_map(t, tl);
        size_t ps = 0;
        char *prevw = NULL; /* previous term word, joined to this one by spaces only */
        for (size_t i = 0; i < tl;) {
            if (!isletter((unsigned char)t[i])) {
                if (t[i] != ' ') { free(prevw); prevw = NULL; }
                i++;
                continue;
            }
            size_t s = i;
            while (i < tl && isw((unsigned char)t[i])) i++;
            int alpha = 1;
            char *w = strndup(t + s, i - s);
            for (char *q = w; *q; q++) { *q = (char)tolower((unsigned char)*q); if (isdigit((unsigned char)*q)) alpha = 0; }
            if (!alpha || i - s < 2 || is_stop(w)) { free(w); free(prevw); prevw = NULL; continue; }
            if (no + 2 > cap) { cap = cap ? cap * 2 : 64; oc = realloc(oc, cap * sizeof(Occ)); }
            oc[no++] = (Occ){strdup(w), r, m[s], m[i]};
            if (prevw) {
                char *l = malloc(strlen(prevw) + strlen(w) + 2);
                sprintf(l, "%s %s", prevw, w);
                oc[no++] = (Occ){l, r, m[ps], m[i]};
                free(prevw);
            }
            prevw = w;
            ps = s;
        }
        free(prevw);
        free(m);
    }
    if (no) qsort(oc, no, sizeof(Occ), occ_cmp);
    int *gs = malloc((no + 1) * sizeof(int)), ng = 0; /* starts of groups with >= 2 requirements */
    for (int i = 0; i < no;) {
        int j = i + 1, reqs = 1;
        for (; j < no && !strcmp(oc[i].lemma, oc[j].lemma); j++) if (oc[j].req != oc[j - 1].req) reqs++;
        if (reqs >= 2) gs[ng++] = i;
        i = j;
    }
    Words *wd = malloc((ng + 1) * sizeof(Words));
    for (int g = 0; g < ng; g++) wd[g].n = sscanf(oc[gs[g]].lemma, "%127s %127s", wd[g].w[0], wd[g].w[1]);
    cJSON *res = cJSON_CreateObject(), *ft = cJSON_AddArrayToObject(res, "foundTerms");
    for (int g = 0; g < ng; g++) {
        int i = gs[g];
        cJSON *term = cJSON_CreateObject(), *pis = cJSON_CreateArray(), *sim = cJSON_CreateArray();
        cJSON_AddStringToObject(term, "lemma", oc[i].lemma);
        int two = strchr(oc[i].lemma, ' ') != NULL;
        for (int j = i; j < no && !strcmp(oc[i].lemma, oc[j].lemma); j++) {
            cJSON *pi = cJSON_CreateObject(), *sp = cJSON_CreateObject();
            cJSON_AddStringToObject(pi, "requirementId", v[oc[j].req]->id);
            cJSON_AddNumberToObject(sp, "start", oc[j].s);
            cJSON_AddNumberToObject(sp, "end", oc[j].e);
            cJSON_AddItemToObject(pi, "span", sp);
            cJSON_AddStringToObject(pi, "chunkTag", two ? "NP" : "NN");
            cJSON_AddItemToArray(pis, pi);
        }
        for (int k = 0; k < ng; k++) {
            int sh;
            if (k == g || !(sh = shared_words(&wd[g], &wd[k]))) continue;
            cJSON *st = cJSON_CreateObject();
            cJSON_AddStringToObject(st, "lemma", oc[gs[k]].lemma);
            cJSON_AddNumberToObject(st, "similarityScore", (double)sh / (wd[g].n + wd[k].n - sh));
            cJSON_AddItemToArray(sim, st);
        }
        cJSON_AddItemToObject(term, "phraseInstances", pis);
        cJSON_AddItemToObject(term, "similarTerms", sim);
        cJSON_AddItemToArray(ft, term);
    }
    for (int i = 0; i < no; i++) free(oc[i].lemma);
    free(oc); free(gs); free(wd);
    return res;
}
EXPORT NativeApiResult term_analysis(DocHandle h) { return run(h, terms); }

/* ---------- similarity ---------- */
static int str_cmp(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }
typedef struct { char **w; int n; } WordSet;
static WordSet word_set(const char *t, size_t tl) {
    WordSet ws = {malloc((tl / 2 + 2) * sizeof(char *)), 0};
    for (size_t i = 0; i < tl;) {
        if (!isw((unsigned char)t[i])) { i++; continue; }
        size_t s = i;
        while (i < tl && isw((unsigned char)t[i])) i++;
        char *w = strndup(t + s, i - s);
        for (char *q = w; *q; q++) *q = (char)tolower((unsigned char)*q);
        ws.w[ws.n++] = w;
    }
    qsort(ws.w, ws.n, sizeof(char *), str_cmp);
    int k = 0;
    for (int i = 0; i < ws.n; i++) {
        if (k && !strcmp(ws.w[i], ws.w[k - 1])) free(ws.w[i]);
        else ws.w[k++] = ws.w[i];
    }
    ws.n = k;
    return ws;
}

static cJSON *similar(Pipe *p, Req **v) {
    WordSet *ws = malloc((p->nreq + 1) * sizeof(WordSet));
    for (int i = 0; i < p->nreq; i++) ws[i] = word_set(v[i]->text, cut_len(p, v[i]->text));
    cJSON *res = cJSON_CreateArray();
    for (int a = 0; a < p->nreq; a++)
        for (int b = a + 1; b < p->nreq; b++) {
            int i = 0, j = 0, inter = 0;
            while (i < ws[a].n && j < ws[b].n) {
                int c = strcmp(ws[a].w[i], ws[b].w[j]);
                if (!c) { inter++; i++; j++; } else if (c < 0) i++; else j++;
            }
            int uni = ws[a].n + ws[b].n - inter;
            if (!uni || (double)inter / uni < 0.5) continue;
            cJSON *o = cJSON_CreateObject();
            cJSON_AddStringToObject(o, "firstRequirementId", v[a]->id);
            cJSON_AddStringToObject(o, "secondRequirementId", v[b]->id);
            cJSON_AddNumberToObject(o, "similarityScore", (double)inter / uni);
            cJSON_AddItemToArray(res, o);
        }
    for (int i = 0; i < p->nreq; i++) {
        for (int k = 0; k < ws[i].n; k++) free(ws[i].w[k]);
        free(ws[i].w);
    }
    free(ws);
    return res;
}
EXPORT NativeApiResult similarity_analysis(DocHandle h) { return run(h, similar); }

/* ---------- report ---------- */
/* An option of the metadata's reportConfig (003 ReportConfig, camelCase); one not sent is on. */
static int opt(const cJSON *rc, const char *key) { return !cJSON_IsFalse(cJSON_GetObjectItemCaseSensitive(rc, key)); }
/* Whether the score is in the chosen scoring range; with none sent, every score is. */
static int in_range(const cJSON *range, int score) {
    const cJSON *x;
    if (!cJSON_IsArray(range)) return 1;
    cJSON_ArrayForEach(x, range) if (cJSON_IsNumber(x) && x->valueint == score) return 1;
    return 0;
}
/* A requirement by its display id, else by its text in quotes. */
static void bput_req(Buf *b, Pipe *p, const char *id) {
    Req *r = &p->req[req_find(p, id)];
    if (r->display) { bhtml(b, r->display, strlen(r->display)); return; }
    bputs(b, "&ldquo;");
    bhtml(b, r->text, strlen(r->text));
    bputs(b, "&rdquo;");
}
/* A list item: the name, then the requirements that the list's "requirementId"s name, each once. */
static void bitem(Buf *b, Pipe *p, const char *name, const cJSON *list) {
    const cJSON *x;
    const char *last = "";
    bputs(b, "<li>");
    bhtml(b, name, strlen(name));
    cJSON_ArrayForEach(x, list) {
        const char *id = jstr(x, "requirementId");
        if (!strcmp(id, last)) continue;
        bputs(b, *last ? ", " : ": ");
        bput_req(b, p, id);
        last = id;
    }
    bputs(b, "</li>\n");
}

EXPORT NativeApiResult report(DocHandle h, const char *metaDataJson) {
    cJSON *meta = metaDataJson ? cJSON_Parse(metaDataJson) : NULL;
    if (!cJSON_IsObject(meta)) {
        cJSON_Delete(meta);
        return err("JsonError", NULL, "The report metadata is not a JSON object.");
    }
    Pipe *p = pipe_get(h.id);
    if (!p) { cJSON_Delete(meta); return err("UnknownHandle", NULL, "Unknown pipeline handle %d.", h.id); }
    Req **v = sorted_reqs(p);
    cJSON *rc = cJSON_GetObjectItemCaseSensitive(meta, "reportConfig"), *range = cJSON_GetObjectItemCaseSensitive(rc, "scoringRange");
    int reqs = opt(rc, "includeIndividualRequirements"), scoring = opt(rc, "includeScoring");
    cJSON **items = calloc(p->nreq + 1, sizeof(cJSON *));
    cJSON *q = quality(p, v, items), *sum = cJSON_GetObjectItemCaseSensitive(q, "summary"), *x;
    Buf b = {0};
    const char *title = jstr(rc, "name") && *jstr(rc, "name") ? jstr(rc, "name")
                      : jstr(meta, "documentName") ? jstr(meta, "documentName") : "Analysis report";
    bputs(&b, "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>");
    bhtml(&b, title, strlen(title));
    bputs(&b, "</title></head><body>\n<h1>");
    bhtml(&b, title, strlen(title));
    bputs(&b, "</h1>\n<table class=\"metadata\">\n");
    cJSON_ArrayForEach(x, meta) {
        if (cJSON_IsObject(x) || cJSON_IsArray(x) || cJSON_IsNull(x)) continue;
        char *val = cJSON_IsString(x) ? strdup(x->valuestring) : cJSON_PrintUnformatted(x);
        bputs(&b, "<tr><th>");
        bhtml(&b, x->string, strlen(x->string));
        bputs(&b, "</th><td>");
        bhtml(&b, val, strlen(val));
        bputs(&b, "</td></tr>\n");
        free(val);
    }
    bputs(&b, "</table>\n");
    if (opt(rc, "includeScoreSummary")) {
        bputs(&b, "<h2>Summary</h2>\n<p>Overall score: ");
        bputs(&b, jstr(sum, "overallScoreDisplay"));
        bprintf(&b, " &middot; Requirements: %d &middot; Alerts: %d &middot; Warnings: %d</p>\n<ul class=\"bins\">\n", p->nreq,
                cJSON_GetObjectItemCaseSensitive(sum, "alertCount")->valueint, cJSON_GetObjectItemCaseSensitive(sum, "warningCount")->valueint);
        cJSON_ArrayForEach(x, cJSON_GetObjectItemCaseSensitive(sum, "scoreBins"))
            bprintf(&b, "<li>%s: %d</li>\n", jstr(x, "description"), cJSON_GetObjectItemCaseSensitive(x, "count")->valueint);
        bputs(&b, "</ul>\n");
    }
    if (reqs)
        bprintf(&b, "<h2>Requirements</h2>\n<table class=\"requirements\">\n<tr><th>ID</th><th>Requirement</th>%s<th>Problems</th></tr>\n",
                scoring ? "<th>Score</th>" : "");
    for (int i = 0; i < p->nreq; i++) {
        int score = cJSON_GetObjectItemCaseSensitive(items[i], "score")->valueint;
        if (!reqs || !in_range(range, score)) { cJSON_Delete(items[i]); continue; }
        bputs(&b, "<tr><td>");
        if (v[i]->display) bhtml(&b, v[i]->display, strlen(v[i]->display));
        bputs(&b, "</td><td>");
        bhtml(&b, v[i]->text, strlen(v[i]->text));
        bputs(&b, "</td>");
        if (scoring) bprintf(&b, "<td>%d</td>", score);
        bputs(&b, "<td>");
        cJSON *pr;
        cJSON_ArrayForEach(pr, cJSON_GetObjectItemCaseSensitive(items[i], "problems")) {
            cJSON *tw;
            bputs(&b, jstr(pr, "type"));
            bputs(&b, " (");
            cJSON_ArrayForEach(tw, cJSON_GetObjectItemCaseSensitive(pr, "triggerWords")) {
                bhtml(&b, jstr(tw, "word"), strlen(jstr(tw, "word")));
                if (tw->next) bputs(&b, ", ");
            }
            bputs(&b, ")<br>");
        }
        bputs(&b, "</td></tr>\n");
        cJSON_Delete(items[i]);
    }
    if (reqs) bputs(&b, "</table>\n");
    if (opt(rc, "includeUnitTermConsistency")) {
        cJSON *u = units(p, v), *t = terms(p, v);
        bputs(&b, "<h2>Units and terms</h2>\n<ul class=\"units\">\n");
        cJSON_ArrayForEach(x, cJSON_GetObjectItemCaseSensitive(u, "foundUnits"))
            bitem(&b, p, jstr(cJSON_GetObjectItemCaseSensitive(x, "unit"), "name"), cJSON_GetObjectItemCaseSensitive(x, "requirementUnitMatches"));
        bputs(&b, "</ul>\n<ul class=\"terms\">\n");
        cJSON_ArrayForEach(x, cJSON_GetObjectItemCaseSensitive(t, "foundTerms"))
            bitem(&b, p, jstr(x, "lemma"), cJSON_GetObjectItemCaseSensitive(x, "phraseInstances"));
        bputs(&b, "</ul>\n");
        cJSON_Delete(u); cJSON_Delete(t);
    }
    if (opt(rc, "includeRequirementSimilarity")) {
        cJSON *s = similar(p, v);
        bputs(&b, "<h2>Similar requirements</h2>\n<ul class=\"similarity\">\n");
        cJSON_ArrayForEach(x, s) {
            bputs(&b, "<li>");
            bput_req(&b, p, jstr(x, "firstRequirementId"));
            bputs(&b, " / ");
            bput_req(&b, p, jstr(x, "secondRequirementId"));
            bprintf(&b, ": %.2f</li>\n", cJSON_GetObjectItemCaseSensitive(x, "similarityScore")->valuedouble);
        }
        bputs(&b, "</ul>\n");
        cJSON_Delete(s);
    }
    bputs(&b, "<script>window.pagedPreviewComplete = true;</script>\n</body></html>\n");
    cJSON_Delete(q); cJSON_Delete(meta);
    free(items); free(v);
    pthread_mutex_unlock(&p->mu);
    NativeApiResult r = {ST_OK, {0}, rs_take(b.p, b.n)};
    return r;
}

/* ---------- rewriter data ---------- */
EXPORT NativeApiResult rewriter_requirement_data(DocHandle h) {
    GET_PIPE(h);
    cJSON *res = cJSON_CreateObject();
    for (int i = 0; i < p->nreq; i++) {
        const char *t = p->req[i].text;
        size_t n = cut_len(p, t);
        char *head = strndup(t, n);
        cJSON *o = cJSON_AddObjectToObject(res, p->req[i].id);
        cJSON_AddStringToObject(o, "requirement", head);
        cJSON_AddStringToObject(o, "exclusions", t + n);
        free(head);
    }
    pthread_mutex_unlock(&p->mu);
    return ok_json(res);
}

EXPORT NativeApiResult rewriter_config_data(DocHandle h) {
    GET_PIPE(h);
    cJSON *res = cJSON_CreateObject(), *ai = cJSON_AddArrayToObject(res, "allowedImperatives");
    cJSON *ep = cJSON_AddArrayToObject(res, "enabledProblemTypes");
    for (int i = 0; i < p->ndirs; i++) cJSON_AddItemToArray(ai, cJSON_CreateString(p->dirs[i]));
    int listed[NPT] = {0};
    for (int i = 0; i < p->nent; i++) {
        int k = p->ent[i].pt;
        if (k >= 0 && p->ent[i].enabled && !listed[k]) { listed[k] = 1; cJSON_AddItemToArray(ep, cJSON_CreateString(PT[k])); }
    }
    pthread_mutex_unlock(&p->mu);
    return ok_json(res);
}

/* ---------- schema ---------- */
static const char *schema_of(const cJSON *cfg) { return jstr(cfg, "configurationSchemaVersion"); }

EXPORT int32_t is_latest_schema(const char *cfgJson) {
    cJSON *c = cJSON_Parse(cfgJson ? cfgJson : "");
    const char *v = schema_of(c);
    int r = v && !strcmp(v, LATEST_SCHEMA);
    cJSON_Delete(c);
    return r;
}

/* Supported: an analyzer configuration of this or an earlier schema version. */
EXPORT int32_t is_supported_schema(const char *cfgJson) {
    cJSON *c = cJSON_Parse(cfgJson ? cfgJson : "");
    const char *v = schema_of(c);
    cJSON *data = cJSON_GetObjectItemCaseSensitive(c, "data");
    int maj = 0, min = 0, r = v && sscanf(v, "%d.%d", &maj, &min) >= 1 && maj > 0
                                 && (maj < 3 || (maj == 3 && min == 0))
                                 && cJSON_IsArray(cJSON_GetObjectItemCaseSensitive(data, "analysisEntityList"));
    cJSON_Delete(c);
    return r;
}

/* An analyzer configuration (it has analysis entities), not a rewriter one. */
EXPORT int32_t is_seldeno_configuration(const char *cfgJson) {
    cJSON *c = cJSON_Parse(cfgJson ? cfgJson : "");
    int r = cJSON_IsArray(cJSON_GetObjectItemCaseSensitive(cJSON_GetObjectItemCaseSensitive(c, "data"), "analysisEntityList"));
    cJSON_Delete(c);
    return r;
}

EXPORT RustString get_latest_schema_version(void) { return rs_str(LATEST_SCHEMA); }

EXPORT RustString convert_to_latest(const char *cfgJson) {
    cJSON *c = cJSON_Parse(cfgJson ? cfgJson : "");
    if (!cJSON_IsObject(c)) { cJSON_Delete(c); return rs_str(cfgJson ? cfgJson : ""); }
    if (cJSON_GetObjectItemCaseSensitive(c, "configurationSchemaVersion"))
        cJSON_ReplaceItemInObjectCaseSensitive(c, "configurationSchemaVersion", cJSON_CreateString(LATEST_SCHEMA));
    else cJSON_AddStringToObject(c, "configurationSchemaVersion", LATEST_SCHEMA);
    return rs_json(c);
}

EXPORT RustString get_seldeno_configs_for_version(const char *version) {
    cJSON *all = cJSON_Parse(qwl_builtin_configs), *c, *res = cJSON_CreateArray();
    cJSON_ArrayForEach(c, all) {
        const char *v = schema_of(c);
        if (version && v && !strcmp(v, version)) {
            char *s = cJSON_PrintUnformatted(c);
            cJSON_AddItemToArray(res, cJSON_CreateString(s));
            free(s);
        }
    }
    cJSON_Delete(all);
    return rs_json(res);
}

/* ---------- licence lock: stays in force ---------- */
EXPORT RustString qts_key_fingerprint(void) { return rs_str("QWL-STANDIN-QTS-KEY-1"); }
EXPORT RustString cloud_key_fingerprint(void) { return rs_str("QWL-STANDIN-CLOUD-KEY-1"); }

static char challenge[33];
static pthread_once_t challenge_once = PTHREAD_ONCE_INIT;
static void make_challenge(void) {
    unsigned char b[16] = {0};
    FILE *f = fopen("/dev/urandom", "rb");
    if (!f || fread(b, 1, sizeof b, f) != sizeof b) {
        unsigned long x = (unsigned long)time(NULL) ^ ((unsigned long)getpid() << 16);
        for (int i = 0; i < 16; i++) { x = x * 6364136223846793005UL + 1442695040888963407UL; b[i] = (unsigned char)(x >> 56); }
    }
    if (f) fclose(f);
    for (int i = 0; i < 16; i++) sprintf(challenge + 2 * i, "%02X", b[i]);
}
/* The engine is locked for the whole process: the challenge is never empty. */
EXPORT RustString challenge_code(void) {
    pthread_once(&challenge_once, make_challenge);
    return rs_str(challenge);
}

EXPORT RustString unlock(const char *responseCode) {
    (void)responseCode;
    return rs_str("The engine refused the unlock code: this stand-in accepts no unlock code.");
}
