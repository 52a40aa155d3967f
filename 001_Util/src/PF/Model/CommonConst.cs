namespace PF.Model
{
    /// <summary>
    /// 共通の定数です。
    /// </summary>
    public static class CommonConst
    {
        /// <summary>
        /// コンテンツ種別です。
        /// </summary>
        public enum CONTENT_TYPE
        {
            CONTENT = 1
        }

        /// <summary>
        /// 起動モードです(1:通常、2:ROM)。
        /// </summary>
        public enum PF_Mode
        {
            PF_MODE_PC = 2
        }
    }
}
