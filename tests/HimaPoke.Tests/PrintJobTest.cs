/*
 * Runs a two-page print job through PrintHelper on its own STA thread. A WinForms timer on that
 * thread polls for the preview dialog. Once the dialog appears, the timer records the dialog's
 * layout, blanks the copy count and invokes the print handler by reflection. The main thread then
 * joins the worker and checks that no exception escaped and that the preview sat to the right of
 * the operation area. Finally it polls the PDF folder for a new non-empty file and reads its page
 * count and paper size with pdfinfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PF.Util;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// 印刷: ページの画像を PrintHelper が印刷プレビューに出し、そこから CUPS の PDF プリンタ(cups-pdf)へ印刷する。
    /// BridgeContent.ContentsTop の Print/MultiPrint はページの文書に重ね表示を足してから PrintHelper を呼ぶが、
    /// Mono の WebBrowser には文書が無いため、ここでは PrintHelper を直接呼ぶ。
    /// </summary>
    public class PrintJobTest
    {
        /// <summary>
        /// Builds a 400×300 PNG filled with one colour and returns it as a base64 data URI, the
        /// page form handed to PrintHelper; the two pages differ only in colour.
        /// </summary>
        private static string PageDataUri(Color color)
        {
            using (var bitmap = new Bitmap(400, 300))
            using (var stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(stream, ImageFormat.Png);
                // The PNG bytes are read while the stream is still open, so the URI is built
                // inside the using block.
                return "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
            }
        }

        [Fact]
        public void TwoPageJobPrintedFromThePreviewGivesATwoPagePdf()
        {
            var pf = new PfRootCopy();
            string pdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(pdfFolder);
            // Files already present are remembered so the later search only accepts a PDF created
            // by this job.
            var before = new HashSet<string>(Directory.GetFiles(pdfFolder));
            string cwd = Directory.GetCurrentDirectory();
            Exception error = null;
            bool previewOpened = false;
            // These are written on the worker thread and read only after Join, which orders the
            // reads after the writes.
            int previewLeft = 0, operationAreaRight = 0;

            // The preview is a modal WinForms dialog, so it runs on a separate thread set to STA
            // before Start, not on the test thread.
            var thread = new Thread(() =>
            {
                try
                {
                    // プレビューの画像はexeのフォルダからの相対パスで読まれる
                    Directory.SetCurrentDirectory(pf.PathOf("bin", "viewer"));
                    // A WinForms timer ticks through this thread's message loop, which the modal
                    // preview keeps pumping while Print blocks.
                    var timer = new System.Windows.Forms.Timer { Interval = 500 };
                    timer.Tick += (s, e) =>
                    {
                        // The dialog type is only touched through reflection here, so it is found
                        // by its type name among the open forms.
                        var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "SelectPrintPreviewDialog");
                        if (dialog != null)
                        {
                            // Stopped first so a later tick cannot press print a second time.
                            timer.Stop();
                            previewOpened = true;
                            // プレビューは画面の倍率で広げた操作エリアの右に置かれる
                            previewLeft = ((PrintPreviewDialog)dialog).PrintPreviewControl.Left;
                            operationAreaRight = ((Control)dialog.GetType().GetField("operationArea", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Right;
                            // 部数を消したままの印刷は1部
                            ((TextBox)dialog.GetType().GetField("tbCopyCount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = "";
                            // プレビューの「印刷」ボタン
                            dialog.GetType().GetMethod("pbPrint_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                                .Invoke(dialog, new object[] { null, EventArgs.Empty });
                        }
                    };
                    timer.Start();
                    // Blocks until the preview dialog closes, which happens after the timer's
                    // print call.
                    new PrintHelper().Print(new List<string> { PageDataUri(Color.Red), PageDataUri(Color.Blue) },
                        400, 300, 1, 1.0, 50f, 50f, "A4", 0);
                    timer.Dispose();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    // Restored on every path because the working directory is process-wide and
                    // other code resolves relative paths from it.
                    Directory.SetCurrentDirectory(cwd);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The 60-second limit keeps a preview that never closes from hanging the run.
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "印刷プレビューが閉じない");
            Assert.Null(error);
            Assert.True(previewOpened);
            Assert.True(previewLeft >= operationAreaRight, previewLeft + " < " + operationAreaRight);

            // cups-pdf が書き出したPDFのページ数
            string pdf = null;
            // Up to 120 polls of 500 ms, about 60 seconds, for the PDF to appear; a zero-length
            // file is still being written and is skipped.
            for (int i = 0; i < 120 && pdf == null; i++)
            {
                Thread.Sleep(500);
                pdf = Directory.GetFiles(pdfFolder, "*.pdf").FirstOrDefault(f => !before.Contains(f) && new FileInfo(f).Length > 0);
            }
            Assert.NotNull(pdf);
            // Extra pause so the writer can finish the file before pdfinfo reads it.
            Thread.Sleep(1000);
            var info = new ProcessStartInfo("pdfinfo", "\"" + pdf + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Two pages match the red page and the blue page passed to Print.
                Assert.Matches(@"Pages:\s+2\n", output);
                // 縦向き(1)のA4
                Assert.Contains("595 x 841 pts (A4)", output);
            }
        }
    }
}
