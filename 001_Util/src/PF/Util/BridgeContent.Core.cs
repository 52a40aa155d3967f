/*
 * Hosts the object that page script calls into. CreateWebBrowserView builds a second WebBrowser
 * whose ObjectForScripting is this instance, and SetWebBrowser, SetViewer, SetBaseUrl and
 * SetStartupParameters hand in the display browser, main form and startup state that later calls
 * use. Helpers navigate the display browser and close the form on the UI thread, start external
 * programs through ExecuteExternalFile and track them in externalProcessList, bring their windows
 * forward, and rotate the screen through user32 calls. The open content id and grade are static,
 * so every instance sees the same values. Close stops learning-history sync and speech, closes the
 * user DB connection and disposes the view.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PF.Logic;
using PF.Model;
using PF.Model.WebStorage;

namespace PF.Util
{
    /// <summary>
    /// 画面(JavaScript)から呼ばれる処理の本体です。WebBrowser.ObjectForScripting に登録されます。
    /// </summary>
    [ComVisible(true)]
    public partial class BridgeContent
    {
        #region フィールド

        /// <summary>
        /// Obtained from LoggerPool when the object is constructed; Close brackets its work with
        /// logger.Start and logger.End.
        /// </summary>
        private ILogger logger = LoggerPool.GetLogger();

        /// <summary>
        /// 画面表示用のWebBrowser
        /// </summary>
        private WebBrowser wbb;

        /// <summary>
        /// ブラウザビュー
        /// </summary>
        private WebBrowser wbv;

        /// <summary>
        /// 本体画面
        /// </summary>
        private Viewer viewer;

        /// <summary>
        /// ベースURL
        /// </summary>
        private string baseUrl;

        /// <summary>
        /// 起動中のコンテンツID
        /// </summary>
        private static string openContentId;

        /// <summary>
        /// 起動中の学年
        /// </summary>
        private static string openGrade;

        /// <summary>
        /// コンテンツの起動パス
        /// </summary>
        private string startupPath;

        /// <summary>
        /// 起動引数
        /// </summary>
        private Dictionary<string, string> startupParameters = new Dictionary<string, string>();

        /// <summary>
        /// ROM内で見つかったファイルのパス
        /// </summary>
        private string[] romTargetPath;

        /// <summary>
        /// コンテンツ用学習履歴DBのパス
        /// </summary>
        private string contentDbPath;

        /// <summary>
        /// コンテンツ用学習履歴DBのコピー先パス
        /// </summary>
        private string contentDbCopyPath;

        /// <summary>
        /// 不正利用対策処理結果
        /// </summary>
        private string contentScanResult;

        /// <summary>
        /// 起動中の外部ファイルのプロセス
        /// </summary>
        private List<ExternalProcess> externalProcessList = new List<ExternalProcess>();

        /// <summary>
        /// ストップウォッチのプロセス
        /// </summary>
        private ExternalProcess stopWatchProcess;

        /// <summary>
        /// 管理者ユーザーかどうか(未取得の場合null)
        /// </summary>
        private bool? isAdministrators;

        /// <summary>
        /// ROMからコンテンツを起動したかどうか
        /// </summary>
        private bool isContentRomStart;

        /// <summary>
        /// オンラインでコンテンツを起動したかどうか
        /// </summary>
        private bool isOnlineStartContent;

        /// <summary>
        /// ソフトウェアキーボードが閉じられるまで監視中かどうか
        /// </summary>
        private bool isStartMonitoringSoftwareKeyboardClosed;

        /// <summary>
        /// キーボード表示時に自動でサイズ変更するかどうか
        /// </summary>
        private bool isEnableAutoResizeForKeyboard;

        /// <summary>
        /// 学習履歴処理
        /// </summary>
        private LearningHistoryLogic learningHistoryLogic = new LearningHistoryLogic();

        /// <summary>
        /// 前回検出したROMコンテンツ
        /// </summary>
        private List<ContentInfo> oldContentList;

        /// <summary>
        /// 利用者情報
        /// </summary>
        private UseInfo useInfo;

        /// <summary>
        /// ユーザDBのコネクション
        /// </summary>
        private DbConnection userConn;

        /// <summary>
        /// ひまわり先生のインストールパス
        /// </summary>
        private string pelbeniaSenseiInstallPath;

        /// <summary>
        /// ROM起動時の認証コード
        /// </summary>
        private string authCodeForRom;

        /// <summary>
        /// 朗読処理
        /// </summary>
        private SpeechSynthesizerLogic speechSynthesizerLogic = new SpeechSynthesizerLogic();

        #endregion

        #region プロパティ

        /// <summary>
        /// 学習履歴処理(定期実行処理のインスタンス)
        /// </summary>
        public LearningHistoryLogic LearningHistoryLogicInstance
        {
            // Returns the same object whose local-to-server sync Close stops, so callers share one
            // sync state with this bridge.
            get { return learningHistoryLogic; }
        }

        /// <summary>
        /// 起動中のコンテンツID
        /// </summary>
        public string OpenContentId
        {
            // Reads the static field, so the value is shared by all instances rather than tied to
            // this one.
            get { return openContentId; }
        }

        /// <summary>
        /// ROM起動時の認証コード
        /// </summary>
        public string AuthCodeForRom
        {
            get { return authCodeForRom; }
        }

        /// <summary>
        /// ひまわり先生のインストールパス
        /// </summary>
        public string PelbeniaSenseiInstallPath
        {
            get { return pelbeniaSenseiInstallPath; }
        }

        #endregion

        #region 初期化・終了

        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        /// <returns>インスタンス</returns>
        public static BridgeContent GetInstance()
        {
            // Returns whatever the static instance field holds; nothing is created here, so the
            // result is null until that field has been assigned.
            return instance;
        }

        /// <summary>
        /// 画面表示用のWebBrowserを設定する
        /// </summary>
        /// <param name="webBrowser">WebBrowser</param>
        public void SetWebBrowser(WebBrowser webBrowser)
        {
            // PageTransition navigates this browser, so it must be set before any call that
            // changes the page.
            this.wbb = webBrowser;
        }

        /// <summary>
        /// 本体画面を設定する
        /// </summary>
        /// <param name="viewer">本体画面</param>
        public void SetViewer(Viewer viewer)
        {
            // FinishPlatform closes this form, so it must be set before that runs.
            this.viewer = viewer;
        }

        /// <summary>
        /// ベースURLを設定する
        /// </summary>
        /// <param name="dir">最初のページのフォルダ</param>
        public void SetBaseUrl(string dir)
        {
            this.baseUrl = dir;
        }

        /// <summary>
        /// 起動引数を設定する
        /// </summary>
        /// <param name="parameters">起動引数</param>
        public void SetStartupParameters(Dictionary<string, string> parameters)
        {
            // Stores the caller's dictionary itself rather than a copy, so later changes made by
            // the caller are visible here; passing null replaces the initial empty dictionary with
            // null.
            this.startupParameters = parameters;
        }

        /// <summary>
        /// ブラウザビューオブジェクトを生成する
        /// </summary>
        public void CreateWebBrowserView()
        {
            // Script on pages loaded into this view reaches this object through window.external,
            // which works because the class is ComVisible; script error dialogs are suppressed and
            // the context menu is disabled.
            this.wbv = new WebBrowser
            {
                Dock = DockStyle.Fill,
                ScriptErrorsSuppressed = true,
                IsWebBrowserContextMenuEnabled = false,
                ObjectForScripting = this
            };
        }

        /// <summary>
        /// 本体画面終了時の後片付け
        /// </summary>
        public void Close()
        {
            try
            {
                // All steps run inside try, so Close never throws; a failure is logged and every
                // step after the failing one is skipped.
                logger.Start();

                // Sync and speech are stopped first, before the DB connection is closed and the
                // view disposed.
                learningHistoryLogic.StopSyncLocalToServer();
                speechSynthesizerLogic.CancelSpeaking();

                // Each resource is set to null after release, so a second Close skips it instead
                // of closing or disposing it again.
                if (this.userConn != null)
                {
                    DBUtil.CloseDb(this.userConn);
                    this.userConn = null;
                }

                if (this.wbv != null)
                {
                    this.wbv.Dispose();
                    this.wbv = null;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                logger.End();
            }
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// 画面遷移する
        /// </summary>
        /// <param name="path">遷移先(PFからの相対パスまたは絶対パス、URL)</param>
        private void PageTransition(string path)
        {
            Uri uri;
            // An absolute URI or a rooted file path such as C:\dir\a.html is used as it is; a
            // relative path such as page/index.html fails TryCreate and is resolved through
            // CommonUtil.GetFullPathForPF.
            if (!Uri.TryCreate(path, UriKind.Absolute, out uri))
            {
                uri = new Uri(CommonUtil.GetFullPathForPF(path));
            }

            MethodInvoker func = () => wbb.Navigate(uri);
            // WinForms controls must be called on the thread that created them; from script or
            // worker threads Invoke marshals the call and waits for it to finish.
            if (wbb.InvokeRequired)
            {
                wbb.Invoke(func);
            }
            else
            {
                func.Invoke();
            }
        }

        /// <summary>
        /// コンテンツ設定情報を取得する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <returns>t_content_settingの情報(JSON)</returns>
        private string GetContentInfoByContentId(string contentId, string grade)
        {
            // Passes both the requested and the currently open content id and grade to
            // ContentCommonLogic, which builds the JSON.
            return new ContentCommonLogic().GetContentInfoByContentId(contentId, grade, openContentId, openGrade);
        }

        /// <summary>
        /// 基本設定を取得する
        /// </summary>
        /// <returns>基本設定のリスト(JSON)</returns>
        private string GetCommonInfo()
        {
            // Wraps the single CommonInfo in a one-element list so the JSON output is an array.
            return CommonUtil.ConvertEntityList2Json(new List<CommonInfo> { CommonUtil.GetCommonInfo() });
        }

        /// <summary>
        /// ストップウォッチのプロセス情報を取得する(kbnChangeStopwatchIcon の引数)
        /// </summary>
        /// <param name="isActiveOnly">true:アクティブなもののみ</param>
        /// <returns>ストップウォッチのプロセス情報(JSON)を持つ引数</returns>
        private object[] GetStopWatchProcessList(bool isActiveOnly)
        {
            // Entries are matched by the stopwatch's process id, so with no stopwatch recorded the
            // result is empty. Example: entries 10 (stopwatch, inactive) and 11 give [10] when
            // isActiveOnly is false and [] when it is true.
            var list = externalProcessList.Where(e => stopWatchProcess != null && e.Id == stopWatchProcess.Id && (!isActiveOnly || e.IsActive)).ToList();
            // The JSON string is wrapped in a one-element array so it can be passed as the
            // argument list of a script call.
            return new object[] { CommonUtil.ConvertEntityList2Json(list) };
        }

        /// <summary>
        /// 外部プロセスのウィンドウを前面に表示する
        /// </summary>
        /// <param name="processId">プロセスID</param>
        private void ActivateExternalProcess(int processId)
        {
            // GetProcessById throws ArgumentException when no process with that id is running;
            // MainWindowHandle is zero for a process without a main window.
            IntPtr hWnd = Process.GetProcessById(processId).MainWindowHandle;
            // A minimized window is restored first with SW_RESTORE, so it is visible before
            // SetForegroundWindow activates it.
            if (IsIconic(hWnd))
            {
                ShowWindowAsync(hWnd, SW_RESTORE);
            }
            SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// バージョンアップ後にPFを終了する
        /// </summary>
        private void FinishPlatform()
        {
            // Same UI-thread pattern as PageTransition: from another thread, Invoke blocks until
            // the form's Close returns.
            MethodInvoker func = () => viewer.Close();
            if (viewer.InvokeRequired)
            {
                viewer.Invoke(func);
            }
            else
            {
                func.Invoke();
            }
        }

        /// <summary>
        /// 外部ファイルを起動し、外部ファイル管理リストとアイコンに登録する
        /// </summary>
        /// <param name="iconPath">アイコンのパス</param>
        /// <param name="tapIconPath">タップ時アイコンのパス</param>
        /// <param name="activeIconPath">アクティブ時アイコンのパス</param>
        /// <param name="path">実行ファイルのパス</param>
        /// <param name="args">起動引数</param>
        /// <param name="position">アイコンの表示位置</param>
        private void RunExternalFile(string iconPath, string tapIconPath, string activeIconPath, string path, string args, int position)
        {
            // A null result means the program did not start, and nothing is recorded or shown.
            var p = ExecuteExternalFile(path, args);
            if (p == null)
            {
                return;
            }

            var entity = new ExternalProcess
            {
                Id = p.Id,
                ExecutePath = path,
                IconPath = iconPath,
                TapIconPath = tapIconPath,
                ActiveIconPath = activeIconPath,
                IsActive = true,
                Position = position
            };
            externalProcessList.Add(entity);

            // path must be absolute, because new Uri throws UriFormatException otherwise. Example:
            // C:\tools\stopwatch2.exe gives stopwatch2, which starts with "stopwatch", so this
            // entry becomes stopWatchProcess; the check is case-sensitive, so StopWatch.exe does
            // not match, and a later stopwatch replaces the earlier reference.
            if (Path.GetFileNameWithoutExtension(new Uri(path).LocalPath).StartsWith("stopwatch"))
            {
                stopWatchProcess = entity;
            }

            // Without an icon path the process still stays in externalProcessList as active, but
            // no icon is created for it.
            if (!string.IsNullOrEmpty(iconPath))
            {
                CreateExternalFileIcon(entity);
            }
        }

        /// <summary>
        /// 画面を回転する
        /// </summary>
        /// <param name="orientation">0:横(既定の向き)、1:縦(90度回転)</param>
        private void DisplayRotation(int orientation)
        {
            // dmSize must be set before the call so the API knows the size of the structure it
            // fills.
            var dm = new DEVMODE();
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            // ENUM_CURRENT_SETTINGS (-1) reads the mode in use now, so only the orientation and,
            // when needed, the resolution are changed.
            if (!EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref dm))
            {
                throw new InvalidOperationException("画面設定を取得できませんでした。");
            }

            // Any orientation value other than 1 maps to the default orientation.
            int newOrientation = orientation == 1 ? DMDO_90 : DMDO_DEFAULT;
            // Even values (0 and 180 degrees) and odd values (90 and 270) differ in which side is
            // longer, so width and height are swapped only when the parity changes. Example:
            // 1920x1080 at 0 turned to 90 becomes 1080x1920, while going from 180 back to 0 swaps
            // nothing.
            if ((dm.dmDisplayOrientation % 2) != (newOrientation % 2))
            {
                int width = dm.dmPelsWidth;
                dm.dmPelsWidth = dm.dmPelsHeight;
                dm.dmPelsHeight = width;
            }
            dm.dmDisplayOrientation = newOrientation;

            // Flags 0 applies the mode dynamically to the current screen; any return value other
            // than DISP_CHANGE_SUCCESSFUL throws.
            if (ChangeDisplaySettings(ref dm, 0) != DISP_CHANGE_SUCCESSFUL)
            {
                throw new InvalidOperationException("画面を回転できませんでした。");
            }
        }

        #endregion

        #region Win32

        /// <summary>
        /// These must equal the Win32 constants of the same names used by ShowWindowAsync,
        /// EnumDisplaySettings and ChangeDisplaySettings.
        /// </summary>
        private const int SW_RESTORE = 9;
        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int DMDO_DEFAULT = 0;
        private const int DMDO_90 = 1;
        private const int DISP_CHANGE_SUCCESSFUL = 0;

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);

        /// <summary>
        /// Sequential layout with Unicode strings must match the native DEVMODEW field order and
        /// sizes, using the display variant of the union (position, orientation, fixed output) in
        /// place of the printer fields; reordering or retyping a field would move
        /// dmDisplayOrientation and dmPelsWidth to the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            /// <summary>
            /// Holds one of the DMDO values 0 to 3 that DisplayRotation reads and overwrites.
            /// </summary>
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        #endregion
    }
}
