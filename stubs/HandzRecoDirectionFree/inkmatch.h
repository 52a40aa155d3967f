/*
 * スタブ共通部: HandzRecoDirectionFree.dll / MathematicalExpressionDLL.dll の代替が使う手書き照合。
 * 画を合計 INK_NP 点に再標本化(各画に最低1点、残りは長さに比例)し、重心を原点・外接矩形の長辺を1に正規化して、
 * 点群同士を貪欲に対応付けた距離(書き順・画の向きに依らない)で比べる。
 *
 * 辞書(テンプレート)のテキスト形式 (UTF-8):
 *   # で始まる行・空行は無視
 *   [字]<TAB>カテゴリ          字の始まり。カテゴリは HIRAGANA KATAKANA ALPHABET JIS1KANJI JIS2KANJI
 *                              NUMERIC SYMBOL GREEK PUNCTUATION のいずれか
 *   x,y x,y x,y ...            1行に1画(任意の座標系、y は下向き)
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

#define INK_NP 32
#define INK_MAX_TEMPLATES 256

typedef struct { double x, y; } ink_pt;

typedef struct {
    char ch[8];          /* UTF-8 の1文字 */
    int category;        /* ink_categories の添字(1～9) */
    int nstrokes;
    ink_pt cloud[INK_NP];
} ink_template;

/* HandzRecoDirectionFreeWrap.CharacterCategory と同じ並び */
static const char *ink_categories[] = { "ALL", "HIRAGANA", "KATAKANA", "ALPHABET", "JIS1KANJI",
    "JIS2KANJI", "NUMERIC", "SYMBOL", "GREEK", "PUNCTUATION" };

static double ink_dist(ink_pt a, ink_pt b) { return hypot(a.x - b.x, a.y - b.y); }

/* 点群の重心を原点、外接矩形の長辺を1にする */
static void ink_normalize(ink_pt *p)
{
    double minx = 1e18, miny = 1e18, maxx = -1e18, maxy = -1e18, cx = 0, cy = 0, scale;
    int i;
    for (i = 0; i < INK_NP; i++) {
        cx += p[i].x / INK_NP; cy += p[i].y / INK_NP;
        minx = fmin(minx, p[i].x); maxx = fmax(maxx, p[i].x);
        miny = fmin(miny, p[i].y); maxy = fmax(maxy, p[i].y);
    }
    scale = fmax(maxx - minx, maxy - miny);
    if (scale <= 0) scale = 1;
    for (i = 0; i < INK_NP; i++) { p[i].x = (p[i].x - cx) / scale; p[i].y = (p[i].y - cy) / scale; }
}

/* 画(pts の off[s]～off[s+1]-1)を正規化した INK_NP 点の点群にする */
static void ink_cloud(const ink_pt *pts, const int *off, int ns, ink_pt *out)
{
    double len[64], total = 0;
    int s, i, k = 0, longest = 0, share[64], rest = INK_NP - ns;
    if (ns > 64) ns = 64;
    for (s = 0; s < ns; s++) {
        len[s] = 0;
        for (i = off[s] + 1; i < off[s + 1]; i++) len[s] += ink_dist(pts[i - 1], pts[i]);
        total += len[s];
        if (len[s] > len[longest]) longest = s;
    }
    for (s = 0, i = 0; s < ns; s++) { share[s] = 1 + (total > 0 ? (int)(rest * len[s] / total) : rest / ns); i += share[s]; }
    share[longest] += INK_NP - i;
    for (s = 0; s < ns; s++) {
        int a = off[s], n = off[s + 1] - off[s], seg = a + 1, j;
        double done = 0;
        for (j = 0; j < share[s]; j++) {
            double target = share[s] > 1 ? len[s] * j / (share[s] - 1) : 0, f, l;
            if (n < 2) { out[k++] = pts[a]; continue; }
            while (seg < a + n - 1 && done + ink_dist(pts[seg - 1], pts[seg]) < target) { done += ink_dist(pts[seg - 1], pts[seg]); seg++; }
            l = ink_dist(pts[seg - 1], pts[seg]);
            f = l > 0 ? fmin(1, (target - done) / l) : 0;
            out[k].x = pts[seg - 1].x + (pts[seg].x - pts[seg - 1].x) * f;
            out[k].y = pts[seg - 1].y + (pts[seg].y - pts[seg - 1].y) * f;
            k++;
        }
    }
    ink_normalize(out);
}

/* 点群を原点まわりに deg 度回し、回した後の外接矩形で正規化し直す */
static void ink_rotate(const ink_pt *in, double deg, ink_pt *out)
{
    double r = deg * M_PI / 180, c = cos(r), s = sin(r);
    int i;
    for (i = 0; i < INK_NP; i++) { out[i].x = in[i].x * c - in[i].y * s; out[i].y = in[i].x * s + in[i].y * c; }
    ink_normalize(out);
}

/* a の各点を b の未使用の最近点へ貪欲に対応付けた重み付き距離(開始点を変えた最小) */
static double ink_greedy(const ink_pt *a, const ink_pt *b)
{
    double best = 1e18;
    int start, i, j;
    for (start = 0; start < INK_NP; start += 4) {
        char used[INK_NP] = { 0 };
        double sum = 0;
        for (i = 0; i < INK_NP; i++) {
            int p = (start + i) % INK_NP, near = -1;
            double d = 1e18;
            for (j = 0; j < INK_NP; j++)
                if (!used[j] && ink_dist(a[p], b[j]) < d) { d = ink_dist(a[p], b[j]); near = j; }
            used[near] = 1;
            sum += (1 - (double)i / INK_NP) * d;
        }
        if (sum < best) best = sum;
    }
    return best;
}

/* 点群同士の距離(両方向の小さい方) */
static double ink_cloud_distance(const ink_pt *a, const ink_pt *b)
{
    return fmin(ink_greedy(a, b), ink_greedy(b, a));
}

/* 辞書を読む。読めた字の数を返す */
static int ink_load(FILE *f, ink_template *t, int max)
{
    char line[4096];
    ink_pt pts[2048];
    int off[65], ns = 0, n = 0, np = 0;
    for (;;) {
        char *ok = fgets(line, sizeof line, f);
        if (!ok || line[0] == '[') {
            if (n > 0 && ns > 0) ink_cloud(pts, off, ns, t[n - 1].cloud);
            if (n > 0) t[n - 1].nstrokes = ns;
            if (!ok || n == max) break;
            char *close = strchr(line, ']'), *cat = close ? strchr(close, '\t') : NULL;
            if (!close || !cat || close - line - 1 >= (int)sizeof t[n].ch) continue;
            memset(&t[n], 0, sizeof t[n]);
            memcpy(t[n].ch, line + 1, close - line - 1);
            cat++;
            cat[strcspn(cat, "\r\n")] = 0;
            for (int c = 1; c < 10; c++) if (strcmp(cat, ink_categories[c]) == 0) t[n].category = c;
            n++; ns = 0; np = 0; off[0] = 0;
        } else if (n > 0 && ns < 64 && (line[0] == '-' || (line[0] >= '0' && line[0] <= '9'))) {
            char *p = line;
            double x, y;
            int used;
            while (np < 2048 && sscanf(p, " %lf,%lf%n", &x, &y, &used) == 2) { pts[np].x = x; pts[np].y = y; np++; p += used; }
            if (np > off[ns]) off[++ns] = np;
        }
    }
    return n;
}
