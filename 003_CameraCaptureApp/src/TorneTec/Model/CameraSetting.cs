/*
 * Reads the launch arguments once, in the constructor: index 1 gives the content ID, 2 the media
 * folder, 3 the database path, 4 a tag JSON file and 5 the return flag, and each is "Unknown" when
 * absent. The tag file is deserialized into TagInfo, and its directory becomes the temporary
 * folder for the restoration file. Save folders are built from the media folder and the current
 * date on each call.
 */
using System;
using Windows.Media.MediaProperties;
using TorneTec.Constant;

namespace TorneTec.Model
{
    sealed class CameraSetting
    {
        private readonly string _contentId;
        private readonly TagInfo _tagInfo;
        private readonly string _tmpFolder;
        private readonly string _mediaFolder;
        private readonly string _dbPath;
        private readonly string _returnFlg;
        public CameraSetting()
        {
            var args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so the content ID is at index 1; a value starting
            // with "/" is treated as a switch, not an ID.
            if (args.Length > 1 && !args[1].StartsWith("/"))
                _contentId = args[1];
            else
                _contentId = "Unknown";
            
            // 画像データの保存先のパス
            _mediaFolder = (args.Length > 2 ? args[2] : "Unknown");

            // DBファイルのパス
            _dbPath = (args.Length > 3 ? args[3] : "Unknown");

            var tagJsonPath = (args.Length > 4 ? args[4] : "Unknown");

            // 戻り先画面のフラグ
            _returnFlg = (args.Length > 5 ? args[5] : "Unknown");

            // With no tag path, "Unknown" has no directory part, so the restoration file path
            // falls back to the bare file name.
            _tmpFolder = System.IO.Path.GetDirectoryName(tagJsonPath);
            _tagInfo = new TagInfo();
            // TagInfo is null when the tag path is absent, so callers must check it before use.
            _tagInfo = (tagJsonPath != "Unknown") ? CommonUtil.ConvertJsonToObject<TagInfo>(tagJsonPath) : null;
        }

        public string ContentId
        {
            get { return _contentId; }
        }
        public TagInfo TagInfo
        {
            get { return _tagInfo; }
        }
        public string DbFilePath
        {
            get { return _dbPath; }
        }
        public string TmpFolder
        {
            get { return _tmpFolder; }
        }

        // 保存フォルダの取得
        public string GetMovieSaveFolder()
        {
            // The date is read again on every call, so a session that crosses midnight moves to a
            // new yyyyMMdd folder.
            return System.IO.Path.Combine(_mediaFolder, DateTime.Now.ToString("yyyyMMdd"));
        }
        public string GetThumbnailSaveFolder()
        {
            return System.IO.Path.Combine(_mediaFolder, DateTime.Now.ToString("yyyyMMdd"), MediaCaptureConstants.THUMBNAIL_SAVE_FOLDER);
        }
        // 復元ファイル保存場所
        public string GetRestorationFilePath()
        {
            return System.IO.Path.Combine(TmpFolder, MediaCaptureConstants.RESTORATION_FILE_NAME);
        }

        /// <summary>
        /// 遷移先フラグの取得
        /// </summary>
        public int ReturnFlg
        {
            // パラメータがなければ通常の10選択画面へ戻る
            get { return _returnFlg != "Unknown" ? int.Parse(_returnFlg) : MediaCaptureConstants.RETURN_FLAG_DEFAULT; }
        }

        /// <summary>
        /// ビデオエンコードのプロファイルを作成
        /// </summary>
        /// <param name="streamProperties">ストリームのプロパティ</param>
        /// <returns>エンコードのプロファイル</returns>
        public MediaEncodingProfile CreateEncodingProfile(StreamPropertiesHelper streamProperties)
        {
            // Starts from the HD720p MP4 preset and overrides its video size, frame rate and
            // bitrate, while the preset's audio settings are kept.
            MediaEncodingProfile profile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.HD720p);

            profile.Video.FrameRate.Numerator = MediaCaptureConstants.VIDEO_FRAMERATE_NUMERATOR;
            profile.Video.FrameRate.Denominator = MediaCaptureConstants.VIDEO_FRAMERATE_DENOMINATOR;
            profile.Video.Bitrate = MediaCaptureConstants.VIDEO_BITRATE;
            profile.Video.Width = MediaCaptureConstants.VIDEO_WIDTH;
            profile.Video.Height = MediaCaptureConstants.VIDEO_HEIGHT;

            return profile;
        }
    }
}
