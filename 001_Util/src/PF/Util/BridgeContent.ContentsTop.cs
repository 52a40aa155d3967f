/*
 * Serves as a bridge between the page hosted in the `wbb` browser control and the rest of the
 * platform, taking plain strings and numbers and returning strings or booleans. Recognition calls
 * for scoring, direction-free, stroke-order and expression input go to the `ExternalToolHelper`
 * singleton. Content lookup, licensing, installation and startup-path calls go to
 * `ContentCommonLogic`, `IndexLogic`, `ContentDetailLogic`, `CommonUtil` and `ContentsManager`.
 * Most methods wrap the call in `logger.Start`/`Error`/`End` and either rethrow or return a
 * fallback value. The methods share the fields `openContentId`, `openGrade`, `startupPath`,
 * `commonInfoStatus`, `isContentRomStart` and `contentSettingStatus`. `contentSettingStatus` is
 * filled by `SetContentSetting`, emptied by `ClearContentSettingInfo`, and read by the temp-folder
 * writers and the PC-mode parameter check.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;
using Newtonsoft.Json;
using PF.Logic;
using PF.Model;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PF.Util
{
    public partial class BridgeContent
    {
        #region 採点クリーン：ジャッジメントデータクリア
        /// <summary>
        /// 採点クリーン：ジャッジメントデータクリア
        /// </summary>
        public bool CleanJudgmentClearData()
        {
            // Failures here are logged and turned into false, so a caller cannot tell an engine
            // result of false from an exception.
            try
            {
                // Start and End bracket every call; End sits in finally, so it also runs after an
                // early return or a caught exception.
                logger.Start();
                // The helper is taken from its singleton on every call, so any state it keeps is
                // shared by all methods of this class that use it.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().CleanJudgmentClearData();
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, unlike the other scoring methods,
                // which rethrow.
                logger.Error(ex);
                return false;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 採点クリーン：採点処理を行う漢字のID指定
        /// <summary>
        /// 採点クリーン：採点処理を行う漢字のID指定
        /// </summary>
        public bool CleanJudgmentSetKanjiId(int kanjiId)
        {
            // There is no try block or logging around this call, so an exception from the helper
            // reaches the caller unlogged.
            return PF.ExternalTool.ExternalToolHelper.GetInstance().CleanJudgmentSetKanjiId(kanjiId);
        }
        #endregion

        #region 採点クリーン：リアルタイム認識指定の判定処理を行う
        /// <summary>
        /// 採点クリーン：リアルタイム認識指定の判定処理を行う
        /// </summary>
        public string CleanJudgmentRealTimeCheck(int checkMode,string strokes = null)
        {
            try
            {
                logger.Start();
                // `strokes` defaults to null and is passed through unchanged. `checkMode` is not
                // validated here, so its meaning is left entirely to the helper.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().CleanJudgmentRealTimeCheck(checkMode,strokes);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Errors are logged and rethrown, so the page sees the failure rather than an
                // empty result.
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 採点クリーン：採点処理を行う
        /// <summary>
        /// 採点クリーン：採点処理を行う
        /// </summary>
        public string CleanJudgmentCheck()
        {
            try
            {
                logger.Start();
                // Takes no arguments, so it works on whatever kanji ID, strokes and canvas setup
                // earlier helper calls left in the helper's state.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().CleanJudgmentCheck();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 方向フリー：初期化処理を行う
        /// <summary>
        /// 方向フリー：初期化処理を行う
        /// </summary>
        public bool DirectionFreeCharRecInitialize(string mode)
        {
            try
            {
                logger.Start();
                // `mode` is forwarded as given. An exception is logged and rethrown instead of
                // being mapped to false.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().DirectionFreeCharRecInitialize(mode);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 方向フリー：判定処理を行う
        /// <summary>
        /// 方向フリー：判定処理を行う
        /// </summary>
        public string DirectionFreeCharRecognize(string stroke)
        {
            try
            {
                logger.Start();
                // Forwards the raw stroke string and returns the helper's result text unchanged
                // when it succeeds.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().DirectionFreeCharRecognize(stroke);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Any recognition failure becomes an empty string, so callers must treat an empty
                // string as "no result" rather than as a recognised value.
                return string.Empty;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 方向フリー：認識処理を行う(ステージモード）
        /// <summary>
        /// 方向フリー：判定処理を行う
        /// </summary>
        public string DirectionFreeCharRecognizeForOneCharactor(string stroke,int left,int top,int right,int bottom)
        {
            try
            {
                logger.Start();
                // The four bounds are passed straight through. Their order and whether `left` <
                // `right` or `top` < `bottom` are not checked here.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().DirectionFreeCharRecognizeForOneCharactor(stroke,left,top,right,bottom);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // As in the free recognition call, an exception yields an empty string instead of
                // propagating.
                return string.Empty;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 方向フリー：終了処理を行う
        /// <summary>
        /// 方向フリー：終了処理を行う
        /// </summary>
        public void DirectionFreeCharRecClose()
        {
            try
            {
                logger.Start();
                // Returns nothing, so the only failure signal the caller gets is the rethrown
                // exception.
                PF.ExternalTool.ExternalToolHelper.GetInstance().DirectionFreeCharRecClose();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 採点クリーン：初期化処理を行う
        /// <summary>
        /// 採点クリーン：初期化処理を行う
        /// </summary>
        public bool CleanJudgmentInitialize(int canvasSize,string standardId = null)
        {
            try
            {
                logger.Start();
                // `standardId` is optional and may be null. `canvasSize` is forwarded without any
                // range check.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().CleanJudgmentInitialize(canvasSize,standardId);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 書き順判定：初期化処理を行う
        /// <summary>
        /// 書き順判定：初期化処理を行う
        /// </summary>
        public bool StrokeOrderInitialize()
        {
            try
            {
                logger.Start();
                // A false result is returned as is. Only exceptions are logged and rethrown.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().StrokeOrderInitialize();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 書き順判定：判定処理を行う
        /// <summary>
        /// 書き順判定：判定処理を行う
        /// </summary>
        public bool StrokeOrderCheck(int kanjiNo,string strokes)
        {
            try
            {
                logger.Start();
                // `kanjiNo` and the stroke string go to the helper unchanged, and the boolean
                // verdict comes back directly.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().StrokeOrderCheck(kanjiNo,strokes);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 式認識：初期化処理を行う
        /// <summary>
        /// 式認識：初期化処理を行う
        /// </summary>
        public bool MathExpressionInitialize()
        {
            try
            {
                logger.Start();
                // Unlike the recognition call of the same engine, failures during initialisation
                // propagate to the caller.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().MathExpressionInitialize();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 式認識：認識処理を行う
        /// <summary>
        /// 式認識：認識処理を行う
        /// </summary>
        public string MathExpressionRecongnition(string strokes)
        {
            try
            {
                logger.Start();
                // The method name is kept as spelled because it mirrors the helper method it
                // calls.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().MathExpressionRecongnition(strokes);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // A failed expression recognition is reported as an empty string, which the caller
                // cannot distinguish from an empty recognition result.
                return string.Empty;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 式認識：終了処理を行う
        /// <summary>
        /// 式認識：終了処理を行う
        /// </summary>
        public bool MathExpressionClose()
        {
            try
            {
                logger.Start();
                // The helper's boolean is returned, while an exception is logged and rethrown.
                return PF.ExternalTool.ExternalToolHelper.GetInstance().MathExpressionClose();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 画面回転
        /// <summary>
        /// 画面回転
        /// </summary>
        /// <param name="orientation"></param>
        public void SetOrientation(int orientation)
        {
            try
            {
                logger.Start();
                // The incoming value is inverted before use: 0 becomes 1, and any other value (1,
                // 2, -1 and so on) becomes 0. For example, `SetOrientation(1)` calls
                // `DisplayRotation(0)`.
                if (orientation == 0)
                {
                    orientation = 1;
                }
                else
                {
                    orientation = 0;
                }
                // The inverted value is handed to `DisplayRotation`, and the wait below follows
                // only after it returns.
                DisplayRotation(orientation);
                // The pause length comes from the platform setting `ContentRotationSleepTime` and
                // is in milliseconds, as `Thread.Sleep` expects. A value that is not an integer
                // makes `int.Parse` throw, after the rotation has already been applied.
                Thread.Sleep(int.Parse
                    (CommonUtil.GetPlatformSetting(false).ContentRotationSleepTime));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 印刷（単ページ）
        /// <summary>
        /// 印刷（単ページ）
        /// </summary>
        public void Print(string imageBase64, int sizeWidth, int sizeHeight,
                          int printOrientation, double printMagnification, float printMarginTop, float printMarginLeft,
                          string paperName, int paperFitType)
        {
            try
            {
                logger.Start();

                // 印刷中ダイアログを表示する
                HtmlElement head = wbb.Document.CreateElement("DIV");
                // The overlay covers the whole viewport at a fixed position with `z-index` 2000
                // and 0.6 opacity, so the page beneath cannot be clicked while printing runs.
                head.Style =
                    "background-color: #988E64; " +
                    "opacity: 0.6; " +
                    "position: fixed; " +
                    "top: 0; " +
                    "left: 0; " +
                    "z-index: 2000; " +
                    "width: 100%; " +
                    "height: 100%;";
                // This ID is how the overlay is found and removed once printing returns.
                // `MultiPrint` uses the same ID, so two overlays present at once would share it.
                head.Id = "kbnPrintDialogBackGound";
                // The overlay is attached before `PrintHelper` runs, and printing blocks this
                // thread until it returns.
                wbb.Document.Body.AppendChild(head);

                // A single page still goes through a list so that the same `PrintHelper.Print`
                // path serves both single- and multi-page printing.
                List<string> imageDataUris = new List<string>();
                // `imageBase64` must be bare base64 PNG data, because the data URI prefix is added
                // here. Passing a full data URI would double the prefix.
                imageDataUris.Add("data:image/png;base64," + imageBase64);

                // 印刷処理
                PrintHelper printHelper = new PrintHelper();
                // Every size, orientation, magnification, margin, paper-name and fit value is
                // forwarded untouched. Their units and valid ranges are defined by `PrintHelper`.
                printHelper.Print(imageDataUris, sizeWidth, sizeHeight,
                                      printOrientation, printMagnification, printMarginTop, printMarginLeft,
                                      paperName, paperFitType);

                // 印刷中ダイアログを閉じる
                wbb.Document.GetElementById("kbnPrintDialogBackGound").OuterHtml = "";

            }
            catch (Exception e)
            {
                // An error from printing is logged and rethrown to the page.
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region 印刷（複数ページ）
        /// <summary>
        /// 印刷（複数ページ）
        /// </summary>
        public void MultiPrint(int sizeWidth, int sizeHeight,
                               int printOrientation, double printMagnification, float printMarginTop,
                               float printMarginLeft, string paperName, int paperFitType)
        {
            try
            {
                logger.Start();

                // 印刷中ダイアログを表示する
                HtmlElement head = wbb.Document.CreateElement("DIV");
                // Same full-screen translucent overlay as in single-page printing, built with the
                // identical style string and ID.
                head.Style =
                    "background-color: #988E64; " +
                    "opacity: 0.6; " +
                    "position: fixed; " +
                    "top: 0; " +
                    "left: 0; " +
                    "z-index: 2000; " +
                    "width: 100%; " +
                    "height: 100%;";
                head.Id = "kbnPrintDialogBackGound";
                wbb.Document.Body.AppendChild(head);

                // javascriptの該当メソッドを実行
                JavaScriptHelper jsHelper = new JavaScriptHelper(wbb);
                // Removal of the overlay is wrapped in a delegate and invoked only after
                // `PrintHelper.Print` returns normally.
                Action afterProcess = () =>
                {
                    // 印刷中ダイアログを閉じる
                    wbb.Document.GetElementById("kbnPrintDialogBackGound").OuterHtml = "";
                };
                // The pages are pulled from the page-side global `kbnImageDataUris`, which the
                // page must have filled with data URI strings before calling this method.
                object kbnPrintData = jsHelper.GetVariable("kbnImageDataUris");
                // The global is reset to an empty string right after reading. A second call made
                // without the page refilling it then fails at the array cast below.
                jsHelper.SetVariable("kbnImageDataUris", "");
                List<string> imageDataUris = new List<string>();

                // The script value must arrive as an object array, and each element must be a
                // string. Any other element type throws an `InvalidCastException`, which is logged
                // and rethrown.
                foreach (Object ob in (object[])kbnPrintData)
                {
                    imageDataUris.Add((string)ob);
                }

                // 印刷処理
                PrintHelper printHelper = new PrintHelper();
                // All collected pages are printed in a single call, in the order they appear in
                // the script array.
                printHelper.Print(imageDataUris, sizeWidth, sizeHeight,
                                      printOrientation, printMagnification, printMarginTop, printMarginLeft,
                                      paperName, paperFitType);


                // The overlay is removed only on this success path.
                afterProcess();

            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region スタートアップパスの取得
        /// <summary>
        /// スタートアップパスの取得
        /// </summary>
        public string GetContentStartupPath(string contentId, string grade, string clazz, string number)
        {
            try
            {
                logger.Start();

                // PC download mode resolves the start page from the disc's `contents.xml`. Every
                // other mode reads `startup_path` from the system database.
                if ((int)CommonConst.PF_Mode.PF_MODE_PC == CommonUtil.GetStartupMode())//pcダウンロード用
                {
                    //ディスク毎にバージョン情報を取得するため、ディスクIDを取得する。
                    string discId = GetDiscId(contentId, grade);
                    //binフォルダのコンテント情報
                    string conFileName = "contents.xml";
                    string directoryPath = "Contents\\conf\\";
                    // The returned path is expected to end with `contents.xml`, because that name
                    // is later removed from it to reach the content root.
                    string path = GetTargetPathForROM(conFileName, contentId, discId, directoryPath);

                    //取得したfull_nameがアクセス可能なものか確認
                    //pathの最後についているcontents.xmlを削除
                    Uri filePath = new Uri(path);
                    ContentInfo contentInfo;
                    // The XML is deserialised into `ContentInfo`, whose `StartPage` gives the page
                    // relative to the content root.
                    contentInfo = CommonUtil.ReadXmlFile<ContentInfo>(filePath.LocalPath);
                    // Example: path `D:\X\Contents\conf\contents.xml` with `StartPage`
                    // `index.html` becomes `D:\X\Contents\conf\..\index.html`, which `Uri`
                    // normalises to `D:\X\Contents\index.html`.
                    filePath = new Uri(path.Replace(conFileName, "") + "..\\" + contentInfo.StartPage);

                    // The result is stored in the `startupPath` field and returned from there.
                    // `AbsolutePath` gives the escaped URI form with forward slashes, not a
                    // Windows path.
                    startupPath = filePath.AbsolutePath;

                }
                else
                {
                    string cId = contentId;
                    string cGrade = grade;
                    string cClazz = clazz;
                    string cNumber = number;

                    // The stopwatch is a special case: the bundled executable path is returned at
                    // once, with no database query and no change to `startupPath` or the
                    // open-content fields.
                    if (cId == "stopwatch")//ストップウォッチ
                    {
                        return CommonUtil.GetFullPathForPF("..\\..\\ExExe\\stopwatch_demo.exe");
                    }
                    CommonUtil.GetSystemDbConnection();

                    StringBuilder sb = new StringBuilder();
                    // The query uses positional `?` placeholders, so the parameter list must be
                    // built in the same order as the placeholders appear.
                    sb.AppendLine("SELECT");
                    sb.AppendLine(" t1.startup_path, ");
                    sb.AppendLine(" m1.content_name, ");
                    sb.AppendLine(" m1.content_type ");
                    sb.AppendLine("FROM");
                    sb.AppendLine(" t_content_setting t1 ");
                    sb.AppendLine("INNER JOIN");
                    sb.AppendLine(" m_content m1 ");
                    sb.AppendLine("ON");
                    sb.AppendLine(" t1.content_id = m1.content_id ");
                    sb.AppendLine("WHERE");
                    sb.AppendLine(" t1.content_id = ? ");

                    // The content ID parameter is added first, matching the first placeholder in
                    // the WHERE clause.
                    List<DbParameter> content_param_List = new List<DbParameter>();
                    content_param_List.Add(
                        new SqlParameter{
                            ParameterName = "content_id",
                            Value = cId, DbType = System.Data.DbType.String
                        }
                    );

                    // The grade filter is added only for a non-null grade other than "0". With "0"
                    // or null, every grade row of the content can match, and only the first row is
                    // used below.
                    if (cGrade != null && cGrade != "0")
                    {
                        sb.AppendLine("AND ");
                        sb.AppendLine(" grade = ?");
                        content_param_List.Add(
                            new SqlParameter()
                            {
                                ParameterName = "grade",
                                Value = cGrade, DbType = System.Data.DbType.Int32
                            }
                        );
                    }

                    // `DBUtil` returns the result set as JSON text, which is then converted into a
                    // list of `ContentSetting`.
                    List<ContentSetting> list =
                        CommonUtil.ConvertJson2Entity<List<ContentSetting>>(
                            DBUtil.ExecuteQuery(CommonUtil.GetSystemDbConnection(),
                                     sb.ToString(), content_param_List)
                        );

                    // Reading `list[0]` requires at least one matching row; an empty result throws
                    // and is logged and rethrown. Only rows of type CONTENT update the
                    // open-content fields and the shared class and number settings.
                    if(list[0].ContentType == (int)CommonConst.CONTENT_TYPE.CONTENT) // コンテンツの時だか
                    {
                        // 公開画面と管理画面でコンテンツを同時に立ち上げて遷移した場合の対策
                        openContentId = cId;
                        openGrade = cGrade;
                        SetCommonSetting(cGrade, cClazz, cNumber);
                    }

                    // Tools and other content types still get their startup path, but the
                    // open-content fields keep their previous values.
                    startupPath = list[0].StartupPath;
                }

                return startupPath;
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        #region スプラッシュ画像のパス取得
        /// <summary>
        /// スプラッシュ画像のパス取得
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public string GetContentSplashPath(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // A new logic object is created per call, so no state is carried between splash
                // lookups here.
                return new ContentCommonLogic().GetContentSplashPath(contentId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }
        #endregion

        /// <summary>
        /// 認証フラグを確認する
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns>認証フラグ</returns>
        public string CheckContentAuthFlg(string contentId, string grade,
                                          string confirmType
        )
        {
            try
            {
                logger.Start();
                // The grade written in the disc's `contents.xml` is read first and passed along
                // with the caller's grade. When no `contents.xml` path is found, this is an empty
                // string.
                string contentGrade = GetContentsXmlGrade(contentId, grade);  //本学年
                return new ContentCommonLogic().CheckContentAuthFlg(contentId, grade, confirmType, contentGrade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }


        /// <summary>
        /// Opens content straight from disc: finds the disc's `contents.xml`, derives the start
        /// page, updates the shared class settings, and then either shows the splash and navigates
        /// (CONTENT type) or launches the start page as an external file.
        /// </summary>
        public void OpenRomContent(string getContentId, string getGrade, string getClass, string getNumber,
                                   string contentType)
        {
            try
            {
                logger.Start();

                // The ROM-start flag is set before any work and is not reset if a later step
                // throws.
                isContentRomStart = true;
                string contentId = getContentId;
                string grade = getGrade;
                string clazz = getClass;
                string number = getNumber;

                //binフォルダのコンテンツ（Contentsフォルダから変更）
                string conFileName = "contents.xml";
                // This check compares the type as a string, so `contentType` must match the
                // integer's `ToString` form exactly to update `openContentId` and `openGrade`.
                if (contentType == ((int)CommonConst.CONTENT_TYPE.CONTENT).ToString())
                {
                    openContentId = getContentId;
                    openGrade = getGrade;
                }
                //ディスク毎にバージョン情報を取得するため、ディスクIDを取得する。
                string discId = GetDiscId(contentId, grade);

               // binフォルダ内の処理
                string directoryPath = "Contents\\conf\\";

                // Uses the same `Contents\conf\` folder and file name as the PC-mode branch of
                // `GetContentStartupPath`.
                string path = GetTargetPathForROM(conFileName, contentId, discId, directoryPath);


                //取得したfull_nameがアクセス可能なものか確認
                //pathの最後についているcontents.xmlを削除
                Uri filePath = new Uri(path);
                ContentInfo contentInfo;
                contentInfo = CommonUtil.ReadXmlFile<ContentInfo>(filePath.LocalPath);
                // The start page is resolved one folder above `conf`, in the same way as in
                // `GetContentStartupPath`.
                filePath = new Uri(path.Replace(conFileName, "") + "..\\" + contentInfo.StartPage);

                // Unlike the database path in `GetContentStartupPath`, the class settings here are
                // applied for every content type, not only CONTENT.
                SetCommonSetting(grade, clazz, number);

                // `contentType` is parsed here, so a non-numeric value throws `FormatException`
                // after the fields above have already been set.
                if (int.Parse(contentType) == (int)CommonConst.CONTENT_TYPE.CONTENT)
                {
                    // Passing an empty image path makes `OpenSplash` fail its `File.Exists` check
                    // and go straight to the page transition, once `CheckContentStartupPage`
                    // accepts the path.
                    OpenSplash("", filePath.AbsolutePath);
                }
                else
                {
                    // `mode` stays null for every content except "digitai", and is passed along as
                    // null.
                    string mode = null;
                    //デジタイ
                    if (contentId == "digitai")
                    {
                        // For "digitai", the mode is taken from the first `CommonInfo` entry of
                        // the JSON returned by `GetCommonInfo`. An empty list throws.
                        mode = CommonUtil.ConvertJson2EntityList<CommonInfo>(GetCommonInfo())[0].Mode.ToString();
                    }
                    // Non-CONTENT items are handed to `RunExternalFile` with the URI-form absolute
                    // path and a final argument of 0.
                    RunExternalFile(string.Empty, string.Empty, string.Empty, filePath.AbsolutePath, mode, 0);
                }

            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }


        /// <summary>
        /// 契約済みのアクセスコードの場合は使用可能年月を表示する
        /// </summary>
        /// <param name="authCode">アクセスコード</param>
        /// <returns>使用可能年月</returns>
        public string CheckContentPeriod(string authCode)
        {
            try
            {
                logger.Start();
                // The lookup is delegated whole. A new `ContentCommonLogic` is made for this
                // single call.
                return new ContentCommonLogic().CheckContentPeriod(authCode);
   
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 試用期限切れの判断
        /// </summary>
        /// <param name="contentId">コンテンツID</param>
        /// <param name="grade">学年</param>
        /// <returns></returns>
        public bool IsTrialExpired(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // Delegates with the caller's content ID and grade, and rethrows any failure after
                // logging it.
                return new ContentCommonLogic().IsTrialExpired(contentId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// デモ用アクセスコードの判定
        /// </summary>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public bool IsDemoCodeContent(string authCode)
        {
            try
            {
                logger.Start();
                // A null or empty code returns false at once without calling the logic layer.
                // Every other value is checked by `ContentCommonLogic`.
                if (String.IsNullOrEmpty(authCode))
                {
                    return false;
                }
                return new ContentCommonLogic().IsDemoCodeContent(authCode);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 教材・標準学力検査アプリ用パラメータチェック
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public bool CheckStandardMaterialParam(string contentId, string grade)
        {
            try
            {
                logger.Start();
                ContentSetting contentSetting;

                // In PC mode the settings come from the in-memory list built by
                // `SetContentSetting`, not from the database.
                if (CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)//pcダウンロード用
                {
                    ContentCommonLogic ccL = new ContentCommonLogic();
                    // The memory lookup is keyed by `openGrade` and the `grade` argument, not by
                    // `contentId`. An empty JSON array "[]" means nothing matched, and the check
                    // passes as true.
                    if (ccL.GetContentSettingFromMemory(contentSettingStatus, openGrade,
                                                        grade) == "[]")
                    {
                        return true;
                    }
                    // The same lookup is run a second time to get the list, and its first element
                    // is used.
                    contentSetting =
                        CommonUtil.ConvertJson2EntityList<ContentSetting>(
                            ccL.GetContentSettingFromMemory(
                                        contentSettingStatus,
                                        openGrade,
                                        grade
                            )
                        )[0];
                }
                else
                {
                    // Outside PC mode, the stored setting for this content and grade is read
                    // through `CommonUtil`.
                    contentSetting = CommonUtil.GetContentSetting(contentId, grade);
                }
                // Both branches end in the same `IndexLogic` check, so only the source of the
                // setting differs by mode.
                return IndexLogic.CheckStandardMaterialParam(contentId, contentSetting);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 教材・標準学力検査アプリ起動時のチェック
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public string CheckInstalledContentCount(string contentId)
        {
            try
            {
                logger.Start();
                // Returns the logic layer's string unchanged; its format is defined there.
                return IndexLogic.CheckInstalledContentCount(contentId);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 有効期限１ヶ月前のチェック
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public bool ContentMonthBeforeExpiration(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // Delegates the one-month-before-expiry test and rethrows any failure after
                // logging it.
                return new ContentCommonLogic().ContentMonthBeforeExpiration(contentId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 暗号化された特定拡張子をフォルダごと暗号化を解除する
        /// </summary>
        /// <param name="path">暗号化ファイルのパス</param>
        /// <returns>解凍先フォルダパス</returns>
        public string DecryptFile(string path)
        {
            try
            {
                logger.Start();

                // The source extension is kept so the decrypted copy keeps its file type.
                string extension = Path.GetExtension(path);
                string dirPath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp2");
                // Each call writes to a new file named by a fresh GUID, so calls never overwrite
                // each other. For example, `a\b.pdf` becomes `<AppData>\tmp2\<new GUID>.pdf`.
                string outputPath = Path.Combine(dirPath, Guid.NewGuid().ToString() + extension);

                // The folder and the output path are both handed to `CommonUtil`, which performs
                // the decryption. The returned path points into `tmp2`, not at the source file.
                CommonUtil.DecryptFile(path, dirPath, outputPath);
                return outputPath;
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ローディング画面を表示する
        /// </summary>
        /// <param name="transitionPath"></param>
        public void NavigateSplashPage(string transitionPath)
        {
            try
            {
                logger.Start();
                // Navigation is done by `WebUtil` on the same browser control that hosts the page.
                WebUtil.NavigateSplashPage(transitionPath, wbb);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// Splash画面を表示する
        /// </summary>
        /// <param name="imagePath"></param>
        /// <param name="transitionPath"></param>
        /// <param name="isPlatform"></param>
        public void OpenSplash(string imagePath, string transitionPath, bool isPlatform = false)
        {
            try
            {
                logger.Start();
                // When `CheckContentStartupPage` rejects the path, the method returns silently,
                // with neither splash nor navigation.
                if (!(CheckContentStartupPage(transitionPath))) return;
                // A missing image, including the empty string passed by `OpenRomContent`, skips
                // the splash and transitions straight to the target page.
                if (!(File.Exists(imagePath)))
                {
                    // 画像パスが存在しない場合
                    PageTransition(transitionPath);
                    return;
                }
                // Only when the image file exists does `WebUtil` show it before moving on to
                // `transitionPath`.
                WebUtil.OpenSplash(imagePath, transitionPath, isPlatform, wbb);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }


        /// <summary>
        /// 画面共有情報取得(ツール側)
        /// </summary>
        public void SetCommonSetting(string grade, string clazz, string number)
        {
            try
            {
                logger.Start();
                // The shared info is reloaded from `CommonUtil` on every call, so values set by an
                // earlier call are replaced before the new overrides are applied.
                commonInfoStatus = CommonUtil.GetCommonInfo();
                //値チェック対象
                double convertNumber;
                // A value overrides the stored one only if `double.TryParse` accepts it. For
                // example, "3" or "2.5" are taken, while null, "" or "A" keep the stored grade.
                // The parsed number is not used.
                if (double.TryParse(grade, out convertNumber))
                {
                    commonInfoStatus.Grade = grade;
                }

                // The class follows the same rule: a non-numeric class string leaves the stored
                // class unchanged.
                if (double.TryParse(clazz, out convertNumber))
                {
                    commonInfoStatus.Clazz = clazz;
                }

                // The attendance number follows the same numeric-only rule as grade and class.
                if (double.TryParse(number, out convertNumber))
                {
                    commonInfoStatus.Number = number;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツ設定情報取得(ツール側)
        /// </summary>
        public void SetContentSetting(string contentId, string grade, string materialId, string standardId)
        {
            try
            {
                logger.Start();
                // The four inputs are logged before any conversion, so a failing conversion below
                // still leaves them in the log.
                logger.Info(
                    string.Format("contentId:{0},grade:{1},materialId:{2},standardId:{3}",
                                  contentId, grade, materialId, standardId)
                );

                ContentSetting currentContentSetting = new ContentSetting();
                currentContentSetting.ContentId = contentId;
                // `Convert.ToInt32` gives 0 for a null grade and throws `FormatException` for a
                // non-numeric one.
                currentContentSetting.Grade = Convert.ToInt32(grade);
                currentContentSetting.MaterialId = materialId;
                currentContentSetting.StandardId = standardId;
                // The install-related fields are copied from the first installed setting for this
                // content and grade. No match throws and is logged and rethrown.
                ContentSetting installedContentSetting = CommonUtil.ConvertJson2EntityList<ContentSetting>(
                    new ContentCommonLogic()
                        .GetContentInfoByContentId(contentId, grade, null,null)
                    )[0];

                currentContentSetting.MultiGradeInstallFlg = installedContentSetting.MultiGradeInstallFlg;
                currentContentSetting.DiscId = installedContentSetting.DiscId;
                // The entry is appended, not merged, so repeated calls for the same content and
                // grade add duplicates until `ClearContentSettingInfo` runs.
                contentSettingStatus.Add(currentContentSetting);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        ///  Contents.xmlの学年取得
        /// </summary>
        public string GetContentsXmlGrade(string contentId, string grade = null)
        {
            try
            {
                logger.Start();
                //スタートアップパスを取得するため、ディスクIDを取得する。
                string conFileName = "contents.xml";
                // `grade` may be null, and is passed to `GetDiscId` unchanged.
                string discId = GetDiscId(contentId, grade);
                string directoryPath = "Contents\\conf\\";
                string path = GetTargetPathForROM(conFileName, contentId, discId, directoryPath);
                // A missing `contents.xml` path yields an empty string instead of an exception,
                // and `CheckContentAuthFlg` passes that empty string on.
                if (string.IsNullOrEmpty(path)) return string.Empty;

                //取得したfull_nameがアクセス可能なものか確認
                //pathの最後についているcontents.xmlを削除
                Uri filePath = new Uri(path);
                ContentInfo contentInfo;
                contentInfo = CommonUtil.ReadXmlFile<ContentInfo>(filePath.LocalPath);

                // Returns the grade as written in the XML, with no numeric check.
                return contentInfo.Grade;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }


        /// <summary>
        /// コンテンツ設定情報初期化
        /// </summary>
        public void ClearContentSettingInfo()
        {
            try
            {
                logger.Start();
                // The field is replaced by a fresh empty list, so any earlier reference to the old
                // list keeps the old entries.
                contentSettingStatus = null;
                contentSettingStatus = new List<ContentSetting>();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ROMローディング開始
        /// </summary>
        public void StartRomLoading()
        {
            try
            {
                logger.Start();
                // Polling is started on the `ContentScan` singleton, with `RomLoadingCallBack` as
                // the method it reports to.
                ContentScan.GetInstance().StartPolling(RomLoadingCallBack);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ROMローディング停止
        /// </summary>
        public void StopRomLoading()
        {
            try
            {
                logger.Start();
                // Stops the polling started by `StartRomLoading` on the same singleton instance.
                ContentScan.GetInstance().StopPolling();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツ情報取得
        /// </summary>
        /// <param name="content_id"></param>
        /// <returns></returns>
        public string GetAllContentInfo(string content_id)
        {
            try
            {
                logger.Start();
                // Returns the JSON-style string built by `IndexLogic` without changing it.
                return IndexLogic.GetAllContentInfo(content_id);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 更新表示駅のコンテンツ情報取得
        /// </summary>
        /// <returns></returns>
        public string GetUpdateContent()
        {
            try
            {
                logger.Start();
                // Takes no arguments, so the set of contents returned is decided by `IndexLogic`.
                return IndexLogic.GetUpdateContent();
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツ詳細参照用情報の取得
        /// </summary>
        /// <param name="grade"></param>
        /// <returns></returns>
        public string GetContentInstallationSituation(string content_id, string grade)
        {
            try
            {
                logger.Start();
                // Delegates with both the content ID and the grade.
                return IndexLogic.GetContentInstallationSituation(content_id, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 未認証コンテンツ一覧表示用(コンテンツアイコン変更のために使用)
        /// </summary>
        /// <returns></returns>
        public string GetDisplayUnapprovedContent()
        {
            try
            {
                logger.Start();
                // The flag is read fresh from the common info on each call and returned as its
                // integer text, for example "1".
                int displayUnapprovedContent = CommonUtil.GetCommonInfo().DisplayUnapprovedContent;
                return displayUnapprovedContent.ToString();
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 選択コンテンツ詳細情報取得
        /// </summary>
        /// <param name="content_id"></param>
        /// <returns></returns>
        public string GetContentDetailInfo(string content_id)
        {
            try
            {
                logger.Start();
                // The detail string is passed through as produced by `ContentDetailLogic`.
                return ContentDetailLogic.GetContentDetailInfo(content_id);

            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツ情報取得
        /// </summary>
        /// <param name="content_id"></param>
        /// <returns></returns>
        public string GetMaterialImage(string content_id)
        {
            try
            {
                logger.Start();
                // Delegates the image lookup for the given content ID, despite the summary text.
                return ContentDetailLogic.GetMaterialImage(content_id);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// インストール可能なコンテンツ情報取得
        /// </summary>
        /// <param name="content_id"></param>
        /// <returns></returns>
        public string GetContentInstallInfo(string content_id)
        {
            try
            {
                logger.Start();
                // Installable-content data is produced entirely by `ContentDetailLogic`.
                return ContentDetailLogic.GetContentInstallInfo(content_id);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツインストール
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        public void InstallContent(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // The browser control is passed so the install logic can work with the page, and
                // the final argument is fixed at false for this entry point.
                ContentDetailLogic.InstallContent(contentId, grade, wbb, false);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツダウンロードキャンセル
        /// </summary>
        public void CancelContentDownload()
        {
            try
            {
                logger.Start();
                // A new manager is created for each cancel call, so the cancellation must act on
                // state the manager shares beyond this instance.
                ContentsManager cm = new ContentsManager();
                cm.CancelContentDownload();
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ROMコンテンツインストール
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        public void InstallRomContent(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // The ROM install receives the browser control first, with a different argument
                // order from the online install.
                ContentDetailLogic.InstallRomContent(wbb, contentId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// Flashインストール対象学習かの判定を行う
        /// </summary>
        /// <returns></returns>
        public bool CheckInstallFlashPlayer(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // The flag is compared as text, so only exactly "1" returns true; null, "0" or "
                // 1" return false.
                string requiredFlashPlayer = CommonUtil.GetContentSetting(contentId, grade).RequiredFlashPlayer;
                int requiredFlagtrue = 1;
                return requiredFlashPlayer == requiredFlagtrue.ToString();
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// コンテンツ設定情報取得
        /// </summary>
        /// <returns></returns>
        public string GetContentSetting(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // The setting object is serialised back to JSON before it is returned to the page.
                return CommonUtil.ConvertEntity2Json<ContentSetting>(CommonUtil.GetContentSetting(contentId, grade));
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 試用ボタン制御
        /// </summary>
        /// <returns></returns>
        public string GetUseTrialFlg(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // The trial flag lookup returns a `ContentSetting`, which is serialised as JSON
                // like the full setting.
                return CommonUtil.ConvertEntity2Json<ContentSetting>(CommonUtil.GetUseTrialFlg(contentId, grade));
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// Flashインストール
        /// </summary>
        public void InstallFlashPlayer()
        {
            // Unlike most methods here, this has no logger bracket. The installer is started and
            // the method returns at once, without waiting for it to finish.
            try
            {
                //installer起動
                string installerFullName = CommonUtil.GetFullPathForPF("..\\..\\ExExe\\install_flash_player_ax.exe");

                Process process = new Process();
                process.StartInfo = new ProcessStartInfo(installerFullName);
                process.EnableRaisingEvents = true;
                process.Start();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // A `Win32Exception`, as raised when the launch is refused or cancelled, is logged
                // as a cancellation. Any other exception propagates unlogged.
                logger.Info("キャンセルしました。");
            }
        }

        /// <summary>
        /// VCRuntimeインストール
        /// </summary>
        public void InstallVCRuntime()
        {
            try
            {
                //installer起動
                string installerFullName = CommonUtil.GetFullPathForPF("..\\..\\ExExe\\vcredist_x86.exe");

                Process process = new Process();
                process.StartInfo = new ProcessStartInfo(installerFullName);
                process.EnableRaisingEvents = true;
                process.Start();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // As with the Flash installer, only a `Win32Exception` is caught and logged as a
                // cancellation.
                logger.Info("キャンセルしました。");
            }
        }

        /// <summary>
        /// 認証フラグ更新
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="authFlg"></param>
        /// <returns></returns>
        public bool UpdateAuthenticationFlg(string contentId, string grade, int authFlg, string specialAuthCode)
        {
            try
            {
                logger.Start();
                var contentIdAsGlobal = contentId;
                var gradeAsGlobal = grade;
                var authFlgAsGlobal = authFlg;
                var specialAuthCodeAsGlobal = specialAuthCode;
                // The arguments are forwarded in the same order, and the logic layer's boolean is
                // returned.
                return ContentDetailLogic.UpdateAuthenticationFlg(contentIdAsGlobal, gradeAsGlobal, authFlgAsGlobal, specialAuthCodeAsGlobal);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// アクセスコード更新
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public bool UpdateAuthCode(string contentId, string grade, string authCode, bool isSpecialAuthCode)
        {
            try
            {
                logger.Start();
                // `isSpecialAuthCode` is forwarded so the logic layer can choose how the code is
                // stored.
                return ContentDetailLogic.UpdateAuthCode(contentId, grade, authCode, isSpecialAuthCode);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// アクセスコード削除
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public bool ClearAuthCode(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // Removes the stored access code for the content and grade through the logic
                // layer.
                return ContentDetailLogic.ClearAuthCode(contentId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// インストールフラグ更新
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="isTrial">試用版にするかどうか</param>
        /// <returns></returns>
        public bool UpdateInstallFlg(string contentId, string grade, bool isTrial)
        {
            try
            {
                logger.Start();
                // `isTrial` decides whether the install flag marks the content as a trial.
                return ContentDetailLogic.UpdateInstallFlg(contentId, grade, isTrial);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 試用版利用フラグ更新
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public bool UpdateUseTrialFlg(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // Sets the trial-use flag for the content and grade, as the summary states.
                return ContentDetailLogic.UpdateUseTrialFlg(contentId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 返却処理
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public bool UpdateReturnConentsInfo(string contentId, string grade)
        {
            try
            {
                logger.Start();
                
                // The temp install files are deleted first. If that deletion throws, the return
                // update below is not run.
                DeleteTempInstallFile();
                return ContentDetailLogic.UpdateReturnConentsInfo(contentId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// （認証コードを入力せずに登録した場合の）教材ＩＤ・標準学力検査ＩＤを初期値に戻す
        /// </summary>
        /// <returns></returns>
        public bool UpdateInitialConentsInfo(string contentId, string materialId, string grade)
        {
            try
            {
                logger.Start();
                // The argument order here is content, material, grade, which differs from
                // `ClearContentMaterialId`.
                return ContentDetailLogic.UpdateInitialConentsInfo(contentId, materialId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 登録されている教材ＩＤ・標準学力検査ＩＤを削除する
        /// </summary>
        /// <returns></returns>
        public bool ClearContentMaterialId(string contentId, string grade)
        {
            try
            {
                logger.Start();
                // Delegates the removal of the stored material and standard IDs.
                return ContentDetailLogic.ClearContentMaterialId(contentId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// スタートアップパス更新
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public bool UpdateStartupPath(string contentId, string grade)
        {
            try
            {
                logger.Start();
                ContentsManager cm = new ContentsManager();
                // The base folder defaults to the manager's content destination path.
                String contentPath = cm.DstContentPath;

                ContentCommonLogic ccL = new ContentCommonLogic();

                // Contents identified by `IsPelbeniaSensei` use their dedicated destination folder
                // instead.
                if (ccL.IsPelbeniaSensei(contentId))
                {
                    // ひまわり先生は専用フォルダにしか更新しない
                    contentPath = cm.DstContentPathForPelbeniaSensei;
                }

                // The folder is walked up to the install root. A folder named `SubContents`
                // (case-insensitive) moves up two levels, then a folder named exactly `Contents`
                // moves up one more.
                DirectoryInfo di = new DirectoryInfo(contentPath);
                // Example: `D:\App\Contents\X\SubContents` becomes `D:\App\Contents`, and the next
                // check turns that into `D:\App`.
                if (di.Name.ToUpper() == @"SubContents".ToUpper()) di = di.Parent.Parent;
                // This comparison is case-sensitive, so a folder named "contents" is left as it
                // is.
                if (di.Name == "Contents") di = di.Parent;

                contentPath = di.FullName;
                // The normalised root folder, not the raw destination path, is what gets stored as
                // the startup path.
                return ContentDetailLogic.UpdateStartupPath(contentId, grade, contentPath);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// オンラインスタートアップパス更新
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="webStartupPath"></param>
        /// <returns></returns>
        public bool UpdateOnlineStartupPath(string contentId, string grade, string webStartupPath)
        {
            try
            {
                logger.Start();
                // The web path is stored as given, with no normalisation like the local startup
                // path receives.
                return ContentDetailLogic.UpdateOnlineStartupPath(contentId, grade, webStartupPath);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ネット上の認證FLG取得
        /// </summary>
        /// <param name="contentId"></param>
        /// <returns></returns>
        public string GetContentAuthFlg(string contentId)
        {
            try
            {
                logger.Start();
                // Fetches the authorisation flag for the content through `ContentDetailLogic` and
                // returns its string.
                return ContentDetailLogic.GetContentAuthFlg(contentId);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 標準学力検査・教材設定情報更新
        /// </summary>
        /// <param name="contentId"></param>
        /// <param name="grade"></param>
        /// <param name="standardId"></param>
        /// <param name="materialId"></param>
        /// <returns></returns>
        public bool UpdateStandardMaterialSetting(string contentId, string grade, string standardId, string materialId)
        {
            try
            {
                logger.Start();

                bool isSuccess = true;
                // In PC mode the values are only appended to the in-memory list through
                // `SetContentSetting`. Nothing is written to the database.
                if (CommonUtil.GetStartupMode() == (int)CommonConst.PF_Mode.PF_MODE_PC)//pcダウンロード用
                {
                    SetContentSetting(contentId, grade, materialId, standardId);
                    return isSuccess;
                }
                // Outside PC mode the database update runs. Its return value is ignored, and true
                // is returned unless an exception occurs.
                ContentDetailLogic.UpdateStandardMaterialSetting(contentId, grade, standardId, materialId);
                return isSuccess;
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// 更新データベース一時フォルダ書き込み
        /// </summary>
        public void WriteTempFolderSql()
        {
            try
            {
                logger.Start();
                // The accumulated in-memory settings are handed over, so `SetContentSetting` must
                // have been called for them to be included.
                CommonUtil.WriteTempFolderSql(contentSettingStatus);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ネット用更新データベース一時フォルダ書き込み
        /// </summary>
        public void WriteTempFolderOnline()
        {
            try
            {
                logger.Start();
                // Unlike the SQL variant, this takes no in-memory state and relies entirely on
                // `CommonUtil`.
                CommonUtil.WriteTempFolderOnline();
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// ROMインストールフォルダ追加
        /// </summary>
        public void WriteRomContentInstallFolder()
        {
            // The writer is declared outside try so that finally can close it whether or not
            // writing succeeds.
            StreamWriter sw = null;

            try
            {
                logger.Start();
                // The path ends with a backslash, so plain string concatenation below builds valid
                // file paths.
                string tmpFilePath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), "tmp\\");
                ContentSetting contentSetting = new ContentSetting();
                // `contentSettingStatus` must hold at least one entry. With none, this branch only
                // logs, and the `[0]` access below throws, which is logged and rethrown.
                if (contentSettingStatus == null || contentSettingStatus.Count == 0)
                {
                    logger.Info("contentSettingStatus is null");
                }
                else
                {
                    logger.Info(string.Format("contentId:{0},grade;{1}",contentSettingStatus[0].ContentId,contentSettingStatus[0].Grade));
                }
                string strDiscIds = "";
                // For "digikan" and "digikei", every entry contributes a disc ID. All other
                // content IDs use only the first entry.
                if (contentSettingStatus[0].ContentId == "digikan" ||
                    contentSettingStatus[0].ContentId == "digikei")
                {
                    string befor_discId = "";
                    string discId = "";
                    int idx = 0;
                    foreach (ContentSetting cs in contentSettingStatus)
                    {
                        // The disc ID is looked up again through `ContentDetailLogic` for each
                        // entry's content and grade, rather than read from the entry's stored
                        // `DiscId`.
                        discId =
                            ContentDetailLogic.GetMultiInstallFlgAndDiscId(contentSettingStatus[idx].ContentId,
                                                                           contentSettingStatus[idx].Grade.ToString())
                                              .DiscId.ToString();
                        // Only a disc ID that differs from the previous one is added, so only
                        // consecutive repeats collapse. For example, IDs 1, 1, 2, 1 give "1|2|1".
                        if (befor_discId != discId)
                        {
                            // The first ID is written without a separator, and each later new ID
                            // is joined with "|".
                            if (befor_discId == "")
                            {
                                strDiscIds = discId;
                            }
                            else
                            {
                                strDiscIds = strDiscIds + "|" + discId;
                            }
                        }
                        befor_discId = discId;
                        idx++;
                    }
                }
                else
                {
                    // Single-content case: the output is just the first entry's disc ID.
                    strDiscIds =
                        ContentDetailLogic.GetMultiInstallFlgAndDiscId(contentSettingStatus[0].ContentId,
                                                                       contentSettingStatus[0].Grade.ToString()).DiscId.
                                           ToString();
                }
                //tmpフォルダのログ(installContent.txt)作成 
                sw = new StreamWriter(tmpFilePath + "installContent.txt", false);
                // The file is opened in overwrite mode, so each call replaces the previous content
                // with a single line of disc IDs.
                sw.WriteLine(strDiscIds);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                if (sw != null)
                {
                    // Closing here releases the file even when an exception occurred after it was
                    // opened.
                    sw.Close();
                }
                logger.End();
            }
        }
        /// <summary>
        /// インストール用一時ファイル削除
        /// </summary>
        public void DeleteTempInstallFile()
        {
            try
            {
                logger.Start();

                // This is the same `tmp` folder that `WriteRomContentInstallFolder` writes
                // `installContent.txt` into.
                string tmpFilePath = Path.Combine(CommonUtil.GetAppDataDefaultUser(), 
                                                 "tmp\\");


                // Each of the four files is removed only if present, so a missing file is not an
                // error and the remaining files are still checked.
                if (File.Exists(tmpFilePath + "update.sql"))
                {
                    File.Delete(tmpFilePath + "update.sql");
                }
                if (File.Exists(tmpFilePath + "installContent.txt"))
                {
                    File.Delete(tmpFilePath + "installContent.txt");
                }
                if (File.Exists(tmpFilePath + "installSubContent.txt"))
                {
                    File.Delete(tmpFilePath + "installSubContent.txt");
                }
                if (File.Exists(tmpFilePath + "startInstaller.txt"))
                {
                    File.Delete(tmpFilePath + "startInstaller.txt");
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }

        /// <summary>
        /// アップデートフラグの設定
        /// </summary>
        /// <param name="getContentId"></param>
        /// <param name="getGrade"></param>
        /// <returns></returns>
        public bool UpdateContentUpdateFlg(string getContentId, string getGrade)
        {
            try
            {
                logger.Start();
                var contentId = getContentId;
                var grade = getGrade;
                // Copies the arguments into locals and delegates the update-flag change, returning
                // the logic layer's result.
                return ContentDetailLogic.UpdateContentUpdateFlg(contentId, grade);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                logger.End();
            }
        }


    }
}
