/*
 * Connects the page hosted in the WebBrowser control `wbb` with desktop services. These include
 * writing images produced by the page to image files or a PDF, soft-keyboard and resize handling,
 * login and learning-history records, install and version-up operations, folder dialogs and
 * registry lookups. Most methods bracket one delegated call to ContentsManager,
 * ContentCommonLogic, AppSettingLogic, learningHistoryLogic or CommonUtil with logger.Start,
 * logger.Error and logger.End. SaveImage builds a three-stage task chain that passes one
 * AsyncTaskResult along, so its Result flag and Data dictionary carry state between stages. Fields
 * such as openContentId, isEnableAutoResizeForKeyboard and pelbeniaSenseiInstallPath are set by
 * some methods here and read by others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PF.Logic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Data.OleDb;
using System.IO;
using System.Drawing.Imaging;
using PF.Model.Stub;
using PF.Model;
using PF.Model.Const;
using System.Drawing;
using PF.OriginalException;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Text;

namespace PF.Util
{
    /// <summary>
    /// コンテンツ用ブリッジクラス
    /// </summary>
    public partial class BridgeContent
    {
        /// <summary>
        /// 画像データから画像生成しファイル保存
        /// </summary>
        /// <param name="paramsJson">パラメータのJSON文字列</param>
        /// <returns>正否</returns>
        public bool SaveImage(string paramsJson)
        {
            // Every exit, including the dummy-call return, passes through the finally block, so
            // logger.End always pairs with logger.Start. Only synchronous failures reach the catch
            // below: parsing the JSON, creating the helper or capturing the UI scheduler. Failures
            // inside the task stages are caught within each stage and never surface here.
            try
            {
                logger.Start();

                // コンテンツ側からダミーコールされた時は何もしないで終了
                var param = CommonUtil.ConvertJson2Entity<SaveImageParam>(paramsJson);
                // A dummy call returns straight after a forced collection. It starts no tasks,
                // does not touch the page, and does not run afterProcess, so the page's dummy-call
                // flag is left as the page set it.
                if (param.IsDummyCall == true)
                {
                    System.GC.Collect();
                    return true;
                }

                // JavaScriptHelper
                var jsHelper = new JavaScriptHelper(this.wbb);

                // エラー時および正常終了時共通処理
                Action afterProcess = () =>
                {
                    // ガベージ・コレクションを呼び出す
                    System.GC.Collect();

                    // コンテンツ側でのガベージ・コレクション
                    jsHelper.InvokeScript("dorsalioCollectGarbage");

                    // コンテンツ側のローディングを非表示にする
                    //   > 単一ページ時はコンテンツ側でローディングしていないので非表示処理を実施しない
                    if (param.IsSinglePage == false)
                    {
                        jsHelper.InvokeScript("dorsalioHideLoading");
                    }

                    // コンテンツ側でコンテンツ側でダミーコール可能状態とするのに使用する変数に true を設定
                    //   > コンテンツ側でのダミーコールを不可能状態とするのに使用する変数は
                    //     出力が開始される前に false を設定しているので画像出力済み処理後に true に変更する
                    jsHelper.SetVariable("dorsalioCanDummyCallSaveImage", "true");
                };

                // エラー処理
                Action errorProcess = () =>
                {
                    // afterProcess runs before the alert so the loading overlay is already hidden
                    // and the dummy-call flag reset when the message appears. The callback
                    // argument is null and the final numeric argument is passed through as given.
                    afterProcess();
                    jsHelper.InvokeScript(
                        "dorsalioAlert",
                        "出力に失敗しました。",
                        "端末のメモリ不足等により，出力できません。出力枚数を少なくしてからお試しください。",
                        null,
                        380
                    );
                };

                // タスクの実行を同期コンテキストに同期
                var uiContext = TaskScheduler.FromCurrentSynchronizationContext();

                // 画像出力
                Task.Factory.StartNew(() =>
                {
                    // The first stage reads the image data from the page. Its AsyncTaskResult is
                    // the one object handed through every stage: this stage adds "dataUris" and
                    // "mimeType", the second adds "fileNameForSaveImage", "fileExtension" and
                    // "format", and the third reads them all.
                    var asyncTaskResult = new PF.Model.AsyncTaskResult();
                    try
                    {
                        // 画像データを退避して，コンテンツ画面のデータは削除
                        var imageDataUriObjects = (object[])jsHelper.GetVariable("dorsalioImageDataUris");
                        // The page variable is blanked right after it is read, so the page no
                        // longer holds the large image strings while this side works on them.
                        jsHelper.SetVariable("dorsalioImageDataUris", "");

                        // 画像データをコンテンツからコピー
                        List<string> imageDataUris = (from string imageDataUri in imageDataUriObjects select imageDataUri).ToList();

                        // ガベージ・コレクションを呼び出す
                        System.GC.Collect();

                        // MimeType
                        var mimeType = new StringBuilder();
                        // The MIME type comes only from the first data URI, taken as everything
                        // before its first ';'. For "data:image/png;base64,iVBOR..." it is
                        // "data:image/png"; the "data:" prefix is removed in stage two. If the
                        // list is empty, imageDataUris[0] throws, the catch below runs
                        // errorProcess, and the stage returns Result false. Later URIs are not
                        // inspected, and all of them are written with the format chosen from this
                        // one.
                        using (StringReader sr = new StringReader(imageDataUris[0]))
                        {
                            int read;
                            char c;
                            bool stop = false;
                            while ((read = sr.Read()) != -1)
                            {
                                c = (char)read;
                                if (!stop)
                                {
                                    if (c == ';')
                                    {
                                        stop = true;
                                        break;
                                    }
                                    mimeType.Append(c);
                                }
                            }
                            sr.Close();
                        }

                        // 結果にセット
                        asyncTaskResult.Data.Add("dataUris", imageDataUris);
                        asyncTaskResult.Data.Add("mimeType", mimeType.ToString());

                        // 結果を返す
                        asyncTaskResult.Result = true;
                        return asyncTaskResult;
                    }
                    catch (Exception ex)
                    {
                        // ログ出力
                        this.logger.Error(ex);

                        // エラー処理
                        errorProcess();

                        // 結果を返す
                        asyncTaskResult.Result = false;
                        return asyncTaskResult;
                    }
                })

                // ファイル保存ダイアログを表示
                .ContinueWith(task =>
                {
                    // When an earlier stage failed or the user cancelled, that stage has already
                    // run errorProcess or afterProcess. This stage therefore passes the failed
                    // result on untouched, so the page gets at most one reset and one alert per
                    // call.
                    AsyncTaskResult asyncTaskResult = task.Result;
                    if (asyncTaskResult.Result == false)
                    {
                        return asyncTaskResult;
                    }

                    // This continuation is scheduled on uiContext, the synchronization context
                    // captured when SaveImage was called, so the SaveFileDialog below runs on that
                    // thread.
                    try
                    {
                        string mimeType = asyncTaskResult.Data["mimeType"] as string;
                        string tmpFileName = string.Empty;
                        string filter = string.Empty;
                        ImageFormat format = null;

                        // PDF出力チェック
                        if (param.ImageType.ToLower() == "pdf")
                        {
                            // PDF output is chosen from param.ImageType regardless of the data
                            // URI's MIME type. format stays null because PDF pages are built with
                            // PdfSharp in stage three. tmpFileName holds an extension, and stage
                            // three compares it with "pdf" to choose the output path.
                            tmpFileName = "pdf";
                            filter = "PDF(*.pdf)|*.pdf";

                        }
                        else
                        {
                            // mimeTypeチェック
                            switch (mimeType.ToString().Replace("data:", "").ToLower())
                            {
                                // Example: "data:image/jpeg" becomes "image/jpeg", which selects
                                // extension "jpg", the JPEG filter and ImageFormat.Jpeg. Any other
                                // type, such as "image/gif", throws the ArgumentException below,
                                // which this stage catches and reports through errorProcess.
                                case "image/jpeg":
                                    tmpFileName = "jpg";
                                    filter = "JPEG(*.jpg;*.jpeg)|*.jpg;*.jpeg";
                                    format = ImageFormat.Jpeg;
                                    break;
                                case "image/png":
                                    tmpFileName = "png";
                                    filter = "PNG(*.png)|*.png";
                                    format = ImageFormat.Png;
                                    break;
                                default:
                                    throw new ArgumentException(string.Format("対応していないMIMEタイプです。> {0}", mimeType));
                            }
                        }


                        // 画像保存先のファイルパスを決める
                        string saveFilePath;
                        // For a single page, the path is FolderPath joined with FileName and no
                        // dialog is shown. The name is used as given, with no extension check
                        // against the chosen format.
                        if (param.IsSinglePage == true)
                        {
                            // 単一ページ画像生成では，指定されたファイルパスを使用
                            saveFilePath = Path.Combine(param.FolderPath, param.FileName);
                        }
                        else
                        {
                            // ファイル保存ダイアログ表示
                            using (SaveFileDialog sfd = new SaveFileDialog())
                            {
                                // Without a supplied FileName, the default is built from the
                                // system date, Grade, Clazz and, when Mode is 1, Number. Example:
                                // Grade "3", Clazz "2", Number "15", Mode 1 and png give
                                // "<yyyyMMdd>_0302_15.png"; any other Mode gives
                                // "<yyyyMMdd>_0302.png". A non-numeric Grade, Clazz or Number
                                // makes int.Parse throw, and the call ends on the error path.
                                if (!string.IsNullOrEmpty(param.FileName))
                                {
                                    sfd.FileName = param.FileName;
                                }
                                else
                                {
                                    var commonInfo = CommonUtil.GetCommonInfo();
                                    sfd.FileName = string.Format(
                                    "{0}_{1:D2}{2:D2}{3}.{4}",
                                    CommonUtil.GetSysDateString("yyyyMMdd"),
                                    int.Parse(commonInfo.Grade),
                                    int.Parse(commonInfo.Clazz),
                                    (commonInfo.Mode == 1 ? "_" + string.Format("{0:D2}", int.Parse(commonInfo.Number)) : ""),
                                    tmpFileName
                                    );
                                }
                                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                sfd.Filter = filter;
                                // Cancelling is not treated as an error. The page is reset through
                                // afterProcess without an alert, and Result false makes stage
                                // three skip.
                                if (sfd.ShowDialog() != DialogResult.OK)
                                {
                                    // 保存しない場合は終了
                                    afterProcess();
                                    asyncTaskResult.Result = false;
                                    return asyncTaskResult;
                                }
                                // For several images, stage three derives a folder and numbered
                                // file names from this chosen path instead of writing to it
                                // directly.
                                saveFilePath = sfd.FileName;
                            }
                        }

                        // 結果にセット
                        asyncTaskResult.Data.Add("fileNameForSaveImage", saveFilePath);
                        asyncTaskResult.Data.Add("fileExtension", tmpFileName);
                        // format is null for PDF. Stage three reads it back with "as", so null
                        // arrives there unchanged.
                        asyncTaskResult.Data.Add("format", format);

                        // 結果を返す
                        asyncTaskResult.Result = true;
                        return asyncTaskResult;

                    }
                    catch (Exception ex)
                    {
                        // ログ出力
                        this.logger.Error(ex);

                        // エラー処理
                        errorProcess();

                        // 結果を返す
                        asyncTaskResult.Result = false;
                        return asyncTaskResult;
                    }
                }, uiContext)

                // ファイル保存
                .ContinueWith(task =>
                {
                    AsyncTaskResult asyncTaskResult = task.Result;
                    if (asyncTaskResult.Result == false)
                    {
                        return asyncTaskResult;
                    }

                    try
                    {
                        // 結果を取得
                        string fileNameForSaveImage = asyncTaskResult.Data["fileNameForSaveImage"] as string;
                        string tmpFileName = asyncTaskResult.Data["fileExtension"] as string;
                        ImageFormat format = asyncTaskResult.Data["format"] as ImageFormat;
                        // This is the same Data dictionary that stage one filled, because stage
                        // two returned the object it received rather than a new one.
                        List<string> imageDataUris = (task.Result.Data["dataUris"] as List<string>);

                        // コンテンツから受け取った画像データをファイルに出力
                        string tmpFilePath = fileNameForSaveImage;
                        // A PdfDocument is created on every run, but it is only given pages and
                        // saved when the extension is "pdf".
                        var pdf = new PdfSharp.Pdf.PdfDocument();
                        var imageCount = 0;
                        var leng = imageDataUris.Count();
                        for (int i = 0; i < imageDataUris.Count; i++)
                        {
                            // imageCount is the 1-based serial number used in multi-image file
                            // names. It matches i + 1.
                            imageCount = imageCount + 1;

                            // 「;」と「,」で分割して、Base64文字列を取得する
                            var base64StringBuild = new StringBuilder();
                            // The Base64 payload is found by splitting on ';' and taking the
                            // second part, then splitting that on ',' and taking the second part.
                            // "data:image/png;base64,iVBOR" gives "base64,iVBOR" and then "iVBOR".
                            // A URI with no ';' or ',' throws IndexOutOfRangeException, which ends
                            // the whole save on the error path.
                            base64StringBuild.Append(imageDataUris[i].Split(new char[] { ';' })[1].Split(new char[] { ',' })[1]);

                            // Clearing the list entry leaves the StringBuilder as this side's only
                            // reference to the current image text, so each source string can be
                            // collected while the loop moves on to the next.
                            imageDataUris[i] = null; //参照を解除
                            System.GC.Collect(); // ガベージ・コレクションを呼び出す

                            // 単一ページ以外は、「ファイル名_通し番号.png」に編集する
                            if (tmpFileName != "pdf")
                            {
                                // 複数ページの場合は、保存用のフォルダを作る
                                if (leng > 1)
                                {
                                    // 保存用のフォルダ
                                    string folder = Path.Combine(Path.GetDirectoryName(fileNameForSaveImage), Path.GetFileNameWithoutExtension(fileNameForSaveImage));
                                    // 保存したいファイル名に通し番号を付ける
                                    tmpFilePath = string.Format("{0}_{1}{2}", Path.Combine(folder, Path.GetFileNameWithoutExtension(fileNameForSaveImage)), imageCount, Path.GetExtension(fileNameForSaveImage));
                                    // フォルダがない場合は作成する
                                    if (!Directory.Exists(folder))
                                    {
                                        // Example with image output: if the user picked
                                        // C:\out\report.png and there are 3 images, the folder
                                        // C:\out\report is created and the files are
                                        // C:\out\report\report_1.png, report_2.png and
                                        // report_3.png. With one image, the picked path is used
                                        // directly. For PDF, tmpFilePath stays the picked path.
                                        Directory.CreateDirectory(folder);
                                    }
                                }
                                else
                                {
                                    tmpFilePath = fileNameForSaveImage;
                                }
                            }
                            // Resizing applies only to image output, and only when Width or Height
                            // is non-empty. Otherwise the decoded bytes are written unchanged.
                            bool isResize = false;
                            // サイズ指定がある場合のみリサイズする
                            if (tmpFileName != "pdf")
                            {
                                if (!string.IsNullOrEmpty(param.Width))
                                {
                                    isResize = true;
                                }
                                else if (!string.IsNullOrEmpty(param.Height))
                                {
                                    isResize = true;
                                }
                            }
                            if (tmpFileName == "pdf")
                            {
                                // Each data URI becomes one PDF page, and paper size and
                                // orientation are applied to every page from the same parameters.
                                // An unsupported paper name or an orientation other than "0"
                                // (landscape) or "1" (portrait) throws. Because pdf.Save runs only
                                // after the loop, no PDF file is written in that case.
                                var page = pdf.AddPage();
                                // 用紙サイズ
                                switch (param.PrintPaperName.ToLower())
                                {
                                    case "a3":
                                        page.Size = PdfSharp.PageSize.A3;
                                        break;
                                    case "a4":
                                        page.Size = PdfSharp.PageSize.A4;
                                        break;
                                    case "b4":
                                        page.Size = PdfSharp.PageSize.B4;
                                        break;
                                    case "b5":
                                        page.Size = PdfSharp.PageSize.B5;
                                        break;
                                    default:
                                        throw new ArgumentException("用紙サイズが対応していません。> " + param.PrintPaperName);
                                }
                                // 用紙向き
                                switch (param.Orientation)
                                {
                                    case "0":
                                        page.Orientation = PdfSharp.PageOrientation.Landscape;
                                        break;
                                    case "1":
                                        page.Orientation = PdfSharp.PageOrientation.Portrait;
                                        break;
                                    default:
                                        throw new ArgumentException("用紙の向きが対応していません。> " + param.Orientation);
                                }
                                // Every source image is decoded and re-encoded as PNG in memory
                                // before it is passed to XImage, so JPEG and PNG input reach
                                // PdfSharp in the same form.
                                byte[] imageData = CommonUtil.ConvertFromBase64String(base64StringBuild.ToString());
                                var img = Image.FromStream(new MemoryStream(imageData, 0, imageData.Length), true);
                                var imgStream = new MemoryStream();
                                img.Save(imgStream, ImageFormat.Png);
                                img.Dispose();
                                var xFrame = PdfSharp.Drawing.XImage.FromStream(imgStream);
                                using (var xgr = PdfSharp.Drawing.XGraphics.FromPdfPage(page))
                                {
                                    // The image's top-left corner is placed at the parsed
                                    // MarginLeft and MarginTop, and it is stretched to the page's
                                    // full width and height. int.Parse throws on empty or
                                    // non-numeric margins, which ends the save on the error path.
                                    xgr.DrawImage(xFrame, int.Parse(param.MarginLeft), int.Parse(param.MarginTop), page.Width, page.Height);
                                }
                            }
                            else if (isResize == true)
                            {
                                // double.TryParse leaves 0 when Width or Height is empty or not
                                // numeric. Both values go to CommonUtil.ResizeImage, and the
                                // result is saved with the format chosen in stage two.
                                var img = CommonUtil.Base64StringToBitmap(base64StringBuild.ToString());
                                double wd = 0;
                                double.TryParse(param.Width, out wd);
                                double hg = 0;
                                double.TryParse(param.Height, out hg);
                                using (var resizedImg = CommonUtil.ResizeImage(img, wd, hg))
                                {
                                    resizedImg.Save(tmpFilePath, format);
                                }
                                img.Dispose();
                            }
                            else
                            {
                                // 変換したImageを指定された場所に保存
                                byte[] imageData = CommonUtil.ConvertFromBase64String(base64StringBuild.ToString());
                                // FileMode.Create replaces any existing file at the path, so
                                // running the same multi-image export again overwrites the earlier
                                // numbered files.
                                using (FileStream stream = new FileStream(tmpFilePath, FileMode.Create, FileAccess.Write))
                                {
                                    stream.Write(imageData, 0, imageData.Length);
                                    stream.Close();
                                }
                            }
                        }
                        // The PDF is written once, after all pages have been added, to the path
                        // chosen in stage two.
                        if (tmpFileName == "pdf")
                        {
                            pdf.Save(tmpFilePath);
                        }
                        imageDataUris = null;
                        // Removing "dataUris" drops the result object's reference to the image
                        // list once all files are written.
                        asyncTaskResult.Data.Remove("dataUris");

                        // 終了処理
                        afterProcess();

                        // 結果を返す
                        asyncTaskResult.Result = true;
                        return asyncTaskResult;
                    }
                    catch (Exception ex)
                    {
                        // ログ出力
                        this.logger.Error(ex);

                        // エラー処理
                        errorProcess();

                        // 結果を返す
                        asyncTaskResult.Result = false;
                        return asyncTaskResult;
                    }
                });

                // true means only that the export was started or the call was a dummy. Whether
                // files were written is reported to the page later through the alert or the reset
                // done by the stages.
                return true;
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                this.logger.End();
            }
        }

        /// <summary>
        /// ブラウザのショートカットキーを設定する
        /// </summary>
        /// <param name="isEnabled">ブラウザのショートカットキー可否</param>
        public void SetEnabledBrowserShortcut(bool isEnabled)
        {
            // WebBrowserShortcutsEnabled controls whether the browser's own keyboard shortcuts are
            // processed in the hosted page.
            this.wbb.WebBrowserShortcutsEnabled = isEnabled;
        }

        /// <summary>
        /// 解答画像取出し
        /// </summary>
        /// <param name="folderName">解答データを格納するフォルダ名</param>
        /// <param name="width">主に、ニューニコの時に使用する判定するための、画像サイズ</param>
        /// <param name="height">主に、ニューニコの時に使用する判定するための、画像サイズ</param>
        /// <returns>Base64エンコード文字列</returns>
        public string ReadImageFile(string folderName, string width, string height)
        {
            try
            {
                logger.Start();

                // With no folderName, one is built from the first CommonInfo entry, with each part
                // zero-padded to two characters. Grade "3", Clazz "12" and Number "7" give
                // "031207". Values longer than two characters are kept whole, and an empty info
                // list makes the [0] index throw.
                if (string.IsNullOrEmpty(folderName))
                {
                    var commonInfo = CommonUtil.ConvertJson2EntityList<PF.Model.CommonInfo>(this.GetCommonInfo());
                    folderName = string.Concat(
                        (commonInfo[0].Grade).PadLeft(2, '0')
                        , (commonInfo[0].Clazz).PadLeft(2, '0')
                        , (commonInfo[0].Number).PadLeft(2, '0')
                        );
                }

                // The folder is always made relative to openContentId. For example, openContentId
                // "abc" and "031207" give "abc\031207", which is then passed to
                // CommonUtil.ReadImageFile along with width and height.
                folderName = Path.Combine(openContentId, folderName);

                return CommonUtil.ReadImageFile(folderName, width, height);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                this.logger.End();
            }
        }

        /// <summary>
        /// 対象画像ファイル削除
        /// </summary>
        /// <param name="imagePath">削除対象ファイルのパス</param>
        public void DeleteImageFile(string imagePath)
        {
            try
            {
                logger.Start();

                // 学習履歴データフォルダのパス生成
                string histryPath = System.IO.Path.Combine(CommonUtil.GetAppDataDefaultUser(), @"HistoryData");

                // 引数で渡されたファイルパスが
                // 学習履歴フォルダ以下を指定していることを確認
                if (CommonUtil.IsPathInFolder(imagePath, histryPath))
                {
                    // 対応ファイルが存在したら削除
                    if (System.IO.File.Exists(imagePath))
                    {
                        // A file is deleted only when CommonUtil.IsPathInFolder places it under
                        // the HistoryData folder in the user's app data. A missing file is ignored
                        // without logging, and a path outside that folder is only logged at Info
                        // level.
                        System.IO.File.Delete(imagePath);
                    }
                }
                else
                {
                    this.logger.Info("学習履歴フォルダ以下の画像は削除できません。> " + imagePath);
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                this.logger.End();
            }
        }

        /// <summary>
        /// ソフトウェアキーボード表示時の自動リサイズ処理定義
        /// </summary>
        /// <param name="isEnabled">自動リサイズ処理可否</param>
        public void EnableAutoResizeForKeyboard(bool isEnabled)
        {
            // The flag is read by wbb_SizeChanged. While it is false, browser size changes are
            // ignored completely.
            this.isEnableAutoResizeForKeyboard = isEnabled;
        }

        /// <summary>
        /// ソフトウェアキーボード表示
        /// </summary>
        /// <returns>実行結果</returns>
        public bool ShowSoftwareKeyboard(int mode)
        {
            // デスクトップモードかどうかをチェック
            if (CommonUtil.IsDesktopMode())
            {
                // In desktop mode, no keyboard is shown and false is returned. Otherwise keyboard
                // monitoring is started before the keyboard is shown with the given mode.
                return false;
            }

            this.MonitoringUntilSoftwareKeyboardClosed();
            WindowUtil.ShowSoftwareKeyboard(mode);
            return true;
        }

        /// <summary>
        /// ソフトウェアキーボード非表示
        /// </summary>
        /// <returns>実行結果</returns>
        public void HideSoftwareKeyboard()
        {
            WindowUtil.HideSoftwareKeyboard(false);
        }

        /// <summary>
        /// ソフトウェアキーボード表示判定
        /// </summary>
        /// <returns>判定結果</returns>
        public bool IsShowSoftwareKeyboard()
        {
            if (CommonUtil.IsDesktopMode())
            {
                return false;
            }

            // Desktop mode always reports false here, whatever WindowUtil would say.
            return WindowUtil.IsShowSoftwareKeyboard();
        }

        /// <summary>
        /// ブラウザのサイズ変更イベント
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        public void wbb_SizeChanged(object sender, EventArgs e)
        {
            // ソフトウェアキーボード表示時の自動リサイズ処理定義がTrueの場合
            if (this.isEnableAutoResizeForKeyboard == true)
            {
                // ログ出力
                this.logger.Info("ブラウザのサイズが変更されました。");

                // スレッド間でコントロールを呼び出すためのデリゲート定義
                MethodInvoker setHeight;
                // The page's height-adjust function is called through the control's Document,
                // which has to be done on the control's thread. Invoke below runs it there and
                // blocks until it finishes when the event arrives on another thread.
                setHeight = delegate
                {
                    // コンテンツの高さをコンテンツ側で調整する
                    wbb.Document.InvokeScript("dorsalioSetContentHeightFromPF");
                };

                // メインスレッド以外からアクセスした場合
                if (this.wbb.InvokeRequired)
                {
                    // メインスレッドで実行する
                    this.wbb.Invoke(setHeight);
                }
                // メインスレッドからアクセスした場合
                else
                {
                    // 直接コントロールのプロパティを操作する
                    setHeight();
                }
            }
        }

        /// <summary>
        /// ログイン中かチェック
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="clazz">組</param>
        /// <param name="number">出席番号</param>
        /// <returns>ログイン中ならTrue</returns>
        public bool IsAlreadyLogin(string contentId, string grade, string clazz, string number)
        {
            // learningHistoryLogic.IsAlreadyLogin makes the login check; this method adds no
            // logging or exception handling, so errors reach the caller directly.
            return learningHistoryLogic.IsAlreadyLogin(contentId, grade, clazz, number);
        }

        /// <summary>
        /// ログイン状態を変更する
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="clazz">組</param>
        /// <param name="number">出席番号</param>
        /// <param name="isLogin">Trueならログイン状態へ変更。そうでなければログアウトへ変更。</param>
        /// <returns>1なら成功</returns>
        public int WriteLoginInfo(string contentId, string grade, string clazz, string number, bool isLogin)
        {
            // The login flag is written by learningHistoryLogic, and its int result is returned
            // unchanged.
            return learningHistoryLogic.WriteLoginInfo(contentId, grade, clazz, number, isLogin);
        }

        /// <summary>
        /// 強制ログアウト情報を書き込む
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="clazz">組</param>
        /// <param name="number">出席番号</param>
        /// <returns>1なら成功</returns>
        public int WriteForceLogoutInfo(string contentId, string grade, string clazz, string number)
        {
            return learningHistoryLogic.WriteForceLogoutInfo(contentId, grade, clazz, number);
        }

        /// <summary>
        /// 強制ログアウトメッセージスクリプトを実行する
        /// </summary>
        public void ExecuteForceLogoutScript()
        {
            // スレッド間でコントロールを呼び出すためのデリゲート定義
            MethodInvoker execScript;
            // A JavaScript function is built as text, appended to the page body inside a new
            // script element, and then invoked by name. When the page's alert is closed, its
            // callback calls window.external.FinishContent. Each call appends another script
            // element with the same function name.
            execScript = delegate
            {
                // 表示するメッセージ
                string message = "このコンテンツは複数起動されていたため，<br>別な端末から，起動解除されました。<br>コンテンツを終了します。";

                //関数作成
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("function dorsalioForceLogoutByPF() {");
                sb.AppendLine("    var callback = function() { window.external.FinishContent() };");
                // The message is placed inside a single-quoted JavaScript string, so it must not
                // contain a single quote. It may contain <br> because the page's alert receives it
                // as markup text.
                sb.AppendLine("    dorsalioAlert(undefined, '" + message + "', callback, 380)");
                sb.AppendLine("}");

                //関数を追加
                HtmlElement scriptEl = this.wbb.Document.CreateElement("script");
                scriptEl.InnerHtml = sb.ToString();
                // The script element has to be in the document before InvokeScript, because the
                // function only exists in the page once it has been added.
                this.wbb.Document.Body.AppendChild(scriptEl);

                // JS実行
                this.wbb.Document.InvokeScript("dorsalioForceLogoutByPF");
            };

            // メインスレッド以外からアクセスした場合
            if (this.wbb.InvokeRequired)
            {
                // メインスレッドで実行する
                this.wbb.Invoke(execScript);
            }
            // メインスレッドからアクセスした場合
            else
            {
                // 直接コントロールのプロパティを操作する
                execScript();
            }
        }

        /// <summary>
        /// ひまわり先生2019のインストール先をセットする。
        /// </summary>
        /// <param name="path">セットするパス</param>
        /// <returns>ひまわり先生のインストール情報</returns>
        public string SetPelbeniasenseiInstallPath(string path)
        {
            // The result is stored in pelbeniaSenseiInstallPath and returned as JSON holding Path,
            // ExePath and IsInstalled.
            try
            {
                // ログ出力
                logger.Start();

                //ひまわり先生インストール先が指定なしの場合は、デフォルトインストール先
                if (string.IsNullOrEmpty(path))
                {
                    // An empty or null path falls back to the default folder under the user's
                    // Documents folder, built by GetPelbeniasenseiDefaultInstallPath.
                    this.pelbeniaSenseiInstallPath = GetPelbeniasenseiDefaultInstallPath();
                }
                else
                {
                    // A supplied path is treated as a parent folder: the same fixed folder name
                    // used by the default is appended to it.
                    this.pelbeniaSenseiInstallPath = System.IO.Path.Combine(path, "ひまわり先生2021_ひまわりポケット");
                }

                var hsInstallFileInfo = new PelbeniasenseiInstallFileInfo()
                {
                    Path = this.pelbeniaSenseiInstallPath
                };
                hsInstallFileInfo.ExePath = Path.Combine(hsInstallFileInfo.Path, "ひまわり先生2021.exe");
                // IsInstalled only reports whether the executable file exists at the computed
                // path; nothing is opened or run.
                hsInstallFileInfo.IsInstalled = File.Exists(hsInstallFileInfo.ExePath);

                return CommonUtil.ConvertEntity2Json<PF.Model.PelbeniasenseiInstallFileInfo>(hsInstallFileInfo);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);

                throw ex;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// ひまわり先生のインストール先の取得
        /// </summary>
        /// <returns></returns>
        public string GetPelbeniasenseiDefaultInstallPath()
        {
            // Environment.SpecialFolder.Personal resolves to the current user's Documents folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ひまわり先生2021_ひまわりポケット");
        }

        /// <summary>
        /// ひまわり先生2019の初回起動時にひまわり先生内で呼びだされる。
        /// ハードウェア認証コードが変わっていた場合、DBのコンテンツ情報テーブルを書き換える。
        /// 過去のフォルダを削除する。
        /// </summary>
        /// <param name="contentId"></param>
        public void MoveFolderAndUpdateDBForPelbeniaSensei(string contentId)
        {
            // Unlike most methods here, errors are logged and swallowed, so the caller cannot tell
            // whether the move or the database update failed.
            try
            {
                // ログ出力
                logger.Start();

                var contentCommonLogic = new ContentCommonLogic();
                // The folder move and database update run only when ContentCommonLogic reports the
                // content as this product type. Otherwise the method does nothing.
                if (contentCommonLogic.IsPelbeniaSensei(contentId))
                {
                    //コンテンツ移動先のパスを取得する。
                    var dstContentPathForPelbeniaSensei = new ContentsManager().DstContentPathForPelbeniaSensei;

                    // コンテンツのフォルダ移動、DB更新
                    new ContentCommonLogic().MoveFolderAndUpdateDBForPelbeniaSensei(dstContentPathForPelbeniaSensei);
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// ひまわり先生2019のautoexec.batのインストール版を生成し
        /// インストール先直下に配置する
        /// </summary>
        /// <param name="installPath">インストールパス</param>
        public void CreateStartInstallerFileForPelbeniaSensei(string contentId, string installPath)
        {
            try
            {
                // ログ出力
                logger.Start();
                // This is a direct pass-through; errors are logged and rethrown to the page.
                new ContentCommonLogic().CreateStartInstallerFileForPelbeniaSensei(contentId, installPath);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// ひまわり先生2019_romのインストーラが利用する
        /// 認証コードを保持する。
        /// </summary>
        /// <param name="authCode">認証コード</param>
        public void SetAuthCodeForRom(string authCode)
        {
            try
            {
                logger.Start();
                // The code is kept as given in authCodeForRom, with no validation. A later call
                // replaces the earlier value.
                this.authCodeForRom = authCode;
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// インストーラーファイルが配置されていたら、インストーラーを起動する。
        /// </summary>
        public bool StartInstallerIfNeed()
        {
            // Each of these pass-throughs creates a new ContentCommonLogic, so no state carries
            // over between calls on this side.
            return new ContentCommonLogic().StartInstallerIfNeed();
        }

        /// <summary>
        /// コンテンツがひまわり先生2019かどうか判定する
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public bool IsPelbeniaSensei(string contentId)
        {
            return new ContentCommonLogic().IsPelbeniaSensei(contentId);
        }

        /// <summary>
        ///  インストーラー起動後に、ひまわり先生側から起動されるメソッド。
        ///  ひまわり先生2019のSHAに変化があった場合。インストール済フラグをfalseに更新する。
        /// </summary>
        public void UpdateInstallFlgForPelbeniasensei()
        {
            new ContentCommonLogic().UpdateInstallFlgForPelbeniasensei();
        }

        /// <summary>
        /// スタブ用キーに対応する値を取得する
        /// </summary>
        /// <param name="key">スタブ用キー</param>
        /// <returns>スタブ用キーに対応する値</returns>
        public string StubGetValue(string key)
        {
            // スタブ設定取得
            StubData stubData = CommonUtil.ReadXmlFile<StubData>(CommonUtil.GetFullPathForPF(@"..\..\Xml\stub-setting.xml"));

            // 戻り値に使用する、スタブ設定値格納用
            string stubValue = string.Empty;

            // キーに応じて処理分岐
            switch (key)
            {
                // stub-setting.xml is read again on every call, so edits to the file take effect
                // without a restart. Only these two keys are accepted; any other key throws
                // ArgumentException, and it is not logged here.
                case "contentSplashImagePath":
                    stubValue = stubData.ContentSplashImagePath;
                    break;

                case "topPagePath":
                    stubValue = stubData.TopPagePath;
                    break;

                default:
                    throw new ArgumentException(string.Format("パラメータが不正です。[{0}]", key));
            }

            return stubValue;
        }

        /// <summary>
        /// スタブ用にコンテンツIDと学年をセットする
        /// </summary>
        /// <param name="contenetId">コンテンツID</param>
        /// <param name="grade">学年</param>
        public void StubSetContentInfo(string contenetId, string grade)
        {
            // 起動中のコンテンツIDと学年を保持
            openContentId = contenetId;
            // openContentId set here is the fallback content ID for ReadImageFile,
            // SaveRecoveryPointWithImagePaths, LoadRecoveryPoint and DeleteRecoveryPoint.
            openGrade = grade;
        }

        /// <summary>
        /// スタブ用にコンテンツの起動パスをセットする
        /// </summary>
        /// <param name="path">コンテンツの起動パス</param>
        public void StubSetStartupPath(string path)
        {
            // startupPath is only stored here.
            this.startupPath = path;
        }

        /// <summary>
        /// バージョンアップ情報を取得。
        /// ただし、ローカルで起動中のバージョンアップ情報取得時はコンテンツID 2桁目 が 0 or 1 の場合は、取得しない
        /// コンテンツID 2桁目 が 2 or 3 の場合は、強制バージョンアップフラグを true にして取得する。
        /// </summary>
        /// <returns>バージョンアップ情報。</returns>
        public string GetVersionUpInfo(bool isForceUpdate)
        {
            try
            {
                logger.Start();
                var localContentsMgr = new ContentsManager();
                // The second argument is fixed to false for every call made through this method.
                return localContentsMgr.GetVersionUpInfo(isForceUpdate, false);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);

                throw ex;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// ローカルバージョンを取得する。
        /// </summary>
        /// <returns>ローカルバージョン。</returns>
        public string GetLocalVersionInfo()
        {
            try
            {
                // ログ出力
                logger.Start();
                var localContentsMgr = new ContentsManager();
                return localContentsMgr.GetLocalVersionInfo();
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// PFのバージョンアップを強制的に実施
        /// </summary>
        public bool VersionUpPF()
        {
            try
            {
                // ログ出力
                logger.Start();
                var localContentsMgr = new ContentsManager();

                // After the version-up, FinishPlatform is run through this callback, which
                // ContentsManager.VersionUpPF receives together with the mode value.
                Action finishAction = () =>
                {
                    // バージョンアップ後の後片づけ
                    FinishPlatform();
                };

                // VersionUpPF and YearlyVersionUpPF differ only in the second argument: 1 here, 2
                // there. Both return false instead of throwing when an exception occurs.
                return localContentsMgr.VersionUpPF(finishAction, 1);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);

                return false;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// PFの年次更新を強制的に実施
        /// </summary>
        public bool YearlyVersionUpPF()
        {
            try
            {
                // ログ出力
                logger.Start();
                var localContentsMgr = new ContentsManager();

                Action finishAction = () =>
                {
                    // バージョンアップ後の後片づけ
                    FinishPlatform();
                };

                return localContentsMgr.VersionUpPF(finishAction, 2);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                return false;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// バージョンUP
        /// </summary>
        /// <param name="contentId">content_id</param>
        /// <param name="grade">バージョンアップ対象の学年ディレクトリ</param>
        /// <param name="isForceUpdate">強制バージョンアップフラグ</param>
        public bool VersionUpContent(string contentId, string grade, bool isForceUpdate)
        {
            try
            {
                // ログ出力
                logger.Start();

                var localContentsMgr = new ContentsManager();
                // Any exception is logged and turned into false, so the page cannot tell a failure
                // apart from a version-up that returned false.
                return localContentsMgr.VersionUpContent(contentId, grade, isForceUpdate);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                return false;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// サブコンテンツのバージョンアップ
        /// </summary>
        /// <param name="contentId">サブコンテンツを含むコンテンツのcontent_id</param>
        /// <param name="grade">学年</param>
        /// <param name="isForceUpdate">強制バージョンアップフラグ</param>
        /// <returns>True→成功 False→エラーや初期化中などで失敗</returns>
        public bool VersionUpSubContent(string contentId, string grade, bool isForceUpdate)
        {
            try
            {
                // ログ出力
                logger.Start();

                var localContentsMgr = new ContentsManager();
                return localContentsMgr.VersionUpSubContent(contentId, grade, isForceUpdate);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                return false;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// バージョンアップ情報を更新する。
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <param name="isForceUpdate">強制バージョンアップフラグ</param>
        /// <returns>True=成功</returns>
        public bool UpdateVersionUpInfo(string contentId, string grade, bool isForceUpdate)
        {
            try
            {
                // ログ出力
                logger.Start();

                var localContentsMgr = new ContentsManager();
                return localContentsMgr.UpdateVersionUpInfo(contentId, grade, isForceUpdate);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                return false;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// 関連コンテンツ情報取得
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <returns>呼び出し先コンテンツ情報</returns>
        public string GetRelationContentInfo(string contentId)
        {
            try
            {
                // ログ出力
                logger.Start();

                return ContentDetailLogic.GetRelationContentInfo(contentId);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// オンラインモードを記録
        /// </summary>
        /// <param name="isOnline">オンラインモードかどうか</param>
        public void SetOnlineMode(bool isOnline)
        {
            // The flag is kept in isOnlineStartContent, and commonInfoStatus is replaced with the
            // object returned by CommonUtil.GetCommonInfo, with its isOnline set to the same
            // value.
            isOnlineStartContent = isOnline; //フラグ保持

            //グローバル変数コモンインフォへ格納
            commonInfoStatus = CommonUtil.GetCommonInfo();
            commonInfoStatus.isOnline = isOnline;
        }

        /// <summary>
        /// ログを出力する
        /// </summary>
        public int OutputLogData()
        {
            try
            {
                // ログ出力
                logger.Start();

                // ログ出力
                return AppSettingLogic.OutputLogData();
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// VersionUpPFの実行結果を取得し、バージョンアップ済みならローカルバージョンを書き換える
        /// </summary>
        /// <returns>実行結果</returns>
        public int GetVersionUpPFResultAndUpdateVersion()
        {
            try
            {
                // ログ出力
                logger.Start();
                var localContentsMgr = new ContentsManager();
                // The ContentsManager result is cast to int so the page receives a number.
                return (int)localContentsMgr.GetVersionUpPFResultAndUpdateVersion();
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// 「1つのディスクに 対象の学年のコンテンツが入った 音声」コンテンツか文字判定 
        /// オンライン排他チェック用
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public bool Is1DiscId1GradeContent(string contentId)
        {
            try
            {
                // ログ出力
                logger.Start();

                return new ContentCommonLogic().Is1DiscId1GradeContent(contentId);
            }
            catch (Exception ex)
            {
                // ログ出力
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                logger.End();
            }
        }

        /// <summary>
        /// base64エンコードした文字列から、画像に変換する。
        /// </summary>
        /// <param name="base64encode">画像のbase64エンコードした文字列</param>
        /// <param name="fileName">10～14の番号</param>
        /// <returns>画像パス。</returns>
        public string CreateImageFromBase64(string base64encode, string fileName)
        {
            //保存先フォルダがなければ作成する
            string savePath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp2");
            // Output goes to the tmp2 folder under the user's app data, which is created on first
            // use. fileName "12" gives ...\tmp2\12.png.
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }

            //保存先パス作成
            string path = System.IO.Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp2", fileName + ".png");

            // Base64文字列をByte配列に変換
            if (base64encode == null)
            {
                // A null input returns the path without writing anything, so any file already at
                // that path is left as it is. An empty string passes this check and writes a
                // zero-length file.
                return path;
            }
            // Convert.FromBase64String throws FormatException on invalid input, and that exception
            // is not caught in this method. The bytes are written as they are, whatever image
            // format they hold, always under a .png name.
            var imageData = System.Convert.FromBase64String(base64encode);

            // 変換したImageをPNG形式で指定された場所に保存
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                stream.Write(imageData, 0, imageData.Length);
                stream.Close();
            }

            return path;
        }

        /// <summary>
        /// 保存先を開く
        /// </summary>
        /// <returns>格納先フォルダパス</returns>
        public string openFolderSelectDialog()
        {
            try
            {
                this.logger.Start();
                // Cancelling the dialog returns an empty string, which callers can treat as "no
                // folder chosen".
                var dirPath = string.Empty;
                // 作成したファイルを保存する為のフォルダを指定する
                using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                {
                    fbd.Description = "フォルダを指定してください。";
                    fbd.ShowNewFolderButton = true;
                    fbd.RootFolder = Environment.SpecialFolder.Desktop;
                    if (fbd.ShowDialog() == DialogResult.OK)
                    {
                        // 選択されたフォルダパスを保持
                        dirPath = fbd.SelectedPath;
                    }
                }
                return dirPath;

            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }

        }

        /// <summary>
        /// 過去年度コンテンツかどうか取得する
        /// </summary>
        /// <returns></returns>
        public bool IsPastYearRom(string contentId, string grade)
        {
            try
            {
                this.logger.Start();

                //disc_idを取得する
                string discId = GetDiscId(contentId, grade);

                // 過去年度コンテンツかどうか
                string nendo = GetContentsXmlNendo(contentId, discId);
                //年度取得
                int year = Convert.ToInt32(CommonUtil.ConvertJson2EntityList<PF.Model.CommonInfo>(this.GetAppSetting())[0].Nendo);

                // Empty nendo from the content XML means a past-year content, except for one
                // specific content ID that counts as current only when the app's year equals the
                // fixed year checked below.
                if (String.IsNullOrEmpty(nendo))
                {
                    if ("digitoku" == contentId)
                    {
                        //2019年度ひまわり先生時代であれば過去年度コンテンツではない
                        if (year == 2019)
                        {
                            return false;
                        }

                        //2019年度以外だと過去年度コンテンツになってしまう
                        return true;
                    }
                    //過去年度コンテンツ
                    return true;
                }

                bool isPastContent = true;

                // nendo is a comma-separated list of years. The content is current as soon as any
                // entry equals the app setting's Nendo, so with two listed years a match on either
                // one returns false. A non-numeric entry makes Convert.ToInt32 throw, which is
                // logged and rethrown.
                foreach (string year2 in nendo.Split(','))
                {
                    if (Convert.ToInt32(year2) == year)
                    {
                        isPastContent = false;
                        break;
                    }
                }

                return isPastContent;

            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }
        }


        /// <summary>
        /// 学習履歴データ更新処理
        /// </summary>
        /// <param name="grade">学年</param>
        /// <param name="clazz">組</param>
        /// <param name="number">番号</param>
        /// <param name="period">校時</param>
        /// <param name="data">復帰点データ</param>
        public void SaveRecoveryPoint(string grade, string clazz, string number, string period, string data, string contentId = null)
        {
            // Delegates with an empty filePaths value, so no file info is stored and the date
            // arguments stay null.
            SaveRecoveryPointWithImagePaths(grade, clazz, number, period, data,
                string.Empty, contentId, null, null, null);
        }


        /// <summary>
        /// 学習履歴データ更新処理
        /// </summary>
        /// <param name="grade">学年</param>
        /// <param name="clazz">組</param>
        /// <param name="number">番号</param>
        /// <param name="period">校時</param>
        /// <param name="data">復帰点データ</param>
        /// <param name="filePaths">画像ファイル一覧</param>
        public void SaveRecoveryPointWithImagePaths(string grade, string clazz, string number, string period, string data, string filePaths, string contentId = null, string studyDate = null, string startDateTime = null, string answerDateTime = null)
        {
            try
            {
                // ログ出力
                this.logger.Start();

                string filesInfo = string.Empty;

                // File info is built before the input checks, so a bad filePaths value can throw
                // even when grade, clazz or number would later fail validation.
                if (!string.IsNullOrEmpty(filePaths))
                {
                    filesInfo = CommonUtil.GetFilesInfoForHistory(filePaths);
                }

                // 入力チェック
                bool isError = false;
                // If any of grade, clazz or number is empty, a message box is shown and the method
                // returns without saving and without throwing, so the caller gets no error value.
                if (isError == false && String.IsNullOrEmpty(grade))
                {
                    isError = true;
                }
                if (isError == false && String.IsNullOrEmpty(clazz))
                {
                    isError = true;
                }
                if (isError == false && String.IsNullOrEmpty(number))
                {
                    isError = true;
                }

                if (isError)
                {
                    System.Windows.Forms.MessageBox.Show("パラメータが不正です。", "復帰点書込");
                    return;
                }

                // コンテンツIDを取得
                if (string.IsNullOrEmpty(contentId))
                {
                    // An empty contentId falls back to openContentId, the content currently open.
                    contentId = openContentId;
                }

                // 学習履歴データ更新処理を呼び出す
                var ret = learningHistoryLogic.UpdateHistoryAggregate(contentId, grade, clazz, number, period, data, filesInfo, studyDate, startDateTime, answerDateTime);

                // 学習履歴データの結果確認
                if (ret == 0)
                {
                    // Only a return value of 0 counts as failure. It is reported with a message
                    // box instead of an exception.
                    System.Windows.Forms.MessageBox.Show("復帰点書込に失敗しました。", "警告");
                    return;
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);

                // エラースロー
                throw ex;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }
        }

        /// <summary>
        /// 復帰点データ取得
        /// </summary>
        /// <param name="grade">学年</param>
        /// <param name="clazz">組</param>
        /// <param name="number">番号</param>
        /// <param name="studyDate">学習日</param>
        /// <param name="period">校時</param>
        /// <param name="dataType">データ種別</param>
        /// <returns></returns>
        public string LoadRecoveryPoint(string grade, string clazz, string number, string studyDate, string period, string dataType, string contentId = null)
        {
            try
            {
                // ログ出力
                this.logger.Start();

                // コンテンツIDを取得
                if (string.IsNullOrEmpty(contentId))
                {
                    contentId = openContentId;
                }

                // 復帰点データの読み込み
                return learningHistoryLogic.LoadHistory(contentId, grade, clazz, number, studyDate, true, period, dataType);
            }
            catch (DorsalioException)
            {
                // The custom exception type caught here is turned into an empty string without
                // logging. Any other exception is logged and rethrown.
                return string.Empty;
            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);

                // エラースロー
                throw ex;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }
        }

        /// <summary>
        /// 対象期間の復帰点データを削除する
        /// </summary>
        /// <param name="grade">学年</param>
        /// <param name="clazz">組</param>
        /// <param name="number">番号</param>
        /// <param name="studyDate">学習日</param>
        /// <param name="period">校時</param>
        /// <param name="dataType">データ種別</param>
        /// <returns></returns>
        public int DeleteRecoveryPoint(string grade, string clazz, string number, string studyDate, string period, string dataType, string contentId = null)
        {
            // コンテンツIDを取得
            if (string.IsNullOrEmpty(contentId))
            {
                // This method has no logging wrapper, so exceptions from GetHistory's delete reach
                // the caller unlogged.
                contentId = openContentId;
            }

            // 復帰点データの削除
            return learningHistoryLogic.DeleteHistory(contentId, grade, clazz, number, studyDate, period, dataType);
        }


        /// <summary>
        /// コンテンツの標準/ニューニコを取得し、ニューニコか判定する。
        /// </summary>
        /// <returns></returns>
        public bool isCrossUseNormal(string contentId, string grade)
        {
            try
            {
                // ログ出力
                this.logger.Start();

                //discIdを取得する。
                string discId = GetDiscId(contentId, grade);

                //contents.xmlからStandard_ID標準/ニューニコ取得
                string standardId = GetContentsXmlStandardId(contentId, discId);

                //標準/ニューニコタグがなかったら、通常コンテンツだと判断する。
                if (string.IsNullOrEmpty(standardId))
                {
                    // Only the value "1" counts as this content type. An empty ID, "0", "2" or any
                    // other value returns false.
                    return false;
                }

                //ニューニコ
                if ("1" == standardId)
                {
                    return true;
                }

                //通常単元
                return false;
            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }
        }

        /// <summary>
        /// ネットワーク監視処理
        /// </summary>
        public void networkMonitoringProcess()
        {
            // ContentsManager.NetworkMonitoring is run once, synchronously, on a new instance,
            // regardless of any timer that may also run it.
            try
            {
                // ログ出力
                this.logger.Start();

                // コンテンツマネージャ生成
                ContentsManager contentsMgr = new ContentsManager();

                //強制的にネットワーク監視処理を実行
                contentsMgr.NetworkMonitoring();

            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }
        }

        /// <summary>
        /// ネットワークにつながってるかのチェック
        /// </summary>
        /// <returns></returns>
        public bool isOnlineNetwork()
        {
            try
            {
                this.logger.Start();

                // ネットワークに接続されているか。
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }
        }

        /// <summary>
        /// コンテンツの所属する商品シリーズの有効期限を取得する
        /// </summary>
        /// <returns>有効期限文字列（空文字の場合は期限情報なし）</returns>
        public string GetContentExpired(string content_id, string grade)
        {
            try
            {
                // ログ出力
                this.logger.Start();

                // コンテンツ共通処理ロジック
                var contentCommonLogic = new ContentCommonLogic();

                // コンテンツIDを取得
                string contentId = content_id;

                // 期限日取得処理を呼び出す
                return contentCommonLogic.GetContentExpired(contentId, grade);
            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }
        }

        /// <summary>
        /// 全ての期限切れコンテンツを削除する
        /// </summary>
        /// <returns></returns>
        public string DeleteAllExpiredContent()
        {
            // The delete helpers below always return null to the page. Their exceptions are not
            // caught or logged here.
            AppSettingLogic.DeleteAllExpiredContent();

            return null;
        }

        /// <summary>
        /// 単体コンテンツを削除する
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="deleteType"></param>
        /// <returns></returns>
        public string DeleteSingleContent(string contentId, string grade, string deleteType)
        {
            AppSettingLogic.DeleteSingleContent(contentId, grade, deleteType);
            return null;
        }

        /// <summary>
        /// ローカルに保存したコンテンツのチェック情報を更新する（オンラインに変更したとき）
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public string ChangeModeToOnline(string contentId, string grade)
        {
            AppSettingLogic.ChangeModeToOnline(contentId, grade);
            return null;
        }

        /// <summary>
        /// ローカルに保存したコンテンツのチェック情報を更新する（オフラインに変更したとき）
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public string ChangeModeToOffline(string contentId, string grade)
        {
            AppSettingLogic.ChangeModeToOffline(contentId, grade);
            return null;
        }

        /// <summary>
        /// コンテンツに起動モードが0（オンライン）が含まれているか（グレーアウト制御：サポートサイトから開くボタン）
        /// </summary>
        /// <param name="contentId"></param>
        public bool IsContainsOnline(string contentId)
        {
            // The bool from AppSettingLogic.IsContainsOnline is returned unchanged.
            if (AppSettingLogic.IsContainsOnline(contentId))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// レジストリからバージョン情報を取得
        /// </summary>
        /// <returns></returns>
        public string GetRegistryHimapokeVersion()
        {
            try
            {
                // ログ出力
                this.logger.Start();

                // Uninstall subkeys under HKLM are opened read-only, and DisplayName is compared
                // exactly with the product name. The first match's DisplayVersion is returned. If
                // the root key is missing or nothing matches, an empty string is returned.
                string registryKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                string targetSubKey = "ひまわりポケット";

                using RegistryKey regKey = Registry.LocalMachine.OpenSubKey(registryKeyPath, false);
                if (regKey != null)
                {
                    foreach (string subKey in regKey.GetSubKeyNames())
                    {
                        using RegistryKey sReg = Registry.LocalMachine.OpenSubKey(registryKeyPath + "\\" + subKey, false);
                        if (sReg.GetValue("DisplayName") != null && sReg.GetValue("DisplayName").ToString() == targetSubKey)
                        {
                            return sReg.GetValue("DisplayVersion").ToString();
                        }
                    }
                }
                return "";

            }
            catch (Exception ex)
            {
                // ログ出力
                this.logger.Error(ex);
                throw ex;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }
        }

        /// <summary>
        /// レジストリからアイコン情報を取得する
        /// </summary>
        /// <returns></returns>
        public bool GetRegistryHimapokeIcon()
        {
            try
            {
                // ログ出力
                this.logger.Start();

                var appDataSavePath = CommonUtil.GetPlatformSetting(false).AppDataSavePath;

                // Subkeys under HKLM\SOFTWARE\Classes\Installer\Products are checked for a
                // ProductName equal to the product name. False is returned only when such a
                // subkey's ProductIcon file name is neither of the two accepted .ico names. A
                // missing root key, no match, only accepted names, or any exception all give true.
                string registryKeyPath = @"SOFTWARE\Classes\Installer\Products";
                string productName = "ひまわりポケット"; //製品名

                using RegistryKey regKey = Registry.LocalMachine.OpenSubKey(registryKeyPath, false);
                if (regKey == null)
                {
                    // Registoryにキーがなかったら、プロダクト名=ひまわりポケットに紐づくキーがないんだなと判断する。
                    return true;
                }

                foreach (string subKey in regKey.GetSubKeyNames())
                {
                    using RegistryKey sReg = Registry.LocalMachine.OpenSubKey(registryKeyPath + @"\" + subKey, false);
                    var key = string.Empty;
                    var value = string.Empty;
                    try
                    {
                        // A subkey without ProductName or ProductIcon makes GetValue return null,
                        // so ToString throws. The catch skips that subkey and moves on to the
                        // next.
                        key = sReg.GetValue("ProductName").ToString();
                        value = sReg.GetValue("ProductIcon").ToString();
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    //ひまわりポケット
                    if (key == productName)
                    {
                        //ファイル名のみ取得
                        string filename = Path.GetFileName(value);

                        // ひまわりポケットのファイル名がきてなかったらfalseを返却
                        if (filename != "himapoke.ico" && filename != "appicon.ico")
                        {
                            sReg.Close();
                            return false;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                //trueを返却
                return true;
            }
            catch (Exception)
            {
                // Any exception, including one from reading the platform setting, results in true.
                return true;
            }
            finally
            {
                // ログ出力
                this.logger.End();
            }
        }
    }
}
