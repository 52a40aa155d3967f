/*
 * Holds the fixed values of the camera capture app: video encoding settings read by
 * CameraSetting.CreateEncodingProfile, thumbnail size and folder name, favorite icon paths, the
 * no-camera message, the restoration file name and the default return flag. TagNameConstant
 * exposes tag names as read-only static properties, and its Unselect tag reuses DEFAULT_SELECT_TAG
 * so the default tag and the unset tag stay the same text.
 */
namespace TorneTec.Constant
{
    /// <summary>
    /// The video values combine into a 30/1 = 30 fps, 1,000,000 bit/s, 854x480 profile; 854/480 is
    /// about 1.78, close to a 16:9 frame.
    /// </summary>
    public class MediaCaptureConstants
    {
        // ビデオのフレームレート分子
        public const int VIDEO_FRAMERATE_NUMERATOR = 30;

        // ビデオのフレームレート分母
        public const int VIDEO_FRAMERATE_DENOMINATOR = 1;

        // ビデオビットレート
        public const int VIDEO_BITRATE = 1000000;

        // ビデオのサイズ150％
        public const int VIDEO_WIDTH = 854;

        // ビデオのサイズ150％
        public const int VIDEO_HEIGHT = 480;

        // ビデオのファイルフォーマット
        public const string VIDEO_FORMAT = ".mp4";

        // サムネイル画像の最大幅
        public const int THUMBNAIL_MAX_WIDTH = 800;

        // お気に入りOFF時のイメージ
        public const string FAVORITE_OFF_IMAGE = "..\\Img\\icon_camera-star_off@2x.png";

        // お気に入りON時のイメージ
        public const string FAVORITE_ON_IMAGE = "..\\Img\\icon_camera-star_on@2x.png";

        // 初期化失敗メッセ-ジ
        public const string INITIALIZED_ERROR_MSG = "利用可能なカメラがありません。";

        // デフォルトタグ名（タグ未設定）
        public const string DEFAULT_SELECT_TAG = "タグ未設定";

        // サムネイル画像の保存先フォルダ名
        public const string THUMBNAIL_SAVE_FOLDER = "thumbnail";

        /// <summary>
        /// カメラ情報一時保管の復元ファイル名
        /// </summary>
        public const string RESTORATION_FILE_NAME = @"Restoration.json";

        /// <summary>
        /// 戻り先フラグ：通常時（10選択画面）
        /// </summary>
        public const int RETURN_FLAG_DEFAULT = 0;
    }

    /// <summary>
    /// タグ名定数
    /// </summary>
    public static class TagNameConstant
    {
        // タグ未設定
        public static string Unselect
        {
            // Returns the constant rather than its own literal, so editing DEFAULT_SELECT_TAG also
            // renames this tag.
            get { return MediaCaptureConstants.DEFAULT_SELECT_TAG; }
        }
        // その他
        public static string Other
        {
            get { return "その他"; }
        }

        // １時間目
        public static string FirstPeriod
        {
            // The period tags run from 1 to 7, and each getter returns a fixed literal.
            get { return "1時間目"; }
        }
        // ２時間目
        public static string SecondPeriod
        {
            get { return "2時間目"; }
        }
        // ３時間目
        public static string ThirdPeriod
        {
            get { return "3時間目"; }
        }
        // ４時間目
        public static string FourthPeriod
        {
            get { return "4時間目"; }
        }
        // ５時間目
        public static string FifthPeriod
        {
            get { return "5時間目"; }
        }
        // ６時間目
        public static string SixthPeriod
        {
            get { return "6時間目"; }
        }
        // ７時間目
        public static string SeventhPeriod
        {
            get { return "7時間目"; }
        }
    }
}
