/*
 * スタブ: MathematicalExpressionDLL.dll (手書き数式認識エンジン, ネイティブ) の代替。
 * MathExpressionWrap が P/Invoke する関数のみ (cdecl, BOOL は int)。
 *
 * 認識: 画を左端の順に並べ、x の範囲が重なる画を1つの記号にまとめ(例: + = ÷ は1記号)、
 *       各記号を下の字形(0～9 + - = × ÷)と点群距離(stubs/HandzRecoDirectionFree/inkmatch.h, 回転なし)で照合し、
 *       左から右へ連結した式を返す。× ÷ は UTF-8 (Linux の Mono は StringBuilder を UTF-8 で読む)。
 * choose_categary: 記号の種類はこの1組だけなので使わない。
 * 認識器の状態は1つ(ハンドルは HandsInkCloseRecognizer の照合にだけ使う)。
 */
#include "inkmatch.h"

enum { SRE_NoMatter = 0, SRE_NotAvailable, SRE_MemoryAlloc, SRE_FileOpen, SRE_IllegalArg, SRE_Other };

typedef struct { int x, y; } POINT;

/* 記号の字形(100x100 の枠、形式は inkmatch.h の辞書) */
static const char *symbols =
    "[0]\tNUMERIC\n50,5 25,15 18,50 25,85 50,95 75,85 82,50 75,15 50,5\n"
    "[1]\tNUMERIC\n50,5 50,95\n"
    "[2]\tNUMERIC\n20,30 35,10 60,8 78,25 75,45 20,95 85,95\n"
    "[3]\tNUMERIC\n20,15 60,8 78,25 50,48 80,70 60,95 20,88\n"
    "[4]\tNUMERIC\n55,5 15,65 85,65\n62,35 62,95\n"
    "[5]\tNUMERIC\n25,5 22,45 55,40 78,60 70,88 20,92\n25,5 80,5\n"
    "[6]\tNUMERIC\n70,5 35,35 22,70 40,95 70,88 75,62 45,55 25,70\n"
    "[7]\tNUMERIC\n15,8 85,8 45,95\n"
    "[8]\tNUMERIC\n50,50 25,30 50,5 75,30 50,50 20,75 50,95 80,75 50,50\n"
    "[9]\tNUMERIC\n75,30 50,50 25,30 50,5 75,30 70,95\n"
    "[+]\tSYMBOL\n10,50 90,50\n50,10 50,90\n"
    "[-]\tSYMBOL\n10,50 90,50\n"
    "[=]\tSYMBOL\n10,35 90,35\n10,65 90,65\n"
    "[\xc3\x97]\tSYMBOL\n15,15 85,85\n85,15 15,85\n"
    "[\xc3\xb7]\tSYMBOL\n10,50 90,50\n50,20\n50,80\n";

static ink_template shapes[32];
static int nshapes;
static int handle;
static ink_pt *strokes[256];
static int lengths[256], count;

void *HandsInkCreateRecognizer(void)
{
    FILE *f = fmemopen((void *)symbols, strlen(symbols), "r");
    nshapes = ink_load(f, shapes, 32);
    fclose(f);
    count = 0;
    return &handle;
}

int HandsInkCloseRecognizer(void *engineHandle)
{
    if (engineHandle != &handle) return SRE_IllegalArg;
    for (int i = 0; i < 256; i++) { free(strokes[i]); strokes[i] = NULL; lengths[i] = 0; }
    count = 0;
    return SRE_NoMatter;
}

/* count1 番目(1始まり)の画を置く */
int HandsInkAdd1Stroke(const POINT *points, int point_num, int count1)
{
    ink_pt *p;
    if (!points || point_num <= 0 || count1 < 1 || count1 > 256) return 0;
    if (!(p = realloc(strokes[count1 - 1], sizeof *p * point_num))) return 0;
    for (int i = 0; i < point_num; i++) { p[i].x = points[i].x; p[i].y = points[i].y; }
    strokes[count1 - 1] = p;
    lengths[count1 - 1] = point_num;
    return 1;
}

/* 1～count 番目の画を認識対象にする */
int HandsInkAddStrokes(int count_)
{
    if (count_ < 0 || count_ > 256) return SRE_IllegalArg;
    for (int i = 0; i < count_; i++) if (!strokes[i]) return SRE_IllegalArg;
    count = count_;
    return SRE_NoMatter;
}

static double minx(int s) { double m = 1e18; for (int i = 0; i < lengths[s]; i++) m = fmin(m, strokes[s][i].x); return m; }
static double maxx(int s) { double m = -1e18; for (int i = 0; i < lengths[s]; i++) m = fmax(m, strokes[s][i].x); return m; }

void HandsInkRecognize(int choose_categary, char *buf, int nSize)
{
    int order[256], i, j, n = 0;
    char best[1024] = "";
    for (i = 0; i < count; i++) {
        for (j = i; j > 0 && minx(order[j - 1]) > minx(i); j--) order[j] = order[j - 1];
        order[j] = i;
    }
    /* x の範囲が重なる画をまとめて1記号 */
    for (i = 0; i < count && n < 64; n++) {
        ink_pt pts[4096], cloud[INK_NP];
        int off[65], k = 0, ns = 0;
        double right = maxx(order[i]);
        off[0] = 0;
        for (; i < count && (ns == 0 || minx(order[i]) <= right) && ns < 64; i++) {
            right = fmax(right, maxx(order[i]));
            for (j = 0; j < lengths[order[i]] && k < 4096; j++) pts[k++] = strokes[order[i]][j];
            off[++ns] = k;
        }
        ink_cloud(pts, off, ns, cloud);
        double d1 = 1e18;
        int first = 0;
        for (j = 0; j < nshapes; j++) {
            double d = ink_cloud_distance(cloud, shapes[j].cloud) + 1.0 * abs(shapes[j].nstrokes - ns);
            if (d < d1) { d1 = d; first = j; }
        }
        strcat(best, shapes[first].ch);
    }
    if (buf && nSize > 0) { strncpy(buf, best, nSize - 1); buf[nSize - 1] = 0; }
}
