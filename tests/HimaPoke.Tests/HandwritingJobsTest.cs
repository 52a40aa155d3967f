using System.Linq;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// 手書きの仕事(クリーン判定・方向フリー文字認識・書き順判定・式認識)を、ページと同じくBridgeContentで
    /// 480のキャンバスに書いた画([{"X":..,"Y":..},...],[...])で呼ぶ。お手本の漢字Noは 一 二 十 三 口 上 の1～6。
    /// </summary>
    public class HandwritingJobsTest
    {
        // 十: 横画と縦画
        private static readonly string Yoko = Stroke(84, 222, 163, 221, 242, 220, 321, 219, 400, 218);
        private static readonly string Tate = Stroke(240, 62, 241, 151, 241, 240, 242, 329, 242, 418);

        /// <summary>点(x, y の並び)をページが送る1画にする</summary>
        private static string Stroke(params int[] xy)
        {
            return "[" + string.Join(",", Enumerable.Range(0, xy.Length / 2).Select(i => "{\"X\":" + xy[2 * i] + ",\"Y\":" + xy[2 * i + 1] + "}")) + "]";
        }

        [Fact]
        public void CleanJudgmentGivesOkForRightOrderAndNgWithDetailsForWrongOrder()
        {
            var pf = new PfRootCopy();
            string[] r = pf.BridgeAll("CleanJudgmentInitialize", "480", "", "--", "CleanJudgmentSetKanjiId", "3",
                "--", "CleanJudgmentRealTimeCheck", "1", Yoko + "," + Tate, "--", "CleanJudgmentCheck",
                "--", "CleanJudgmentClearData", "--", "CleanJudgmentRealTimeCheck", "1", Tate + "," + Yoko, "--", "CleanJudgmentCheck");

            Assert.StartsWith("{\"ResultCode\":0,\"CurrentStrokeCount\":2,", r[2]);
            Assert.Equal("{\"ResultCode\":0,\"CurrentStrokeCount\":0,\"Score\":100.0,\"DetailScore\":[],\"DetailReason\":[],\"DetailPoint\":[],\"StrokePair\":[]}", r[3]);
            Assert.StartsWith("{\"ResultCode\":3,\"CurrentStrokeCount\":2,", r[5]);
            Assert.StartsWith("{\"ResultCode\":3,", r[6]);
            Assert.Contains("\"DetailReason\":[\"書き順\"]", r[6]);
            Assert.Contains("\"StrokePair\":[[1,2]]", r[6]);
        }

        [Fact]
        public void CleanJudgmentReportsNotInitializedNoTemplateAndStrokeCountDifference()
        {
            var pf = new PfRootCopy();
            string[] r = pf.BridgeAll("CleanJudgmentCheck", "--", "CleanJudgmentInitialize", "480", "",
                "--", "CleanJudgmentSetKanjiId", "9", "--", "CleanJudgmentRealTimeCheck", "1", Yoko,
                "--", "CleanJudgmentSetKanjiId", "3", "--", "CleanJudgmentCheck");

            Assert.StartsWith("{\"ResultCode\":9,", r[0]);
            Assert.StartsWith("{\"ResultCode\":2,", r[3]);
            Assert.StartsWith("{\"ResultCode\":4,", r[5]);
        }

        [Fact]
        public void DirectionFreeRecognitionReadsUprightAndRotatedAndFilterExcludes()
        {
            // 人 と、45度回して書いた 口
            string hito = Stroke(240, 60, 220, 160, 180, 260, 130, 350, 80, 420) + "," + Stroke(236, 200, 280, 300, 330, 370, 400, 420);
            string rotated = Stroke(253, 75, 164, 164, 75, 253) + "," + Stroke(253, 75, 329, 151, 405, 227, 316, 316, 227, 405) + "," + Stroke(75, 253, 151, 329, 227, 405);
            var pf = new PfRootCopy();
            string[] r = pf.BridgeAll("DirectionFreeCharRecInitialize", "ALL", "--", "DirectionFreeCharRecognize", hito,
                "--", "DirectionFreeCharRecognize", rotated, "--", "DirectionFreeCharRecInitialize", "HIRAGANA",
                "--", "DirectionFreeCharRecognize", hito, "--", "DirectionFreeCharRecClose");

            Assert.Equal(new[] { "True", "人", "口", "True", "", "(void)" }, r);
        }

        [Fact]
        public void StrokeOrderCheckIsTrueForRightOrderAndFalseForWrongOrder()
        {
            var pf = new PfRootCopy();
            string[] r = pf.BridgeAll("StrokeOrderInitialize", "--", "StrokeOrderCheck", "3", Yoko + "," + Tate, "--", "StrokeOrderCheck", "3", Tate + "," + Yoko);

            Assert.Equal(new[] { "True", "True", "False" }, r);
        }

        [Fact]
        public void StrokeOrderCheckFailsWithoutTemplateOrWithOtherStrokeCount()
        {
            var pf = new PfRootCopy();
            string[] r = pf.BridgeAll("StrokeOrderInitialize", "--", "StrokeOrderCheck", "9", Yoko + "," + Tate, "--", "StrokeOrderCheck", "3", Yoko);

            Assert.Equal(new[] { "True", "False", "False" }, r);
        }

        [Fact]
        public void MathExpressionRecognitionReadsOnePlusTwo()
        {
            string expression = Stroke(60, 160, 60, 240, 60, 320)
                + "," + Stroke(130, 240, 190, 240, 250, 240) + "," + Stroke(190, 180, 190, 240, 190, 300)
                + "," + Stroke(290, 200, 320, 165, 370, 160, 405, 190, 400, 225, 290, 320, 420, 320);
            var pf = new PfRootCopy();

            Assert.Equal(new[] { "True", "1+2", "True" }, pf.BridgeAll("MathExpressionInitialize", "--", "MathExpressionRecongnition", expression, "--", "MathExpressionClose"));
        }
    }
}
