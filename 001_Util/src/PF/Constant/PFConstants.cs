namespace PF.Constant
{
    /// <summary>
    /// PF共通の定数です。
    /// </summary>
    public static class PFConstants
    {
        /// <summary>
        /// 必要なFlashPlayerのバージョン(メジャー、マイナー、リビジョン、ビルド)です。
        /// </summary>
        public static readonly int[] FLASH_REQUIRED_VERSION = { 32, 0, 0, 0 };

        /// <summary>
        /// Visual C++ 再頒布可能ランタイム(x86)のDLLファイル名パターンです。
        /// </summary>
        public static readonly string[] VC_RUNTIME = { "msvcp140*.dll", "vcruntime140*.dll" };

        /// <summary>
        /// 暗号化種別です。
        /// </summary>
        public enum ENCRYPT_TYPE
        {
            DEFAULT = 0,
            ORIGINAL = 1,
            USER_DEFINED = 2
        }

        /// <summary>
        /// 文字コード種別です。
        /// </summary>
        public enum ENCODING_TYPE
        {
            UTF8 = 0,
            SHIFT_JIS = 1
        }

        /// <summary>
        /// 学習履歴取得モードです。
        /// </summary>
        public enum HistoryTypes
        {
            No = 2
        }

        /// <summary>
        /// 学習履歴保存先モードです。
        /// </summary>
        public enum HistorySaveTypes
        {
            Local = 1,
            Server = 2
        }
    }
}
