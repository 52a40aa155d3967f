/*
 * スタブ: HandzRecoDirectionFree.dll (方向フリー手書き文字認識エンジン, ネイティブ) の代替。
 * HandzRecoDirectionFreeWrap が P/Invoke する関数のみ (cdecl, BOOL は int)。
 *
 * 辞書: HandsInkInitializeDirectory(dir) で dir/dictionary.txt (UTF-8, 形式は inkmatch.h) を読む。
 * 認識: 入力の画を点群にし、15度刻みで回した中から辞書の最も近い字を選ぶ(回転・書き順・画の向きに依らない)。
 *       正立から離れた回転と画数の違いは少し不利にする(正立の「１」と横倒しの「一」を分けるため)。
 *       距離が INK_REJECT を超える字は候補にしない(対象の字に近いものが無ければ結果は空)。
 * 対象: カテゴリのフラグが1の字、またはカスタムフィルターにある字。HandsInkInitialize でフラグは全て1、フィルターは空。
 * バウンディングボックス: 1つでもあれば、外接矩形の中心がボックスに入る画をボックスごとに1字として認識し、ボックス順に
 *       連結する(どのボックスにも入らない画は無視)。無ければ全ての画で1字。
 * 結果: tagRecognitionResult.Result は UTF-8 (Linux の Mono は PtrToStringAnsi を UTF-8 で読む)。
 *       呼び出し側は Result だけを読むため、候補情報 (Candidate, Count) は作らない (NULL, 0)。
 * カスタムフィルター: Shift_JIS の2バイト文字の並び。呼び出し側は終端 NUL を付けないため、
 *       Shift_JIS の第1バイトでないバイト(NUL を含む)で読み終える。
 */
#include "inkmatch.h"
#include <iconv.h>

#define INK_REJECT 1.0

typedef struct { int x, y; } POINT;

typedef struct {
    char *Result;
    void *Candidate;
    int Count;
} tagRecognitionResult;

enum { SRE_NoMatter = 0, SRE_NotAvailable, SRE_MemoryAlloc, SRE_FileOpen, SRE_IllegalArg, SRE_Other };

static ink_template dict[INK_MAX_TEMPLATES];
static int ndict;
static int flags[10];
static char filter[8192];              /* UTF-8 */
static ink_pt *pts;
static int npts, cappts, off[257], nstrokes;
static int boxes[64][4], nboxes;
static char result[1024];
static tagRecognitionResult rr = { result, NULL, 0 };

/* 1文字を UTF-8 と CP932 の間で変換する */
static size_t convert(const char *to, const char *from, const char *in, size_t inlen, char *out, size_t outlen)
{
    iconv_t cd = iconv_open(to, from);
    char *i = (char *)in, *o = out;
    size_t left = outlen;
    if (cd == (iconv_t)-1) return 0;
    if (iconv(cd, &i, &inlen, &o, &left) == (size_t)-1) left = outlen;
    iconv_close(cd);
    return outlen - left;
}

int HandsInkInitializeDirectory(const char *dir)
{
    char path[4096];
    FILE *f;
    snprintf(path, sizeof path, "%s/dictionary.txt", dir);
    if (!(f = fopen(path, "r"))) return SRE_FileOpen;
    ndict = ink_load(f, dict, INK_MAX_TEMPLATES);
    fclose(f);
    return SRE_NoMatter;
}

int HandsInkInitialize(void)
{
    for (int c = 0; c < 10; c++) flags[c] = 1;
    filter[0] = 0;
    npts = nstrokes = nboxes = 0;
    return ndict > 0;
}

void HandsInkClose(void)
{
    free(pts);
    pts = NULL;
    npts = cappts = nstrokes = nboxes = ndict = 0;
}

int HandsInkAddBoundingBox(int left, int top, int right, int bottom)
{
    if (nboxes == 64) return SRE_MemoryAlloc;
    boxes[nboxes][0] = left; boxes[nboxes][1] = top; boxes[nboxes][2] = right; boxes[nboxes][3] = bottom;
    nboxes++;
    return SRE_NoMatter;
}

int HandsInkAddStroke(const POINT *points, int count)
{
    if (!points || count <= 0) return SRE_IllegalArg;
    if (nstrokes == 256) return SRE_MemoryAlloc;
    if (npts + count > cappts) {
        ink_pt *p = realloc(pts, sizeof *pts * (npts + count) * 2);
        if (!p) return SRE_MemoryAlloc;
        pts = p;
        cappts = (npts + count) * 2;
    }
    for (int i = 0; i < count; i++) { pts[npts].x = points[i].x; pts[npts].y = points[i].y; npts++; }
    off[++nstrokes] = npts;
    return SRE_NoMatter;
}

int HandsInkClearAll(void) { npts = nstrokes = 0; return SRE_NoMatter; }

static int allowed(const ink_template *t)
{
    return flags[t->category] || (t->ch[0] && strstr(filter, t->ch));
}

/* 画の組(sel)を1字として認識し、結果に追加する */
static void recognize_group(const int *sel, int n)
{
    ink_pt gp[4096], cloud[INK_NP], rot[INK_NP];
    int goff[257], k = 0, i, j, best = -1;
    double score, best_score = INK_REJECT;

    goff[0] = 0;
    for (i = 0; i < n; i++) {
        for (j = off[sel[i]]; j < off[sel[i] + 1] && k < 4096; j++) gp[k++] = pts[j];
        goff[i + 1] = k;
    }
    ink_cloud(gp, goff, n, cloud);
    for (i = 0; i < ndict; i++) {
        if (!allowed(&dict[i])) continue;
        score = 1e18;
        for (int deg = 0; deg < 360; deg += 15) {
            ink_rotate(cloud, deg, rot);
            double d = ink_cloud_distance(rot, dict[i].cloud) + 0.3 * (deg <= 180 ? deg : 360 - deg) / 180.0;
            if (d < score) score = d;
        }
        score += 1.0 * abs(dict[i].nstrokes - n);
        /* 最も近い字(同点は辞書順)。INK_REJECT を超える字は候補にしない */
        if (best < 0 ? score <= INK_REJECT : score < best_score) { best = i; best_score = score; }
    }
    if (best >= 0) strncat(result, dict[best].ch, sizeof result - strlen(result) - 1);
}

void HandsInkRecognize(void)
{
    int sel[256], n, s, b;
    result[0] = 0;
    if (nstrokes == 0 || ndict == 0) return;
    if (nboxes == 0) {
        for (s = 0; s < nstrokes; s++) sel[s] = s;
        recognize_group(sel, nstrokes);
        return;
    }
    char taken[256] = { 0 };
    for (b = 0; b < nboxes; b++) {
        for (s = 0, n = 0; s < nstrokes; s++) {
            int minx = 1 << 30, miny = 1 << 30, maxx = -(1 << 30), maxy = -(1 << 30), cx, cy;
            for (int i = off[s]; i < off[s + 1]; i++) {
                if (pts[i].x < minx) minx = (int)pts[i].x;
                if (pts[i].x > maxx) maxx = (int)pts[i].x;
                if (pts[i].y < miny) miny = (int)pts[i].y;
                if (pts[i].y > maxy) maxy = (int)pts[i].y;
            }
            cx = (minx + maxx) / 2; cy = (miny + maxy) / 2;
            if (!taken[s] && cx >= boxes[b][0] && cx <= boxes[b][2] && cy >= boxes[b][1] && cy <= boxes[b][3]) { taken[s] = 1; sel[n++] = s; }
        }
        if (n > 0) recognize_group(sel, n);
    }
}

tagRecognitionResult *HandsInkGetRecognitionResult(void) { return &rr; }

void HandsInkSetHiragana(int flag) { flags[1] = flag; }
void HandsInkSetKatakana(int flag) { flags[2] = flag; }
void HandsInkSetAlphabet(int flag) { flags[3] = flag; }
void HandsInkSetJis1Kanji(int flag) { flags[4] = flag; }
void HandsInkSetJis2Kanji(int flag) { flags[5] = flag; }
void HandsInkSetNumeric(int flag) { flags[6] = flag; }
void HandsInkSetSymbol(int flag) { flags[7] = flag; }
void HandsInkSetGreek(int flag) { flags[8] = flag; }
void HandsInkSetPunctuation(int flag) { flags[9] = flag; }

void HandsInkSetCustomFilterCode(const unsigned char *code)
{
    size_t len = strlen(filter);
    for (; code && ((*code >= 0x81 && *code <= 0x9F) || (*code >= 0xE0 && *code <= 0xFC)) && code[1] >= 0x40; code += 2)
        len += convert("UTF-8", "CP932", (const char *)code, 2, filter + len, sizeof filter - len - 1 > 8 ? 8 : 0);
    filter[len] = 0;
}

void HandsInkClearCustomFilter(void) { filter[0] = 0; }
