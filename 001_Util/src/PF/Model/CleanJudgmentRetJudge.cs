/*
 * Declares numeric clean judgment result codes; SystemError sits apart at 9, leaving 6 to 8
 * unnamed.
 */
namespace PF.Model
{
    /// <summary>
    /// クリーン判定の結果コードです。
    /// </summary>
    public enum CleanJudgmentRetJudge
    {
        ok = 0,
        fail = 1,
        noTemplate = 2,
        ng = 3,
        cntDifference = 4,
        reset = 5,
        SystemError = 9
    }
}
