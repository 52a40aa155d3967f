/*
 * Gets content packages as zip files from a web URL or a local path, or copies them from a ready
 * CD or removable drive, then extracts them, records startup path, folder size and version rows
 * through the logic classes, and reports the end to the page through a JavaScript callback. The
 * three install entry points set the shared static download and cancel flags on the calling
 * thread. They then do their work in a background task whose finally block clears the download
 * flag and calls ReportEnd once. Version work compares the server's version database, fetched
 * uncached into a tmp2 folder, with the local one under AppData, and only writes back rows that
 * already exist locally. The platform updater runs as a separate process, and a later call reads
 * and deletes its numeric result file.
 */
using Ionic.Zip;
using PF.Logic;
using PF.Model;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PF.Util
{
    /// <summary>
    /// コンテンツ管理
    /// 皆と先生データセンタからのダウンロード・ディスクからのコピー、展開、登録、バージョンアップを行う
    /// </summary>
    internal class ContentsManager
    {
        // ロガー取得
        private static ILogger logger = LoggerPool.GetLogger();

        #region 定数

        /// <summary>
        /// Updaterの実行結果ファイル名({AppData}\tmp 配下)
        /// </summary>
        private const string UPDATER_RESULT_FILE_NAME = "HimaPokeUpdateResult.txt";

        /// <summary>
        /// VersionUpPF(Updater)の実行結果。値はUpdaterの終了コード
        /// </summary>
        public enum VersionUpPFResult
        {
            /// <summary>未実行(結果ファイルなし)</summary>
            NotRun = -1,
            /// <summary>バージョン情報を登録した</summary>
            Registered = 0,
            /// <summary>登録対象なし</summary>
            NoTarget = 1,
            /// <summary>管理者権限で再起動した</summary>
            RestartedAsAdmin = 2,
            /// <summary>エラー</summary>
            Error = 9
        }

        #endregion

        #region フィールド・プロパティ

        /// <summary>
        /// 本体のブラウザ
        /// </summary>
        private static WebBrowser wbb;

        /// <summary>
        /// 直近に展開したコンテンツのフォルダ
        /// </summary>
        private static string dstContentPath;

        /// <summary>
        /// ひまわり先生の展開先フォルダ
        /// </summary>
        private static string dstContentPathForPelbeniaSensei;

        /// <summary>
        /// ダウンロード中かどうか
        /// </summary>
        private static volatile bool isDownloading;

        /// <summary>
        /// ダウンロードがキャンセルされたかどうか
        /// </summary>
        private static volatile bool isCancel;

        /// <summary>
        /// 本体のブラウザ(Viewerの初期化時にセットする)
        /// </summary>
        public static WebBrowser Wbb
        {
            // Static and write-only; VersionUpContent, VersionUpSubContent and NetworkMonitoring
            // use this browser, so it has to be set before those methods run.
            set { wbb = value; }
        }

        /// <summary>
        /// 直近に展開したコンテンツのフォルダ
        /// </summary>
        public string DstContentPath
        {
            // Backed by a static field, so every instance sees the path last written by
            // RegisterContent for a content that IsPelbeniaSensei does not match, including writes
            // made from a background task.
            get { return dstContentPath; }
        }

        /// <summary>
        /// ひまわり先生の展開先フォルダ
        /// </summary>
        public string DstContentPathForPelbeniaSensei
        {
            // Also backed by a static field; RegisterContent writes it instead of DstContentPath
            // when IsPelbeniaSensei matches the content ID, and callers can overwrite it through
            // this setter.
            get { return dstContentPathForPelbeniaSensei; }
            set { dstContentPathForPelbeniaSensei = value; }
        }

        #endregion

        #region ファイルのダウンロード

        /// <summary>
        /// ファイルをダウンロードする(URLの場合は皆と先生データセンタから取得、ローカルパスの場合はコピー)
        /// </summary>
        /// <param name="src">取得元のURLまたはパス</param>
        /// <param name="dst">保存先のパス</param>
        /// <param name="isNoCache">キャッシュを使わず常に取得する場合、true</param>
        /// <returns>true:成功 false:失敗</returns>
        public bool DownloadFile(string src, string dst, bool isNoCache)
        {
            // The public overload never honours cancellation; only the background install path
            // passes isCancelable as true.
            return DownloadFile(src, dst, isNoCache, false);
        }

        /// <summary>
        /// ファイルをダウンロードする
        /// </summary>
        /// <param name="src">取得元のURLまたはパス</param>
        /// <param name="dst">保存先のパス</param>
        /// <param name="isNoCache">キャッシュを使わず常に取得する場合、true</param>
        /// <param name="isCancelable">キャンセルを受け付ける場合、true</param>
        /// <returns>true:成功 false:失敗・キャンセル</returns>
        private bool DownloadFile(string src, string dst, bool isNoCache, bool isCancelable)
        {
            try
            {
                // 処理開始ログ
                logger.Start();
                logger.Info(string.Format("ダウンロード元:{0} 保存先:{1}", src, dst));

                // Creates the destination folder first so that both the copy and the FileStream
                // below can write; a folder that already exists is left as it is.
                Directory.CreateDirectory(Path.GetDirectoryName(dst));

                // ローカルのファイルはコピーする
                if (!CommonUtil.IsWebApp(src))
                {
                    // Sources that are not web URLs are read as URIs; Uri.LocalPath turns a file
                    // URI into a plain path, and an existing destination file is overwritten.
                    File.Copy(new Uri(src).LocalPath, dst, true);
                    return true;
                }

                using (WebClient client = new WebClient())
                {
                    if (isNoCache)
                    {
                        // NoCacheNoStore makes the request bypass the cache and leave nothing in
                        // it, so a version database or zip that changed on the server is read
                        // fresh.
                        client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                    }

                    using (Stream input = client.OpenRead(src))
                    using (FileStream output = new FileStream(dst, FileMode.Create, FileAccess.Write))
                    {
                        // Copies in 81920-byte chunks so that cancellation is checked between
                        // reads; a 200000-byte file takes reads of 81920, 81920 and 36160 bytes,
                        // and a final read of zero bytes ends the loop.
                        byte[] buffer = new byte[81920];
                        int count;
                        while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // キャンセルされた場合は中断
                            if (isCancelable && isCancel)
                            {
                                logger.Info("ダウンロードがキャンセルされました");
                                // Returns before the remaining bytes are written, so a partial
                                // file is left at dst; DownloadContent deletes the zip path after
                                // each item either way.
                                return false;
                            }

                            output.Write(buffer, 0, count);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                // Any failure, from a bad URI to a network or disk error, is logged and turned
                // into false instead of being thrown, so callers only see the boolean.
                return false;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        #endregion

        #region コンテンツのダウンロード・インストール

        /// <summary>
        /// コンテンツ・サブコンテンツをダウンロードして展開し、インストール情報を登録する
        /// 処理は非同期で行い、終了は画面に通知する
        /// </summary>
        /// <param name="downloadInfoQueue">ダウンロード情報</param>
        /// <param name="contentRootPath">インストール済みコンテンツのルートパス</param>
        /// <param name="wb">通知先のブラウザ</param>
        public void DownloadContent(Queue<DownloadInfo> downloadInfoQueue, string contentRootPath, WebBrowser wb)
        {
            try
            {
                // 処理開始ログ
                logger.Start();
                logger.Info(string.Format("ダウンロード件数:{0} コンテンツルートパス:{1}", downloadInfoQueue.Count, contentRootPath));

                // Both flags are set on the caller's thread before the task starts, so a
                // CancelContentDownload that arrives right after this call already finds
                // isDownloading true; resetting isCancel here clears a cancel left over from the
                // previous run.
                isDownloading = true;
                isCancel = false;

                // The caller gets control back as soon as the task is queued; the outcome reaches
                // the page only through ReportEnd.
                Task.Factory.StartNew(() =>
                {
                    bool isSuccess = false;
                    DownloadInfo di = null;
                    try
                    {
                        // 登録するバージョン情報(新規は配布元、バージョンアップは皆と先生データセンタ)
                        List<VersionInfo> versionInfoList = null;

                        // Because this starts as true, an empty queue skips the loop and is
                        // reported as a success with a null content ID and grade.
                        isSuccess = true;
                        // Stops at the first item that fails or once isCancel is set; items still
                        // in the queue are not processed.
                        while (isSuccess && !isCancel && downloadInfoQueue.Count > 0)
                        {
                            di = downloadInfoQueue.Dequeue();
                            if (versionInfoList == null)
                            {
                                // The version list is chosen once, from the first item: the
                                // server's database for a version-up, the distributed database
                                // otherwise. The same list is then used for every later item in
                                // this run.
                                versionInfoList = di.IsVersionUp ? GetServerVersionInfo() : GetDistributedVersionInfo();
                            }

                            // ダウンロード
                            string zipPath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp2", Path.GetFileName(di.DownloadZipPath));
                            // Each zip is saved under AppData tmp2 with its source file name, with
                            // the cache bypassed and cancellation honoured.
                            isSuccess = DownloadFile(di.DownloadZipPath, zipPath, true, true);

                            // 展開・登録
                            if (isSuccess)
                            {
                                string extractPath = ExtractZip(zipPath, di);
                                // isCancel is checked after extraction so that a cancel during
                                // ExtractZip stops registration; the && short-circuits, so
                                // RegisterContent is not called in that case.
                                isSuccess = !isCancel && RegisterContent(di.ContentId, di.Grade, di.SubContentId, extractPath, di.IsVersionUp, versionInfoList);
                            }
                            // The temporary zip is removed whether the item succeeded, failed or
                            // was cancelled, unless an exception jumps straight to the catch.
                            CommonUtil.DeleteFile(zipPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // 失敗
                        logger.Error(ex);
                        isSuccess = false;
                    }
                    finally
                    {
                        isDownloading = false;
                        // di is the last item dequeued, so the page gets that item's IDs even when
                        // earlier items succeeded; it stays null only when nothing was dequeued.
                        ReportEnd(wb, isSuccess, di == null ? null : di.ContentId, di == null ? null : di.Grade);
                    }
                });
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                // Only exceptions raised while starting the task reach this point; errors inside
                // the task are handled by the task's own catch.
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツのダウンロードをキャンセルする
        /// </summary>
        public void CancelContentDownload()
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // The flag is set only while a download, copy or install task is running, so a
                // cancel while idle has no effect; the running task notices the flag at its next
                // check.
                if (isDownloading)
                {
                    isCancel = true;
                }
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// zipファイルを展開先に展開する
        /// </summary>
        /// <param name="zipPath">zipファイルのパス</param>
        /// <param name="di">ダウンロード情報</param>
        /// <returns>展開したコンテンツのフォルダ</returns>
        private string ExtractZip(string zipPath, DownloadInfo di)
        {
            string topFolder = null;
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                foreach (ZipEntry entry in zip)
                {
                    // キャンセルされた場合は中断
                    if (isCancel)
                    {
                        // Stops before the next entry once a cancel is seen; entries already
                        // extracted stay on disk.
                        break;
                    }
                    // Only the first entry sets topFolder; for an entry named Abc/index.html it
                    // becomes Abc, and a main content then returns DestPath combined with Abc.
                    if (topFolder == null)
                    {
                        // Splits on '/' because zip entry names use forward slashes.
                        topFolder = entry.FileName.Split('/')[0];
                    }
                    // Existing files are replaced without a prompt, so extracting over an earlier
                    // install replaces its files.
                    entry.Extract(di.DestPath, ExtractExistingFileAction.OverwriteSilently);
                }
            }

            // サブコンテンツはSubContentsフォルダ、コンテンツはzip内の最上位フォルダ
            return di.IsSubContent ? di.DestPath : Path.Combine(di.DestPath, topFolder);
        }

        /// <summary>
        /// 展開したコンテンツのインストール情報(起動パス、インストールフラグ、サイズ、バージョン)を登録する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="subContentId">サブコンテンツID(コンテンツの場合はnull)</param>
        /// <param name="contentPath">展開したフォルダ</param>
        /// <param name="isVersionUp">バージョンアップの場合、true</param>
        /// <param name="versionInfoList">登録するバージョン情報</param>
        /// <returns>true:成功 false:失敗</returns>
        private bool RegisterContent(string contentId, string grade, string subContentId, string contentPath, bool isVersionUp, List<VersionInfo> versionInfoList)
        {
            ContentCommonLogic ccl = new ContentCommonLogic();
            // A null or empty subContentId marks a main content; this decides both whether the
            // startup-path step runs and which version type is used below.
            bool isSubContent = !string.IsNullOrEmpty(subContentId);

            // For the content that IsPelbeniaSensei matches, only the path is recorded here: no
            // startup path or install flag is written, and DstContentPath keeps its previous
            // value.
            if (ccl.IsPelbeniaSensei(contentId))
            {
                // ひまわり先生は画面から専用フォルダへ移動して登録する
                dstContentPathForPelbeniaSensei = contentPath;
            }
            else
            {
                dstContentPath = contentPath;
                if (!isSubContent)
                {
                    // 起動パスを登録できない(contents.xmlがない)場合は失敗
                    if (!ContentDetailLogic.UpdateStartupPath(contentId, grade, contentPath))
                    {
                        return false;
                    }
                    ContentDetailLogic.UpdateInstallFlg(contentId, grade, false);
                }
            }
            // Runs in every branch, including sub contents and the IsPelbeniaSensei case, with
            // whatever folder path the caller passed in.
            ContentDetailLogic.UpdateContentFolderSize(contentId, grade, contentPath);

            // バージョン情報の登録
            int versionType = isSubContent ? (int)VersionType.Directory : (int)VersionType.Kiso;
            if (isVersionUp)
            {
                // For a version-up, local rows are rewritten with server versions, limited to this
                // type, content ID and grade, and for sub contents also to this sub content ID;
                // GetVersionUpList has already dropped server rows that have no local counterpart.
                UpdateLocalVersion(GetVersionUpList(versionInfoList, false, false)
                    .Where(info => info.Type == versionType && info.ContentId == contentId && IsTargetGrade(info, grade) && (!isSubContent || info.SubContentId == subContentId)).ToList());
            }
            else
            {
                // A new install passes the whole distributed list, together with the type and IDs
                // that InsertVersionUpInfo selects by.
                ccl.InsertVersionUpInfo(versionInfoList, versionType, contentId, grade, subContentId);
            }
            return true;
        }

        /// <summary>
        /// ダウンロード・コピーの終了を画面に通知する
        /// </summary>
        /// <param name="wb">通知先のブラウザ</param>
        /// <param name="isSuccess">成功したかどうか</param>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        private void ReportEnd(WebBrowser wb, bool isSuccess, string contentId, string grade)
        {
            // isCancel is logged separately because a cancelled run can get here with isSuccess
            // still true.
            logger.Info(string.Format("インストール終了 コンテンツID:{0} 学年:{1} 結果:{2} キャンセル:{3}", contentId, grade, isSuccess, isCancel));
            // The page callback gets success only when no cancel was requested; for example,
            // isSuccess true with isCancel true is reported as (false, true, contentId, grade).
            ReportToPage(wb, "pfContentDownloadCallback", isSuccess && !isCancel, isCancel, contentId, grade);
        }

        /// <summary>
        /// 画面に通知する(通知に失敗しても処理は続ける)
        /// </summary>
        /// <param name="wb">通知先のブラウザ</param>
        /// <param name="functionName">JavaScriptの関数名</param>
        /// <param name="args">引数</param>
        private void ReportToPage(WebBrowser wb, string functionName, params object[] args)
        {
            try
            {
                // Any exception from the script call is turned into a warning, so a missing page
                // function cannot escape from the caller's finally block.
                new JavaScriptHelper(wb).InvokeScript(functionName, args);
            }
            catch (Exception ex)
            {
                logger.Warn(string.Format("画面への通知に失敗しました。{0} {1}", functionName, ex.Message));
            }
        }

        #endregion

        #region ROMコンテンツのインストール

        /// <summary>
        /// ディスクからコンテンツをコピーしてインストールする
        /// </summary>
        /// <param name="wb">通知先のブラウザ</param>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="discId">ディスクID</param>
        /// <param name="installFlg">分割インストール(サブコンテンツは指定分のみコピー)の場合、true</param>
        /// <param name="romInfoQueue">あわせてインストールするサブコンテンツ(null可)</param>
        /// <param name="grade">学年</param>
        public void DownloadRomContent(WebBrowser wb, string contentId, string discId, bool installFlg, Queue<RomInfo> romInfoQueue, string grade)
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // Set before the task starts, as in DownloadContent, so a cancel that comes right
                // away is seen.
                isDownloading = true;
                isCancel = false;

                Task.Factory.StartNew(() =>
                {
                    bool isSuccess = false;
                    try
                    {
                        // Throws DirectoryNotFoundException when no ready disc holds the ID; the
                        // task's catch turns that into a failure report.
                        string romPath = GetRomContentPath(discId);
                        // The install folder is the path returned by CheckAndGetInstallPath plus
                        // the name of the disc folder, so a disc folder named X is installed as a
                        // folder named X under that path.
                        string installPath = Path.Combine(new ContentCommonLogic().CheckAndGetInstallPath(contentId, CommonUtil.GetPfContentInstallPath()), Path.GetFileName(romPath));
                        string romSubContentPath = Path.Combine(romPath, "Contents", "SubContents");
                        // ROM installs always register versions from the distributed database,
                        // never from the server.
                        List<VersionInfo> versionInfoList = GetDistributedVersionInfo();

                        // コンテンツのコピー(分割インストールはサブコンテンツを除く)
                        CopyRomFolder(romPath, installPath, installFlg ? romSubContentPath : null);
                        // Passing installPath as the content path makes it the folder registered
                        // as the startup path.
                        isSuccess = !isCancel && RegisterContent(contentId, grade, null, installPath, false, versionInfoList);

                        // サブコンテンツのコピー
                        while (isSuccess && romInfoQueue != null && romInfoQueue.Count > 0)
                        {
                            // Each queued sub content is copied into the new install's
                            // Contents\SubContents folder.
                            isSuccess = CopyRomSubContent(romInfoQueue.Dequeue(), romSubContentPath, installPath, versionInfoList);
                        }
                    }
                    catch (Exception ex)
                    {
                        // 失敗
                        logger.Error(ex);
                        isSuccess = false;
                    }
                    finally
                    {
                        isDownloading = false;
                        ReportEnd(wb, isSuccess, contentId, grade);
                    }
                });
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// ディスクからサブコンテンツをコピーしてインストールする(コンテンツはインストール済み)
        /// </summary>
        /// <param name="wb">通知先のブラウザ</param>
        /// <param name="romInfoQueue">インストールするサブコンテンツ</param>
        public void DownloadRomSubContent(WebBrowser wb, Queue<RomInfo> romInfoQueue)
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                isDownloading = true;
                isCancel = false;

                Task.Factory.StartNew(() =>
                {
                    // Starts as true, so an empty queue is reported as a success with null IDs.
                    bool isSuccess = true;
                    RomInfo info = null;
                    try
                    {
                        List<VersionInfo> versionInfoList = GetDistributedVersionInfo();
                        while (isSuccess && romInfoQueue.Count > 0)
                        {
                            info = romInfoQueue.Dequeue();
                            // Each item looks up its own disc, so queued items can come from
                            // different discs.
                            string romSubContentPath = Path.Combine(GetRomContentPath(info.DiscId), "Contents", "SubContents");
                            // The target root comes from the stored setting of the content that is
                            // already installed; this method does not install the parent content.
                            string contentRootPath = CommonUtil.GetContentSetting(info.ContentId, info.Grade).ContentRootPath;
                            isSuccess = CopyRomSubContent(info, romSubContentPath, contentRootPath, versionInfoList);
                        }
                    }
                    catch (Exception ex)
                    {
                        // 失敗
                        logger.Error(ex);
                        isSuccess = false;
                    }
                    finally
                    {
                        isDownloading = false;
                        // Reports the IDs of the last dequeued item, as DownloadContent does.
                        ReportEnd(wb, isSuccess, info == null ? null : info.ContentId, info == null ? null : info.Grade);
                    }
                });
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// ディスク上の指定ディスクIDのコンテンツフォルダを取得する
        /// </summary>
        /// <param name="discId">ディスクID</param>
        /// <returns>コンテンツフォルダ</returns>
        private string GetRomContentPath(string discId)
        {
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                // リムーバブルディスク、光学メディアのみ
                if ((driveInfo.DriveType != DriveType.CDRom && driveInfo.DriveType != DriveType.Removable) || !driveInfo.IsReady)
                {
                    continue;
                }

                // Looks at the drive root, under the content folder named in the platform setting.
                string romContentPath = Path.Combine(driveInfo.Name, CommonUtil.GetPlatformSetting().ContentPath);
                if (Directory.Exists(romContentPath))
                {
                    // Matches by substring, taking the first folder whose full path contains
                    // discId; for discId D01, a folder named Set_D01 matches.
                    string path = Directory.GetDirectories(romContentPath).FirstOrDefault(dir => dir.IndexOf(discId) > -1);
                    if (path != null)
                    {
                        return path;
                    }
                }
            }

            // Reached only after every ready CD or removable drive was checked without a match.
            throw new DirectoryNotFoundException(string.Format("ディスクが見つかりません。ディスクID:{0}", discId));
        }

        /// <summary>
        /// ディスクのサブコンテンツをコピーして登録する
        /// </summary>
        /// <param name="info">サブコンテンツ情報</param>
        /// <param name="romSubContentPath">ディスクのSubContentsフォルダ</param>
        /// <param name="contentRootPath">インストール済みコンテンツのルートパス</param>
        /// <param name="versionInfoList">登録するバージョン情報</param>
        /// <returns>true:成功 false:失敗・キャンセル</returns>
        private bool CopyRomSubContent(RomInfo info, string romSubContentPath, string contentRootPath, List<VersionInfo> versionInfoList)
        {
            // Copies the disc's SubContents\{id} folder to the same relative place under the
            // content root.
            string subContentPath = Path.Combine(contentRootPath, "Contents", "SubContents");
            CopyRomFolder(Path.Combine(romSubContentPath, info.SubContentId), Path.Combine(subContentPath, info.SubContentId), null);
            // Registers with the SubContents folder itself as the content path, not the folder for
            // the ID; a cancel during the copy skips registration.
            return !isCancel && RegisterContent(info.ContentId, info.Grade, info.SubContentId, subContentPath, false, versionInfoList);
        }

        /// <summary>
        /// フォルダをコピーする
        /// </summary>
        /// <param name="srcPath">コピー元</param>
        /// <param name="dstPath">コピー先</param>
        /// <param name="skipParentPath">このフォルダ直下のフォルダはコピーしない(null可)</param>
        private void CopyRomFolder(string srcPath, string dstPath, string skipParentPath)
        {
            // Creates the target first so that files can be copied into it even when the source
            // folder has no files.
            Directory.CreateDirectory(dstPath);
            // Files are copied before subfolders and overwrite existing ones; cancellation is not
            // checked inside this file loop.
            foreach (string file in Directory.GetFiles(srcPath))
            {
                File.Copy(file, Path.Combine(dstPath, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(srcPath))
            {
                // キャンセルされた場合は中断
                if (isCancel)
                {
                    // Stops before the next subfolder; everything already copied stays, and each
                    // level of recursion returns in turn because they all check the same isCancel.
                    return;
                }
                // Skips a folder whose parent equals skipParentPath by exact string comparison:
                // with skipParentPath R\Contents\SubContents, the SubContents folder and its own
                // files are copied, but R\Contents\SubContents\S1 is not.
                if (Path.GetDirectoryName(dir) != skipParentPath)
                {
                    CopyRomFolder(dir, Path.Combine(dstPath, Path.GetFileName(dir)), skipParentPath);
                }
            }
        }

        #endregion

        #region サブコンテンツの削除

        /// <summary>
        /// 展開済みのサブコンテンツを削除する
        /// </summary>
        /// <param name="contentRootPath">コンテンツのルートパス</param>
        /// <param name="subContentId">サブコンテンツID</param>
        public void DeleteSubContent(string contentRootPath, string subContentId)
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // Builds the same Contents\SubContents\{id} layout that CopyRomSubContent copies
                // into.
                string subContentPath = Path.Combine(contentRootPath, "Contents", "SubContents", subContentId);
                logger.Info(string.Format("削除するサブコンテンツ:{0}", subContentPath));
                // A missing folder is not an error; in that case nothing is deleted.
                if (Directory.Exists(subContentPath))
                {
                    CommonUtil.DeleteFolder(subContentPath);
                }
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 端末内のバージョン情報を削除する
        /// </summary>
        /// <param name="type">バージョン種別</param>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="subContentId">サブコンテンツID</param>
        public void DeleteVersionUpInfo(int type, string contentId, string grade, string subContentId)
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // Adds only logging and a rethrow around ContentCommonLogic.DeleteVersionUpInfo.
                new ContentCommonLogic().DeleteVersionUpInfo(type, contentId, grade, subContentId);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        #endregion

        #region バージョン情報

        /// <summary>
        /// バージョンアップ情報を取得する(皆と先生データセンタのバージョンDBと端末内のバージョンDBを比較)
        /// </summary>
        /// <param name="isForceUpdate">強制バージョンアップ(バージョンが同じでも対象にする)の場合、true</param>
        /// <param name="isLocal">ローカルで起動中の取得の場合、true
        /// (コンテンツID 2桁目 が 0 or 1 は取得しない、2 or 3 は強制バージョンアップとして取得する)</param>
        /// <returns>バージョンアップ対象のバージョン情報(JSON)</returns>
        public string GetVersionUpInfo(bool isForceUpdate, bool isLocal)
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // If the server database cannot be downloaded, GetServerVersionInfo returns an
                // empty list, and this method returns the JSON for an empty list instead of
                // failing.
                return CommonUtil.ConvertEntityList2Json(GetVersionUpList(GetServerVersionInfo(), isForceUpdate, isLocal));
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 端末内のバージョン情報を取得する
        /// </summary>
        /// <returns>端末内のバージョン情報(JSON)</returns>
        public string GetLocalVersionInfo()
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // Returns the rows that GetVersionInfoFromDB reads from the local database, with
                // no comparison to the server.
                return CommonUtil.ConvertEntityList2Json(GetVersionInfo(GetLocalVersionDbPath()));
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 端末内のバージョン情報を皆と先生データセンタのバージョンに更新する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="isForceUpdate">強制バージョンアップフラグ</param>
        /// <returns>True=成功</returns>
        public bool UpdateVersionUpInfo(string contentId, string grade, bool isForceUpdate)
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // Filters by content ID and grade only, so both Kiso and Directory rows for that
                // content are rewritten.
                UpdateLocalVersion(GetVersionUpList(GetServerVersionInfo(), isForceUpdate, false)
                    .Where(info => info.ContentId == contentId && IsTargetGrade(info, grade)).ToList());
                // Returns true whenever no exception occurs; failures are rethrown, not returned
                // as false.
                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 皆と先生データセンタのバージョンDBを取得してバージョン情報を返す
        /// </summary>
        /// <returns>バージョン情報(取得できない場合は空)</returns>
        private List<VersionInfo> GetServerVersionInfo()
        {
            string src = CommonUtil.GetPlatformSetting(false).VersionDatabaseFilePath;
            // Saved under AppData tmp2 with the source's file name, overwriting the previous copy.
            string dst = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp2", Path.GetFileName(src));
            if (!DownloadFile(src, dst, true))
            {
                // An empty list makes GetVersionUpList return nothing, so callers treat a server
                // that cannot be reached as having no updates.
                return new List<VersionInfo>();
            }
            return GetVersionInfo(dst);
        }

        /// <summary>
        /// 配布元(インストールフォルダ)のバージョンDBのバージョン情報を返す
        /// </summary>
        /// <returns>バージョン情報</returns>
        private List<VersionInfo> GetDistributedVersionInfo()
        {
            // The relative path is resolved by GetFullPathForPF into a Database folder two levels
            // up.
            return GetVersionInfo(CommonUtil.GetFullPathForPF(@"..\..\Database\kbnVersion.db"));
        }

        /// <summary>
        /// 端末内のバージョンDBのパス
        /// </summary>
        /// <returns>パス</returns>
        private string GetLocalVersionDbPath()
        {
            return Path.Combine(CommonUtil.GetAppDataDefaultUser(), "Database", "kbnLocalVersion.db");
        }

        /// <summary>
        /// 指定したバージョンDBの当年度のバージョン情報を返す
        /// </summary>
        /// <param name="dbPath">バージョンDBのパス</param>
        /// <returns>バージョン情報</returns>
        private List<VersionInfo> GetVersionInfo(string dbPath)
        {
            // The connection is closed in finally even when reading fails.
            DbConnection conn = DBUtil.OpenDb(dbPath, "");
            try
            {
                return new ContentCommonLogic().GetVersionInfoFromDB(conn);
            }
            finally
            {
                DBUtil.CloseDb(conn);
            }
        }

        /// <summary>
        /// 端末内にあり、皆と先生データセンタのバージョンが異なるバージョン情報を返す
        /// </summary>
        /// <param name="serverVersionInfoList">皆と先生データセンタのバージョン情報</param>
        /// <param name="isForceUpdate">強制バージョンアップ(バージョンが同じでも対象にする)の場合、true</param>
        /// <param name="isLocal">ローカルで起動中の取得の場合、true</param>
        /// <returns>バージョンアップ対象(皆と先生データセンタのバージョン情報)</returns>
        private List<VersionInfo> GetVersionUpList(List<VersionInfo> serverVersionInfoList, bool isForceUpdate, bool isLocal)
        {
            // The local database is read on every call, so each check reflects the latest local
            // writes.
            List<VersionInfo> localVersionInfoList = GetVersionInfo(GetLocalVersionDbPath());
            List<VersionInfo> versionUpList = new List<VersionInfo>();
            foreach (VersionInfo info in serverVersionInfoList)
            {
                // Rows are paired by both Id and Nendo; a server row with no local match is
                // skipped, so only items already installed can be upgrade targets.
                VersionInfo localInfo = localVersionInfoList.FirstOrDefault(local => local.Id == info.Id && local.Nendo == info.Nendo);
                if (localInfo == null)
                {
                    continue;
                }

                // ローカルで起動中はコンテンツID 2桁目で判定する
                bool isForce = isForceUpdate;
                // The Length check guards the index; a one-character content ID skips the
                // second-character rule and depends only on isForceUpdate and the version check.
                if (isLocal && info.ContentId.Length > 1)
                {
                    // With isLocal, a second character of '0' or '1' excludes the row and '2' or
                    // '3' forces it: for content ID A2xx the row is returned even when the
                    // versions match, and for A0xx it never is.
                    if (info.ContentId[1] == '0' || info.ContentId[1] == '1')
                    {
                        continue;
                    }
                    isForce = isForce || info.ContentId[1] == '2' || info.ContentId[1] == '3';
                }

                // Versions are compared for inequality, not order, so a server version lower than
                // the local one is also returned.
                if (isForce || localInfo.Version != info.Version)
                {
                    // The server row is added, so callers write server values into the local
                    // database.
                    versionUpList.Add(info);
                }
            }
            return versionUpList;
        }

        /// <summary>
        /// 端末内のバージョン情報を更新する
        /// </summary>
        /// <param name="versionInfoList">更新するバージョン情報</param>
        private void UpdateLocalVersion(List<VersionInfo> versionInfoList)
        {
            // One connection is used for every row; an empty list opens and closes the database
            // without changing it.
            DbConnection conn = DBUtil.OpenDb(GetLocalVersionDbPath(), "");
            try
            {
                ContentCommonLogic ccl = new ContentCommonLogic();
                foreach (VersionInfo info in versionInfoList)
                {
                    ccl.UpdateVersionInfo(conn, info);
                }
            }
            finally
            {
                DBUtil.CloseDb(conn);
            }
        }

        /// <summary>
        /// 学年が対象かどうか(学年指定なし・0は全学年)
        /// </summary>
        /// <param name="info">バージョン情報</param>
        /// <param name="grade">学年</param>
        /// <returns>対象の場合、true</returns>
        private bool IsTargetGrade(VersionInfo info, string grade)
        {
            // A null, empty or "0" grade matches every row; otherwise the row's grade must be
            // exactly equal, so "3" matches "3" but not "03".
            return string.IsNullOrEmpty(grade) || grade == "0" || info.Grade == grade;
        }

        #endregion

        #region バージョンアップ

        /// <summary>
        /// コンテンツのバージョンアップ(皆と先生データセンタから再ダウンロード)を開始する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="isForceUpdate">強制バージョンアップフラグ</param>
        /// <returns>True→開始 False→ダウンロード中・対象なし</returns>
        public bool VersionUpContent(string contentId, string grade, bool isForceUpdate)
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // isDownloading is checked first, so no server fetch happens while a download
                // runs; otherwise the content needs at least one Kiso row whose version differs or
                // is forced.
                if (isDownloading || !GetVersionUpList(GetServerVersionInfo(), isForceUpdate, false)
                    .Any(info => info.Type == (int)VersionType.Kiso && info.ContentId == contentId && IsTargetGrade(info, grade)))
                {
                    return false;
                }

                // Passes the static browser, which has to be set through Wbb beforehand.
                ContentDetailLogic.InstallContent(contentId, grade, wbb, true);
                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// サブコンテンツのバージョンアップ(皆と先生データセンタから再ダウンロード)を開始する
        /// </summary>
        /// <param name="contentId">サブコンテンツを含むコンテンツのcontent_id</param>
        /// <param name="grade">学年</param>
        /// <param name="isForceUpdate">強制バージョンアップフラグ</param>
        /// <returns>True→開始 False→ダウンロード中・対象なし</returns>
        public bool VersionUpSubContent(string contentId, string grade, bool isForceUpdate)
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // Collects the sub content IDs of Directory rows that need a version-up for this
                // content and grade.
                List<string> subContentIdList = GetVersionUpList(GetServerVersionInfo(), isForceUpdate, false)
                    .Where(info => info.Type == (int)VersionType.Directory && info.ContentId == contentId && IsTargetGrade(info, grade))
                    .Select(info => info.SubContentId).ToList();
                // Keeps only sub contents that appear in both GetSubContentInfo's result and the
                // version-up list; both are fetched before the isDownloading check.
                List<SubContentInfoForDB> infoDbList = CommonUtil.ConvertJson2EntityList<SubContentInfoForDB>(BridgeContent.GetInstance().GetSubContentInfo(contentId, grade))
                    .Where(info => subContentIdList.Contains(info.SubContentId)).ToList();
                // Returns false when a download is running or no sub content qualifies.
                if (isDownloading || infoDbList.Count == 0)
                {
                    return false;
                }

                ContentDetailLogic.InstallSubContent(contentId, grade, infoDbList, wbb, true);
                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// PFのバージョンアップ(Updater)を起動し、終了処理を行う
        /// </summary>
        /// <param name="finishAction">Updater起動後の終了処理</param>
        /// <param name="type">1:教科書のUpdater 2:年次更新のUpdater</param>
        /// <returns>true:起動した</returns>
        public bool VersionUpPF(Action finishAction, int type)
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                PlatformSetting setting = CommonUtil.GetPlatformSetting(false);
                // type 2 selects the yearly updater path; every other value, including 1, selects
                // the normal one.
                string updaterPath = CommonUtil.GetFullPathForPF(type == 2 ? setting.PlatformYearlyUpdaterFilePath : setting.PlatformUpdaterFilePath);
                string appDataPath = CommonUtil.GetAppDataDefaultUser();

                // 前回の実行結果を削除してから起動(結果は次回起動時に取得する)
                CommonUtil.DeleteFile(Path.Combine(appDataPath, "tmp", UPDATER_RESULT_FILE_NAME));
                logger.Info(string.Format("Updater起動:{0} {1}", updaterPath, appDataPath));
                // The AppData path is passed in quotes so spaces keep it one argument;
                // UseShellExecute false starts the executable directly, with the updater's folder
                // as the working directory.
                Process.Start(new ProcessStartInfo
                {
                    FileName = updaterPath,
                    Arguments = string.Format("\"{0}\"", appDataPath),
                    WorkingDirectory = Path.GetDirectoryName(updaterPath),
                    UseShellExecute = false
                });

                // finishAction runs right after the process starts, without waiting for it to
                // exit; a failure to start is rethrown instead.
                finishAction();
                return true;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// VersionUpPFの実行結果を取得し、バージョンアップ済みならローカルバージョン(通知バージョン)を書き換える
        /// </summary>
        /// <returns>実行結果</returns>
        public VersionUpPFResult GetVersionUpPFResultAndUpdateVersion()
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                string resultPath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp", UPDATER_RESULT_FILE_NAME);
                // A missing file gives NotRun; a second call also gets NotRun, because the file is
                // deleted after it is read.
                if (!File.Exists(resultPath))
                {
                    return VersionUpPFResult.NotRun;
                }

                // Parsing happens before deletion, so non-numeric text throws and the file stays;
                // an integer with no named member, such as 7, casts to an unnamed value and skips
                // the update below.
                VersionUpPFResult result = (VersionUpPFResult)int.Parse(File.ReadAllText(resultPath).Trim());
                CommonUtil.DeleteFile(resultPath);
                logger.Info(string.Format("Updater実行結果:{0}", result));

                // バージョン情報を登録済みなら、通知ファイルのバージョンを端末のバージョンとする
                if (result == VersionUpPFResult.Registered)
                {
                    PlatformSetting setting = CommonUtil.GetPlatformSetting(false);
                    // The normal and the yearly notification versions are each updated from their
                    // own file.
                    UpdateNotificationVersion(setting.NotificationFilePath, "update_notification_version");
                    UpdateNotificationVersion(setting.YearlyUpdateNotificationFilePath, "yearly_update_notification_version");
                }
                return result;
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        /// <summary>
        /// 皆と先生データセンタの通知ファイルのバージョンで端末の通知バージョンを更新する
        /// </summary>
        /// <param name="notificationFilePath">通知ファイルのパス</param>
        /// <param name="columnName">更新するカラム名</param>
        private void UpdateNotificationVersion(string notificationFilePath, string columnName)
        {
            ContentCommonLogic ccl = new ContentCommonLogic();
            string filePath = ccl.GetNotificationVersionFilePath(notificationFilePath);
            // A null or empty path from GetNotificationVersionFilePath leaves the column
            // unchanged.
            if (!string.IsNullOrEmpty(filePath))
            {
                ccl.UpdateNotificationVersion(File.ReadAllText(filePath).Trim(), columnName);
            }
        }

        #endregion

        #region ネットワーク監視

        /// <summary>
        /// ネットワークの接続状態を確認し、画面に通知する
        /// </summary>
        public void NetworkMonitoring()
        {
            try
            {
                // 処理開始ログ
                logger.Start();

                // GetIsNetworkAvailable is true when any network interface is up, which does not
                // show that the server can be reached.
                bool isOnline = NetworkInterface.GetIsNetworkAvailable();
                logger.Info(string.Format("ネットワーク接続:{0}", isOnline));
                // Uses the static browser; a failing callback is only logged by ReportToPage.
                ReportToPage(wbb, "pfNetworkMonitoringCallback", isOnline);
            }
            catch (Exception ex)
            {
                // 失敗
                logger.Error(ex);
                throw;
            }
            finally
            {
                // 処理終了ログ
                logger.End();
            }
        }

        #endregion
    }
}
