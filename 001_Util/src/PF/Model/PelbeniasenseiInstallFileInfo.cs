namespace PF.Model
{
    /// <summary>
    /// ひまわり先生のインストールファイル情報です。
    /// </summary>
    public class PelbeniasenseiInstallFileInfo
    {
        /// <summary>
        /// インストール先のパスです。
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 実行ファイルのパスです。
        /// </summary>
        public string ExePath { get; set; }

        /// <summary>
        /// インストール済みかどうかです。
        /// </summary>
        public bool IsInstalled { get; set; }
    }
}
