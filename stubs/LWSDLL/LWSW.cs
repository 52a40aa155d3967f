// スタブ: 書写エンジン LWSDLL.dll (LWSDLL.LWSW, ベンダー製アセンブリ) の代替。
// ExternalToolHelper が呼ぶメンバーのみ。お手本(TEHON7)と接続設定を読み、入力画から書き順・得点・減点内容を求める。
// 画は16点に再標本化し、240x240のお手本枠で比べる(入力はキャンバスサイズから枠へ拡縮)。
// はね・はらい・とめの閾値(Hane*/Harai*/Tome*)は保持のみ: 座標だけの画とTEHON7には筆圧も終筆の形の印も無いため評価しない。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace LWSDLL
{
    /// <summary>
    /// 書写エンジン(クリーン判定)
    /// </summary>
    public class LWSW
    {
        #region 型

        /// <summary>評価状態</summary>
        public enum EvaluatedState
        {
            /// <summary>合格</summary>
            bCircle,
            /// <summary>要注意(合格点未満)</summary>
            bExclamation
        }

        /// <summary>減点理由(5,6:画の組あり、7,8:交差あり/なし)</summary>
        public enum DemeritReason
        {
            StartPoint = 0,
            EndPoint = 1,
            Angle = 2,
            Length = 3,
            Balance = 4,
            StrokeOrder = 5,
            Position = 6,
            TConnect = 7,
            LConnect = 8
        }

        /// <summary>減点内容</summary>
        public class ScoreDetail
        {
            /// <summary>減点</summary>
            public double Score;
            /// <summary>減点理由</summary>
            public DemeritReason Reason;
            /// <summary>交差あり(T字・L字)</summary>
            public bool Crossing;
            /// <summary>位置(キャンバス座標)</summary>
            public Point Location;
            /// <summary>画の組(1始まりの入力画番号)</summary>
            public int[] StrokePair;
        }

        #endregion

        /// <summary>減点理由の表示文言</summary>
        public Dictionary<DemeritReason, string> dicDemerit = new Dictionary<DemeritReason, string>
        {
            { DemeritReason.StartPoint, "始筆の位置" },
            { DemeritReason.EndPoint, "終筆の位置" },
            { DemeritReason.Angle, "画の向き" },
            { DemeritReason.Length, "画の長さ" },
            { DemeritReason.Balance, "字形のバランス" },
            { DemeritReason.StrokeOrder, "書き順" },
            { DemeritReason.Position, "画の位置関係" },
            { DemeritReason.TConnect, "T字の接し方" },
            { DemeritReason.LConnect, "L字の接し方" }
        };

        private const int FRAME = 240;
        private const int N = 16;

        private List<List<PointF[]>> tehons = new List<List<PointF[]>>();
        private List<List<int[]>> connects = new List<List<int[]>>();
        private List<Point[]> strokes = new List<Point[]>();
        private int canvasSize;
        private int tehonIndex = -1;

        private double angleTh = 20, balanceTh = 0.3, tConnectTh = 0.06, lDistanceTh = 0.08, lAngleTh = 30, scoreTh = 60, locatorTh = 0.2;
        private double haneAngleTh, haneLengthTh, haraiLengthTh, haraiPressureTh, tomeParam, haneParam, haraiParam;
        private int haraiTh;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="canvasSize">キャンバスのサイズ</param>
        /// <param name="tehonFile">お手本ファイル(TEHON7)</param>
        /// <param name="connectSettingFile">接続設定ファイル</param>
        public LWSW(int canvasSize, string tehonFile, string connectSettingFile)
        {
            this.canvasSize = canvasSize;
            var sjis = Encoding.GetEncoding("shift_jis");
            foreach (var line in File.ReadAllLines(tehonFile, sjis))
            {
                if (line.StartsWith("["))
                {
                    tehons.Add(new List<PointF[]>());
                }
                else if (line.Length > 0 && char.IsDigit(line[0]))
                {
                    var v = line.Split('\t').Take(3).Select(int.Parse).ToArray();
                    var t = tehons[tehons.Count - 1];
                    // 状態0(START_POINT)で新しい画
                    if (v[0] == 0) t.Add(new PointF[0]);
                    t[t.Count - 1] = t[t.Count - 1].Concat(new[] { new PointF(v[1], v[2]) }).ToArray();
                }
            }
            for (int i = 0; i < tehons.Count; i++)
            {
                tehons[i] = tehons[i].Select(Resample).ToList();
            }
            // 接続設定: "[字" で字の始まり(お手本と同じ順)、"T|L<TAB>画a<TAB>画b"(1始まり)
            foreach (var line in File.ReadAllLines(connectSettingFile, sjis))
            {
                if (line.StartsWith("["))
                {
                    connects.Add(new List<int[]>());
                }
                else if (line.StartsWith("T\t") || line.StartsWith("L\t"))
                {
                    var v = line.Split('\t');
                    connects[connects.Count - 1].Add(new[] { line[0] == 'T' ? 0 : 1, int.Parse(v[1]) - 1, int.Parse(v[2]) - 1 });
                }
            }
        }

        #region 設定

        public void SetCanvasSize(int canvasSize) { this.canvasSize = canvasSize; }
        public void SetTehonIndex(int index) { tehonIndex = index; }
        public void SetAngleTreshold(double v) { angleTh = v; }
        public void SetBalanceTreshold(double v) { balanceTh = v; }
        public void SetHaneAngleTreshold(double v) { haneAngleTh = v; }
        public void SetHaneLengthTreshold(double v) { haneLengthTh = v; }
        public void SetHaraiTreshold(int v) { haraiTh = v; }
        public void SetHaraiLengthTreshold(double v) { haraiLengthTh = v; }
        public void SetHaraiPressureTreshold(double v) { haraiPressureTh = v; }
        public void SetTConnectTreshold(double v) { tConnectTh = v; }
        public void SetLDistanceTreshold(double v) { lDistanceTh = v; }
        public void SetLAngleTreshold(double v) { lAngleTh = v; }
        public void SetScoreThreshold(double v) { scoreTh = v; }
        public void SetStrokeLocatorThreshold(double v) { locatorTh = v; }
        public void SetTomeParam(double v) { tomeParam = v; }
        public void SetHaneParam(double v) { haneParam = v; }
        public void SetHaraiParam(double v) { haraiParam = v; }

        #endregion

        #region 画

        public void AddStroke(Point[] stroke) { strokes.Add(stroke); }
        public void DeleteOneStroke() { if (strokes.Count > 0) strokes.RemoveAt(strokes.Count - 1); }
        public void ClearStrokes() { strokes.Clear(); }

        #endregion

        #region 判定

        /// <summary>
        /// 書き順: 入力画ごとのお手本画番号(0始まり)。お手本が無い場合は全て-1
        /// </summary>
        public int[] StrokeOrderResult()
        {
            if (strokes.Count == 0) return new int[0];
            if (tehonIndex < 0 || tehonIndex >= tehons.Count) return Enumerable.Repeat(-1, strokes.Count).ToArray();

            var t = tehons[tehonIndex];
            var input = Inputs();
            int n = t.Count, k = Math.Min(input.Count, n);
            var cost = new double[input.Count, n];
            for (int i = 0; i < input.Count; i++)
                for (int j = 0; j < n; j++)
                    cost[i, j] = Enumerable.Range(0, N).Average(s => Dist(input[i][s], t[j][s]));

            // 入力順にお手本画を重複なく割り当てる最小コスト(部分集合DP)
            var best = Enumerable.Repeat(double.MaxValue, 1 << n).ToArray();
            var from = new int[1 << n];
            best[0] = 0;
            int end = 0;
            for (int mask = 0; mask < (1 << n); mask++)
            {
                int i = Bits(mask);
                if (best[mask] == double.MaxValue) continue;
                if (i == k)
                {
                    if (best[mask] < best[end] || Bits(end) != k) end = mask;
                    continue;
                }
                for (int j = 0; j < n; j++)
                {
                    int next = mask | (1 << j);
                    if (next != mask && best[mask] + cost[i, j] < best[next])
                    {
                        best[next] = best[mask] + cost[i, j];
                        from[next] = j;
                    }
                }
            }
            var result = new int[input.Count];
            for (int i = k - 1; i >= 0; i--)
            {
                result[i] = from[end];
                end ^= 1 << from[end];
            }
            // お手本より多い画は最も近いお手本画
            for (int i = k; i < input.Count; i++)
                result[i] = Enumerable.Range(0, n).OrderBy(j => cost[i, j]).First();
            return result;
        }

        /// <summary>画数がお手本と一致するか</summary>
        public bool EqualStrokesCount()
        {
            return tehonIndex >= 0 && tehonIndex < tehons.Count && tehons[tehonIndex].Count == strokes.Count;
        }

        /// <summary>得点(100から減点を引く)</summary>
        public double GetScore()
        {
            return Math.Max(0, 100 - GetScoreDetail().Sum(d => d.Score));
        }

        /// <summary>評価状態(合格点未満、または書き順がお手本と違う時 bExclamation)</summary>
        public EvaluatedState GetEvaluatedState()
        {
            var r = StrokeOrderResult();
            return GetScore() < scoreTh || r.Where((t, i) => t != i).Any() ? EvaluatedState.bExclamation : EvaluatedState.bCircle;
        }

        /// <summary>
        /// 減点内容(画数がお手本と一致している時)
        /// </summary>
        public List<ScoreDetail> GetScoreDetail()
        {
            var details = new List<ScoreDetail>();
            var r = StrokeOrderResult();
            var t = tehons[tehonIndex];
            var input = Inputs();
            var inv = new int[t.Count];
            for (int i = 0; i < r.Length; i++) inv[r[i]] = i;
            double loc = locatorTh * FRAME;

            for (int i = 0; i < input.Count; i++)
            {
                var a = input[i];
                var b = t[r[i]];
                var mid = a[N / 2];
                Check(details, DemeritReason.StartPoint, Dist(a[0], b[0]), loc, a[0]);
                Check(details, DemeritReason.EndPoint, Dist(a[N - 1], b[N - 1]), loc, a[N - 1]);
                Check(details, DemeritReason.Angle, AngleGap(Angle(a[0], a[N - 1]), Angle(b[0], b[N - 1])), angleTh, mid);
                Check(details, DemeritReason.Length, Math.Abs(Length(a) / Math.Max(1, Length(b)) - 1), balanceTh, mid);
            }

            // 字形のバランス: 全体の外接矩形の中心と大きさ
            RectangleF ri = Bounds(input), rt = Bounds(t);
            var ci = new PointF(ri.X + ri.Width / 2, ri.Y + ri.Height / 2);
            var ct = new PointF(rt.X + rt.Width / 2, rt.Y + rt.Height / 2);
            Check(details, DemeritReason.Balance, Dist(ci, ct), loc, ci);
            Check(details, DemeritReason.Balance, Math.Abs(Math.Max(ri.Width, ri.Height) / Math.Max(1, Math.Max(rt.Width, rt.Height)) - 1), balanceTh, ci);

            // 書き順: 前後が逆の画の組
            for (int i = 0; i < r.Length; i++)
                for (int j = i + 1; j < r.Length; j++)
                    if (r[i] > r[j])
                        details.Add(Detail(DemeritReason.StrokeOrder, 10, input[j][N / 2], new[] { i + 1, j + 1 }));

            // 画の位置関係: お手本で上下(左右)がはっきりした画の組が入力で逆
            for (int p = 0; p < t.Count; p++)
                for (int q = p + 1; q < t.Count; q++)
                {
                    PointF tp = Center(t[p]), tq = Center(t[q]), ip = Center(input[inv[p]]), iq = Center(input[inv[q]]);
                    if ((Math.Abs(tq.Y - tp.Y) > FRAME * 0.05 && (tq.Y - tp.Y) * (iq.Y - ip.Y) < 0)
                        || (Math.Abs(tq.X - tp.X) > FRAME * 0.05 && (tq.X - tp.X) * (iq.X - ip.X) < 0))
                        details.Add(Detail(DemeritReason.Position, 10, iq, new[] { inv[p] + 1, inv[q] + 1 }));
                }

            // T字・L字の接し方
            if (tehonIndex < connects.Count)
            {
                foreach (var c in connects[tehonIndex])
                {
                    PointF[] ta = t[c[1]], tb = t[c[2]], ia = input[inv[c[1]]], ib = input[inv[c[2]]];
                    bool crossing = Crosses(ia, ib);
                    if (c[0] == 0)
                    {
                        // 画aの端(お手本で画bに近い方)から画bまでの距離
                        int e = ToLine(ta[0], tb) < ToLine(ta[N - 1], tb) ? 0 : N - 1;
                        Check(details, DemeritReason.TConnect, ToLine(ia[e], ib), tConnectTh * FRAME, ia[e], crossing);
                    }
                    else
                    {
                        // 角: お手本で最も近い端同士の距離と、角での2画のなす角
                        int ea = 0, eb = 0;
                        foreach (var x in new[] { 0, N - 1 })
                            foreach (var y in new[] { 0, N - 1 })
                                if (Dist(ta[x], tb[y]) < Dist(ta[ea], tb[eb])) { ea = x; eb = y; }
                        var corner = ia[ea];
                        if (!Check(details, DemeritReason.LConnect, Dist(ia[ea], ib[eb]), lDistanceTh * FRAME, corner, crossing))
                        {
                            double ti = AngleGap(Angle(ta[ea], ta[N - 1 - ea]), Angle(tb[eb], tb[N - 1 - eb]));
                            double ii = AngleGap(Angle(ia[ea], ia[N - 1 - ea]), Angle(ib[eb], ib[N - 1 - eb]));
                            Check(details, DemeritReason.LConnect, Math.Abs(ti - ii), lAngleTh, corner, crossing);
                        }
                    }
                }
            }
            return details;
        }

        #endregion

        #region 計算

        /// <summary>閾値を超えたら減点(超えた割合で10～20点)を追加する</summary>
        private bool Check(List<ScoreDetail> details, DemeritReason reason, double value, double threshold, PointF at, bool crossing = false)
        {
            if (value <= threshold) return false;
            var d = Detail(reason, Math.Round(Math.Min(20, 10 * value / Math.Max(threshold, 1e-6))), at, null);
            d.Crossing = crossing;
            details.Add(d);
            return true;
        }

        private ScoreDetail Detail(DemeritReason reason, double score, PointF at, int[] pair)
        {
            return new ScoreDetail
            {
                Score = score,
                Reason = reason,
                Location = new Point((int)Math.Round(at.X * canvasSize / FRAME), (int)Math.Round(at.Y * canvasSize / FRAME)),
                StrokePair = pair
            };
        }

        /// <summary>入力画をお手本枠へ拡縮して再標本化</summary>
        private List<PointF[]> Inputs()
        {
            double rate = (double)FRAME / canvasSize;
            return strokes.Select(s => Resample(s.Select(p => new PointF((float)(p.X * rate), (float)(p.Y * rate))).ToArray())).ToList();
        }

        /// <summary>弧長で等間隔なN点に再標本化</summary>
        private static PointF[] Resample(PointF[] pts)
        {
            var result = new PointF[N];
            double total = 0;
            for (int i = 1; i < pts.Length; i++) total += Dist(pts[i - 1], pts[i]);
            int seg = 1;
            double done = 0;
            for (int s = 0; s < N; s++)
            {
                double target = total * s / (N - 1);
                while (seg < pts.Length - 1 && done + Dist(pts[seg - 1], pts[seg]) < target) { done += Dist(pts[seg - 1], pts[seg]); seg++; }
                if (pts.Length < 2) { result[s] = pts[0]; continue; }
                double len = Dist(pts[seg - 1], pts[seg]);
                double f = len > 0 ? Math.Min(1, (target - done) / len) : 0;
                result[s] = new PointF((float)(pts[seg - 1].X + (pts[seg].X - pts[seg - 1].X) * f), (float)(pts[seg - 1].Y + (pts[seg].Y - pts[seg - 1].Y) * f));
            }
            return result;
        }

        private static double Dist(PointF a, PointF b) { return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y)); }
        private static double Angle(PointF a, PointF b) { return Math.Atan2(b.Y - a.Y, b.X - a.X) * 180 / Math.PI; }
        private static double AngleGap(double a, double b) { var d = Math.Abs(a - b) % 360; return d > 180 ? 360 - d : d; }
        private static double Length(PointF[] s) { return Enumerable.Range(1, s.Length - 1).Sum(i => Dist(s[i - 1], s[i])); }
        private static PointF Center(PointF[] s) { return new PointF(s.Average(p => p.X), s.Average(p => p.Y)); }
        private static int Bits(int v) { int c = 0; for (; v != 0; v &= v - 1) c++; return c; }

        private static RectangleF Bounds(List<PointF[]> strokes)
        {
            var all = strokes.SelectMany(s => s).ToList();
            float l = all.Min(p => p.X), t = all.Min(p => p.Y);
            return new RectangleF(l, t, all.Max(p => p.X) - l, all.Max(p => p.Y) - t);
        }

        /// <summary>点から折れ線までの距離</summary>
        private static double ToLine(PointF p, PointF[] s)
        {
            double min = double.MaxValue;
            for (int i = 1; i < s.Length; i++)
            {
                double dx = s[i].X - s[i - 1].X, dy = s[i].Y - s[i - 1].Y, len = dx * dx + dy * dy;
                double f = len > 0 ? Math.Max(0, Math.Min(1, ((p.X - s[i - 1].X) * dx + (p.Y - s[i - 1].Y) * dy) / len)) : 0;
                min = Math.Min(min, Dist(p, new PointF((float)(s[i - 1].X + dx * f), (float)(s[i - 1].Y + dy * f))));
            }
            return min;
        }

        /// <summary>2つの折れ線が交差するか</summary>
        private static bool Crosses(PointF[] a, PointF[] b)
        {
            Func<PointF, PointF, PointF, double> side = (o, p, q) => (p.X - o.X) * (q.Y - o.Y) - (p.Y - o.Y) * (q.X - o.X);
            for (int i = 1; i < a.Length; i++)
                for (int j = 1; j < b.Length; j++)
                    if (side(a[i - 1], a[i], b[j - 1]) * side(a[i - 1], a[i], b[j]) < 0
                        && side(b[j - 1], b[j], a[i - 1]) * side(b[j - 1], b[j], a[i]) < 0)
                        return true;
            return false;
        }

        #endregion
    }
}
