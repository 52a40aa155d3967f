/*
 * Matches a handwritten kanji, given as strokes of points, against model characters read from a
 * Shift-JIS text file, and works out which model stroke each written stroke corresponds to.
 * Initialize must run first to fill tehon_patterns and tehon_characters, which later calls index
 * by model number. Matching sizes the search tables with Set and scales and centers the input with
 * normalization. It then runs a beam search over bitmasks of used model strokes in
 * GetCubeSearchOptimumRoute and Search, where each stroke pair's cost comes from mabiki's
 * resampling, point distances and 8-way direction gaps. The G, G_memo, mbeam, nbeam and pass
 * fields are scratch state shared by these calls, so searches on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;

/// <summary>
/// Eight compass directions, coded so that going counter-clockwise from RIGHT runs 0, 1, 2, 3, 4
/// and then -3, -2, -1; this lets GetDirectionGap turn a code difference into a ring distance, and
/// GetDirection never returns DEFAULT.
/// </summary>
enum Direction : sbyte
{
    DEFAULT = 9,
    RIGHT = 0,
    UPPER_RIGHT = 1,
    UPPER = 2,
    UPPER_LEFT = 3,
    LEFT = 4,
    LOWER_RIGHT = -1,
    LOWER = -2,
    LOWER_LEFT = -3
};

// お手本ファイル(TEHON7)の1列目: 点の状態
enum STROKE_POINT_STATE
{
    START_POINT = 0,
    ON_WAY = 1,
    STOP_POINT = 2,
    STARTSTOP_POINT = 3,
    SINGLE = 4
};

namespace StrokeOrderCheck
{
    public class MatchingStrokeOrder
    {
        /// <summary>
        /// Side of the square frame the input is centered in by normalization, so the center is
        /// (120, 120).
        /// </summary>
        int frameSize = 240;
        /// <summary>
        /// Perpendicular distance a point must exceed, in the units of the scaled points, to become
        /// a key point in GetCharacteristic.
        /// </summary>
        const int MIN_DISTANCE = 10;

        /// <summary>
        /// Least known cost to reach each bitmask of used model strokes, where bit k-1 set means
        /// model stroke k is already matched; 1000000 marks an unreached mask, and Set replaces
        /// these arrays with ones sized to the model.
        /// </summary>
        int[] G = new int[1050000];
        /// <summary>
        /// Predecessor mask for each mask in G, followed backwards at the end of Search to rebuild
        /// the order.
        /// </summary>
        int[] G_memo = new int[1050000];
        /// <summary>
        /// Number of masks queued at each search level, where level i means the first i input
        /// strokes are matched.
        /// </summary>
        int[] mbeam = new int[20];
        /// <summary>
        /// Masks queued per level; level i can hold up to C(n, i) distinct masks, and for 20
        /// strokes the largest, C(20, 10), is 184756, within the second dimension.
        /// </summary>
        uint[,] nbeam = new uint[20, 190000];
        /// <summary>
        /// After Search, pass[i] is the mask of model strokes used by the first i input strokes on
        /// the cheapest path, so pass[0] is 0 and pass[n] has all n bits set.
        /// </summary>
        int[] pass = new int[20];

        /// <summary>
        /// Relative path, resolved against the process's current directory when the file is opened.
        /// </summary>
        string tehon_path = @".\TEHON\TEHON7_SchoolKanji1-6.txt";

        /// <summary>
        /// Models in file order: each model is a list of strokes, and each stroke a list of points.
        /// </summary>
        private List<List<List<Point>>> tehon_patterns =
            new List<List<List<Point>>>();

        /// <summary>
        /// Character taken from each header line, kept at the same index as its model in
        /// tehon_patterns.
        /// </summary>
        private List<char> tehon_characters = new List<char>();

        public void Initialize()
        {
            SetTehonPattern(tehon_patterns, tehon_characters);
        }

        /// <summary>
        /// Reads the model file line by line: a line starting with '[' opens a new model, and a
        /// line starting with a digit is split on tabs into a state code and x, y coordinates, with
        /// later fields ignored. Points always go into the last stroke of the last model, so the
        /// file must have a '[' header before any point line and each model must begin with a
        /// START_POINT line. Lines whose first character is neither a digit nor '[' are skipped.
        /// </summary>
        private void SetTehonPattern(List<List<List<Point>>> tehon_patterns,
            List<char> tehon_characters)
        {
            StreamReader file_stream =
                new StreamReader(tehon_path, Encoding.GetEncoding("shift_jis"));

            char splitter = '\t';

            // 見本の履歴を読み込み
            // (例)M1H41_0001.000	18	-1190	1150
            string readline_buffer = null;
            string[] readline_buffers = new string[3];
            int[] point = new int[3];
            for (readline_buffer = file_stream.ReadLine();
                file_stream != null && readline_buffer != null;
                readline_buffer = file_stream.ReadLine())
            {
                if (readline_buffer[0] >= '0' && readline_buffer[0] <= '9')
                {
                    readline_buffers = readline_buffer.Split(splitter);

                    for (int i = 0; i < 3; i++)
                    {
                        // int.Parse throws on a field that is not an integer, and a line with
                        // fewer than three fields throws on the array index.
                        point[i] = int.Parse(readline_buffers[i]);
                    }

                    // Only START_POINT opens a new stroke; every other state, SINGLE included,
                    // just adds its point to the stroke already open.
                    switch (point[0])
                    {
                        // 始点
                        case (int)STROKE_POINT_STATE.START_POINT:
                            tehon_patterns[tehon_patterns.Count - 1].Add(
                                new List<Point>());
                            // 毎回ストローク数を数えるのは処理が遅くなるのでやめ
                            break;
                        // 途中
                        case (int)STROKE_POINT_STATE.ON_WAY:
                            break;
                        // 止点
                        case (int)STROKE_POINT_STATE.STOP_POINT:
                            break;
                        // 始点&止点
                        case (int)STROKE_POINT_STATE.STARTSTOP_POINT:
                            break;
                        // 単一点(TEHON7追加)
                        case (int)STROKE_POINT_STATE.SINGLE:
                            break;
                    }
                    tehon_patterns[tehon_patterns.Count - 1][
                        tehon_patterns[tehon_patterns.Count - 1].Count - 1].Add(
                            new Point(point[1], point[2]));
                }
                else if (readline_buffer[0] == '[')
                {
                    // お手本同士を区別するように空行を挿入
                    tehon_patterns.Add(new List<List<Point>>());

                    // お手本の文字を読み込み
                    tehon_characters.Add(readline_buffer[1]);
                }
            }
            file_stream.Close();
        }

        /// <summary>
        /// Resizes the search tables for a model with num strokes: G and G_memo get one slot per
        /// bitmask plus one, 2^num + 1, and the per-level arrays get num + 1 rows for levels 0 to
        /// num. For 10 strokes that is 1025 slots and 11 levels, and any earlier search results are
        /// dropped.
        /// </summary>
        public void Set(int num)
        {

            int N = (int)Math.Pow(2, num);

            G = new int[N + 1];

            G_memo = new int[N + 1];

            mbeam = new int[num + 1];
            nbeam = new uint[num + 1, 190000];

            pass = new int[num + 1];
        }

        /// <summary>
        /// True when tehon_num is no greater than the last model index; with 80 models, 79 gives
        /// true and 80 gives false.
        /// </summary>
        public bool CheckTehonId(int tehon_num)
        {
            if (GetTehonPatternCount() - 1 < tehon_num)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matching and Search size and index by the model's stroke count but read input strokes by
        /// position, so they rely on this equality holding.
        /// </summary>
        public bool CheckStrokeCount(int current_number, int input_stCount)
        {
            if (tehon_patterns[current_number].Count == input_stCount)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns route, where route[i] is the 1-based model stroke that input stroke i was
        /// matched to and route[0] is -1. Each entry comes from the single bit the cheapest path
        /// adds between pass[i-1] and pass[i].
        /// </summary>
        public int[] Matching(int current_num, List<List<Point>> input_pat)
        {
            List<List<Point>> tehon_pat = tehon_patterns[current_num];
            Set(tehon_pat.Count);

            List<List<Point>> input_norm = normalization(input_pat, current_num, frameSize);
            int[] pass = GetCubeSearchOptimumRoute(current_num, input_norm);

            // Mask before the current input stroke, so pass[i+1] - standard is exactly the newly
            // added bit.
            int standard = 0;
            int[] route = new int[input_pat.Count + 1];

            route[0] = -1;
            //標本をpat[i]とすると、
            //pat[i]の次の書き順があっているかどうかを知るためには
            //standardに含まれているかどうか調べる
            //含まれていないときは追加
            //含まれている場合はstandardに含まれていない最後の番号
            //pat[i]はお手本と同じ筆画数であることが確定している

            for (int i = 0; i < tehon_pat.Count; i++)
            {
                // Both branches yield log2 of the added bit plus one: this branch when input
                // stroke i+1 took model stroke i+1, the other via CalcRePow. With three strokes
                // and pass 0, 2, 3, 7, the differences 2, 1, 4 give route -1, 2, 1, 3, so the
                // first two strokes were written in swapped order.
                if (pass[i + 1] - standard == (int)Math.Pow(2, i))
                {
                    //単に足した筆画を追加
                    route[i + 1] = i + 1;
                }
                else
                {
                    int sum = pass[i + 1] - standard;
                    int re_pow = CalcRePow(sum);
                    //余計な筆画を含んでいる
                    //re_powの筆画を含んでいたら修正
                    route[i + 1] = re_pow + 1;
                }

                standard = pass[i + 1];
            }

            return route;
        }

        /// <summary>
        /// Resets the tables for input_strokes.Count strokes, runs Search, and returns the pass
        /// field itself rather than a copy. G[0] = 0 makes the empty mask at level 0 the only start
        /// state, and every other mask starts at 1000000, which Search treats as unreached.
        /// </summary>
        public int[] GetCubeSearchOptimumRoute(int tehon_num,
            List<List<Point>> input_strokes)
        {
            // お手本の文字、印象を読み込む
            List<List<Point>> tehon_strokes = tehon_patterns[tehon_num];

            int input_count = input_strokes.Count;

            G[0] = 0;
            for (int i = 1; i < (int)Math.Pow(2, input_count); i++)
            {
                G[i] = 1000000; //最小コストを保存するためのテーブル
                G_memo[i] = 1000000;  //ひとつ前の状態を保存するテーブル
            }

            //開始時点で1筆書いた状態、ある筆順を指定したとき、
            //開始時点では1点から書いているので開始時点ではmbeam[0]=1
            mbeam[0] = 1;
            //i筆書いた状態
            nbeam[0, 0] = 0;

            //各筆順を保存するテーブル
            for (int i = 0; i < pass.Length; i++)
            {
                pass[i] = 1000000;
            }

            //いい手順を見つけるための手続き
            Search(tehon_strokes, input_strokes);

            return pass;
        }

        /// <summary>
        /// 最小コストの書き順を検索する
        /// </summary>
        /// <param name="tehon_strokes"></param>
        /// <param name="input_strokes"></param>
        /// <returns></returns>
        public int Search(List<List<Point>> tehon_strokes,
            List<List<Point>> input_strokes)
        {
            // Beam search by level: level i holds masks reached after the first i input strokes,
            // and each step extends a mask by one unused model stroke at the cost of pairing input
            // stroke i with it. A mask costing more than e = 300 above the least cost reached at
            // the previous level is not expanded. Returns the cost of the full mask and fills pass
            // with the cheapest path by following G_memo backwards.
            int e = 300;
            int p = 0;

            for (int i = 1; i <= input_strokes.Count; i++)
            {
                // At level 1, p is 0, so the limit is 300 and G[0] = 0 passes; at later levels p
                // is the least cost reached at the previous level.
                int temp_max = p + e;//中枢の幅
                p = 1000000;
                int num = 0;
                //cの各要素に対して、調べる。
                for (int j = 0; j < mbeam[i - 1]; j++)
                {
                    //ひとつ前の状態を記録する値
                    UInt32 pre_path = nbeam[i - 1, j];

                    int temp = G[(int)pre_path];//始点からある状態までのコストをtempに代入

                    if (temp <= temp_max)
                    {
                        for (int k = 1; k <= tehon_strokes.Count; k++)
                        {
                            // A clear bit k-1 means model stroke k is still free for input stroke
                            // i.
                            if ((pre_path & (UInt32)Math.Pow(2, k - 1)) == 0)
                            {
                                //１筆選ぶ
                                UInt32 n = pre_path | (UInt32)Math.Pow(2, k - 1);

                                // A mask still at the sentinel has not been queued for this level
                                // yet; once its cost is written to G below, later predecessors
                                // reaching it do not queue it again.
                                if (this.G[(int)n] >= 999999)
                                {
                                    nbeam[i, num] = n;
                                    num++;
                                }

                                //お手本のベクトル
                                List<Point> stroke_tehon = tehon_strokes[k - 1];
                                List<Point> stroke_input = input_strokes[i - 1];


                                //まずは、書き順の違いを考慮せずにお手本と入力パターンのストローク間の差を導出

                                double move_distance = 0;        //移動量
                                double direction_gap = 0;        //方向のズレ
                                List<int> direction_buffers = new List<int>();

                                //お手本とゴロンベクトルを同じサイズに揃える。
                                stroke_input = mabiki(stroke_input, stroke_tehon.Count, ref direction_buffers);

                                int s = 0;
                                // Compares points pairwise up to the shorter list's length minus
                                // one, so s ends as the number of pairs compared.
                                for (; s < stroke_input.Count - 1 && s < stroke_tehon.Count - 1; s++)
                                {
                                    move_distance += (GetDistance(stroke_tehon[s], stroke_input[s]));//整えたあとの間隔の長さを足してく

                                    // The input direction is that of the key-point segment the
                                    // resampled point lies on, while the model's comes from its
                                    // own consecutive points.
                                    int dir_a = direction_buffers[s];
                                    int dir_b = GetDirection(stroke_tehon[s], stroke_tehon[s + 1]);
                                    int dir_gap = GetDirectionGap(dir_b, dir_a);
                                    direction_gap += dir_gap;

                                }

                                //中心から遠いほどcostがあがるようにしてしまっている
                                int cost = (int)Math.Round((move_distance * Math.Sqrt(direction_gap + 1) / s), MidpointRounding.AwayFromZero);

                                // cost is the mean point distance scaled by sqrt(total direction
                                // gap + 1), rounded away from zero; distances summing to 200 over
                                // s = 10 pairs with total gap 8 give 200 * 3 / 10 = 60. temp2 adds
                                // it to the cost of reaching pre_path.
                                int temp2 = temp + cost;

                                //現在の状態を記録する
                                if (this.G[(int)n] > temp2)
                                {
                                    //現在の状態でのコストを保存
                                    this.G[(int)n] = temp2;
                                    //前の状態を保存
                                    G_memo[(int)n] = (int)pre_path;
                                }

                                // p takes the least cost reached at this level, including costs
                                // that did not improve G, and sets the next level's pruning limit.
                                if (temp2 < p) p = temp2;
                            }
                        }
                    }
                }



                mbeam[i] = num;
            }

            // Full mask with one bit per input stroke; three strokes give 7.
            int v = this.G[(int)Math.Pow(2, input_strokes.Count) - 1];

            int state = ((int)Math.Pow(2, input_strokes.Count)) - 1;//[2]^input_strokes - 1
            pass[input_strokes.Count] = state;

            // Walks predecessors down from the full mask: pass[i] gets the mask before input
            // stroke i+1, ending with pass[0] = 0, since every level-1 mask is reached only from
            // the empty mask.
            for (int i = input_strokes.Count - 1; i >= 0; i--)
            {
                pass[i] = G_memo[state];
                state = G_memo[state];
            }


            return v;
        }

        //2度書きなどのごろんベクトルの冗長をけす。
        public List<Point> mabiki(List<Point> stroke, int count, ref List<int> directions)
        {
            // Rebuilds the stroke from its key points so its length is near count. Each key
            // point's index is scaled by count / stroke.Count, and each pair of key points becomes
            // its start point plus that many evenly spaced points on the straight line to the
            // next. directions is replaced by a list of the same length holding each point's
            // segment direction. Inner key points appear twice, as the end of one segment and the
            // start of the next.
            List<Point> Important_List = new List<Point>();
            List<int> index_buffer = new List<int>();

            GetCharacteristic(stroke, ref Important_List, ref index_buffer);

            //お手本とベクトルを合わせる
            List<Point> result_list = new List<Point>();
            directions = new List<int>();
            int stroke_points_count = stroke.Count;
            double point_local_adjust = (double)count / stroke_points_count;

            //調整しやすくするため，始点，終点を除くパターンにする
            List<int> point_index_buff = new List<int>();
            List<int> new_point_index_buff = new List<int>();
            for (int i = 0; i < Important_List.Count; i++)
            {
                point_index_buff.Add(index_buffer[i]);
                // Example: 11 points with key indices 0 and 10 and count 5 give scale 5/11 and new
                // indices 0 and 5, since 10 * 5 / 11 = 4.55 rounds to 5.
                new_point_index_buff.Add((int)Math.Round(index_buffer[i] * point_local_adjust, MidpointRounding.AwayFromZero));
            }

            //パターンをリストに追加しながら
            //ある点からある点へのベクトルを求める
            //リストの個数分だけベクトルを求める
            for (int i = 0; i < new_point_index_buff.Count - 1; i++)
            {
                // When two key points scale to the same index, next_vect is 0; the double
                // divisions below then give non-finite values, but the inner loop does not run, so
                // only the start point and its direction are added.
                int next_vect = new_point_index_buff[i + 1] - new_point_index_buff[i];
                Point start_point = stroke[point_index_buff[i]];
                Point goal_point = stroke[point_index_buff[i + 1]];
                result_list.Add(start_point);
                int stroke_dir = GetDirection(start_point, goal_point);
                directions.Add(stroke_dir);
                //ある始点からゴールまでのx座標の差、y座標の差
                double start_x = start_point.X;
                double start_y = start_point.Y;

                double distance_point_x = (double)(goal_point.X - start_point.X) / next_vect;
                double distance_point_y = (double)(goal_point.Y - start_point.Y) / next_vect;

                // In the example above this adds 5 points after the start, giving 6 points for a
                // 5-point model stroke, and Search compares only up to the shorter length.
                for (int j = 0; j < next_vect; j++)//ある始点からゴールまでのベクトルの本数分だけまわる
                {
                    start_x += distance_point_x;//始点からストローク本数までに移動した座標
                    start_y += distance_point_y;

                    result_list.Add(new Point((int)Math.Round(start_x, MidpointRounding.AwayFromZero), (int)Math.Round(start_y, MidpointRounding.AwayFromZero)));
                    directions.Add(stroke_dir);
                }
            }

            return result_list;
        }

        /// <summary>
        /// Returns p with 2^p equal to v, checking powers 1 through 2^19, so 8 gives 3; a v that is
        /// not one of these powers returns 20.
        /// </summary>
        public int CalcRePow(int v)
        {
            int p = 0;
            int pow = 1;

            for (int i = 0; i < 20; i++)
            {
                if (v == pow)
                {
                    return p;
                }
                p = p + 1;
                pow *= 2;
            }

            return p;
        }

        //正方形に正規化
        public List<List<Point>> normalization(List<List<Point>> input_pat, int tehon_num, int frame_size)
        {
            // Scales the input about the origin so its bounding box fits inside the model's box
            // with its aspect ratio kept, then moves the input box's center to the middle of a
            // frame_size square. The model itself is not moved, so Search compares the centered
            // input against model points as stored.
            List<List<Point>> tehon_pat = tehon_patterns[tehon_num];

            //補正
            //縦横比を合わせる

            double rate = 0;

            Rectangle tehon_rec = GetStrokeRectangle2(tehon_pat);
            Rectangle input_rec = GetStrokeRectangle2(input_pat);
            double tehon_width = tehon_rec.Width;
            double tehon_height = tehon_rec.Height;
            double in_width = input_rec.Width;
            double in_height = input_rec.Height;
            // The larger input-to-model ratio picks the side to match; a 100 x 200 model and a 50
            // x 50 input give 0.5 against 0.25, so rate = 100 / 50 = 2 and the input becomes 100 x
            // 100, inside the model box.
            if (in_width / tehon_width > in_height / tehon_height)
            {
                rate = tehon_width / in_width;

            }
            else
            {
                rate = tehon_height / in_height;
            }

            //変形した図形の範囲を定義
            List<List<Point>> converted_list = new List<List<Point>>();

            //縦横比を保持した入力パターン
            converted_list = ToConvertPoints(rate, input_pat);

            Rectangle convert_list_rec = GetStrokeRectangle2(converted_list);

            return MoveCenter(converted_list, convert_list_rec, frame_size);//入力パターン　非入力パターン　枠サイズ
        }

        /// <summary>
        /// 240*240にパターンを変形する
        /// </summary>
        /// <param name="strokes"></param>
        /// <returns></returns>
        private List<List<Point>> normalization2(List<List<Point>> strokes, int frame_size)
        {
            Rectangle strokes_rect = GetStrokeRectangle2(strokes);
            int rect_size = Math.Max(strokes_rect.Width, strokes_rect.Height);

            double rate = frame_size / rect_size;

            return ToConvertPoints(rate, strokes);
        }

        /// <summary>
        /// Builds new lists and leaves strokes unchanged, multiplying every coordinate by rate and
        /// rounding away from zero; scaling is about (0, 0), so positions shift as well as sizes.
        /// Reusing one Point variable works because Point is a struct and Add stores a copy.
        /// </summary>
        private List<List<Point>> ToConvertPoints(double rate,
            List<List<Point>> strokes)
        {
            List<List<Point>> result_list = new List<List<Point>>();
            foreach (List<Point> st_buffer in strokes)
            {
                result_list.Add(new List<Point>());

                Point point = new Point(0, 0);

                foreach (Point st_point in st_buffer)
                {
                    point.X = (int)Math.Round(st_point.X * rate,
                        MidpointRounding.AwayFromZero);
                    point.Y = (int)Math.Round(st_point.Y * rate,
                        MidpointRounding.AwayFromZero);
                    result_list[result_list.Count - 1].Add(point);
                }
            }

            return result_list;
        }

        /// <summary>
        /// Translates every point by the offset that moves the rectangle's center onto the frame
        /// center and returns new lists; a box at X = 10 with width 101 has center X 10 + 51 = 61,
        /// so with frame 240 every X grows by 59.
        /// </summary>
        private List<List<Point>> MoveCenter(List<List<Point>> pattern,
            Rectangle pattern_rectangle, int frame_size)
        {
            List<List<Point>> result = new List<List<Point>>();

            Point pattern_center = new Point(0, 0);
            Point frame_center = new Point(frame_size / 2, frame_size / 2);

            pattern_center.X = pattern_rectangle.X +
                (int)Math.Round(pattern_rectangle.Width / 2.0,
                MidpointRounding.AwayFromZero);
            pattern_center.Y = pattern_rectangle.Y +
                (int)Math.Round(pattern_rectangle.Height / 2.0,
                MidpointRounding.AwayFromZero);

            Point start_point_add = new Point(frame_center.X - pattern_center.X,
                frame_center.Y - pattern_center.Y);

            for (int i = 0; i < pattern.Count; i++)
            {
                result.Add(new List<Point>());
                for (int j = 0; j < pattern[i].Count; j++)
                {
                    Point new_add_point = new Point(
                        pattern[i][j].X + start_point_add.X,
                        pattern[i][j].Y + start_point_add.Y);

                    result[result.Count - 1].Add(new_add_point);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends the stroke's key points to points and point_index in stroke order. It starts
        /// with the first and last points, then adds the interior point farthest from the line
        /// through two neighbouring key points whenever that distance exceeds MIN_DISTANCE. The
        /// lists are not cleared first, and a one-point stroke yields that point twice, with
        /// indices 0 and 0.
        /// </summary>
        public void GetCharacteristic(List<Point> stroke_points,
            ref List<Point> points, ref List<int> point_index)
        {
            points.Add(stroke_points[0]);
            point_index.Add(0);

            points.Add(stroke_points[stroke_points.Count() - 1]);
            point_index.Add(stroke_points.Count - 1);

            double dis, maxDis = 0;
            int maxIndex = 0;
            int s = 0, t = 0;
            for (int i = 0; i < point_index.Count - 1; i++)
            {
                maxDis = 0;
                dis = 0;

                s = point_index[i];
                t = point_index[i + 1];

                for (int j = point_index[i] + 1; j < point_index[i + 1]; j++)
                {
                    dis = GetDistance(stroke_points[s], stroke_points[t], stroke_points[j]);
                    if (maxDis < dis)
                    {
                        maxDis = dis;
                        maxIndex = j;
                    }
                }

                // maxIndex is assigned whenever maxDis rises above 0, so past this test it always
                // belongs to the current pair.
                if (maxDis > MIN_DISTANCE)
                {
                    //座標点を更新する
                    point_index.Insert(i + 1, maxIndex);//所属点リスト
                    points.Insert(i + 1, stroke_points[maxIndex]);
                    // Restarts the scan at the first pair with the new key point in place, so the
                    // loop ends only when no interior point lies more than MIN_DISTANCE from its
                    // segment's line.
                    i = -1;
                }
            }

        }

        /// <summary>
        /// Angle from p1 to p2 in degrees, negated so that a move toward smaller y is positive; (0,
        /// 0) to (10, -10) gives 45 degrees, which is UPPER_RIGHT.
        /// </summary>
        internal sbyte GetDirection(Point p1, Point p2)
        {
            double deg;
            double x = (double)p2.X - (double)p1.X;
            double y = (double)p2.Y - (double)p1.Y;
            deg = (Math.Atan2(y, x) * 180 / Math.PI) * -1;
            return GetDirection(deg);
        }

        internal sbyte GetDirection(double angle)
        {
            // Angle in units of 22.5 degrees, so each direction gets a 45-degree sector bounded at
            // odd units; an angle exactly on a bound goes to the side nearer RIGHT, so 22.5
            // degrees is RIGHT and 67.5 is UPPER_RIGHT, while both 180 and -180 are LEFT.
            angle = angle / (360.0 / 16);

            if (angle < -1)
            {
                if (angle < -5)
                {
                    if (angle < -7)
                    {
                        return (sbyte)Direction.LEFT;
                    }
                    else
                    {
                        return (sbyte)Direction.LOWER_LEFT;
                    }
                }
                else
                {
                    if (angle < -3)
                    {
                        return (sbyte)Direction.LOWER;
                    }
                    else
                    {
                        return (sbyte)Direction.LOWER_RIGHT;
                    }
                }
            }
            else
            {
                if (angle > 3)
                {
                    if (angle > 7)
                    {
                        return (sbyte)Direction.LEFT;
                    }
                    else
                    {
                        if (angle > 5)
                        {
                            return (sbyte)Direction.UPPER_LEFT;
                        }
                        else
                        {
                            return (sbyte)Direction.UPPER;
                        }
                    }
                }
                else
                {
                    if (angle > 1)
                    {
                        return (sbyte)Direction.UPPER_RIGHT;
                    }
                    else
                    {
                        return (sbyte)Direction.RIGHT;
                    }
                }
            }
        }

        /// <summary>
        /// 2つの方向の間隔を返す
        /// </summary>
        /// <param name="dir_a"></param>
        /// <param name="dir_b"></param>
        /// <returns></returns>
        public int GetDirectionGap(int dir_a, int dir_b)
        {
            // Ring distance from 0 to 4 between two codes from GetDirection, since differences
            // above 4 wrap around: LEFT (4) and LOWER_LEFT (-3) differ by 7 and give 1, while
            // UPPER (2) and LOWER (-2) give 4.
            int result = Math.Abs(dir_a - dir_b);

            if (result > 4)
            {
                switch (result)
                {
                    case 5:
                        result = 3;
                        break;
                    case 6:
                        result = 2;
                        break;
                    case 7:
                        result = 1;
                        break;
                }
            }

            return result;
        }

        internal double GetDistance(Point p1, Point p2)
        {
            double x = p1.X - p2.X;
            double y = p1.Y - p2.Y;

            double result = Math.Pow(x * x + y * y, 0.5);

            return result;
        }

        /// <summary>
        /// Perpendicular distance from point to the infinite line through line_p1 and line_p2 in
        /// slope-intercept form; a vertical line, or two equal points, gives the horizontal
        /// distance instead. Line (0, 0)-(10, 10) and point (10, 0) give |0 - 10| / sqrt(2), about
        /// 7.07.
        /// </summary>
        internal double GetDistance(Point line_p1, Point line_p2, Point point)
        {
            Point p1 = line_p1, p2 = line_p2;

            double gradient,
                 intercept,
                 result = 0;

            int x_gap = p2.X - p1.X;

            if (x_gap == 0)
            {
                result = Math.Abs(point.X - p1.X);
            }
            else
            {
                gradient = (double)(p2.Y - p1.Y) / (p2.X - p1.X);
                intercept = p1.Y - gradient * p1.X;

                result = (point.Y - gradient * point.X - intercept) / Math.Pow(gradient * gradient + 1, 0.5);

                if (result < 0)
                {
                    result *= -1;
                }
            }


            return result;
        }

        /// <summary>
        /// Points (5, 5) and (5, 9) give left 5, top 5, width 1 and height 4.
        /// </summary>
        internal Rectangle GetRectangle(Point p1, Point p2)
        {
            int left, top,
                width, height;

            left = Math.Min(p1.X, p2.X);
            top = Math.Min(p1.Y, p2.Y);
            // 幅・高さが0の矩形はCombineRectanglesで無いものとされるため、最小1とする
            width = Math.Max(Math.Abs(p1.X - p2.X), 1);
            height = Math.Max(Math.Abs(p1.Y - p2.Y), 1);

            Rectangle result_rect = new Rectangle(left, top, width, height);

            return result_rect;
        }

        /// <summary>
        /// 図形を囲む矩形の左上座標, 幅, 高さを返す
        /// </summary>
        public Rectangle GetStrokeRectangle2(List<List<Point>> strokes)
        {
            // Bounds all points of all strokes by taking the box of each consecutive pair of
            // points and merging the boxes; at least two points in total are needed because
            // points[1] is read.
            List<Point> points = new List<Point>();

            foreach (List<Point> stroke in strokes)
            {
                points.AddRange(stroke);
            }

            Point p1 = points[0];
            Point p2 = points[1];

            Rectangle combined_rect = GetRectangle(p1, p2);

            // An odd count is padded with the second-to-last point so the final point still forms
            // a pair.
            if (points.Count % 2 == 1)
            {
                points.Add(points[points.Count - 2]);
            }

            for (int i = 2; i < points.Count - 1; i += 2)
                {
                    p1 = points[i];
                    p2 = points[i + 1];

                    Rectangle temp_rect = GetRectangle(p1, p2);

                    combined_rect = CombineRectangles(combined_rect, temp_rect);
                }

            return combined_rect;
        }

        /// <summary>
        /// 2つの四角形状を含む四角形を返す
        /// </summary>
        public Rectangle CombineRectangles(Rectangle r1, Rectangle r2)
        {
            //一つ目の四角形がなければ
            if (r1.Height == 0 || r1.Width == 0)
            {
                return r2;
            }

            // Right and Bottom are X + Width and Y + Height, so (0, 0, 5, 5) and (3, 2, 4, 10)
            // combine to (0, 0, 7, 12).
            int x1 = Math.Min(r1.Left, r2.Left);
            int x2 = Math.Max(r1.Right, r2.Right);
            int y2 = Math.Max(r1.Bottom, r2.Bottom);
            int y1 = Math.Min(r1.Top, r2.Top);

            Rectangle result = new Rectangle(x1, y1, x2 - x1, y2 - y1);

            return result;
        }

        public List<List<Point>> GetTehonPattern(int current_number)
        {
            return tehon_patterns[current_number];
        }

        /// <summary>
        /// Returns the stored list itself, so changes made through it affect later matching.
        /// </summary>
        public List<List<List<Point>>> GetTehonPatterns()
        {
            return this.tehon_patterns;
        }

        /// <summary>
        /// Returns the stored list itself, indexed in step with the models.
        /// </summary>
        public List<char> GetTehonCharacters()
        {
            return this.tehon_characters;
        }

        /// <summary>
        /// お手本の文字を取得する
        /// </summary>
        /// <param name="tehon_num"></param>
        /// <returns></returns>
        public char GetTehonCharacter(int tehon_num)
        {
            return this.tehon_characters[tehon_num];
        }

        /// <summary>
        /// お手本のストローク数を取得する
        /// </summary>
        /// <param name="tehon_num"></param>
        /// <returns></returns>
        public int GetTehonStrokeCount(int tehon_num)
        {
            return this.tehon_patterns[tehon_num].Count;
        }

        /// <summary>
        /// お手本の文字数を取得する
        /// </summary>
        /// <returns></returns>
        public int GetTehonPatternCount()
        {
            return this.tehon_patterns.Count;
        }
    }
}
