/*
 * Nests the two registration end codes, 0 and 1, sent back to the page inside an otherwise empty
 * class.
 */
namespace PF.Util
{
    /// <summary>
    /// ブリッジ(画面との受け渡し)の定義です。
    /// </summary>
    public class BridgeManager
    {
        /// <summary>
        /// 画面へ返す登録結果です(カメラアプリの戻りフラグ、既定値0)。
        /// </summary>
        public enum BridgeToJS
        {
            REGIST_END = 0,
            REGIST_END_BY_EXPLORER = 1
        }
    }
}
