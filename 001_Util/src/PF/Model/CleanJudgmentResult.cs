using System.Collections.Generic;

namespace PF.Model
{
    /// <summary>
    /// クリーン判定の結果です。
    /// </summary>
    public class CleanJudgmentResult
    {
        /// <summary>
        /// 判定結果コードです(CleanJudgmentRetJudge)。
        /// </summary>
        public int ResultCode { get; set; }

        /// <summary>
        /// 現在の画数です。
        /// </summary>
        public int CurrentStrokeCount { get; set; }

        /// <summary>
        /// 得点です。
        /// </summary>
        public double Score { get; set; }

        /// <summary>
        /// 減点ごとの得点です。
        /// </summary>
        public List<double> DetailScore { get; set; } = new List<double>();

        /// <summary>
        /// 減点ごとの理由です。
        /// </summary>
        public List<string> DetailReason { get; set; } = new List<string>();

        /// <summary>
        /// 減点ごとの位置です。
        /// </summary>
        public List<ExtPoint> DetailPoint { get; set; } = new List<ExtPoint>();

        /// <summary>
        /// 減点ごとの画の組です。
        /// </summary>
        public List<List<int>> StrokePair { get; set; } = new List<List<int>>();
    }
}
