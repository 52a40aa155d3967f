/*
 * Turns page images received as data URIs into bitmaps and prints them from a preview dialog.
 * Print decodes the images and gets a document with paper and orientation set by
 * CreatePrintDocument. It then wires BeginPrint, PrintPage and EndPrint handlers that share one
 * page counter across preview and printing runs. The bitmaps stay alive until the dialog closes
 * and are disposed in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using PF.CustomControl;

namespace PF.Util
{
    /// <summary>
    /// 印刷処理
    /// </summary>
    public class PrintHelper
    {
        /// <summary>ロガー</summary>
        private ILogger logger = LoggerPool.GetLogger();

        #region 印刷
        /// <summary>
        /// ページごとの画像を印刷プレビューに表示し、そこから印刷する
        /// </summary>
        /// <param name="imageDataUris">ページごとの画像(データURI)</param>
        /// <param name="sizeWidth">画像の印刷幅(1/100インチ、倍率1のとき)</param>
        /// <param name="sizeHeight">画像の印刷高さ(1/100インチ、倍率1のとき)</param>
        /// <param name="printOrientation">用紙の向き(0:横、1:縦)</param>
        /// <param name="printMagnification">印刷倍率</param>
        /// <param name="printMarginTop">上余白(1/100インチ)</param>
        /// <param name="printMarginLeft">左余白(1/100インチ)</param>
        /// <param name="paperName">用紙名(A4、A3、B4、B5)</param>
        /// <param name="paperFitType">用紙合わせ(1:余白の内側に合わせる、それ以外:印刷倍率)</param>
        public void Print(List<string> imageDataUris, int sizeWidth, int sizeHeight,
                          int printOrientation, double printMagnification, float printMarginTop, float printMarginLeft,
                          string paperName, int paperFitType)
        {
            List<Image> pages = new List<Image>();
            try
            {
                logger.Start();

                // 「;」と「,」で分割したBase64文字列を画像にする
                foreach (string imageDataUri in imageDataUris)
                {
                    // For "data:image/png;base64,AAAA", the split on ';' yields "base64,AAAA" and
                    // the split on ',' leaves "AAAA", which is the part decoded to a bitmap.
                    pages.Add(CommonUtil.Base64StringToBitmap(imageDataUri.Split(';')[1].Split(',')[1]));
                }

                using (PrintDocument printDocument = CreatePrintDocument(paperName, printOrientation))
                using (SelectPrintPreviewDialog dialog = new SelectPrintPreviewDialog(pages.Count))
                {
                    // 印刷ごとに先頭(ページ指定時は開始ページ)から描画する
                    int pageIndex = 0;
                    // Resets the shared counter at every run, so a preview followed by a real
                    // print both start at the right page; with pages 2–3 chosen, FromPage 2 gives
                    // index 1.
                    printDocument.BeginPrint += (sender, e) =>
                        pageIndex = printDocument.PrinterSettings.PrintRange == PrintRange.SomePages ? printDocument.PrinterSettings.FromPage - 1 : 0;
                    printDocument.PrintPage += (sender, e) =>
                    {
                        double magnification = printMagnification;
                        // With fit mode 1 the scale is the smaller of the width and height ratios
                        // of the area inside the margins, each margin counted on both sides; e.g.
                        // a page of 827×1169, margins of 50 and an image of 700×1000 give
                        // min(727/700, 1069/1000) ≈ 1.039.
                        if (paperFitType == 1)
                        {
                            // 縦横比を保って余白の内側に収める
                            magnification = Math.Min((e.PageBounds.Width - printMarginLeft * 2) / sizeWidth,
                                                     (e.PageBounds.Height - printMarginTop * 2) / sizeHeight);
                        }
                        e.Graphics.DrawImage(pages[pageIndex], printMarginLeft, printMarginTop,
                                             (float)(sizeWidth * magnification), (float)(sizeHeight * magnification));

                        pageIndex++;
                        // Stops at ToPage when a range is chosen, otherwise after the last image;
                        // with pages 2–3 the index reaches 3 after drawing pages[2], and printing
                        // ends.
                        e.HasMorePages = pageIndex < (printDocument.PrinterSettings.PrintRange == PrintRange.SomePages ? printDocument.PrinterSettings.ToPage : pages.Count);
                    };
                    // プレビュー作成後は印刷コントローラを元に戻す(Mono のプレビューは戻さず、印刷もプレビューになるため)
                    PrintController printController = printDocument.PrintController;
                    printDocument.EndPrint += (sender, e) =>
                    {
                        // Only a preview run triggers the restore, and BeginInvoke queues it on
                        // the dialog's thread instead of assigning it inside the EndPrint event.
                        if (printDocument.PrintController.IsPreview) dialog.BeginInvoke((Action)(() => printDocument.PrintController = printController));
                    };

                    // 印刷プレビューを表示する(印刷はプレビューから行う)
                    dialog.Document = printDocument;
                    dialog.ShowDialog();
                }
            }
            finally
            {
                // Runs even when decoding or printing throws, so every bitmap decoded so far is
                // released.
                pages.ForEach(page => page.Dispose());
                logger.End();
            }
        }
        #endregion

        #region 印刷ドキュメント作成
        /// <summary>
        /// 用紙と用紙の向きを設定した印刷ドキュメントを作成する
        /// </summary>
        /// <param name="paperName">用紙名(A4、A3、B4、B5。B4・B5はJIS)</param>
        /// <param name="printOrientation">用紙の向き(0:横、1:縦)</param>
        /// <returns>印刷ドキュメント</returns>
        private static PrintDocument CreatePrintDocument(string paperName, int printOrientation)
        {
            // Paper and orientation go into DefaultPageSettings, so every page of the document
            // uses them; any orientation value other than 0 gives portrait.
            PrintDocument printDocument = new PrintDocument();

            // プリンタの用紙から用紙名で探す(B判は「B4 (JIS)」等の名前)
            foreach (PaperSize paperSize in printDocument.PrinterSettings.PaperSizes)
            {
                // Accepts the exact name or the name with " (JIS)" appended, ignoring case; the
                // first match wins, and with no match the printer's default paper size stays.
                if (string.Equals(paperSize.PaperName, paperName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(paperSize.PaperName, paperName + " (JIS)", StringComparison.OrdinalIgnoreCase))
                {
                    printDocument.DefaultPageSettings.PaperSize = paperSize;
                    break;
                }
            }

            // PDF保存(SaveImage)と同じく 0:横、1:縦
            printDocument.DefaultPageSettings.Landscape = printOrientation == 0;

            return printDocument;
        }
        #endregion
    }
}
