namespace PF.Model
{
    /// <summary>
    /// 起動した外部ファイルのプロセス情報をまとめたクラスです。
    /// </summary>
    public class ExternalProcess
    {
        /// <summary>
        /// プロセスIDです。
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 実行ファイルのパスです。
        /// </summary>
        public string ExecutePath { get; set; }

        /// <summary>
        /// アイコンのパスです。
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// タップ時アイコンのパスです。
        /// </summary>
        public string TapIconPath { get; set; }

        /// <summary>
        /// アクティブ時アイコンのパスです。
        /// </summary>
        public string ActiveIconPath { get; set; }

        /// <summary>
        /// アクティブかどうかです。
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// アイコンの表示位置です。
        /// </summary>
        public int Position { get; set; }
    }
}
