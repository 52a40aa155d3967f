/*
 * A full-screen form hosting one WebBrowser control, wired to the BridgeContent singleton that
 * page script reaches through ObjectForScripting. The constructor builds the controls, then
 * Initialize clears the stored grade, class and number, registers the browser and this form with
 * BridgeContent, starts the periodic history tasks, opens the splash page and records two startup
 * URLs. On each navigation wbb_Navigated resets the per-page flag and, for a recorded URL, shows a
 * loading dialog from a background task. wbb_DocumentCompleted then hooks link clicks once per
 * page and closes that dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PF.Util;
using PF.Logic;
using PF.Model;
using System.Data.Common;
using System.Data;
using System.Data.SqlClient;
using PF.Util.Common;
using PF.Util.ExtentionMethod;
using System.Text;
using System.Runtime.InteropServices;

using System.Threading.Tasks;
using System.Threading;

namespace PF
{
	/// <summary>
	/// ビューワー(本体)フォームクラス
	/// </summary>
	[ComVisible(true)]
	public class Viewer : Form
	{
		/// <summary>
		/// 最初のページ表示か
		/// </summary>
		private bool isFirstPage;

		/// <summary>
		/// ベースURL
		/// </summary>
		private string baseUrl;

		/// <summary>
		/// Created anew in wbb_Navigated for each startup URL and closed in wbb_DocumentCompleted;
		/// it stays null until the first such navigation.
		/// </summary>
		private PF.CustomControl.OnlineLoadingDialog onlineLoadingDialg = null;

		/// <summary>
		/// 必要なデザイナー変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.WebBrowser wbb;

		private System.Windows.Forms.Panel pnlWebBrowser;

        /// <summary>
        /// Filled in Initialize with the WebStartupPath of two content entries; a navigation whose
        /// full URL string equals one of these gets the loading dialog.
        /// </summary>
        private List<string> webStartupPathList = new List<string>();

		/// <summary>
		/// Viewerクラス
		/// </summary>
		public Viewer()
		{
			InitializeComponent();
			Initialize();
		}

		/// <summary>
		/// ブラウザのイベント
		/// </summary>
		/// <param name="sender"> </param>
		/// <param name="e"> </param>
		private void wbb_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			// Only the first navigation sets the base URL; for a path such as /a/b/index.html, the
			// text before the last slash, /a/b, is passed on.
			if (this.isFirstPage)
			{
				//現在URLからベースURLを設定
				string dir = e.Url.AbsolutePath.Substring(0, e.Url.AbsolutePath.LastIndexOf("/"));
				BridgeContent.GetInstance().SetBaseUrl(dir);
				this.isFirstPage = false;
			}

            // Cleared on every navigation so that the next DocumentCompleted hooks the links of
            // the new page again.
            this.isAlreadyDocumentComplated = false;
            if (webStartupPathList.Contains(e.Url.ToString()))
            {
                // 読み込み完了(wbb_DocumentCompleted)が表示より先でも同じダイアログを閉じる(表示前に閉じると破棄され表示されない)よう、ここで作る
                onlineLoadingDialg = new CustomControl.OnlineLoadingDialog();
                // The dialog is created above on the UI thread before this task starts, so
                // wbb_DocumentCompleted has an instance to close even when loading ends within the
                // one-second delay; ShowDialog then runs its modal loop on the task's thread.
                Task.Factory.StartNew(() =>
                {

                    // 読み込み中だと１秒以下で表示されていてもすぐに閉じられてしまうので、
                    // １秒待ってから表示する
                    Thread.Sleep(1000);

                    onlineLoadingDialg.Refresh();
                    onlineLoadingDialg.TopMost = true;
                    onlineLoadingDialg.ShowDialog(); //ここからはダイアログが閉じられるまで制御が戻らない
                });
            }
        }

        /// <summary>
        /// DocumentCompletedイベントの処理済みか
        /// </summary>
        private bool isAlreadyDocumentComplated;

        /// <summary>
        /// WebBrowserControlのDocumentCompletedイベント
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void wbb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // DocumentCompleted can fire more than once for one navigation, for example with
            // frames; the flag keeps click handlers from being attached to the same elements
            // repeatedly.
            if (this.isAlreadyDocumentComplated == false)
            {
                //BackSpaceキー制御用のJSを登録
                WebUtil.RegisterBackSpaceControleJS(wbb);

                //リンクの挙動を改変する
                HtmlElementCollection items = wbb.Document.All;
                foreach (HtmlElement element in items)
                {
                    if (element.TagName.ToUpper() == "A")
                    {
                        element.Click += new HtmlElementEventHandler(a_tag_Click);
                    }
                }

                isAlreadyDocumentComplated = true;
            }

            // ダウンロード中表示 ：Viewer_Navigatedで開始させて、Viewer_DocumentCompletedで非表示にする。
            //               ：しかし、↑だとエラーなどで表示し続けることがあるためここで終了させるようにする。
            if (webStartupPathList.Contains(e.Url.ToString()))
            {
                // Runs for every completed event of a startup URL, also when the page ended in an
                // error, so the dialog does not stay open; it relies on wbb_Navigated having
                // created onlineLoadingDialg first.
                onlineLoadingDialg.invokeClose();
            }
        }

		/// <summary>
		/// 表示イベント
		/// </summary>
		/// <param name="sender"> </param>
		/// <param name="e"> </param>
		private void Viewer_Shown(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// フォームクローズ時に行われる処理
		/// </summary>
		/// <param name="sender"> </param>
		/// <param name="e"> </param>
		private void Viewer_FormClosed(object sender, FormClosedEventArgs e)
		{
			//システム用DBコネクションを破棄する
			CommonUtil.CloseSystemDbConnection();
            BridgeContent.GetInstance().Close();
		}

		/// <summary>
		/// CreateParams プロパティ オーバーライド
		/// </summary>
		protected override CreateParams CreateParams
		{
			[System.Security.Permissions.SecurityPermission(
			System.Security.Permissions.SecurityAction.Demand,
			Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				//コントロールボックスの閉じるボタンを無効にする
				CreateParams param = base.CreateParams;
				// 0x200 is the Win32 CS_NOCLOSE class style, which disables the close command on
				// the window; the bitwise OR keeps the base styles.
				param.ClassStyle = param.ClassStyle | 0x200;
				return param;
			}
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		private void Initialize()
		{
			try
			{

                // 学年クラス出席番号をクリアしておく
                DbConnection conn = CommonUtil.GetSystemDbConnection();
                // The UPDATE has no WHERE clause, so grade, class and number are set to NULL on
                // every row of t_common_setting at each start.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("UPDATE t_common_setting ");
                sb.AppendLine("   SET grade = ? ");
                sb.AppendLine("      ,class = ? ");
                sb.AppendLine("      ,number = ? ");
                sb.AppendLine("      ,update_datetime = ? ");
                List<DbParameter> parameterList = new List<DbParameter>();
                // The parameters bind to the ? markers by position, so this list order must stay
                // grade, class, number, update_datetime.
                parameterList.Add(new SqlParameter { DbType = DbType.String, Value = System.DBNull.Value });
                parameterList.Add(new SqlParameter { DbType = DbType.String, Value = System.DBNull.Value });
                parameterList.Add(new SqlParameter { DbType = DbType.String, Value = System.DBNull.Value });
                parameterList.Add(new SqlParameter { DbType = DbType.String, Value = CommonUtil.GetSysDateString("yyyy/MM/dd HH:mm:ss") });
                DBUtil.ExecuteNonQuery(conn, sb.ToString(), parameterList);

				//フォームを全画面表示にする
				this.FormBorderStyle = FormBorderStyle.None;
				// Borderless plus maximized gives a full-screen window; this overrides the Fixed3D
				// border set in InitializeComponent.
				this.WindowState = FormWindowState.Maximized;

				//WebBrowserのコントロールに登録
				this.wbb.ObjectForScripting = BridgeContent.GetInstance();
				// ObjectForScripting exposes the BridgeContent singleton to page script as
				// window.external, and the same instance also gets the browser control and this
				// form.
				BridgeContent.GetInstance().SetWebBrowser(wbb);

                //本体のインスタンスを保持しておく
                BridgeContent.GetInstance().SetViewer(this);

                // ブラウザショートカットを無効にしてしまう(「お知らせ」補足ウィンドウで使用する可能性があるため)
                BridgeContent.GetInstance().SetEnabledBrowserShortcut(false);

                // ブラウザのインスタンスを保持しておく
                ContentsManager.Wbb = this.wbb;

                //プレインストールコンテンツの情報を更新する
                ContentCommonLogic ccLogic = new ContentCommonLogic();
                ccLogic.UpdatePreInstallContentInfo();

                // 履歴の残し方が「しない」の場合、DBのデータを削除する
                CommonUtil.ChangeHistorySaveTypeIfNeed();

                //スプラッシュを表示
                String imagePath = CommonUtil.GetFullPathForPF(@"..\..\web\img\splash.png");
                String htmlPath = CommonUtil.GetFullPathForPF(@"..\..\web\html\index.html");
                // Navigation events arrive later through the message loop, so setting isFirstPage
                // just after this call still lets the first Navigated event set the base URL.
                BridgeContent.GetInstance().OpenSplash(imagePath, htmlPath, true);

                //最初のページ表示
                this.isFirstPage = true;

                //ブラウザのサイズ変更イベントを登録する
                wbb.SizeChanged += new System.EventHandler(BridgeContent.GetInstance().wbb_SizeChanged);

                // 履歴の同期処理を定期実行する
                BridgeContent.GetInstance().LearningHistoryLogicInstance.SyncLocalToServerByInterval(int.Parse(CommonUtil.GetPlatformSetting(false).HistorySynchronizeInterval));

                // 容量を超えたローカルファイルの削除を定期実行する
                BridgeContent.GetInstance().LearningHistoryLogicInstance.DeleteLocalFileExceedsCapacityByInterval(int.Parse(CommonUtil.GetPlatformSetting(false).HistoryLocalFileDeleteInterval));

                // 多重ログインチェックでの監視起動
                BridgeContent.GetInstance().LearningHistoryLogicInstance.CheckAndForceLogoutByMultipleLoginByInterval(int.Parse(CommonUtil.GetPlatformSetting(false).StartCancelCheckInterval));

                //ブラウザビューオブジェクトを生成する
                BridgeContent.GetInstance().CreateWebBrowserView();

                //バージョンアップ情報を取得する
                ContentsManager cm = new ContentsManager();
                cm.GetVersionUpInfo(false, false);

                // Each entry is fetched by content id and only its WebStartupPath is kept;
                // indexing [0] throws if the JSON list is empty, which sends control to the catch
                // below.
                ContentCommonLogic cl = new ContentCommonLogic();
                {
                    // デジタル教科書
                    ContentSetting setting = CommonUtil.ConvertJson2EntityList<ContentSetting>(cl.GetContentInfoByContentId("digikan", "0", "", ""))[0];
                    webStartupPathList.Add(setting.WebStartupPath);

                    // デジタル教科書「学習記録」
                    setting = CommonUtil.ConvertJson2EntityList<ContentSetting>(cl.GetContentInfoByContentId("digikei", "0", "", ""))[0];
                    webStartupPathList.Add(setting.WebStartupPath);
                }

			}
			catch (Exception ex)
			{
				// Shows the stack trace in a message box and rethrows, so the Viewer constructor
				// fails and the exception reaches the catch in Program.Main.
				MessageBox.Show("ex:" + ex.StackTrace);
                throw ex;
			}
		}

		/// <summary>
		/// a要素クリック時イベントハンドラ
		/// </summary>
		/// <param name="sender"> </param>
		/// <param name="e"> </param>
		private void a_tag_Click(object sender, HtmlElementEventArgs e)
		{
			bool newTab = false;
			// A new tab is requested by target=_blank or, failing that, by holding Shift while
			// clicking.
			HtmlElement element = (HtmlElement)sender;

			string target = element.GetAttribute("target");
			if (!string.IsNullOrEmpty(target))
			{
				if (target == "_blank")
				{
					newTab = true;
				}
			}

			if (!newTab)
			{
				if (e.ShiftKeyPressed)
				{
					newTab = true;
				}
			}

			if (newTab)
			{
				string href = element.GetAttribute("href");
				if (!string.IsNullOrEmpty(href))
				{
					// The http prefix also matches https; such links and file links are loaded in
					// this same browser control and the default action is cancelled, so no
					// separate window opens.
					if (href.StartsWith("http") || href.StartsWith("file"))
					{
						//別ウィンドウで開く場合はブラウザで通常遷移を行う。
						wbb.Navigate(href);
						e.ReturnValue = false;
					}
					else
					{
						// Other hrefs containing void(0) only have their default action cancelled;
						// any remaining link, and every link clicked without a new-tab request,
						// keeps its default behavior.
						if (href.ToLower().IndexOf("void(0)") > -1)
						{
							//ダウンロードボタンの場合
							e.ReturnValue = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// デザイナー サポートに必要なメソッドです。
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlWebBrowser = new System.Windows.Forms.Panel();
			this.wbb = new System.Windows.Forms.WebBrowser();
			this.pnlWebBrowser.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlWebBrowser
			// 
			this.pnlWebBrowser.Controls.Add(this.wbb);
			this.pnlWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlWebBrowser.Location = new System.Drawing.Point(0, 0);
			this.pnlWebBrowser.Name = "pnlWebBrowser";
			this.pnlWebBrowser.Size = new System.Drawing.Size(892, 622);
			this.pnlWebBrowser.TabIndex = 2;
			// 
			// wbb
			// 
			this.wbb.AllowWebBrowserDrop = false;
			this.wbb.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wbb.IsWebBrowserContextMenuEnabled = false;
			this.wbb.Location = new System.Drawing.Point(0, 0);
			this.wbb.Margin = new System.Windows.Forms.Padding(0);
			this.wbb.MinimumSize = new System.Drawing.Size(20, 20);
			this.wbb.Name = "wbb";
			this.wbb.ScriptErrorsSuppressed = true;
			this.wbb.Size = new System.Drawing.Size(892, 622);
			this.wbb.TabIndex = 0;
			this.wbb.WebBrowserShortcutsEnabled = false;
			this.wbb.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.wbb_DocumentCompleted);
			this.wbb.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.wbb_Navigated);
			// 
			// Viewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.LightSkyBlue;
			this.ClientSize = new System.Drawing.Size(892, 622);
			this.Controls.Add(this.pnlWebBrowser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "Viewer";
			this.Text = "ひまわりポケット";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Viewer_FormClosed);
			this.Shown += new System.EventHandler(this.Viewer_Shown);
			this.pnlWebBrowser.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
