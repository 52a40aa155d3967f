/*
 * Wraps several handwriting engines behind one lazily created shared object: a stroke-order
 * matcher, a math-expression recognizer reached through MathExpressionWrap, a clean-judgment
 * scorer of type LWSDLL.LWSW, and a direction-free character recognizer. Stroke input arrives as a
 * string of JSON arrays placed one after another, which is split on ']' and parsed one stroke at a
 * time into point lists. Each engine must be initialized before its other methods are called:
 * StrokeOrderCheck uses the matcher built by StrokeOrderInitialize, and the clean-judgment methods
 * use the object built by CleanJudgmentInitialize, which also reloads thresholds from
 * ThSetting.txt. Clean-judgment results are returned as CleanJudgmentResult serialized to JSON,
 * and exceptions are logged and reported as a SystemError code.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using StrokeOrderCheck;
using PF.Util;
using PF.Model;
using PF.ActionUserCtrl;
using System.Linq;

namespace PF.ExternalTool
{
    public class ExternalToolHelper
    {
        /// <summary>
        /// Created on the first GetInstance call and kept for the life of the process, so every
        /// engine field below is shared by all callers.
        /// </summary>
        private static ExternalToolHelper instance = null;

        private ILogger logger = LoggerPool.GetLogger();

        /// <summary>
        /// Null until StrokeOrderInitialize runs, and StrokeOrderCheck dereferences it without a
        /// check.
        /// </summary>
        private MatchingStrokeOrder matchingStrokeOrder;

        /// <summary>
        /// Set by MathExpressionInitialize and read only by MathExpressionClose; the recognition
        /// calls do not receive it.
        /// </summary>
        private IntPtr mathExpressionHandle;

        /// <summary>
        /// Built once by CleanJudgmentInitialize and then reused, with only the canvas size and
        /// thresholds refreshed. DisposeCleanJudgment clears it so the next initialization builds a
        /// new one from the tehon files.
        /// </summary>
        private LWSDLL.LWSW cleanJudgment;

        /// <summary>
        /// The constructor is private, so GetInstance is the only way to obtain the object.
        /// </summary>
        private ExternalToolHelper()
        {
        }

        /// <summary>
        /// Creates the object on the first call and returns that same object on every later call.
        /// </summary>
        public static ExternalToolHelper GetInstance()
        {
            if (instance == null)
            {
                instance = new ExternalToolHelper();
            }
            return instance;
        }


        #region 書き順判定関連
        /// <summary>
        /// 書き順判定初期化
        /// </summary>
        /// <returns>true:成功、false:異常</returns>
        public bool StrokeOrderInitialize()
        {
            // Each call replaces any earlier matcher with a freshly initialized one. The method
            // returns true whatever happens.
            matchingStrokeOrder = new MatchingStrokeOrder();
            matchingStrokeOrder.Initialize();
            return true;
        }

        /// <summary>
        /// 書き順判定
        /// </summary>
        /// <param name="kanjiNo">漢字No</param>
        /// <param name="strokes">画</param>
        /// <returns>true:OK、false:NG</returns>
        public bool StrokeOrderCheck(int kanjiNo, string strokes)
        {
            // Stays false for both early exits below.
            bool ret = false;

            // 漢字NoはtehonIdに変換する
            int tehonId = kanjiNo - 1;

            // 漢字Noが存在しない場合、falseを返却する。
            if (!matchingStrokeOrder.CheckTehonId(tehonId))
            {
                // Logs the converted tehonId, not the caller's kanjiNo, so kanjiNo 5 is logged as
                // 4.
                logger.Info(string.Format("漢字Noが存在しません。漢字No:{0}", tehonId));
                return ret;
            }

            // 画リストを生成する
            List<List<Point>> strokeList = new List<List<Point>>();
            Point p;

            var pointList = new List<Point>();
            // For an input like "[{..},{..}],[{..}]", the split gives "[{..},{..}", ",[{..}" and
            // "". Each piece gets its ']' back and loses a leading comma, which makes it a JSON
            // array again. The trailing empty piece ends the loop.
            foreach (var strokeStr in strokes.Split(']'))
            {
                if (string.IsNullOrEmpty(strokeStr))
                {
                    // This is a break, not a continue, so parsing stops at the first empty piece.
                    // Anything after two adjacent ']' is ignored.
                    break;
                }
                var tmp = strokeStr + "]";
                if(tmp.IndexOf(",") == 0)
                {
                    tmp = tmp.Substring(1);
                }

                // Deserializes one stroke's points into HandsStroke entries, and only their X and
                // Y are copied into Point values.
                var list = CommonUtil.ConvertJson2EntityList<HandsStroke>(tmp);
                // A new list is made for each stroke so that strokes added to strokeList do not
                // share points.
                pointList = new List<Point>();
                foreach (var item in list)
                {
                    p = new Point();
                    p.X = item.X;
                    p.Y = item.Y;
                    pointList.Add(p);
                }
                strokeList.Add(pointList);
            }

            // 画数が一致しない場合、falseを返却する。
            if (!matchingStrokeOrder.CheckStrokeCount(tehonId, strokeList.Count))
            {
                logger.Info(string.Format("画数が一致しません。漢字No:{0}", tehonId));
                return ret;
            }

            // 書き順判定
            var result = matchingStrokeOrder.Matching(tehonId, strokeList);

            // Passes only when every entry from index 1 onward equals its own index. {0,1,2} gives
            // true and {0,2,1} gives false. Index 0 is not compared, so an empty or one-element
            // result also gives true.
            ret = true;
            for (int i = 1; i < result.Length; i++)
            {
                if (i != result[i])
                {
                    ret = false;
                    break;
                }
            }

            return ret;
        }
        #endregion

        #region 式認識関連
        /// <summary>
        /// MathExpressionInitialize
        /// </summary>
        /// <returns>初期化結果</returns>
        public bool MathExpressionInitialize()
        {
            // Stores the handle and always reports success.
            mathExpressionHandle = MathExpressionWrap.HandsInkCreateRecognizer();
            return true;
        }

        /// <summary>
        /// MathExpressionRecongnition
        /// </summary>
        /// <param name="strokes">画</param>
        /// <returns>変換文字</returns>
        public string MathExpressionRecongnition(string strokes)
        {
            Point p;
            var pointList = new List<Point>();
            // Counts the strokes sent so far. It gives each stroke a 1-based number and gives
            // HandsInkAddStrokes the final total.
            int strokeNum = 0;
            // Splits strokes the same way StrokeOrderCheck does: rebuild each ']'-terminated
            // piece, drop a leading comma, and stop at the first empty piece.
            foreach (var strokeStr in strokes.Split(']'))
            {
                if (string.IsNullOrEmpty(strokeStr))
                {
                    break;
                }
                var tmp = strokeStr + "]";
                if (tmp.IndexOf(",") == 0)
                {
                    tmp = tmp.Substring(1);
                }

                var list = CommonUtil.ConvertJson2EntityList<HandsStroke>(tmp);
                pointList = new List<Point>();
                foreach (var item in list)
                {
                    p = new Point();
                    p.X = item.X;
                    p.Y = item.Y;
                    pointList.Add(p);
                }

                var pointInfo = pointList.ToArray();
                strokeNum++;

                // Each stroke is sent as soon as it is parsed, numbered 1, 2, 3 in input order
                // along with its point count.
                MathExpressionWrap.HandsInkAdd1Stroke(pointInfo, pointList.Count, strokeNum);
            }

            // Called after every stroke has been sent, with the total. Two parsed strokes give 2,
            // and an empty input gives 0.
            MathExpressionWrap.HandsInkAddStrokes(strokeNum);

            // The recognizer writes into this buffer, limited by its capacity of 1024, and
            // whatever text it writes is returned.
            var sb = new StringBuilder(1024);
            MathExpressionWrap.HandsInkRecognize(0, sb, sb.Capacity);

            return sb.ToString();
        }

        /// <summary>
        /// MathExpressionClose
        /// </summary>
        /// <returns>success:成功</returns>
        public bool MathExpressionClose()
        {
            MathExpressionWrap.HandsInkCloseRecognizer(mathExpressionHandle);
            // The handle is reset so it no longer refers to the closed recognizer.
            mathExpressionHandle = IntPtr.Zero;

            return true;
        }
        #endregion

        #region クリーン判定関連
        /// <summary>
        /// DisposeCleanJudgment
        /// </summary>
        public void DisposeCleanJudgment()
        {
            // クリーン判定オブジェクト存在した場合、nullを代入して、破棄する。(インスタンス化も破棄する転が必要で、本メソッドで判断できない)
            if (null != cleanJudgment)
            {
                // Only drops the reference. The next CleanJudgmentInitialize then builds a new
                // LWSW, so a changed standardId takes effect only after this call.
                cleanJudgment = null;
            }
        }

        /// <summary> 
        /// クリーン判定初期化
        /// </summary>
        /// <param name="canvasSize">キャンバスのサイズ</param>
        /// <param name="standardId">標準指導方法ID</param>
        public bool CleanJudgmentInitialize(int canvasSize, string standardId = null)
        {
            // Default file names. standardId "mi" switches both names to suffixed versions, such
            // as TEHON7_SchoolKanji1-6_mi.txt.
            var tehonFilePath = "TEHON7_SchoolKanji1-6.txt";
            var connectSettingFilePath = "TEHON7_ConnectSetting.txt";
            // 標準指導方法が「三重方式」である場合、お手本情報を、「三重方式」専用のお手本情報にする
            if (standardId == "mi")
            {
                tehonFilePath = $"TEHON7_SchoolKanji1-6_{standardId}.txt";
                connectSettingFilePath = $"TEHON7_ConnectSetting_{standardId}.txt";
            }

            // お手本ファイル
            var tehonFile = Path.Combine(Directory.GetParent(Application.ExecutablePath).FullName, tehonFilePath);
            // Both files are resolved against the folder of the executable, not the current
            // directory.
            var connectSettingFile = Path.Combine(Directory.GetParent(Application.ExecutablePath).FullName, connectSettingFilePath);

            // When an object already exists, the file paths and standardId are ignored and only
            // the canvas size is updated.
            if (null == cleanJudgment)
            {
                cleanJudgment = new LWSDLL.LWSW(canvasSize, tehonFile, connectSettingFile);
            }
            else
            {
                cleanJudgment.SetCanvasSize(canvasSize);
            }

            // Thresholds are read again from ThSetting.txt on every initialization, including
            // re-initialization of an existing object.
            SetCleanJudgmentThreshold();

            return true;
        }

        /// <summary>
        /// クリーン判定クリアデータ
        /// </summary>
        /// <returns>true:成功、false:異常</returns>
        public bool CleanJudgmentClearData()
        {
            // Requires CleanJudgmentInitialize to have run first, because cleanJudgment is used
            // without a null check.
            cleanJudgment.ClearStrokes();
            return true;
        }

        /// <summary>
        /// 漢字IDを払う
        /// </summary>
        /// <param name="kanjiId">漢字Id</param>
        /// <returns>true:成功、false:異常</returns>
        public bool CleanJudgmentSetKanjiId(int kanjiId)
        {
            // Values of -1 or less leave the previous tehon index in place. kanjiId 3 sets index
            // 2, and kanjiId 0 passes index -1.
            if (kanjiId > -1)
            {
                // 漢字IDはテホンインデックスに変換する(-1する)
                int tehonId = kanjiId - 1;
                cleanJudgment.SetTehonIndex(tehonId);
            }
            return true;
        }

        /// <summary>
        /// リアルタイム判定
        /// </summary>
        /// <param name="checkMode">checkMode(1:checkStroke、2:delete)</param>
        /// <param name="strokes">画</param>
        /// <returns>判定結果json文字列</returns>
        public string CleanJudgmentRealTimeCheck(int checkMode, string strokes = null)
        {
            var resultObj = new CleanJudgmentResult();
            try
            {
                logger.Info("start");
                switch (checkMode)
                {
                    // Mode 1 parses the JSON into point lists and adds each stroke in order, so
                    // one call may add several strokes.
                    case 1:
                        // 1:checkStroke
                        var strollList = CommonUtil.ConvertJsonToPoint(strokes);
                        foreach (var stoke in strollList)
                        {
                            cleanJudgment.AddStroke(stoke.ToArray());
                        }
                        break;
                    // Mode 2 removes one stroke and reports only the reset code and the new stroke
                    // count.
                    case 2:
                        // 2:delete
                        cleanJudgment.DeleteOneStroke();
                        break;
                    default:
                        // Any other mode throws, and the catch below turns that into a SystemError
                        // result.
                        throw new ArgumentException($"checkModeが不正です。(値：{checkMode})");
                }

                logger.Info("deleted");

                // The count is taken after the add or delete, so it reflects the strokes now held.
                resultObj.CurrentStrokeCount = cleanJudgment.StrokeOrderResult().Length;

                logger.Info("get result");

                if (checkMode == 2)
                {
                    resultObj.ResultCode = (int)CleanJudgmentRetJudge.reset;
                    return CommonUtil.ConvertEntity2Json(resultObj);
                }

                // Queried again to evaluate the strokes now held. An empty result means failure,
                // and a first entry of -1 means no template.
                var result = cleanJudgment.StrokeOrderResult();

                // 判定失敗の場合
                if (result.Length == 0)
                {
                    resultObj.ResultCode = (int)CleanJudgmentRetJudge.fail;
                }
                // お手本が存在しない場合
                else if (result[0] == -1)
                {
                    resultObj.ResultCode = (int)CleanJudgmentRetJudge.noTemplate;
                }
                else
                {
                    //判定成功の場合
                    var isSuccess = true;
                    // Here the comparison starts at index 0, so {0,1,2} is ok and {1,0,2} is ng.
                    for (int i = 0; i < result.Length; i++)
                    {
                        if (i != result[i])
                        {
                            isSuccess = false;
                            break;
                        }
                    }

                    if (isSuccess)
                    {
                        //　0:正解
                        resultObj.ResultCode = (int)CleanJudgmentRetJudge.ok;
                    }
                    else
                    {
                        // 3:不正解
                        resultObj.ResultCode = (int)CleanJudgmentRetJudge.ng;
                    }
                }

                return CommonUtil.ConvertEntity2Json(resultObj);
            }
            catch (Exception ex)
            {
                // Every exception, including a bad checkMode or an uninitialized cleanJudgment,
                // yields JSON with SystemError instead of propagating.
                logger.Error(ex);
                resultObj.ResultCode = (int)CleanJudgmentRetJudge.SystemError;
                return CommonUtil.ConvertEntity2Json(resultObj);
            }
        }

        /// <summary>
        /// クリーン判定チェック
        /// </summary>
        /// <returns>クリーン判定チェック結果Json文字列</returns>
        public string CleanJudgmentCheck()
        {
            var resultObj = new CleanJudgmentResult();
            try
            {
                // A stroke-count mismatch returns early, leaving Score and every detail list empty
                // or at their defaults.
                if (!cleanJudgment.EqualStrokesCount())
                {
                    resultObj.ResultCode = (int)CleanJudgmentRetJudge.cntDifference;
                    return CommonUtil.ConvertEntity2Json(resultObj);
                }

                // The score is filled before the state check, so it is present for ng results as
                // well.
                resultObj.Score = cleanJudgment.GetScore();

                // Only this state sets ng. Otherwise ResultCode keeps the value
                // CleanJudgmentResult was constructed with.
                if (cleanJudgment.GetEvaluatedState() == LWSDLL.LWSW.EvaluatedState.bExclamation)
                {
                    resultObj.ResultCode = (int)CleanJudgmentRetJudge.ng;
                }

                var detailResult = cleanJudgment.GetScoreDetail();

                var point = new ExtPoint();

                // Null entries are skipped. Each other entry adds exactly one element to
                // DetailScore, DetailReason, DetailPoint and StrokePair, so the four lists stay
                // aligned by index.
                foreach (var item in detailResult)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    resultObj.DetailScore.Add(item.Score);

                    var crossMessage = string.Empty;
                    // Only reasons with values 7 and 8 get a suffix telling whether strokes cross.
                    if (item.Reason == (LWSDLL.LWSW.DemeritReason)7 || item.Reason == (LWSDLL.LWSW.DemeritReason)8)
                    {
                        crossMessage = item.Crossing ? "(交差あり)" : "(交差なし)";
                    }
                    resultObj.DetailReason.Add(cleanJudgment.dicDemerit[item.Reason] + crossMessage);

                    point = new ExtPoint
                    {
                        X = item.Location.X,
                        Y = item.Location.Y
                    };
                    resultObj.DetailPoint.Add(point);

                    var strokePairs = new List<List<int>>();

                    // Reasons with values 5 and 6 carry the item's own stroke pair. Every other
                    // reason gets [0,0], so every entry still has a pair.
                    if (item.Reason == (LWSDLL.LWSW.DemeritReason)6 || item.Reason == (LWSDLL.LWSW.DemeritReason)5)
                    {
                        strokePairs.Add(item.StrokePair.ToList());
                    }
                    else
                    {
                        var pairList = new int[2] { 0, 0 };
                        strokePairs.Add(pairList.ToList());
                    }

                    resultObj.StrokePair.AddRange(strokePairs);
                }

                return CommonUtil.ConvertEntity2Json(resultObj);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                resultObj.ResultCode = (int)CleanJudgmentRetJudge.SystemError;
                return CommonUtil.ConvertEntity2Json(resultObj);
            }
        }

        #endregion

        #region DirectionFree

        /// <summary>
        /// DirectionFreeUse
        /// </summary>
        /// <param name="mode">mode</param>
        /// <returns>DirectionFreeInitializeの戻り値</returns>
        public bool DirectionFreeCharRecInitialize(string mode)
        {
            // Passes mode through and returns the recognizer's own success flag.
            return HandzRecoDirectionFreeWrap.CharRecInitialize(mode);
        }

        /// <summary>
        /// DirectionFreeCharRecognize
        /// </summary>
        /// <param name="stroke">stroke</param>
        /// <returns>結果</returns>
        public string DirectionFreeCharRecognize(string stroke)
        {
            // Only the Environment.NewLine sequence is removed from the recognizer's output, so
            // the candidates come back on one line.
            return HandzRecoDirectionFreeWrap.CharRecognize(stroke).Replace(Environment.NewLine, "");
        }

        /// <summary>
        /// DirectionFreeCharRecognizeForOneCharactor
        /// </summary>
        /// <param name="stroke">stroke</param>
        /// <param name="left">left</param>
        /// <param name="top">top</param>
        /// <param name="right">right</param>
        /// <param name="bottom">bottom</param>
        /// <returns>変換候補を返す</returns>
        public string DirectionFreeCharRecognizeForOneCharactor(string stroke, int left, int top, int right, int bottom)
        {
            // Same as DirectionFreeCharRecognize, but the recognition is limited to the given
            // left/top/right/bottom box.
            return HandzRecoDirectionFreeWrap.CharRecognizeForOneCharactor(stroke, left, top, right, bottom).Replace(Environment.NewLine, "");
        }

        /// <summary>
        /// DirectionFreeCharRecClose
        /// </summary>
        public void DirectionFreeCharRecClose()
        {
            HandzRecoDirectionFreeWrap.CharRecClose();
        }

        #endregion

        /// <summary>
        /// 閾値設定
        /// </summary>
        private void SetCleanJudgmentThreshold()
        {
            // Only lines whose key exactly matches one of these names are applied. Matching is
            // case-sensitive, and spaces are not trimmed, so "AngleThreshold = 1" matches nothing.
            String[] keys = {
                "AngleThreshold",
                "BalanceThreshold",
                "HaneAngleThreshold",
                "HaneLengthThreshold",
                "HaraiThreshold",
                "HaraiLengthThreshold",
                "HaraiPressureThreshold",
                "TConnectThreshold",
                "LDistanceTreshold",
                "LAngleTreshold",
                "ScoreThreshold",
                "StrokeLocatorThreshold",
                "TomeParam",
                "HaneParam",
                "HaraiParam"
            };

            // Read as Shift_JIS from beside the executable. If the file is missing, the
            // StreamReader constructor throws, and that exception leaves CleanJudgmentInitialize.
            using (StreamReader sr = new StreamReader(
                Path.Combine(Directory.GetParent(Application.ExecutablePath).FullName, "ThSetting.txt"),
                Encoding.GetEncoding("shift_jis")))
            {
                string line = null;
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    // Lines starting with '/' are comments. Empty lines split into one item and
                    // are dropped by the count test below.
                    if (line.Length > 0 && line[0] == '/')
                        continue;

                    // Lines with no '=' or with more than one '=' produce other than two items and
                    // are ignored.
                    string[] items = line.Split('=');
                    if (items.Length == 2)
                    {
                        string key = items[0];
                        string val = items[1];
                        try
                        {
                            // Finds the key in the list and then applies it through the switch, so
                            // each line sets at most one threshold.
                            for (int i = 0; i < keys.Length; i++)
                            {
                                if (key.Equals(keys[i]))
                                {
                                    switch (key)
                                    {
                                        case "AngleThreshold":
                                            //point angle閾値
                                            cleanJudgment.SetAngleTreshold(double.Parse(val));
                                            break;
                                        case "BalanceThreshold":
                                            //バランス閾値
                                            cleanJudgment.SetBalanceTreshold(double.Parse(val));
                                            break;
                                        case "HaneAngleThreshold":
                                            //はね角度閾値
                                            cleanJudgment.SetHaneAngleTreshold(double.Parse(val));
                                            break;
                                        case "HaneLengthThreshold":
                                            //はね長さ閾値
                                            cleanJudgment.SetHaneLengthTreshold(double.Parse(val));
                                            break;
                                        case "HaraiThreshold":
                                            //はらい角度閾値
                                            cleanJudgment.SetHaraiTreshold(int.Parse(val));
                                            break;
                                        case "HaraiLengthThreshold":
                                            //はらい長さ閾値
                                            cleanJudgment.SetHaraiLengthTreshold(double.Parse(val));
                                            break;
                                        case "HaraiPressureThreshold":
                                            //はらい筆圧↑閾値
                                            cleanJudgment.SetHaraiPressureTreshold(double.Parse(val));
                                            break;
                                        case "TConnectThreshold":
                                            //T字判定閾値
                                            cleanJudgment.SetTConnectTreshold(double.Parse(val));
                                            break;
                                        case "LDistanceTreshold":
                                            //L字判定　距離
                                            cleanJudgment.SetLDistanceTreshold(double.Parse(val));
                                            break;
                                        case "LAngleTreshold":
                                            //L字判定　角度
                                            cleanJudgment.SetLAngleTreshold(double.Parse(val));
                                            break;
                                        case "ScoreThreshold":
                                            //合格点
                                            cleanJudgment.SetScoreThreshold(double.Parse(val));
                                            break;
                                        case "StrokeLocatorThreshold":
                                            //起点/終点判定閾値(0.0～1.0) デフォルト=0.2
                                            cleanJudgment.SetStrokeLocatorThreshold(double.Parse(val));
                                            break;
                                        case "TomeParam":
                                            //めあて度
                                            cleanJudgment.SetTomeParam(double.Parse(val));
                                            break;
                                        case "HaneParam":
                                            //はね方
                                            cleanJudgment.SetHaneParam(double.Parse(val));
                                            break;
                                        case "HaraiParam":
                                            //はらい方
                                            cleanJudgment.SetHaraiParam(double.Parse(val));
                                            break;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A bad value shows a dialog naming the key and value, and reading
                            // continues with the next line. Thresholds applied before it stay set.
                            MessageBox.Show(string.Format("設定値が異常です。項目名:{0}、設定値：{1}", key, items[1]), "書写エンジン 閾値設定");
                        }
                    }
                }
            }
        }
    }
}
