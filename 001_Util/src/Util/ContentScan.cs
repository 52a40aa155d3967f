/*
 * Polls CD-ROM and removable drives at a configured interval for content folders holding a
 * contents.xml, keeps only the content that matches the database list of non-demo related content
 * by id and grade, and passes the rank-sorted result to a callback. StartPolling loads that list
 * from the database on the first start, sets the polling flag and launches a background loop.
 * StopPolling only clears the flag. A generation counter lets a quick restart end the older loop,
 * and isScaning keeps scans from overlapping.
 */
using PF.Model;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PF.Util
{
    /// <summary>
    /// コンテンツ一覧にリムーバブルディスクをポーリングする
    /// </summary>
    /// <remarks>
    /// Singleton
    /// </remarks>
    public class ContentScan
    {
        /// <summary>インスタンスへの参照</summary>
        private static ContentScan instance = new ContentScan();

        /// <summary>
        /// コンテンツリスト
        /// 頻繁にdbにアクセスしたくないので、本仕様では一度DBからインスタンス作成時に持ってくる。
        /// 二度davinciを起動しなおせばリストは自動的にアップデートされる
        /// </summary>
        private List<RelationContent> contentList;

        /// <summary>
        /// ポーリング中ならtrue
        /// </summary>
        private bool isPolling;

        /// <summary>
        /// 実行中のポーリングループの世代(停止後すぐに開始されたとき、古いループを終わらせる)
        /// </summary>
        private int pollingGeneration;

        /// <summary>
        /// True from the moment a scan is launched until its continuation runs; while it is set,
        /// the polling loop skips launching another scan.
        /// </summary>
        private bool isScaning;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private ContentScan()
        {
        }

        /// <summary>
        /// インスタンスを戻す
        /// </summary>
        /// <remarks>
        /// 本クラスのインスタンスは一つしか許容しない。
        /// あちこちにばら撒くとマルチスレッド動作になり、処理が重複する
        /// </remarks>
        /// <returns></returns>
        /// 
        public static ContentScan GetInstance()
        {
            // The single instance is created by the static field initializer, so every caller
            // shares the same polling state and content list.
            return instance;
        }

        /// <summary>
        /// コンテンツポーリングを開始する
        /// </summary>
        public void StartPolling(Action<object> callback)
        {
            //ポーリング中は何もしない
            if (this.isPolling)
            {
                return;
            }

            // The list is read from the database only on the first start; a later restart after
            // StopPolling reuses the list already held.
            if (this.contentList == null)
            {
                //コンテンツリストを作成
                this.CreateContentList();
            }

            this.isPolling = true;
            this.DoPolling(callback);
        }

        /// <summary>
        /// コンテンツポーリングを終了する
        /// </summary>
        public void StopPolling()
        {
            // Clearing the flag does not interrupt a sleeping loop or a scan already running; the
            // loop exits when it next checks its condition, and a running scan still calls back.
            this.isPolling = false;
        }

        /// <summary>
        /// ポーリングを実行する
        /// </summary>
        private void DoPolling(Action<Object> callback)
        {
            // Each start takes a new generation number. For example, the first start gets 1;
            // stopping and starting again before loop 1 wakes gives 2, so loop 1 sees 1 != 2 and
            // exits even though isPolling is true again.
            int generation = ++this.pollingGeneration;
            Task.Factory.StartNew(() =>
            {
                while (this.isPolling && generation == this.pollingGeneration)
                {
                    // 前回のスキャンが終わっていなければ重ねて始めない
                    if (!this.isScaning)
                    {
                        this.isScaning = true;
                        // The scan runs on its own task, so the loop keeps its sleep rhythm; the
                        // continuation clears isScaning before invoking the callback, so the next
                        // iteration can start a new scan.
                        Task.Factory.StartNew(() => DoScanContent())
                            .ContinueWith(t =>
                            {
                                this.isScaning = false;
                                // The callback receives the List<ContentInfo> as an object and is
                                // started with BeginInvoke, so the continuation does not wait for
                                // it to finish.
                                callback.BeginInvoke(t.Result, null, null);
                            });
                    }

                    //コンテンツスキャン間隔の分スリープする
                    Thread.Sleep(CommonUtil.GetPlatformSetting().ContentScanInterval);
                }
            });
        }

        /// <summary>
        /// コンテンツを探す
        /// </summary>
        private List<ContentInfo> DoScanContent()
        {
            ContentInfo info = null;

            //ここにあった場合
            List<ContentInfo> usableContent = new List<ContentInfo>();

            //見つかったコンテンツのパス
            string xmlPath = string.Empty;

            //CAMEOデータのパス
            string cameoPath = string.Empty;


            //スッキャン
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                // Only CD-ROM and removable drives are searched; fixed and network drives are
                // skipped.
                if (drive.DriveType == DriveType.CDRom || drive.DriveType == DriveType.Removable)
                {
                    // A drive that is not ready, such as an empty disc tray, is skipped before any
                    // path on it is touched.
                    if (drive.IsReady)
                    {
                        // Each immediate subfolder of the drive root combined with the configured
                        // ContentPath is treated as one candidate content.
                        cameoPath = Path.Combine(drive.Name, CommonUtil.GetPlatformSetting().ContentPath);
                        if (Directory.Exists(cameoPath))
                        {
                            string[] paths = Directory.GetDirectories(cameoPath);
                            foreach (string path in paths)
                            {
                                // For a subfolder S, the file looked for is
                                // S\Contents\conf\contents.xml; subfolders without it are ignored.
                                xmlPath = Path.Combine(path, "Contents\\conf\\contents.xml");
                                if (File.Exists(xmlPath))
                                {
                                    info = CommonUtil.ReadXmlFile<ContentInfo>(xmlPath);
                                    // Content is kept when some database entry has the same
                                    // ContentId and either that entry's Grade as a string equals
                                    // the XML grade or the XML grade is "0". For example, an XML
                                    // grade of "0" matches any entry with the same id.
                                    if (info != null)
                                    {
                                        //当該PCで使用できるかをチェック
                                        if (this.contentList.Exists(x => x.ContentId == info.ContentId && (x.Grade.ToString() == info.Grade || info.Grade=="0")))
                                        {
                                            //コンテンツフォルダを設定する
                                            //探したパスにはコンテンツフォルダは含まれない
                                            DirectoryInfo contentFolder = new DirectoryInfo(xmlPath);
                                            // DirectoryInfo is built on the xml file path, so its
                                            // Parent is the conf folder and FolderPath becomes
                                            // S\Contents\conf.
                                            info.FolderPath = contentFolder.Parent.FullName;

                                            // The same content found on two drives is added twice;
                                            // no duplicates are removed.
                                            usableContent.Add(info);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }

            // When nothing is found, the empty list is returned unsorted, so the callback receives
            // an empty list rather than null.
            if (usableContent.Count > 0)
            {
                //使用可能度で降順
                usableContent = usableContent.OrderByDescending(
                    c =>{
                            // この処理をいれないと、使用可能度がnullの場合にソートされないことがあったので、
                            // nullの場合は無条件に0を返すように処理を追加
                        if( !c.rank.HasValue  ){
                            // A null rank sorts as 0. For example, ranks 5, null and 2 come out as
                            // 5, null, 2, and a negative rank sorts below a null one.
                            return 0;
                        }else{
                            // OrderByDescending is stable, so content with equal rank keeps its
                            // drive and folder order.
                            return c.rank; 
                        }
                    }).ToList<ContentInfo>();
            }
            return usableContent;
        }

        /// <summary>
        /// コンテンツリストを作る
        /// </summary>
        private void CreateContentList()
        {
            //DBからコンテンツの使用可能度を取得するだけ
            DbConnection conn = CommonUtil.GetSystemDbConnection();
            // The query selects every column of non-demo rows (demo_flg = 0), ordered by content
            // id.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT ");
            sql.AppendLine("    m1.* ");
            sql.AppendLine("FROM ");
            sql.AppendLine("    m_rel_content m1 ");
            sql.AppendLine("WHERE ");
            sql.AppendLine("    m1.demo_flg = 0 ");
            sql.AppendLine("ORDER BY ");
            sql.AppendLine("    m1.content_id");

            // The query result comes back as a string, which is then converted from JSON into
            // RelationContent entities.
            string rel_contents = DBUtil.ExecuteQuery(conn, sql.ToString());
            this.contentList = CommonUtil.ConvertJson2EntityList<RelationContent>(rel_contents);
        }
    }
}
