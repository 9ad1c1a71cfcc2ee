/*
 * Stand-in for lgcore.dll, the launcher's native core, which is not in this repository.
 * It also stands for the game's account server and the game client, neither of which is rebuilt:
 * accounts, codes and servers are plain UTF-8 text files in the folder that holds this library,
 * the download source is the folder server/pack, and a game start is a line in launches.txt.
 *
 *   server/accounts.txt  account|password|points     server/codes.txt    registration CDKeys
 *   server/cdkeys.txt    key|points                  server/servers.txt  name|status
 *   server/pack/         the current client files    saved.txt           account|password
 *   launches.txt         account|server|gameRoot
 *
 * Built with gcc (on Windows MinGW-w64's, by build.bat) into a library named lgcore.dll. Strings are
 * UTF-16, output buffers are written 0-terminated within the capacity passed beside them, and 1 is
 * success.
 */
#define _GNU_SOURCE
#include <dirent.h>
#ifdef _WIN32
#include <windows.h>
#else
#include <dlfcn.h>
#endif
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport) __stdcall
#define mkdir(path, mode) mkdir(path)
#else
#define EXPORT __attribute__((visibility("default")))
#endif
#define MAX_SESSIONS 64

typedef unsigned short u16;

typedef struct
{
    char **v;
    int n;
} lines_t;

typedef struct
{
    char token[64];
    char account[256];
} session_t;

static session_t sessions[MAX_SESSIONS];
static int next_session;
static unsigned token_counter;
static char init_root[PATH_MAX];

/* ---- UTF-16 <-> UTF-8 ---- */

static char *to_utf8(const u16 *s)
{
    size_t n = 0;
    while (s && s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++)
    {
        unsigned c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | c >> 6); *p++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *p++ = (char)(0xE0 | c >> 12); *p++ = (char)(0x80 | (c >> 6 & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xF0 | c >> 18); *p++ = (char)(0x80 | (c >> 12 & 0x3F)); *p++ = (char)(0x80 | (c >> 6 & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return out;
}

/* Writes s into dst as UTF-16, 0-terminated within cap units; a pair that does not fit is left out. */
static void put(u16 *dst, int cap, const char *s)
{
    if (!dst || cap <= 0) return;
    const unsigned char *p = (const unsigned char *)s;
    int k = 0;
    while (*p)
    {
        unsigned c = *p++;
        if (c >= 0xF0) { c = (c & 0x07) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 0x0F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 0x1F) << 6; c |= *p++ & 0x3F; }
        if (c >= 0x10000)
        {
            if (k + 2 >= cap) break;
            dst[k++] = (u16)(0xD800 + ((c - 0x10000) >> 10));
            dst[k++] = (u16)(0xDC00 + ((c - 0x10000) & 0x3FF));
        }
        else
        {
            if (k + 1 >= cap) break;
            dst[k++] = (u16)c;
        }
    }
    dst[k] = 0;
}

/* ---- files beside the library ---- */

static const char *base_dir(void)
{
    static char dir[PATH_MAX];
    if (!dir[0])
    {
#ifdef _WIN32
        HMODULE self;
        GetModuleHandleExA(GET_MODULE_HANDLE_EX_FLAG_FROM_ADDRESS | GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT,
                           (LPCSTR)base_dir, &self);
        GetModuleFileNameA(self, dir, sizeof dir);
        char *slash = strrchr(dir, '\\');
#else
        Dl_info info;
        dladdr((void *)base_dir, &info);
        if (!realpath(info.dli_fname, dir)) strcpy(dir, info.dli_fname);
        char *slash = strrchr(dir, '/');
#endif
        if (slash) *slash = 0;
    }
    return dir;
}

static void path_of(char *out, const char *rel)
{
    snprintf(out, PATH_MAX, "%s/%s", base_dir(), rel);
}

static char *read_file(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc(n + 1);
    n = (long)fread(buf, 1, n, f);
    buf[n] = 0;
    fclose(f);
    if (len) *len = n;
    return buf;
}

/* The non-blank lines of a file, '\r' dropped. */
static lines_t read_lines(const char *rel)
{
    char path[PATH_MAX];
    lines_t l = {0};
    path_of(path, rel);
    char *text = read_file(path, NULL);
    if (!text) return l;
    for (char *save, *line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save))
    {
        if (!line[strspn(line, " \t")]) continue;
        l.v = realloc(l.v, sizeof(char *) * (l.n + 1));
        l.v[l.n++] = strdup(line);
    }
    free(text);
    return l;
}

static int write_lines(const char *rel, const lines_t *l)
{
    char path[PATH_MAX];
    path_of(path, rel);
    FILE *f = fopen(path, "wb");
    if (!f) return 0;
    for (int i = 0; i < l->n; i++) fprintf(f, "%s\n", l->v[i]);
    fclose(f);
    return 1;
}

static void free_lines(lines_t *l)
{
    for (int i = 0; i < l->n; i++) free(l->v[i]);
    free(l->v);
    l->v = NULL;
    l->n = 0;
}

static void remove_line(lines_t *l, int i)
{
    free(l->v[i]);
    memmove(l->v + i, l->v + i + 1, sizeof(char *) * (l->n - i - 1));
    l->n--;
}

static void insert_line(lines_t *l, int at, const char *text)
{
    l->v = realloc(l->v, sizeof(char *) * (l->n + 1));
    memmove(l->v + at + 1, l->v + at, sizeof(char *) * (l->n - at));
    l->v[at] = strdup(text);
    l->n++;
}

/* Field idx of a "a|b|c" line, empty where the line has fewer fields. */
static void field(const char *line, int idx, char *out, size_t cap)
{
    while (idx-- > 0 && line) line = (line = strchr(line, '|')) ? line + 1 : NULL;
    size_t n = line ? strcspn(line, "|") : 0;
    if (n >= cap) n = cap - 1;
    memcpy(out, line ? line : "", n);
    out[n] = 0;
}

/* The line whose first field is key, or -1. */
static int find(const lines_t *l, const char *key)
{
    char f[1024];
    for (int i = 0; i < l->n; i++)
    {
        field(l->v[i], 0, f, sizeof f);
        if (strcmp(f, key) == 0) return i;
    }
    return -1;
}

/* ---- sessions ---- */

static session_t *live(const char *token)
{
    for (int i = 0; token[0] && i < MAX_SESSIONS; i++)
        if (strcmp(sessions[i].token, token) == 0) return &sessions[i];
    return NULL;
}

static void end_session(const char *token)
{
    session_t *s = live(token);
    if (s) memset(s, 0, sizeof *s);
}

/* ---- client files ---- */

typedef struct
{
    int total, present, stale;
    lines_t stale_paths;
} scan_t;

static const char *game_root(const char *given)
{
    return given[0] ? given : init_root;
}

static int same_content(const char *a, const char *b)
{
    long na, nb;
    char *x = read_file(a, &na), *y = read_file(b, &nb);
    int same = x && y && na == nb && memcmp(x, y, na) == 0;
    free(x);
    free(y);
    return same;
}

static void scan_dir(const char *rel, const char *root, scan_t *s)
{
    char dir[PATH_MAX], packRel[PATH_MAX];
    snprintf(packRel, sizeof packRel, "server/pack%s", rel);
    path_of(dir, packRel);
    DIR *d = opendir(dir);
    if (!d) return;
    struct dirent *e;
    while ((e = readdir(d)))
    {
        if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0) continue;
        char sub[PATH_MAX], src[PATH_MAX], dst[PATH_MAX];
        struct stat st;
        snprintf(sub, sizeof sub, "%s/%s", rel, e->d_name);
        snprintf(src, sizeof src, "%s/%s", dir, e->d_name);
        if (stat(src, &st) != 0) continue;
        if (S_ISDIR(st.st_mode)) { scan_dir(sub, root, s); continue; }
        snprintf(dst, sizeof dst, "%s%s", root, sub);
        s->total++;
        if (access(dst, F_OK) == 0) s->present++;
        if (!same_content(src, dst))
        {
            s->stale++;
            insert_line(&s->stale_paths, s->stale_paths.n, sub);
        }
    }
    closedir(d);
}

/* Writes "pack|text" as XYY_CheckFiles answers; 1 only when the client is up to date. */
static int check(const char *root, char *out, size_t cap)
{
    if (!root[0])
    {
        snprintf(out, cap, "game|请先在设置中选择安装目录");
        return 0;
    }
    scan_t s = {0};
    scan_dir("", root, &s);
    free_lines(&s.stale_paths);
    if (s.total > 0 && s.present == 0)
        snprintf(out, cap, "game|本机还没有客户端，需要下载 %d 个文件", s.total);
    else if (s.stale > 0)
        snprintf(out, cap, "update|%d 个文件需要更新", s.stale);
    else
        snprintf(out, cap, "ready|客户端已是最新版本");
    return s.stale == 0;
}

static int make_parents(char *path)
{
    for (char *p = strchr(path + 1, '/'); p; p = strchr(p + 1, '/'))
    {
        *p = 0;
        int ok = mkdir(path, 0755) == 0 || errno == EEXIST;
        *p = '/';
        if (!ok) return 0;
    }
    return 1;
}

static int copy_file(const char *src, char *dst)
{
    long n;
    char *data = read_file(src, &n);
    FILE *f = data && make_parents(dst) ? fopen(dst, "wb") : NULL;
    int ok = f && fwrite(data, 1, n, f) == (size_t)n;
    if (f) ok = fclose(f) == 0 && ok;
    free(data);
    return ok;
}

/* ---- exports ---- */

EXPORT int XYY_Init(const u16 *installDir)
{
    char *dir = to_utf8(installDir);
    snprintf(init_root, sizeof init_root, "%s", dir);
    free(dir);
    return 1;
}

EXPORT void XYY_Shutdown(void)
{
    memset(sessions, 0, sizeof sessions);
}

EXPORT int XYY_Login(const u16 *acc, const u16 *pwd, u16 *token, int tokenCap, u16 *err, int errCap)
{
    char *a = to_utf8(acc), *p = to_utf8(pwd), stored[1024];
    lines_t accounts = read_lines("server/accounts.txt");
    int i = find(&accounts, a), ok = 0;
    if (i >= 0) field(accounts.v[i], 1, stored, sizeof stored);
    if (i >= 0 && a[0] && strcmp(stored, p) == 0)
    {
        session_t *s = &sessions[next_session++ % MAX_SESSIONS];
        snprintf(s->token, sizeof s->token, "tk%lx-%x-%x", (long)time(NULL), (unsigned)getpid(), ++token_counter);
        snprintf(s->account, sizeof s->account, "%s", a);
        put(token, tokenCap, s->token);
        ok = 1;
    }
    else
        put(err, errCap, "账号或密码错误");
    free_lines(&accounts);
    free(a);
    free(p);
    return ok;
}

EXPORT int XYY_ServerList(const u16 *token, u16 *text, int textCap, u16 *err, int errCap)
{
    char *t = to_utf8(token), path[PATH_MAX];
    int ok = live(t) != NULL;
    free(t);
    if (!ok)
    {
        put(err, errCap, "登录已失效，请重新登录");
        return 0;
    }
    path_of(path, "server/servers.txt");
    char *list = read_file(path, NULL);
    put(text, textCap, list ? list : "");
    free(list);
    return 1;
}

EXPORT int XYY_Register(const u16 *acc, const u16 *pwd, const u16 *code, u16 *err, int errCap)
{
    char *a = to_utf8(acc), *p = to_utf8(pwd), *c = to_utf8(code), line[2048];
    lines_t accounts = read_lines("server/accounts.txt"), codes = read_lines("server/codes.txt");
    int ci = find(&codes, c), ok = 0;
    if (!a[0] || !p[0])
        put(err, errCap, "账号和密码不能为空");
    else if (find(&accounts, a) >= 0)
        put(err, errCap, "账号已存在");
    else if (!c[0] || ci < 0)
        put(err, errCap, "注册 CDKey 无效");
    else
    {
        snprintf(line, sizeof line, "%s|%s|0", a, p);
        insert_line(&accounts, accounts.n, line);
        remove_line(&codes, ci);
        ok = write_lines("server/accounts.txt", &accounts) && write_lines("server/codes.txt", &codes);
        if (!ok) put(err, errCap, "注册失败");
    }
    free_lines(&accounts);
    free_lines(&codes);
    free(a);
    free(p);
    free(c);
    return ok;
}

EXPORT int XYY_ChangePwd(const u16 *token, const u16 *oldPwd, const u16 *newPwd, u16 *err, int errCap)
{
    char *t = to_utf8(token), *o = to_utf8(oldPwd), *n = to_utf8(newPwd), stored[1024], points[64], line[2048];
    session_t *s = live(t);
    lines_t accounts = read_lines("server/accounts.txt");
    int i = s ? find(&accounts, s->account) : -1, ok = 0;
    if (i >= 0) field(accounts.v[i], 1, stored, sizeof stored);
    if (i < 0)
        put(err, errCap, "登录已失效，请重新登录");
    else if (strcmp(stored, o) != 0)
        put(err, errCap, "原密码错误");
    else if (!n[0])
        put(err, errCap, "新密码不能为空");
    else
    {
        field(accounts.v[i], 2, points, sizeof points);
        snprintf(line, sizeof line, "%s|%s|%s", s->account, n, points);
        free(accounts.v[i]);
        accounts.v[i] = strdup(line);
        ok = write_lines("server/accounts.txt", &accounts);
        if (ok) end_session(t);
        else put(err, errCap, "修改密码失败");
    }
    free_lines(&accounts);
    free(t);
    free(o);
    free(n);
    return ok;
}

EXPORT int XYY_Redeem(const u16 *acc, const u16 *cdkey, u16 *err, int errCap, int *balance)
{
    char *a = to_utf8(acc), *k = to_utf8(cdkey), pwd[1024], points[64], line[2048];
    lines_t accounts = read_lines("server/accounts.txt"), keys = read_lines("server/cdkeys.txt");
    int i = a[0] ? find(&accounts, a) : -1, ki = k[0] ? find(&keys, k) : -1, ok = 0;
    *balance = 0;
    if (i < 0)
        put(err, errCap, "账号不存在");
    else if (ki < 0)
        put(err, errCap, "充值 CDKey 无效");
    else
    {
        field(accounts.v[i], 1, pwd, sizeof pwd);
        field(accounts.v[i], 2, points, sizeof points);
        int total = atoi(points);
        field(keys.v[ki], 1, points, sizeof points);
        total += atoi(points);
        snprintf(line, sizeof line, "%s|%s|%d", a, pwd, total);
        free(accounts.v[i]);
        accounts.v[i] = strdup(line);
        remove_line(&keys, ki);
        ok = write_lines("server/accounts.txt", &accounts) && write_lines("server/cdkeys.txt", &keys);
        if (ok) *balance = total;
        else put(err, errCap, "充值失败");
    }
    free_lines(&accounts);
    free_lines(&keys);
    free(a);
    free(k);
    return ok;
}

EXPORT int XYY_QueryPoints(const u16 *acc, const u16 *token, int *points, u16 *err, int errCap)
{
    char *a = to_utf8(acc), *t = to_utf8(token), value[64];
    session_t *s = live(t);
    lines_t accounts = read_lines("server/accounts.txt");
    int i = s && strcmp(s->account, a) == 0 ? find(&accounts, a) : -1;
    *points = 0;
    if (i >= 0)
    {
        field(accounts.v[i], 2, value, sizeof value);
        *points = atoi(value);
    }
    else
        put(err, errCap, "登录已失效，请重新登录");
    free_lines(&accounts);
    free(a);
    free(t);
    return i >= 0;
}

EXPORT int XYY_Logout(const u16 *token)
{
    char *t = to_utf8(token);
    end_session(t);
    free(t);
    return 1;
}

EXPORT int XYY_CheckFiles(const u16 *gameRoot, u16 *msg, int msgCap)
{
    char *g = to_utf8(gameRoot), out[1024];
    int ok = check(game_root(g), out, sizeof out);
    put(msg, msgCap, out);
    free(g);
    return ok;
}

EXPORT int XYY_Download(const u16 *gameRoot, u16 *msg, int msgCap)
{
    char *g = to_utf8(gameRoot), out[1024], src[PATH_MAX], dst[PATH_MAX], rel[PATH_MAX];
    const char *root = game_root(g);
    int ok = 0;
    if (!root[0])
        snprintf(out, sizeof out, "请先在设置中选择安装目录");
    else
    {
        scan_t s = {0};
        scan_dir("", root, &s);
        int copied = 0;
        for (; copied < s.stale_paths.n; copied++)
        {
            snprintf(rel, sizeof rel, "server/pack%s", s.stale_paths.v[copied]);
            path_of(src, rel);
            snprintf(dst, sizeof dst, "%s%s", root, s.stale_paths.v[copied]);
            if (!copy_file(src, dst)) break;
        }
        ok = copied == s.stale_paths.n;
        if (ok) snprintf(out, sizeof out, "已下载 %d 个文件", copied);
        else snprintf(out, sizeof out, "下载失败：%s", dst);
        free_lines(&s.stale_paths);
    }
    put(msg, msgCap, out);
    free(g);
    return ok;
}

EXPORT int XYY_Launch(const u16 *token, const u16 *account, const u16 *server, const u16 *gameRoot, u16 *err, int errCap)
{
    char *t = to_utf8(token), *a = to_utf8(account), *sv = to_utf8(server), *g = to_utf8(gameRoot), status[64], out[1024], line[PATH_MAX + 512];
    const char *root = game_root(g);
    lines_t servers = read_lines("server/servers.txt"), launches = read_lines("launches.txt");
    int i = find(&servers, sv), ok = 0;
    if (i >= 0) field(servers.v[i], 1, status, sizeof status);
    if (!live(t))
        put(err, errCap, "登录已失效，请重新登录");
    else if (i < 0 || atoi(status) != 0)
        put(err, errCap, "该区服维护中");
    else if (!check(root, out, sizeof out))
        put(err, errCap, "客户端不是最新版本，请先下载");
    else
    {
        snprintf(line, sizeof line, "%s|%s|%s", a, sv, root);
        insert_line(&launches, launches.n, line);
        ok = write_lines("launches.txt", &launches);
        if (!ok) put(err, errCap, "启动游戏失败");
    }
    free_lines(&servers);
    free_lines(&launches);
    free(t);
    free(a);
    free(sv);
    free(g);
    return ok;
}

EXPORT int XYY_LoadAccount(u16 *acc, int accCap, u16 *pwd, int pwdCap)
{
    char name[1024], password[1024];
    lines_t saved = read_lines("saved.txt");
    int ok = saved.n > 0;
    if (ok)
    {
        field(saved.v[0], 0, name, sizeof name);
        field(saved.v[0], 1, password, sizeof password);
        put(acc, accCap, name);
        put(pwd, pwdCap, password);
    }
    free_lines(&saved);
    return ok;
}

EXPORT int XYY_SaveAccount(const u16 *acc, const u16 *pwd, int remember)
{
    (void)remember; /* the caller already passes an empty password when it is not remembered */
    char *a = to_utf8(acc), *p = to_utf8(pwd), line[2048];
    lines_t saved = read_lines("saved.txt");
    int i = find(&saved, a), ok = 0;
    if (a[0])
    {
        if (i >= 0) remove_line(&saved, i);
        snprintf(line, sizeof line, "%s|%s", a, p);
        insert_line(&saved, 0, line);
        ok = write_lines("saved.txt", &saved);
    }
    free_lines(&saved);
    free(a);
    free(p);
    return ok;
}

EXPORT int XYY_ListAccounts(u16 *text, int textCap)
{
    lines_t saved = read_lines("saved.txt");
    size_t cap = 1;
    for (int i = 0; i < saved.n; i++) cap += strlen(saved.v[i]) + 1;
    char *out = calloc(cap, 1), name[1024];
    for (int i = 0; i < saved.n; i++)
    {
        field(saved.v[i], 0, name, sizeof name);
        strcat(strcat(out, name), "\n");
    }
    put(text, textCap, out);
    free(out);
    free_lines(&saved);
    return 1;
}

EXPORT int XYY_DeleteAccount(const u16 *acc)
{
    char *a = to_utf8(acc);
    lines_t saved = read_lines("saved.txt");
    int i = find(&saved, a), ok = 1;
    if (i >= 0)
    {
        remove_line(&saved, i);
        ok = write_lines("saved.txt", &saved);
    }
    free_lines(&saved);
    free(a);
    return ok;
}

EXPORT int XYY_AccountPassword(const u16 *acc, u16 *pwd, int pwdCap)
{
    char *a = to_utf8(acc), password[1024] = "";
    lines_t saved = read_lines("saved.txt");
    int i = find(&saved, a);
    if (i >= 0) field(saved.v[i], 1, password, sizeof password);
    put(pwd, pwdCap, password);
    free_lines(&saved);
    free(a);
    return i >= 0;
}
