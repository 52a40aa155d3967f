using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// コンテンツ設定(t_content_setting)の情報をまとめたクラスです。
    /// </summary>
    [DataContract]
    public class ContentSetting
    {
        /// <summary>
        /// コンテンツIDです。
        /// </summary>
        [DataMember(Name = "content_id")]
        public string ContentId { get; set; }

        /// <summary>
        /// 学年です。
        /// </summary>
        [DataMember(Name = "grade")]
        public int Grade { get; set; }

        /// <summary>
        /// ディスクIDです。
        /// </summary>
        [DataMember(Name = "disc_id")]
        public string DiscId { get; set; }

        /// <summary>
        /// 教材IDです。
        /// </summary>
        [DataMember(Name = "material_id")]
        public string MaterialId { get; set; }

        /// <summary>
        /// 規格IDです。
        /// </summary>
        [DataMember(Name = "standard_id")]
        public string StandardId { get; set; }

        /// <summary>
        /// 認証コードです。
        /// </summary>
        [DataMember(Name = "auth_code")]
        public string AuthCode { get; set; }

        /// <summary>
        /// 特別認証コードです。
        /// </summary>
        [DataMember(Name = "special_auth_code")]
        public string SpecialAuthCode { get; set; }

        /// <summary>
        /// インストールフラグです。
        /// </summary>
        [DataMember(Name = "install_flg")]
        public int InstallFlg { get; set; }

        /// <summary>
        /// コンテンツサイズです。
        /// </summary>
        [DataMember(Name = "content_size")]
        public string ContentSize { get; set; }

        /// <summary>
        /// 起動パスです。
        /// </summary>
        [DataMember(Name = "startup_path")]
        public string StartupPath { get; set; }

        /// <summary>
        /// コンテンツのルートパスです。
        /// </summary>
        [DataMember(Name = "content_root_path")]
        public string ContentRootPath { get; set; }

        /// <summary>
        /// Web起動パスです。
        /// </summary>
        [DataMember(Name = "web_startup_path")]
        public string WebStartupPath { get; set; }

        /// <summary>
        /// Webインストール元パスです。
        /// </summary>
        [DataMember(Name = "web_install_src_path")]
        public string WebInstallSrcPath { get; set; }

        /// <summary>
        /// Webインストール元パス2です。
        /// </summary>
        [DataMember(Name = "web_install_src_path_2")]
        public string WebInstallSrcPath2 { get; set; }

        /// <summary>
        /// 複数学年インストールフラグです。
        /// </summary>
        [DataMember(Name = "multi_grade_install_flg")]
        public int MultiGradeInstallFlg { get; set; }

        /// <summary>
        /// インストール日です。
        /// </summary>
        [DataMember(Name = "install_date")]
        public string InstallDate { get; set; }

        /// <summary>
        /// サブコンテンツ情報DBのパスです。
        /// </summary>
        [DataMember(Name = "sub_content_info_db_path")]
        public string SubContentInfoDbPath { get; set; }

        /// <summary>
        /// サブコンテンツ情報DBのパス2です。
        /// </summary>
        [DataMember(Name = "sub_content_info_db_path_2")]
        public string SubContentInfoDbPath2 { get; set; }

        /// <summary>
        /// FlashPlayer要否です。
        /// </summary>
        [DataMember(Name = "required_flash_player")]
        public string RequiredFlashPlayer { get; set; }

        /// <summary>
        /// コンテンツ種別です。
        /// </summary>
        [DataMember(Name = "content_type")]
        public int ContentType { get; set; }

        /// <summary>
        /// 教材設定フラグです。
        /// </summary>
        [DataMember(Name = "material_setting_flg")]
        public string MaterialSettingFlg { get; set; }

        /// <summary>
        /// 規格設定フラグです。
        /// </summary>
        [DataMember(Name = "standard_setting_flg")]
        public string StandardSettingFlg { get; set; }
    }
}
