namespace PF.Model
{
    /// <summary>
    /// ZIP内テキスト読み込みのパラメータです。
    /// </summary>
    public class ReadZipTextParam
    {
        /// <summary>
        /// ファイル名です。
        /// </summary>
        public string FileName { get; set; }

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
