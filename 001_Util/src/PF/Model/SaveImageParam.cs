namespace PF.Model
{
    /// <summary>
    /// 画像保存のパラメータです。
    /// </summary>
    public class SaveImageParam
    {
        /// <summary>
        /// ダミー呼び出しかどうかです。
        /// </summary>
        public bool IsDummyCall { get; set; }

        /// <summary>
        /// 単一ページかどうかです。
        /// </summary>
        public bool IsSinglePage { get; set; }

        /// <summary>
        /// ファイル名です。
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// フォルダパスです。
        /// </summary>
        public string FolderPath { get; set; }

        /// <summary>
        /// 画像種別です。
        /// </summary>
        public string ImageType { get; set; }

        /// <summary>
        /// 幅です。
        /// </summary>
        public string Width { get; set; }

        /// <summary>
        /// 高さです。
        /// </summary>
        public string Height { get; set; }

        /// <summary>
        /// 用紙名です。
        /// </summary>
        public string PrintPaperName { get; set; }

        /// <summary>
        /// 向きです(0:横、1:縦)。
        /// </summary>
        public string Orientation { get; set; }

        /// <summary>
        /// 左余白です。
        /// </summary>
        public string MarginLeft { get; set; }

        /// <summary>
        /// 上余白です。
        /// </summary>
        public string MarginTop { get; set; }
    }
}
