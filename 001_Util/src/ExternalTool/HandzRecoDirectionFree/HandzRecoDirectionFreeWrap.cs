/*
 * Wraps a native handwriting character recognizer through P/Invoke, with all recognition state
 * held inside the native library between calls. CharRecInitialize must run first. It points the
 * library at a dictionary folder next to the executable and initializes it. It then sets
 * per-category flags and a Shift_JIS custom character filter chosen from a comma-separated mode
 * string. CharRecognize and CharRecognizeForOneCharactor turn JSON stroke text into point arrays,
 * add them one stroke at a time, run recognition, and read the result string back through a
 * marshalled result structure. CharRecClose releases the native engine when recognition is
 * finished.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Text;

using System.IO;

using System.Runtime.InteropServices;

using System.Windows.Forms;

using PF.Util;



namespace PF.ExternalTool

{

    /// <summary>

    /// 手書き文字認識DLLのラッパー

    /// </summary>

    public class HandzRecoDirectionFreeWrap

    {

        private static ILogger logger = LoggerPool.GetLogger();



        /// <summary>
        /// Status codes returned by the native calls; CharRecognize and
        /// CharRecognizeForOneCharactor treat only SRE_NoMatter (0) as success when adding strokes.
        /// </summary>
        public enum ProcessingStatus : int

        {

	        /// <summary>処理成功、処理は結果に無関係に正常終了</summary>

	        SRE_NoMatter = 0,

	        /// <summary>関数が非対応のプラットフォームで使用された場合</summary>

	        SRE_NotAvailable = 1,

	        /// <summary>メモリアロケーションに失敗した</summary>

	        SRE_MemoryAlloc = 2,

	        /// <summary>ファイルのオープンに失敗した</summary>

	        SRE_FileOpen = 3,

	        /// <summary>不正な引数</summary>

	        SRE_IllegalArg = 4,

	        /// <summary>その他のエラー</summary>

	        SRE_Other = 5

        };



        // 文字種類

		public enum CharacterCategory : int

        {

            /// <summary>全カテゴリ</summary>

	        ALL = 0,

	        /// <summary>ひらがな</summary>

	        HIRAGANA,

	        /// <summary>カタカナ</summary>

	        KATAKANA,

	        /// <summary>アルファベット</summary>

	        ALPHABET,

	        /// <summary>JIS第一水準</summary>

	        JIS1KANJI,

	        /// <summary>JIS第二水準</summary>

	        JIS2KANJI,

	        /// <summary>数字</summary>

	        NUMERIC,

	        /// <summary>記号</summary>

	        SYMBOL,

	        /// <summary>ギリシア文字</summary>

	        GREEK,

	        /// <summary>句読点</summary>

	        PUNCTUATIONS

        };


	    // 認識候補情報

	    [StructLayout(LayoutKind.Sequential,Pack=8)]

	    public struct tagRecognitionCandidate

	    {

		    /// <summary>認識した点座標の開始座標（先頭から0，1，…）</summary>

		    public int Start;

		    /// <summary>認識した点座標の終了座標（先頭から0，1，…）</summary>

		    public int End;

		    /// <summary>認識結果1位候補</summary>

		    [MarshalAs(UnmanagedType.ByValArray, SizeConst=51)]

		    public byte[] Result;

		    /// <summary>尤度</summary>

		    [MarshalAs(UnmanagedType.ByValArray, SizeConst=25)]

		    public Double[] Score;

		    /// <summary>辞書コード</summary>

            [MarshalAs(UnmanagedType.ByValArray, SizeConst=25)]

	        public ushort[] Code;

		    /// <summary>認識率が低いにも関わらず全体としては正しく認識できたと考えられる文字列</summary>

		    [MarshalAs(UnmanagedType.ByValArray, SizeConst=125)]

		    public byte[] Str;

		    /// <summary>手書きデータコンポジションビューへの点座標（外接矩形）左端</summary>

		    public int BoundsLeft;

		    /// <summary>手書きデータコンポジションビューへの点座標（外接矩形）上端</summary>

		    public int BoundsTop;

		    /// <summary>手書きデータコンポジションビューへの点座標（外接矩形）右端</summary>

		    public int BoundsRight;

		    /// <summary>手書きデータコンポジションビューへの点座標（外接矩形）下端</summary>

		    public int BoundsBottom;

	    };


	    /// <summary>
	    /// Read with Marshal.PtrToStructure from the pointer that HandsInkGetRecognitionResult
	    /// returns, so the field order and types must match the native structure exactly; Result is
	    /// then read as an ANSI string.
	    /// </summary>
	    public struct tagRecognitionResult

	    {

		    /// <summary>認識結果の文字列の先頭アドレス</summary>

		    public IntPtr Result;

		    /// <summary>認識候補情報の先頭アドレス</summary>

		    public IntPtr Candidate;

		    /// <summary>認識候補情報の数</summary>

		    public int Count;

	    };



	    /// <summary>

	    /// 認識候補

	    /// </summary>

	    public class RecognitionCandidate

	    {

		    /// <summary>認識した点座標の開始座標（先頭から0，1，…）</summary>

		    public int Start;

		    /// <summary>認識した点座標の終了座標（先頭から0，1，…）</summary>

		    public int End;

		    /// <summary>認識結果1位候補</summary>

		    public string Result;

		    /// <summary>尤度</summary>

		    public Double[] Score;

		    /// <summary>辞書コード</summary>

            public UInt16[] Code;

		    /// <summary>認識率が低いにも関わらず全体としては正しく認識できたと考えられる文字列</summary>

		    string Str;

		    /// <summary>手書きデータコンポジションビューへの点座標（外接矩形）</summary>

		    System.Drawing.Rectangle Bounds;



		    /// <summary>
		    /// Copies a marshalled candidate into managed form, keeping at most the first 10 scores
		    /// and codes and decoding the fixed byte buffers as Shift_JIS text.
		    /// </summary>
		    public RecognitionCandidate(tagRecognitionCandidate rc)

		    {

			    Start = rc.Start;

			    End = rc.End;

			    // Score is marshalled as a fixed 25-element array, so its length is 25 here and
			    // cnt is clamped to 10; only the first 10 likelihoods are kept.
			    int cnt = rc.Score.Length;

			    if (cnt > 10) cnt = 10;

                Score = new Double[cnt];

			    Array.Copy(rc.Score,Score,cnt);

			    cnt = rc.Code.Length;

			    if (cnt > 10) cnt = 10;

			    Code = new UInt16[cnt];

			    Array.Copy(rc.Code,Code,cnt);

			    Encoding sjisEnc = Encoding.GetEncoding("Shift_JIS");

			    Result = sjisEnc.GetString(rc.Result);

			    // GetString decodes the whole fixed 51-byte buffer, including zero bytes after the
			    // text, and this removes only the final decoded character; any earlier zero bytes
			    // stay as NUL characters.
			    Result = Result.Substring(0,Result.Length-1);

			    Str = sjisEnc.GetString(rc.Str);

			    Str = Str.Substring(0,Str.Length-1);

			    // Converts edge coordinates to position plus size, for example left 10, top 20,
			    // right 40, bottom 60 gives a rectangle at (10,20) with width 30 and height 40.
			    Bounds = new System.Drawing.Rectangle(rc.BoundsLeft, rc.BoundsTop,rc.BoundsRight-rc.BoundsLeft,rc.BoundsBottom-rc.BoundsTop);

		    }

	    };



        /// <summary>点座標構造</summary>

        public struct POINT

        {

            /// <summary>
            /// Two consecutive ints per point, passed as an array to HandsInkAddStroke, so this
            /// layout must match the native point structure.
            /// </summary>
            public int x;

            public int y;

        };





        #region dll関数



        // 初期化

        [DllImport("HandzRecoDirectionFree.dll", CallingConvention = CallingConvention.Cdecl)]

        private static extern Boolean HandsInkInitialize();


		/// <summary>
		/// The string is marshalled as ANSI, the DllImport default, and CharRecInitialize passes it
		/// the full path of the dictionary folder.
		/// </summary>
		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern ProcessingStatus HandsInkInitializeDirectory(string code);


        // 終了

        [DllImport("HandzRecoDirectionFree.dll", CallingConvention = CallingConvention.Cdecl)]

        private static extern void HandsInkClose();



		// バウンティングボックスの追加

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		extern private static ProcessingStatus HandsInkAddBoundingBox(int left,int top,int right,int bottom);



		// バウンティングボックスのクリア

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		extern private static ProcessingStatus HandsInkClearBoundingBox();



        // 点座標をセットする関数

        [DllImport("HandzRecoDirectionFree.dll", CallingConvention = CallingConvention.Cdecl)]

        private static extern ProcessingStatus HandsInkAddStroke(POINT[] points, Int32 count);



        // ストロークをクリアする関数

        [DllImport("HandzRecoDirectionFree.dll", CallingConvention = CallingConvention.Cdecl)]

        private static extern ProcessingStatus HandsInkClearAll();




        // 文字認識実行

        [DllImport("HandzRecoDirectionFree.dll", CallingConvention = CallingConvention.Cdecl)]

        private static extern void HandsInkRecognize();



        // 認識結果を取得

        [DllImport("HandzRecoDirectionFree.dll", CallingConvention = CallingConvention.Cdecl)]

        private static extern IntPtr HandsInkGetRecognitionResult();


		//---- 文字種類設定フラグ（0=認識対象から省いたカテゴリ，1=認識対象にするカテゴリ）----//

		// ひらがな認識有無フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetHiragana(Int32 flag);

		// カタカナ認識有無フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetKatakana(Int32 flag);

		// アルファベット認識有無フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetAlphabet(Int32 flag);

		// 漢字（JIS1）認識有無フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetJis1Kanji(Int32 flag);

		// 漢字（JIS2）認識有無フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetJis2Kanji(Int32 flag);

		// 数字認識有無フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetNumeric(Int32 flag);

		// 記号認識有無フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetSymbol(Int32 flag);

		// ギリシア文字認識有無フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetGreek(Int32 flag);

		// 句読点認識有無フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetPunctuation(Int32 flag);



		//---- 文字種類フラグ取得 ----//

		// ひらがな認識取得フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern Boolean HandsInkGetHiragana();

		// カタカナ認識取得フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern Boolean HandsInkGetKatakana();

		// アルファベット認識取得フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern Boolean HandsInkGetAlphabet();

		// 漢字（JIS1）認識取得フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern Boolean HandsInkGetJis1Kanji();

		// 漢字（JIS2）認識取得フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern Boolean HandsInkGetJis2Kanji();

		// 数字認識取得フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern Boolean HandsInkGetNumeric();

		// 記号認識取得フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern Boolean HandsInkGetSymbol();

		// ギリシア文字認識取得フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern Boolean HandsInkGetGreek();

		// 句読点認識取得フラグ

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern Boolean HandsInkGetPunctuation();



		//---- 文字種類指定フィルターメソッド ----//

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkSetCustomFilterCode(byte[] code);

		/// <summary>
		/// Called at the start of each CharRecInitialize so a filter from an earlier initialization
		/// does not remain in effect.
		/// </summary>
		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern void HandsInkClearCustomFilter();


		// カスタムフィルターの取得

		[DllImport("HandzRecoDirectionFree.dll", CallingConvention=CallingConvention.Cdecl)]

		private static extern StringBuilder HandsInkGetCustomFilter();

        /// <summary>手書き文字認識の初期化</summary>

		/// <param name="mode">文字種類(ALL,HIRAGANA,KATAKANA,ALPHABET,JIS1KANJI,JIS2KANJI,NUMERIC,SYMBOL,GREEK,PUNCTUATION)</param>

		/// <returns>初期化成否</returns>

        public static bool CharRecInitialize(string mode)
		{

            //カレントディレクトリがルートになっている場合があるため、ここで認識辞書のフォルダに変更する

            string sOld = System.Environment.CurrentDirectory;

            // Builds the path of the HandzRecoDirectionFree folder beside the executable and makes
            // it the process current directory for the native initialization that follows.
            System.Environment.CurrentDirectory = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "HandzRecoDirectionFree");



            //エンコーディングはMS932＝ Shift_JIS

            Encoding code = Encoding.GetEncoding("Shift_JIS");



            // The current directory is restored right after this call, so the folder change lasts
            // only around the native directory initialization.
            HandsInkInitializeDirectory(System.Environment.CurrentDirectory);

            //変更したら戻しておく

            System.Environment.CurrentDirectory = sOld;


			// The result of this native initialization becomes the method's return value, unless
			// the mode check below returns false first.
			Boolean retFlag = HandsInkInitialize();


			// An empty or null mode returns false after the native library is already initialized,
			// leaving the category flags and custom filter untouched.
			if(string.IsNullOrEmpty(mode)){
				return false;
			}

		    // The builder collects every character allowed by the requested categories, and the
		    // collected set is sent as the custom filter at the end.
		    HandsInkClearCustomFilter();
		    StringBuilder sbCharacter = new StringBuilder();

		    //---------文字種類指定フィルター---


            if (mode.ToUpper() == "ALL")
            {
			    //---------ここから文字種類設定---
                // ひらがな
			    sbCharacter.Append("ぁあぃいぅうぇえぉおかがきぎくぐけげこごさざしじすずせぜそぞただちぢっつづてでとどなにぬねのはばぱひびぴふぶぷへべぺほぼぽまみむめもゃやゅゆょよらりるれろゎわをん");
			    // カタカナ
			    sbCharacter.Append("ァアィイゥウェエォオカガキギクグケゲコゴサザシジスズセゼソゾタダチヂッツヅテデトドナニヌネノハバパヒビピフブプヘベペホボポマミムメモャヤュユョヨラリルレロヮワヲンヴヵヶ");
			    // アルファベット
			    sbCharacter.Append("ａｂｃｄｅｆｇｈｉｊｋｌｍｎｏｐｑｒｓｔｕｖｗｘｙｚＡＢＣＤＥＦＧＨＩＪＫＬＭＮＯＰＱＲＳＴＵＶＷＸＹＺ");
			    // JIS1漢字
			    sbCharacter.Append("一右雨円王音下火花貝学気九休玉金空月犬見五口校左三山子四糸字耳七車手十出女小上森人水正生青夕石赤千川先早草足村大男竹中虫町天田土二日入年白八百文木本名目立力林六引羽雲園遠何科夏家歌画回会海絵外角楽活間丸岩顔汽記帰弓牛魚京強教近兄形計元言原戸古午後語工公広交光考行高黄合谷国黒今才細作算止市矢姉思紙寺自時室社弱首秋週春書少場色食心新親図数西声星晴切雪船線前組走多太体台地池知茶昼長鳥朝直通弟店点電刀冬当東答頭同道読内南肉馬売買麦半番父風分聞米歩母方北毎妹万明鳴毛門夜野友用曜来里理話悪安暗医委意育員院飲運泳駅央横屋温化荷界開階寒感漢館岸起期客究急級宮球去橋業曲局銀区苦具君係軽血決研県庫湖向幸港号根祭皿仕死使始指歯詩次事持式実写者主守取酒受州拾終習集住重宿所暑助昭消商章勝乗植申身神真深進世整昔全相送想息速族他打対待代第題炭短談着注柱丁帳調追定庭笛鉄転都度投豆島湯登等動童農波配倍箱畑発反坂板皮悲美鼻筆氷表秒病品負部服福物平返勉放味命面問役薬由油有遊予羊洋葉陽様落流旅両緑礼列練路和愛案以衣位囲胃印英栄塩億加果貨課芽改械害街各覚完官管関観願希季紀喜旗器機議求泣救給挙漁共協鏡競極訓軍郡径型景芸欠結建健験固功好候航康告差菜最材昨札刷殺察参産散残士氏史司試児治辞失借種周祝順初松笑唱焼象照賞臣信成省清静席積折節説浅戦選然争倉巣束側続卒孫帯隊達単置仲貯兆腸低底停的典伝徒努灯堂働特得毒熱念敗梅博飯飛費必票標不夫付府副粉兵別辺変便包法望牧末満未脈民無約勇要養浴利陸良料量輪類令冷例歴連老労録圧移因永営衛易益液演応往桜恩可仮価河過賀快解格確額刊幹慣眼基寄規技義逆久旧居許境均禁句群経潔件券険検限現減故個護効厚耕鉱構興講混査再災妻採際在財罪雑酸賛支志枝師資飼示似識質舎謝授修述術準序招承証条状常情織職制性政勢精製税責績接設舌絶銭祖素総造像増則測属率損退貸態団断築張提程適敵統銅導徳独任燃能破犯判版比肥非備俵評貧布婦富武復複仏編弁保墓報豊防貿暴務夢迷綿輸余預容略留領異遺域宇映延沿我灰拡革閣割株干巻看簡危机揮貴疑吸供胸郷勤筋系敬警劇激穴絹権憲源厳己呼誤后孝皇紅降鋼刻穀骨困砂座済裁策冊蚕至私姿視詞誌磁射捨尺若樹収宗就衆従縦縮熟純処署諸除将傷障城蒸針仁垂推寸盛聖誠宣専泉洗染善奏窓創装層操蔵臓存尊宅担探誕段暖値宙忠著庁頂潮賃痛展討党糖届難乳認納脳派拝背肺俳班晩否批秘腹奮並陛閉片補暮宝訪亡忘棒枚幕密盟模訳郵優幼欲翌乱卵覧裏律臨朗論匹擦袋茨媛岡熊埼鹿栃奈梨阪阜潟岐香佐崎滋縄井沖々");
			    // JIS2漢字
                HandsInkSetJis2Kanji(1);
			    // 記号
			    sbCharacter.Append("°ー");
			    // ギリシア文字
                HandsInkSetGreek(1);
			    // 句読点
			    sbCharacter.Append("．");
			    // 数字
			    sbCharacter.Append("０１２３４５６７８９");
			    //---------ここまで文字種類設定---
			}
            else
            {
                // All nine category flags are turned off first. In the loop, only JIS2KANJI and
                // GREEK switch their flag back on, while the other names add characters to the
                // custom filter instead.
                HandsInkSetHiragana(0);
                HandsInkSetKatakana(0);
                HandsInkSetAlphabet(0);
                HandsInkSetJis1Kanji(0);
                HandsInkSetJis2Kanji(0);
                HandsInkSetSymbol(0);
                HandsInkSetGreek(0);
                HandsInkSetPunctuation(0);
                HandsInkSetNumeric(0);

                // Mode names are split on commas and compared after ToUpper with no trimming, so
                // "hiragana,NUMERIC" selects two categories but " NUMERIC" with a leading space
                // matches no case and is ignored, as is any unknown name.
                string[] modes = mode.Split(',');
			    foreach(string m in modes)
			    {
				    // A name listed twice appends its characters twice to the filter string.
				    switch(m.ToUpper())
                    {
                        case "HIRAGANA":
                            //---------ここから文字種類設定---
                            // ひらがな
                            sbCharacter.Append("ぁあぃいぅうぇえぉおかがきぎくぐけげこごさざしじすずせぜそぞただちぢっつづてでとどなにぬねのはばぱひびぴふぶぷへべぺほぼぽまみむめもゃやゅゆょよらりるれろゎわをん");
                            //---------ここまで文字種類設定---
                            break;
                        case "KATAKANA":
                            // カタカナ
                            sbCharacter.Append("ァアィイゥウェエォオカガキギクグケゲコゴサザシジスズセゼソゾタダチヂッツヅテデトドナニヌネノハバパヒビピフブプヘベペホボポマミムメモャヤュユョヨラリルレロヮワヲンヴヵヶ");
                            break;
                        case "ALPHABET":
                            // アルファベット
                            sbCharacter.Append("ａｂｃｄｅｆｇｈｉｊｋｌｍｎｏｐｑｒｓｔｕｖｗｘｙｚＡＢＣＤＥＦＧＨＩＪＫＬＭＮＯＰＱＲＳＴＵＶＷＸＹＺ");
                            break;
                        case "JIS1KANJI":
                            // JIS1漢字
                            sbCharacter.Append("一右雨円王音下火花貝学気九休玉金空月犬見五口校左三山子四糸字耳七車手十出女小上森人水正生青夕石赤千川先早草足村大男竹中虫町天田土二日入年白八百文木本名目立力林六引羽雲園遠何科夏家歌画回会海絵外角楽活間丸岩顔汽記帰弓牛魚京強教近兄形計元言原戸古午後語工公広交光考行高黄合谷国黒今才細作算止市矢姉思紙寺自時室社弱首秋週春書少場色食心新親図数西声星晴切雪船線前組走多太体台地池知茶昼長鳥朝直通弟店点電刀冬当東答頭同道読内南肉馬売買麦半番父風分聞米歩母方北毎妹万明鳴毛門夜野友用曜来里理話悪安暗医委意育員院飲運泳駅央横屋温化荷界開階寒感漢館岸起期客究急級宮球去橋業曲局銀区苦具君係軽血決研県庫湖向幸港号根祭皿仕死使始指歯詩次事持式実写者主守取酒受州拾終習集住重宿所暑助昭消商章勝乗植申身神真深進世整昔全相送想息速族他打対待代第題炭短談着注柱丁帳調追定庭笛鉄転都度投豆島湯登等動童農波配倍箱畑発反坂板皮悲美鼻筆氷表秒病品負部服福物平返勉放味命面問役薬由油有遊予羊洋葉陽様落流旅両緑礼列練路和愛案以衣位囲胃印英栄塩億加果貨課芽改械害街各覚完官管関観願希季紀喜旗器機議求泣救給挙漁共協鏡競極訓軍郡径型景芸欠結建健験固功好候航康告差菜最材昨札刷殺察参産散残士氏史司試児治辞失借種周祝順初松笑唱焼象照賞臣信成省清静席積折節説浅戦選然争倉巣束側続卒孫帯隊達単置仲貯兆腸低底停的典伝徒努灯堂働特得毒熱念敗梅博飯飛費必票標不夫付府副粉兵別辺変便包法望牧末満未脈民無約勇要養浴利陸良料量輪類令冷例歴連老労録圧移因永営衛易益液演応往桜恩可仮価河過賀快解格確額刊幹慣眼基寄規技義逆久旧居許境均禁句群経潔件券険検限現減故個護効厚耕鉱構興講混査再災妻採際在財罪雑酸賛支志枝師資飼示似識質舎謝授修述術準序招承証条状常情織職制性政勢精製税責績接設舌絶銭祖素総造像増則測属率損退貸態団断築張提程適敵統銅導徳独任燃能破犯判版比肥非備俵評貧布婦富武復複仏編弁保墓報豊防貿暴務夢迷綿輸余預容略留領異遺域宇映延沿我灰拡革閣割株干巻看簡危机揮貴疑吸供胸郷勤筋系敬警劇激穴絹権憲源厳己呼誤后孝皇紅降鋼刻穀骨困砂座済裁策冊蚕至私姿視詞誌磁射捨尺若樹収宗就衆従縦縮熟純処署諸除将傷障城蒸針仁垂推寸盛聖誠宣専泉洗染善奏窓創装層操蔵臓存尊宅担探誕段暖値宙忠著庁頂潮賃痛展討党糖届難乳認納脳派拝背肺俳班晩否批秘腹奮並陛閉片補暮宝訪亡忘棒枚幕密盟模訳郵優幼欲翌乱卵覧裏律臨朗論匹擦袋茨媛岡熊埼鹿栃奈梨阪阜潟岐香佐崎滋縄井沖々");
                            break;
                        case "JIS2KANJI":
                            // JIS2漢字
                            HandsInkSetJis2Kanji(1);
                            break;
                        case "SYMBOL":
                            // 記号
                            sbCharacter.Append("°ー");
                            break;
                        case "GREEK":
                            // ギリシア文字
                            HandsInkSetGreek(1);
                            break;
                        // The literal accepted here is "PUNCTUATION", compared against the
                        // upper-cased mode name.
                        case "PUNCTUATION":
                            // 句読点
                            sbCharacter.Append("．");
                            break;
                        case "NUMERIC":
                            // 数字
                            sbCharacter.Append("０１２３４５６７８９");
                            break;
                    }
			    }
			    //---------ここまで文字種類設定---
		    }

			// The filter is sent only when at least one character was appended; a mode of only
			// "GREEK" or "JIS2KANJI" leaves the builder empty, so only the category flags apply.
			if (sbCharacter.Length > 0)
            {
                // The native filter receives the characters as Shift_JIS bytes, the same encoding
                // used to decode candidate text.
                HandsInkSetCustomFilterCode(Encoding.GetEncoding("Shift_JIS").GetBytes(sbCharacter.ToString()));
			}
		    return retFlag;

		}

        /// <summary>手書き文字認識を実行します</summary>

		/// <param name="stroke">Json形式のストローク</param>

		/// <returns>認識結果</returns>

        public static string CharRecognize(string stroke)
		{

			string retString = string.Empty;

			// Null or empty input returns an empty string without clearing or touching the native
			// stroke state.
			if (string.IsNullOrEmpty(stroke)) { return retString; }



            // ストロークをクリアする

            HandsInkClearAll();

		    // Stroke text is a run of JSON arrays such as "[{..}],[{..}]"; splitting on ']' gives
		    // "[{..}", ",[{..}", and a trailing empty piece.
		    string[] strokes = stroke.Split(new char[] { ']' });



		    foreach (string item in strokes)
		    {

                // An empty piece ends the loop rather than being skipped, so the trailing empty
                // piece stops it, and so would an empty piece from "]]" in the middle.
                if (string.IsNullOrEmpty(item)) { break; }



				// Re-adds the bracket that Split removed and drops the separating comma, so each
				// piece becomes one standalone JSON array.
				string temp = item + "]";
			    if (temp.IndexOf(",") == 0)
			    {
				    temp = temp.Substring(1);
			    }

			    // Each array element becomes a HandsStroke whose X and Y give one point of the
			    // stroke.
			    List<PF.Model.HandsStroke> lstStroke = PF.Util.CommonUtil.ConvertJson2EntityList<PF.Model.HandsStroke>(temp);



			    // One point array per JSON array, sized to its element count, so each array is
			    // sent as a single stroke in input order.
			    POINT[] inkList = new POINT[lstStroke.Count];
			    POINT point;
			    int j = 0;
			    foreach (PF.Model.HandsStroke handsInkBox in lstStroke)
			    {
				    point = new POINT();
				    point.x = handsInkBox.X;
				    point.y = handsInkBox.Y;
				    inkList[j++] = point;
			    }


			    ProcessingStatus ps = HandsInkAddStroke(inkList, inkList.Length);


			    // Any non-success status returns an empty string at once, without recognizing;
			    // strokes already added stay in the native state until the next HandsInkClearAll.
			    if (ps != ProcessingStatus.SRE_NoMatter)
			    {
				    return retString;
			    }
		    }



		    // Recognition runs over all strokes added since HandsInkClearAll.
		    HandsInkRecognize();

		    // The native pointer is copied into a tagRecognitionResult, and its Result pointer is
		    // then read as an ANSI string up to the first zero byte.
		    tagRecognitionResult rr = (tagRecognitionResult)Marshal.PtrToStructure(HandsInkGetRecognitionResult(), typeof(tagRecognitionResult));

		    retString = Marshal.PtrToStringAnsi(rr.Result);

			if(!string.IsNullOrEmpty(retString))
			{

				//全角→半角のみ実施（英数字）
				retString = CommonUtil.ConvertZenkakuToHankakuAlphaNumeric(retString);

				// Removes every Environment.NewLine sequence, "\r\n" on Windows, so a multi-line
				// result is returned as one line.
				retString = retString.Replace(System.Environment.NewLine, "");
			}


			return retString;

		}



        /// <summary>手書き文字認識を実行します</summary>

		/// <param name="stroke">Json形式のストローク</param>

		/// <param name="left">バウンティングボックス左</param>

		/// <param name="top">バウンティングボックス上</param>

		/// <param name="right">バウンティングボックス右</param>

		/// <param name="bottom">バウンティングボックス下</param>

		/// <returns>認識結果</returns>

		public static string CharRecognizeForOneCharactor(string stroke, int left, int top, int right, int bottom)
		{

			string retString = string.Empty;

			if (string.IsNullOrEmpty(stroke)) { return retString; }



		    // Uses the same bracket-based splitting as CharRecognize; each non-empty piece becomes
		    // one stroke.
		    string[] strokes = stroke.Split(new char[] { ']' });



            // The bounding box is added to the native state before the strokes are cleared and
            // added, and its returned status is not examined.
            HandsInkAddBoundingBox(left,top,right,bottom);



		    HandsInkClearAll();



		    foreach (string item in strokes)
		    {

                // As in CharRecognize, the first empty piece stops the loop.
                if (string.IsNullOrEmpty(item)) { break; }



				string temp = item + "]";
			    if (temp.IndexOf(",") == 0)
			    {
				    temp = temp.Substring(1);
			    }


				List<PF.Model.HandsStroke> lstStroke = PF.Util.CommonUtil.ConvertJson2EntityList<PF.Model.HandsStroke>(temp);


			    POINT[] inkList = new POINT[lstStroke.Count];
			    POINT point;
			    int j = 0;
				foreach (PF.Model.HandsStroke handsInkBox in lstStroke)
			    {
				    point = new POINT();
				    point.x = handsInkBox.X;
				    point.y = handsInkBox.Y;
				    inkList[j++] = point;
			    }

			    ProcessingStatus ps = HandsInkAddStroke(inkList, inkList.Length);


			    // A failed stroke addition returns an empty string at once, so no recognition runs
			    // for this input.
			    if (ps != ProcessingStatus.SRE_NoMatter)
 {
				    return retString;
			    }
		    }

            HandsInkRecognize();

            // Reads the result the same way as CharRecognize: native pointer to structure, then
            // the ANSI string it points to.
            tagRecognitionResult rr = (tagRecognitionResult)Marshal.PtrToStructure(HandsInkGetRecognitionResult(), typeof(tagRecognitionResult));

            retString = Marshal.PtrToStringAnsi(rr.Result);

			if(!string.IsNullOrEmpty(retString))
			{

				//全角→半角のみ実施（英数字）
				retString = CommonUtil.ConvertZenkakuToHankakuAlphaNumeric(retString);

				retString = retString.Replace(System.Environment.NewLine, "");

				// Keeps only the first UTF-16 character of the cleaned result, so "AB" becomes
				// "A"; shorter results are returned unchanged.
				if(retString.Length > 1)
				{
					retString = retString.Substring(0, 1);
				}
			}

			return retString;

		}



        /// <summary>
        /// 手書き文字認識を終了します
        /// </summary>
        public static void CharRecClose()
		{

            // Ends the native session opened by CharRecInitialize; recognition calls after this
            // need a new initialization.
            HandsInkClose();

		}

        #endregion
    }


}
