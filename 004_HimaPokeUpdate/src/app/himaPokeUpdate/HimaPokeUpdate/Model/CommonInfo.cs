using System;
using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// 共通設定テーブル情報のデータをまとめたクラスです。
    /// </summary>
    [DataContract]
    public class CommonInfo
    {
        /// <summary>
        /// アプリ起動モードです。
        /// </summary>
        [DataMember(Name = "mode")]
        public int Mode { get; set; }

        /// <summary>
        /// 配置年度学年です。
        /// </summary>
        [DataMember(Name = "grade")]
        public String Grade { get; set; }

        /// <summary>
        /// 配置クラスです。
        /// </summary>
        [DataMember(Name = "class")]
        public String Clazz { get; set; }

        /// <summary>
        /// 配置番号です。
        /// </summary>
        [DataMember(Name = "number")]
        public String Number { get; set; }

        /// <summary>
        /// 学習履歴取得モードです。
        /// </summary>
        [DataMember(Name = "history_type")]
        public int HistoryType { get; set; }

        /// <summary>
        /// 学習履歴保存先モードです。
        /// </summary>
        [DataMember(Name = "history_save_type")]
        public int HistorySaveType { get; set; }

        /// <summary>
        /// 学習履歴の保存場所です。
        /// </summary>
        [DataMember(Name = "history_save_path")]
        public String HistorySavePath { get; set; }

        /// <summary>
        /// 端末モードです。
        /// </summary>
        [DataMember(Name = "terminal_type")]
        public int TerminalType { get; set; }

        /// <summary>
        /// 教師端末モードです。
        /// </summary>
        [DataMember(Name = "teacher_terminal_type")]
        public int TeacherTerminalType { get; set; }

        /// <summary>
        /// 未承認コンテンツ使用有無です。
        /// </summary>
        [DataMember(Name = "display_unapproved_content")]
        public int DisplayUnapprovedContent { get; set; }

        /// <summary>
        /// 設定認証コードです。
        /// </summary>
        [DataMember(Name = "app_setting_auth_code")]
        public String AppSettingAuthCode { get; set; }

        /// <summary>
        /// 教師モード認証コードです。
        /// </summary>
        [DataMember(Name = "teacher_mode_auth_code")]
        public String TeacherModeAuthCode { get; set; }

        /// <summary>
        /// 学習者情報切替モードです。
        /// </summary>
        [DataMember(Name = "user_change_type")]
        public String UserChangeType { get; set; }

        /// <summary>
        /// 利用場所モードです。
        /// </summary>
        [DataMember(Name = "use_place_type")]
        public String UserPlaceType { get; set; }

        /// <summary>
        /// 更新通知ファイルのバージョン
        /// </summary>
        [DataMember(Name = "update_notification_version")]
        public String UpdateNotificationVersion { get; set; }

        /// <summary>
        /// ローカル保存履歴数
        /// </summary>
        [DataMember(Name = "learning_history_local_capacity")]
        public int LearningHistoryLocalCapacity { get; set; }

        /// <summary>
        /// 年度
        /// </summary>
        [DataMember(Name = "nendo")]
        public String Nendo { get; set; }

        /// <summary>
        /// インストールキー
        /// </summary>
        [DataMember(Name = "install_key")]
        public String InstallKey { get; set; }

        /// <summary>
        /// ひまわり先生のインストールパス
        /// </summary>
        [DataMember(Name = "pelbenia_sensei_install_path")]
        public String PelbeniaSenseiInstallPath { get; set; }

        /// <summary>
        /// 年次更新通知ファイルのバージョン
        /// </summary>
        [DataMember(Name = "yearly_update_notification_version")]
        public String YearlyUpdateNotificationVersion { get; set; }

        /// <summary>
        /// オンラインモードかどうか(DB項目ではない)
        /// </summary>
        public bool isOnline { get; set; }
    }
}
