/*
 * Records video from the first camera Windows reports, shows a live preview, and captures a PNG
 * thumbnail from the recording's first frame. It then moves the video and thumbnail to their save
 * folders and writes a row describing the file and its tags to a local database. The tag and
 * favourite choices can be written to a JSON restoration file and read back on the next
 * InitializeAsync. InitializeAsync must finish before StartRecording, and StopRecording must
 * follow it. The base file name chosen when recording starts is reused when the thumbnail is
 * built, and the temp video path in MediaFile is what Save moves and DeleteMediaFile removes.
 */
using Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.System.Display;
using MediaCaptureWPF;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Windows.Storage.Streams;
using System.Data.Common;
using System.Data.SQLite;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using TorneTec.Constant;

namespace TorneTec.Model
{
    /// <summary>
    /// Bindable model for the camera screen; every property setter goes through Set so the view is
    /// notified of changes, except Preview, which is raised by hand.
    /// </summary>
    public sealed class CameraCapture : NotificationObject, IDisposable
    {
        /// <summary>
        /// Supplies folders, the database path, the content id, the return flag and the encoding
        /// profile used throughout.
        /// </summary>
        private readonly CameraSetting _setting;
        private readonly MediaCapture _capture;
        /// <summary>
        /// Keeps the display awake from InitializeAsync until Dispose releases it.
        /// </summary>
        private readonly DisplayRequest _displayRequest;
        private CapturePreview _preview;
        private LowLagMediaRecording _mediaRecording;
        /// <summary>
        /// Timestamp base name set by CreateStorageFile; CreateThumbnail rebuilds the temp video
        /// and PNG paths from it.
        /// </summary>
        private string SaveFileName;
        private bool _hasInitialized;
        /// <summary>
        /// Starts true so the view treats the model as busy until InitializeAsync reaches its
        /// finally block.
        /// </summary>
        private bool _isBusy = true;
        private System.Windows.Media.ImageSource _thumbnail;
        private string _mediaFile;
        private bool _isRecording;
        private bool _isPreviewing;
        private bool _isSaved;
        private bool _isFreeTagPanelVisible;
        private bool _isPeriodTagPanelVisible;

        private bool _favoriteFlag;
        private string _periodSelect;
        private string _tagSelect;
        private string _categorySelect;
        private ImageSource _favoriteImage;
        private string _thumbnailFile;
        private DateTime _recordingDate;

        /// <summary>
        /// Backing fields for Scale, WidthScale and HeightScale, which InitializeAsync fills from
        /// the primary screen size.
        /// </summary>
        public double _scale;
        public double _witdhscale;
        public double _heightscale;

        public CameraCapture()
        {
            _setting = new CameraSetting();
            _capture = new MediaCapture();
            _displayRequest = new DisplayRequest();
        }


        /// <summary>
        /// Has no setter, so InitializeAsync raises the change for this property itself once the
        /// preview exists.
        /// </summary>
        public ImageSource Preview
        {
            get { return this._preview; }
        }

        public bool HasInitialized
        {
            get { return this._hasInitialized; }
            private set { this.Set(ref this._hasInitialized, value); }
        }

        public bool IsBusy
        {
            get { return this._isBusy; }
            private set { this.Set(ref this._isBusy, value); }
        }

        public ImageSource Thumbnail
        {
            get { return this._thumbnail; }
            private set { this.Set(ref this._thumbnail, value); }
        }

        /// <summary>
        /// Path of the current temp recording; StartRecording sets it, and Save and DeleteMediaFile
        /// clear it to an empty string.
        /// </summary>
        public string MediaFile
        {
            get { return this._mediaFile; }
            set { this.Set(ref this._mediaFile, value); }
        }

        public bool IsRecording
        {
            get { return this._isRecording; }
            private set { this.Set(ref this._isRecording, value); }
        }

        public bool IsPreviewing
        {
            get { return this._isPreviewing; }
            set { this.Set(ref this._isPreviewing, value); }
        }

        public bool IsSaved
        {
            get { return this._isSaved; }
            private set { this.Set(ref this._isSaved, value); }
        }

        public bool IsFreePanelVisible
        {
            get { return this._isFreeTagPanelVisible; }
            set { this.Set(ref this._isFreeTagPanelVisible, value); }
        }

        public bool IsPeriodTagPanelVisible
        {
            get { return this._isPeriodTagPanelVisible; }
            set { this.Set(ref this._isPeriodTagPanelVisible, value); }
        }

        public bool FavoriteFlag
        {
            get { return this._favoriteFlag; }
            private set { this.Set(ref this._favoriteFlag, value); }
        }

        public string PeriodSelect
        {
            get { return this._periodSelect; }
            set { this.Set(ref this._periodSelect, value); }
        }

        public string TagSelect
        {
            get { return this._tagSelect; }
            set { this.Set(ref this._tagSelect, value); }
        }

        public string CategorySelect
        {
            get { return this._categorySelect; }
            set { this.Set(ref this._categorySelect, value); }
        }
        
        public ImageSource FavoriteImage
        {
            get { return this._favoriteImage; }
            private set { this.Set(ref this._favoriteImage, value); }
        }

        public string ThumbnailFile
        {
            get { return this._thumbnailFile; }
            set { this.Set(ref this._thumbnailFile, value); }
        }

        public DateTime RecordingDate
        {
            get { return this._recordingDate; }
            set { this.Set(ref this._recordingDate, value); }
        }

        public double Scale
        {
            get { return this._scale; }
            set { this.Set(ref this._scale, value); }
        }

        public double WidthScale
        {
            get { return this._witdhscale; }
            set { this.Set(ref this._witdhscale, value); }
        }

        public double HeightScale
        {
            get { return this._heightscale; }
            set { this.Set(ref this._heightscale, value); }
        }

        /// <summary>
        /// Passes through the tag data held by the settings object.
        /// </summary>
        public TagInfo TagInfo
        {
            get { return this._setting.TagInfo; }
        }

        /// <summary>
        /// Restores or resets the tag selections, wakes the display, opens the first video device
        /// and starts the preview, then computes screen scale factors. IsBusy stays true for the
        /// whole call and is cleared even if device setup throws.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                IsBusy = true;

                // 最初はFalseにしておく
                HasInitialized = false;

                // 復帰フラグが立っているときは、動画保存画面から復帰しているため、復帰ファイルから前回画面情報を取得
                if (_setting.ReturnFlg != MediaCaptureConstants.RETURN_FLAG_DEFAULT && System.IO.File.Exists(_setting.GetRestorationFilePath()))
                {
                    // The restoration file holds the tags and favourite flag written by
                    // CreatRestorationInfoFile.
                    RestorationInfo restInfo = CommonUtil.ConvertJsonToObject<RestorationInfo>(_setting.GetRestorationFilePath());
                    this.PeriodSelect = restInfo.PeriodTag;
                    this.TagSelect = restInfo.FreeTag;
                    this.CategorySelect = restInfo.Category;
                    this.FavoriteFlag = restInfo.FavoriteFlag;
                    if (FavoriteFlag)
                    {
                        this.FavoriteImage = new BitmapImage(new Uri(@"..\Img\icon_camera-star_on@2x.png", UriKind.Relative));
                    }
                    else
                    {
                        this.FavoriteImage = new BitmapImage(new Uri(@"..\Img\icon_camera-star_off@2x.png", UriKind.Relative));

                    }

                    restInfo = null;
                }
                else
                {
                    // Without a usable restoration file, all three selections get the same
                    // placeholder label and the favourite is off.
                    this.PeriodSelect = "タグ未設定";
                    this.TagSelect = "タグ未設定";
                    this.CategorySelect = "タグ未設定";
                    this.FavoriteFlag = false;
                    this.FavoriteImage = new BitmapImage(new Uri(@"..\Img\icon_camera-star_off@2x.png", UriKind.Relative));
                }
                // 画面表示がスリープに移行した時に先に進まないようにする
                _displayRequest.RequestActive();

                // カメラの初期化処理
                var mediaInitSettings = new MediaCaptureInitializationSettings
                {
                    VideoDeviceId = "",
                    StreamingCaptureMode = StreamingCaptureMode.Video,
                    PhotoCaptureSource = PhotoCaptureSource.Auto
                };

                // Only the first reported capture device is used; with none, no capture or preview
                // is set up and HasInitialized stays false.
                var devices = await DeviceInformation.FindAllAsync(Windows.Devices.Enumeration.DeviceClass.VideoCapture);
                if (devices.Any())
                {
                    mediaInitSettings.VideoDeviceId = devices.First().Id;
                    await _capture.InitializeAsync(mediaInitSettings);
                    // The WPF preview wraps the initialized capture, so it can only be built after
                    // InitializeAsync on the capture succeeds.
                    _preview = new MediaCaptureWPF.CapturePreview(_capture);
                    await _preview.StartAsync();
                    RaisePropertyChanged("Preview");

                    HasInitialized = true;
                }
                // The scales are computed whether or not a camera was found.
                double width = SystemParameters.PrimaryScreenWidth;
                double height = SystemParameters.PrimaryScreenHeight;
                // For example, a 1920 by 1080 screen gives WidthScale 1.875 and HeightScale
                // 1.40625, so Scale takes the smaller, 1.40625, keeping both dimensions inside the
                // screen.
                WidthScale = width / 1024;
                HeightScale = height / 768;
                Scale = Math.Min(WidthScale, HeightScale);
                mediaInitSettings = null;
                devices = null;
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Removes any temp recording that was never saved, lets the display sleep again and
        /// releases the capture device.
        /// </summary>
        public void Dispose()
            {
                DeleteMediaFile();
                _displayRequest.RequestRelease();
                _capture?.Dispose();
            }

        /// <summary>
        /// Starts a low-lag recording into a new temp MP4. Any earlier unsaved recording is deleted
        /// first, so only one temp video exists at a time.
        /// </summary>
        public async Task StartRecording()
        {
            try
            {
                IsBusy = true;

                DeleteMediaFile();

                // Takes the first preview stream property the device lists; FirstOrDefault yields
                // null when the list is empty, and that null is handed to CreateEncodingProfile.
                var availableProps = _capture.VideoDeviceController.GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview);
                var resolution = availableProps.Select(x => new StreamPropertiesHelper(x)).FirstOrDefault();
                var profile = _setting.CreateEncodingProfile(resolution);

                // Also sets SaveFileName, which CreateThumbnail relies on after the recording
                // stops.
                var storageFile = await CreateStorageFile(profile);

                _mediaRecording = await _capture.PrepareLowLagRecordToStorageFileAsync(profile, storageFile);
                await _mediaRecording.StartAsync();

                // RecordingDate marks when recording actually began, after StartAsync returns.
                RecordingDate = DateTime.Now;
                IsRecording = true;
                IsSaved = false;
                // Uses the StorageFile's real path, which can differ from SaveFileName when the
                // name was made unique.
                MediaFile = storageFile.Path;

                resolution = null;
                profile = null;
                storageFile = null;
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Stops and finalizes the recording, then builds the thumbnail; FinishAsync must complete
        /// first so the MP4 is readable.
        /// </summary>
        public async Task StopRecording()
        {
            try
            {
                IsBusy = true;
                await _mediaRecording.StopAsync();
                await _mediaRecording.FinishAsync();

                // IsRecording only turns false after the thumbnail is ready, so the view keeps its
                // recording state until then.
                CreateThumbnail();

                IsRecording = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Toggles the favourite flag and swaps the star image to match it.
        /// </summary>
        public void ChangeFavoriteFlag()
        {
            if (this.FavoriteFlag)
            {
                this.FavoriteFlag = false;
                this.FavoriteImage = new BitmapImage(new Uri(@"..\Img\icon_camera-star_off@2x.png", UriKind.Relative));
            }
            else
            {
                this.FavoriteFlag = true;
                this.FavoriteImage = new BitmapImage(new Uri(@"..\Img\icon_camera-star_on@2x.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Opens the temp MP4 in a paused WPF MediaPlayer at position zero, draws that frame into a
        /// bitmap and writes it as a PNG beside the video. It then reloads the PNG into a frozen
        /// bitmap for the Thumbnail property.
        /// </summary>
        public void CreateThumbnail()
        {

            //サムネイルとして動画の0秒を取得したい場合
            System.Windows.Media.MediaPlayer imagePlayer = new System.Windows.Media.MediaPlayer();
            // Scrubbing lets the paused player render the frame at the position it is set to.
            imagePlayer.ScrubbingEnabled = true;
            imagePlayer.Open(new Uri(System.IO.Path.Combine(_setting.TmpFolder, SaveFileName + ".mp4"), UriKind.Absolute));
            imagePlayer.Pause();

            imagePlayer.Position = TimeSpan.FromSeconds(0);

            // Polls every 800 ms on the calling thread until the media has loaded and reports a
            // video width, so the frame drawn below is not blank.
            while (imagePlayer.DownloadProgress < 1 || imagePlayer.NaturalVideoWidth == 0)
            {
                //DownloadProgressとNaturalVideoWidthが取れなかったときのため、0.8秒待機する
                System.Threading.Thread.Sleep(800);
            }

            // The thumbnail size is the video constants multiplied by this factor and truncated to
            // whole pixels.
            double magScale = 0.936768149882904;
            int width = (int)(MediaCaptureConstants.VIDEO_WIDTH * magScale);
            int height = (int)(MediaCaptureConstants.VIDEO_HEIGHT * magScale);

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawVideo(imagePlayer, new Rect(0, 0, width, height));
            }

            // 96 dpi keeps one bitmap pixel per device-independent unit, so the rectangle drawn
            // above fills the bitmap exactly.
            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(drawingVisual);
            imagePlayer.Close();

            // 動画からキャプチャしたサムネイル画像を保存

            ThumbnailFile = Path.Combine(_setting.TmpFolder, SaveFileName + ".png");
            // OpenWrite does not truncate; it overwrites from the start of any existing file of
            // the same name.
            using (FileStream stream = File.OpenWrite(ThumbnailFile))
            {
                var encoder = new PngBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(bmp));

                encoder.Save(stream);
            }

            //一度ファイルに保存してから読み込み直し、ファイルのロックを残さないようにする

            using (FileStream pngStream = new FileStream(ThumbnailFile, FileMode.Open))
            {
                // OnLoad reads all pixels before the stream closes, so the PNG is not left locked
                // and Save can move it.
                BitmapDecoder decoder = BitmapDecoder.Create(pngStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                WriteableBitmap writeableBitmap = new WriteableBitmap(decoder.Frames[0]);
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that made it.
                writeableBitmap.Freeze();
                Thumbnail = writeableBitmap;
            }
        }

        /// <summary>
        /// Moves the temp video and thumbnail into their save folders, clears the temp state, marks
        /// the recording saved and records it in the database.
        /// </summary>
        public void Save()
        {
            // Nothing is done when there is no temp recording, such as after an earlier Save.
            if (!File.Exists(_mediaFile)) return;


            // 保存先となる動画ファイルの格納場所を作っておく
            var saveMovieFolder = _setting.GetMovieSaveFolder();
            // The save folders are created on first use, so the moves never target a missing
            // directory.
            if (!System.IO.Directory.Exists(saveMovieFolder))
            {
                System.IO.Directory.CreateDirectory(saveMovieFolder);
            }

            // The file keeps its temp name, so the timestamp name carries over to the saved copy.
            var destFile = Path.Combine(saveMovieFolder, Path.GetFileName(_mediaFile));
            File.Move(_mediaFile, destFile);
            MediaFile = string.Empty;


            // 保存先となるサムネイルファイルの格納場所を作っておく
            var saveThumbFolder = _setting.GetThumbnailSaveFolder();
            if (!System.IO.Directory.Exists(saveThumbFolder))
            {
                System.IO.Directory.CreateDirectory(saveThumbFolder);
            }

            var destThumbFile = Path.Combine(saveThumbFolder, Path.GetFileName(ThumbnailFile));
            File.Move(ThumbnailFile, destThumbFile);
            ThumbnailFile = string.Empty;
            // Dropping the image lets the view clear the thumbnail once it has been saved.
            Thumbnail = null;

            IsSaved = true;

            // The database row stores the final path, so it is written only after both moves
            // succeed.
            InsertSavedFileInfo(destFile);
        }

        /// <summary>
        /// Writes the current tag selections and favourite flag as UTF-8 JSON, replacing any
        /// earlier restoration file.
        /// </summary>
        public void CreatRestorationInfoFile()
        {
            var restInfo = new RestorationInfo();

            restInfo.PeriodTag = this.PeriodSelect;
            restInfo.Category = this.CategorySelect;
            restInfo.FreeTag = this.TagSelect;
            restInfo.FavoriteFlag = this.FavoriteFlag;

            string jsonStr = CommonUtil.SerializeObjectToJson(restInfo);

            // ファイル書き込み
            using (StreamWriter sw = new StreamWriter(_setting.GetRestorationFilePath(), false, Encoding.GetEncoding("UTF-8")))
            {
                sw.Write(jsonStr);
            }
        }

        /// <summary>
        /// Removes the restoration file if present; with no file, nothing happens.
        /// </summary>
        public void DeleteRestorationInfoFile()
        {
            if (System.IO.File.Exists(_setting.GetRestorationFilePath()))
            {
                System.IO.File.Delete(_setting.GetRestorationFilePath());
            }
        }

        /// <summary>
        /// Inserts one row for a saved video with the content id, its path, the three tag
        /// selections and the favourite flag, returning the affected row count.
        /// </summary>
        private int InsertSavedFileInfo(string movieFilePath)
        {
            // 保存先となるローカルDBファイルの存在を確認し、なければ作成する。
            DbConnection conn = DBUtil.OpenDb(_setting.DbFilePath, "");

            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("INSERT INTO t_saved_file_info (");
            sbSql.AppendLine("	content_id");
            sbSql.AppendLine("	,file_name");
            sbSql.AppendLine("	,period_tag_name");
            sbSql.AppendLine("	,category_name");
            sbSql.AppendLine("	,free_tag_name");
            sbSql.AppendLine("	,favorite_flg");


            // The placeholders are positional, so the parameters must be added in the same order
            // as the column list above.
            sbSql.AppendLine(") VALUES (?, ?, ?, ?, ?, ?)");

            List<DbParameter> paramList = new List<DbParameter>();
            paramList.Add(new SqlParameter() { ParameterName = "content_id", DbType = System.Data.DbType.String, Value = _setting.ContentId });
            paramList.Add(new SqlParameter() { ParameterName = "file_name", DbType = System.Data.DbType.String, Value = movieFilePath });
            paramList.Add(new SqlParameter() { ParameterName = "period_tag_name", DbType = System.Data.DbType.String, Value = this.PeriodSelect });
            paramList.Add(new SqlParameter() { ParameterName = "category_name", DbType = System.Data.DbType.String, Value = this.CategorySelect });
            paramList.Add(new SqlParameter() { ParameterName = "free_tag_name", DbType = System.Data.DbType.String, Value = this.TagSelect });
            paramList.Add(new SqlParameter() { ParameterName = "favorite_flg", DbType = System.Data.DbType.Boolean, Value = this.FavoriteFlag });

            int result = DBUtil.ExecuteNonQuery(conn, sbSql.ToString(), paramList);

            // The connection is opened and closed within this one insert.
            DBUtil.CloseDb(conn);

            return result;
        }

        /// <summary>
        /// Creates the temp MP4 for a new recording; if a file with the name exists, the system
        /// appends a suffix instead of overwriting it.
        /// </summary>
        async Task<IStorageFile> CreateStorageFile(MediaEncodingProfile profile)
        {
        	// The name is a 14-digit year-to-second stamp, so two recordings started within one
        	// second share a base name.
        	SaveFileName = DateTime.Now.ToString("yyyyMMddHHmmss") ?? "";

            var folder = await GetFolder();
            return await folder.CreateFileAsync(SaveFileName + ".mp4", CreationCollisionOption.GenerateUniqueName);
        }

        /// <summary>
        /// Makes sure the temp folder exists before asking WinRT for it, since getting a folder by
        /// path needs the folder to exist.
        /// </summary>
        async Task<IStorageFolder> GetFolder()
         {
            var tempFolder = _setting.TmpFolder;
            if(!Directory.Exists(tempFolder))
            {
                // フォルダが存在しない場合、フォルダを作成する
                Directory.CreateDirectory(tempFolder);
            }

            return await StorageFolder.GetFolderFromPathAsync(_setting.TmpFolder);
        }

        /// <summary>
        /// Deletes the temp recording named by the MediaFile backing field, if it is set and on
        /// disk; MediaFile is cleared only when a file is actually deleted.
        /// </summary>
        void DeleteMediaFile()
        {
            if (String.IsNullOrEmpty(_mediaFile)) return;
                if (!File.Exists(_mediaFile)) return;
                    File.Delete(_mediaFile);
                    MediaFile = String.Empty;
        }

        }

}
