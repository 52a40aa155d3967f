namespace PF.Model
{
    /// <summary>
    /// テキスト保存のパラメータです。
    /// </summary>
    public class SaveTextParam
    {
        /// <summary>
        /// ファイル名です。
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// データです。
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// 暗号化種別です。
        /// </summary>
        public string EncryptType { get; set; }

        /// <summary>
        /// 文字コード種別です。
        /// </summary>
        public string EncodeType { get; set; }

        /// <summary>
        /// パスワードです。
        /// </summary>
        public string Password { get; set; }
    }
}
