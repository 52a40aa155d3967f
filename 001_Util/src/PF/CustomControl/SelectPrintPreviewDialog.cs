/*
 * Replaces the stock print preview toolbar with a side panel where the user picks a printer, a
 * copy count, color and paper size, then prints directly or through the system print dialog.
 * LoadForm runs once, on the first OnLoad, scaling every panel control by a screen magnification
 * and swapping in images chosen by screen resolution. The copy-count text drives the enabled state
 * and images of the "+" and "-" buttons. The page label's "n / total" text is the shared page
 * state: its TextChanged handler moves PrintPreviewControl.StartPage and refreshes the page
 * buttons. Both print paths rebuild PrinterSettings and PageSettings from the combo boxes, assign
 * them to Document, and close the dialog after printing while AutoClose is true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using PF.Util;

namespace PF.CustomControl {
    /// <summary>
    /// 印刷プレビュー機能。
    /// </summary>
    internal class SelectPrintPreviewDialog : PrintPreviewDialog {
        /// <summary>画像格納パス</summary>
        private const string ImgPathBase        = "../../Img/printPreview";
        /// <summary>最大印刷枚数</summary>
        private const string MaxCopyCount       = "999";

        /// <summary>
        /// Left-hand panel holding every print-setting control; its width after scaling in LoadForm
        /// decides where the preview control starts.
        /// </summary>
        private Panel     operationArea;
        /// <summary>
        /// Its text is the only source of the copy count; both print paths parse it, and the "+"
        /// and "-" handlers rewrite it as a decimal string.
        /// </summary>
        private TextBox   tbCopyCount;
        private ComboBox  cbPrinter;
        private ComboBox  cbColor;
        private ComboBox  cbSize;
        private Label     lblCoppyCount;
        private Label     lblPrinter;
        private PictureBox pbTitle;
        private Label     lblSize;
        private Label     lblColor;
        private PictureBox picButtonMinus;
        private PictureBox picButtonPlus;
        /// <summary>
        /// Clicking this label opens the system print dialog path (printerSelectAndPrint) instead
        /// of printing directly.
        /// </summary>
        private Label     lblButtonSystemPrint;

        /// <summary>
        /// 印刷設定部分の幅。
        /// </summary>
        private const int OperationAreaWidth = 212;

        /// <summary>
        /// 印刷プレビュー部分の左右の余白。
        /// </summary>
        private const int PreviewControlMargin = 4;

        /// <summary>
        /// 新規画面ロードフラグ。
        /// </summary>
        private bool newLoad = true;
        /// <summary>印刷画面自動遷移用フラグ</summary>
        private Boolean closeFlg = true;
        /// <summary>
        /// Defaults to true, so both print paths close the preview after Document.Print; setting it
        /// false keeps the preview open after printing.
        /// </summary>
        public Boolean AutoClose
        {
            get { return closeFlg; }
            set { closeFlg = value; }
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public SelectPrintPreviewDialog(int pageNum) {
            // The controls must exist before the constructor returns, but all scaling and data
            // filling waits for LoadForm at first load.
            InitializeComponent();

            // Shown code never reads the page count from the preview control; the page label, the
            // page buttons and the system dialog's page range all use this value, e.g. 3 shows "1
            // / 3" at load.
            totalPageCount = pageNum;
        }

        /// <summary>
        ///  画面ロード時イベント。
        /// </summary>
        protected override void OnLoad( EventArgs e ) {
            // The guard matters because LoadForm multiplies current sizes rather than setting
            // them; a second run at magnification 1.5 would turn a 180 px button into 270 and then
            // 405 px.
            if ( newLoad ) {
                LoadForm();
                newLoad = false;
            }

            // LoadForm runs before base.OnLoad, so the custom layout and toolbar changes are
            // already in place when the Load event is raised.
            base.OnLoad( e );
        }

        /// <summary>
        /// システムダイアログかボタン文言押下時イベント。
        /// </summary>
        private void printerSelectAndPrint(object sender, EventArgs e) {
            // Handler shared by the system-print label and the replacement toolbar button; with no
            // Document there is nothing to print, so it returns quietly.
            if(Document == null) return;

            using(PrintDialog printDialog = new PrintDialog()) {
                // AllowSomePages lets the user narrow the range inside the dialog; the range
                // offered is bounded by MinimumPage and MaximumPage set below.
                printDialog.AllowSomePages = true;
                printDialog.UseEXDialog = true;

                // 印刷設定をもとにプリンタ設定を作成。
                PrinterSettings printerSettings;
                printerSettings = new PrinterSettings();
                // Relies on a printer being selected in cbPrinter, which LoadForm normally sets to
                // the system default printer.
                printerSettings.PrinterName = cbPrinter.SelectedItem.ToString();
                // Empty or unparsable text falls back to 1 copy; MaxLength 3 keeps typed values
                // within short range, e.g. "12" gives 12 copies.
                printerSettings.Copies = short.TryParse(tbCopyCount.Text, out short copies) ? copies : (short)1;
                printerSettings.MinimumPage = 1;
                // The range is the whole document: with 5 pages the dialog opens with pages 1 to 5
                // preselected.
                printerSettings.MaximumPage = this.totalPageCount;
                printerSettings.FromPage = printerSettings.MinimumPage;
                printerSettings.ToPage = printerSettings.MaximumPage;
                // The orientation is captured here and copied into the freshly built PageSettings,
                // so landscape documents stay landscape while color and paper are rebuilt.
                var landscape = Document.DefaultPageSettings.Landscape;
                Document.PrinterSettings = printerSettings;
                printDialog.Document = Document;

                // プリンタ設定の情報をもとにページ設定を作成。
                PageSettings pageSettings = new PageSettings();
                pageSettings.Landscape = landscape;
                // Color is true only when the "カラー" item is chosen; any other item, the monochrome
                // one, gives false.
                if(cbColor.SelectedItem.ToString() == "カラー") {
                    pageSettings.Color = true;
                }
                else {
                    pageSettings.Color = false;
                }

                var paperSizeName = cbSize.SelectedItem.ToString();
                // Scans the chosen printer's paper list for the first entry whose Kind matches the
                // selected name. Inside the switch, continue moves to the next paper size, while
                // break leaves only the switch, so isFound is needed to end the loop. If nothing
                // matches, pageSettings keeps its default paper size.
                foreach(PaperSize paperSize in printerSettings.PaperSizes) {
                    var isFound = false;
                    switch(paperSizeName) {
                        case "A4":
                            if(paperSize.Kind != PaperKind.A4) continue;

                            pageSettings.PaperSize = paperSize;
                            isFound = true;
                            break;
                        case "A3":
                            if(paperSize.Kind != PaperKind.A3) continue;

                            pageSettings.PaperSize = paperSize;
                            isFound = true;
                            break;
                        case "B4":
                            if(paperSize.Kind != PaperKind.B4) continue;

                            pageSettings.PaperSize = paperSize;
                            isFound = true;
                            break;
                        case "B5":
                            if(paperSize.Kind != PaperKind.B5) continue;

                            pageSettings.PaperSize = paperSize;
                            isFound = true;
                            break;
                    }

                    if(isFound) break;
                }

                // printDialog.Document is the same object as Document, so these page settings are
                // what the dialog starts from.
                printDialog.Document.DefaultPageSettings = pageSettings;

                // システム印刷画面を表示
                if(printDialog.ShowDialog() == DialogResult.OK) {
                    // Reached only when the dialog returns OK; on cancel the settings assigned
                    // above stay on Document but nothing is printed or closed.
                    Document = printDialog.Document;
                    Document.Print();
                    if (this.closeFlg)
                    {
                        ClosePrintDialog(); // 印刷が実行されたら印刷プレビューを閉じる。
                    }
                }
            }
        }

        /// <summary>
        /// 「印刷」ボタン押下時イベント。
        /// </summary>
        private void pbPrint_Click(object sender, EventArgs e) {
            // 印刷設定をもとにプリンタ設定を作成。
            PrinterSettings printerSettings;
            // Same settings build as the system-dialog path but with no page range and no dialog,
            // so it prints straight to the chosen printer; Document must already be set.
            printerSettings = new PrinterSettings();
            printerSettings.PrinterName = cbPrinter.SelectedItem.ToString();
            printerSettings.Copies = short.TryParse(tbCopyCount.Text, out short copies) ? copies : (short)1;
            // Orientation is kept from the document's current page settings, as in the
            // system-dialog path.
            var landscape = Document.DefaultPageSettings.Landscape;
            Document.PrinterSettings = printerSettings;

            // プリンタ設定の情報をもとにページ設定を作成。
            PageSettings pageSettings = new PageSettings();
            pageSettings.Landscape = landscape;
            if(cbColor.SelectedItem.ToString() == "カラー") {
                pageSettings.Color = true;
            }
            else {
                pageSettings.Color = false;
            }

            var paperSizeName = cbSize.SelectedItem.ToString();
            // Same first-match paper lookup as the system-dialog path; these names must match the
            // items added to cbSize in LoadForm.
            foreach(PaperSize paperSize in printerSettings.PaperSizes) {
                var isFound = false;
                switch(paperSizeName) {
                    case "A4":
                        if(paperSize.Kind != PaperKind.A4) continue;

                        pageSettings.PaperSize = paperSize;
                        isFound = true;
                        break;
                    case "A3":
                        if(paperSize.Kind != PaperKind.A3) continue;

                        pageSettings.PaperSize = paperSize;
                        isFound = true;
                        break;
                    case "B4":
                        if(paperSize.Kind != PaperKind.B4) continue;

                        pageSettings.PaperSize = paperSize;
                        isFound = true;
                        break;
                    case "B5":
                        if(paperSize.Kind != PaperKind.B5) continue;

                        pageSettings.PaperSize = paperSize;
                        isFound = true;
                        break;
                }

                if(isFound) break;
            }

            Document.DefaultPageSettings = pageSettings;

            // Prints with the settings just assigned; the preview then closes only while closeFlg
            // is true.
            Document.Print();
            if (this.closeFlg)
            {
                ClosePrintDialog(); // 印刷が実行されたら印刷プレビューを閉じる。
            }
        }

        /// <summary>
        /// 「部数」入力時イベント。
        /// </summary>
        private void tbCopyCount_KeyPress(object sender, KeyPressEventArgs e) {
            // 文字が数字かを判定し、数字以外の入力を受け付けない。
            // 全選択時の数値0入力は不可。
            if('0' > e.KeyChar || e.KeyChar > '9') {
                // BackSpaceは認める。
                if(e.KeyChar != 8) {
                    // Any key other than a digit or Backspace (char code 8) is swallowed; only
                    // keystrokes are filtered here, so the parse calls elsewhere keep their
                    // fallbacks.
                    e.Handled = true;    //この入力を無効にする
                    return;
                }
            }
            // Stops the text from becoming "0": typing 0 over fully selected "12" is rejected, and
            // so is 0 in an empty box, where SelectionLength 0 equals Length 0, while 0 after "1"
            // gives "10".
            if( tbCopyCount.SelectionLength == tbCopyCount.Text.Length 
             && e.KeyChar == '0' ) {
                e.Handled = true;    //この入力を無効にする
            }
        }

        /// <summary>
        /// 「部数」変更時イベント。
        /// </summary>
        private void tbCopyCount_TextChanged(object sender, EventArgs e) {
            // Runs for typed input and for the "+" and "-" handlers alike, since both change Text.
            this.SetEnabledPlusMinusButton();
        }

        /// <summary>
        /// 「+」ボタン押下時イベント。
        /// </summary>
        private void picButtonPlus_Click(object sender, EventArgs e) {
            // 押せば+1される。
            // 上限値の場合は何もしない。

            string num = tbCopyCount.Text;
            // Empty text becomes "1", "999" stays unchanged, and anything else goes up by one,
            // e.g. "41" becomes "42"; the Text assignment raises TextChanged, so "998" to "999"
            // disables "+".
            if(num == "") {
                num = "1";
            }
            else if(num == MaxCopyCount) {
                // 加算しない。
            }
            else {
                // Only numeric text reaches this parse, since KeyPress blocks other typed
                // characters.
                num = (int.Parse(num) + 1).ToString();
            }

            tbCopyCount.Text = num;
        }
        
        /// <summary>
        /// 「-」ボタン押下時イベント。
        /// </summary>
        private void picButtonMinus_Click(object sender, EventArgs e) {
            // 押せば-1される。
            // 下限値の場合は何もしない。

            string num = tbCopyCount.Text;
            // "1" is the floor, and empty text is also reset to "1"; "2" becomes "1", which then
            // disables "-" through TextChanged.
            if(num == "" || num == "1") {
                num = "1";
            }
            else {
                num = (int.Parse(num) - 1).ToString();
            }

            tbCopyCount.Text = num;
        }

        /// <summary>
        /// プリンタ選択時イベント。
        /// </summary>
        private void cbPrinter_SelectedIndexChanged(object sender, EventArgs e) {
            // A temporary PrintDocument is used only to read the selected printer's capabilities.
            // This handler also fires when LoadForm preselects the default printer, which is how
            // cbColor first gets its items.
            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = cbPrinter.SelectedItem.ToString();

            // The color list is rebuilt per printer: "カラー" appears only for color-capable
            // printers, and "モノクロ" is always the last item.
            cbColor.Items.Clear();
            if(pd.PrinterSettings.SupportsColor) {
                cbColor.Items.Add("カラー");
            }
            cbColor.Items.Add("モノクロ");

            // 出力の有無にかかわらずカラーが対応していたらカラー、非対応だったらモノクロを初期値に格納する。
            cbColor.SelectedIndex = 0;
            // Index 1 exists only when both items were added, and it is chosen when the printer
            // defaults to monochrome, e.g. a color printer set to gray gets "モノクロ", while a
            // mono-only printer has its single item at index 0.
            if(pd.PrinterSettings.DefaultPageSettings.Color == false && cbColor.Items.Count == 2) {
                cbColor.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// 「キャンセル」ボタン押下時イベント。
        /// </summary>
        private void pbCansel_Click(object sender, EventArgs e) {
            // 画面を閉じる。
            ClosePrintDialog();
        }

        /// <summary>
        /// 「+」ボタンマウス押下時イベント。
        /// </summary>
        private void picButtonPlus_MouseDown(object sender, MouseEventArgs e) {
            // The MouseDown handlers load the "_pressed" image variant and the MouseUp handlers
            // reload the normal one, through ChangeImageByMouseClick.
            ChangeImageByMouseClick(sender, "btn_zoom_inc.png", true);
        }

        /// <summary>
        /// 「+」ボタンマウス押下解除時イベント。
        /// </summary>
        private void picButtonPlus_MouseUp(object sender, MouseEventArgs e) {
            ChangeImageByMouseClick(sender, "btn_zoom_inc.png", false);
        }

        /// <summary>
        /// 「-」ボタンマウス押下時イベント。
        /// </summary>
        private void picButtonMinus_MouseDown(object sender, MouseEventArgs e) {
            ChangeImageByMouseClick(sender, "btn_zoom_dec.png", true);
        }

        /// <summary>
        /// 「-」ボタンマウス押下解除時イベント。
        /// </summary>
        private void picButtonMinus_MouseUp(object sender, MouseEventArgs e) {
            ChangeImageByMouseClick(sender, "btn_zoom_dec.png", false);
        }

        /// <summary>
        /// 「印刷」ボタンマウス押下時イベント。
        /// </summary>
        private void pbPrint_MouseDown(object sender, MouseEventArgs e) {
            ChangeImageByMouseClick(sender, "btn_print.png", true);
        }

        /// <summary>
        /// 「印刷」ボタンマウス押下解除時イベント。
        /// </summary>
        private void pbPrint_MouseUp(object sender, MouseEventArgs e) {
            ChangeImageByMouseClick(sender, "btn_print.png", false);
        }

        /// <summary>
        /// 「キャンセル」ボタンマウス押下時イベント。
        /// </summary>
        private void pbCancel_MouseDown(object sender, MouseEventArgs e) {
            ChangeImageByMouseClick(sender, "btn_cancel.png", true);
        }

        /// <summary>
        /// 「キャンセル」ボタンマウス押下解除時イベント。
        /// </summary>
        private void pbCancel_MouseUp(object sender, MouseEventArgs e) {
            ChangeImageByMouseClick(sender, "btn_cancel.png", false);
        }

        /// <summary>
        /// 画面ロード時の初期化処理。
        /// </summary>
        private void LoadForm() {
            // Each size, position and font below is multiplied by screenMagnification, so this
            // method must run once only and before any other layout changes.
            this.BackColor = ColorTranslator.FromHtml("#FFF7D6");

            // Acts as a plain multiplier on designer values, e.g. at 1.5 the panel width 212
            // becomes 318.
            double screenMagnification = CommonUtil.GetScreenMagnificationFromBaseSize();       

            // 印刷プレビュー用パネル作成部分
            this.sceenResolution = CommonUtil.GetScreenResolution();

            // The inherited preview control is repositioned to fill the space right of the
            // settings panel.
            PrintPreviewControl panelControl = this.PrintPreviewControl;
            int width = this.Width;
            int height = this.Height;

            // 印刷関連設定部分
            panelControl.Anchor = AnchorStyles.None;
            // With magnification 1.5 the panel is 318 px wide, the preview starts at x 319 and is
            // 322 px narrower than the form, with a 4 px top offset and 8 px less height.
            operationArea.Width = (int) Math.Round(OperationAreaWidth * screenMagnification, MidpointRounding.AwayFromZero);
            panelControl.Size = new Size(width - (operationArea.Width + PreviewControlMargin), height - 8);
            panelControl.Location = new Point(operationArea.Width + 1, 4);
            panelControl.AutoSize = true;
            panelControl.BackColor = ColorTranslator.FromHtml("#4D4D4D");

            // デフォルトの印刷ボタンを再度描画(イベント再登録のため)
            ToolStrip tools = this.Controls[this.Controls.Count - 1] as ToolStrip;
            // Treats the last child control as the base dialog's toolbar; if it is not a
            // ToolStrip, the ToolBar controls are hidden instead.
            if (tools == null) {
                // Mono の PrintPreviewDialog は ToolStrip ではなく ToolBar を持つため、それを非表示にする
                foreach (Control control in this.Controls) {
                    if (control is ToolBar) {
                        control.Visible = false;
                    }
                }
            }
            else {
                // The new button copies the first toolbar item's image and tooltip but routes
                // clicks to printerSelectAndPrint; the original item is removed and a separator
                // follows the new one.
                ToolStripButton printDocumentButton = new ToolStripButton();
                ToolStripSeparator printDocumentSeparator = new ToolStripSeparator();
                printDocumentButton.Image = tools.Items[0].Image.Clone() as Image;
                printDocumentButton.ToolTipText = tools.Items[0].ToolTipText;
                printDocumentButton.Click += new EventHandler(printerSelectAndPrint);
                tools.Items.RemoveAt(0);
                tools.Items.Insert(0, printDocumentButton);
                tools.Items.Insert(1, printDocumentSeparator);
                // ツールバーそのものを非表示にする
                tools.Visible = false;
            }

            // A new PrintDocument reports the system default printer, which is used only to
            // preselect the printer list.
            PrintDocument printDocument = new PrintDocument();
            var printerName = printDocument.PrinterSettings.PrinterName;

            // プリンタ一覧を取得し、プルダウンにセットする。
            foreach (String printer in PrinterSettings.InstalledPrinters) {
                cbPrinter.Items.Add(printer);
            }
            // Setting SelectedItem raises cbPrinter_SelectedIndexChanged, which fills the color
            // choices; a name missing from the list leaves nothing selected.
            cbPrinter.SelectedItem = printerName;

            // These names must match the case labels in both print handlers exactly; A4 is the
            // default.
            cbSize.Items.Add("A4");
            cbSize.Items.Add("A3");
            cbSize.Items.Add("B4");
            cbSize.Items.Add("B5");
            cbSize.SelectedIndex = 0;

            // title
            pbTitle.Width = (int) Math.Round(pbTitle.Width * screenMagnification, MidpointRounding.AwayFromZero);
            pbTitle.Height = (int) Math.Round(pbTitle.Height * screenMagnification, MidpointRounding.AwayFromZero);
            pbTitle.Left = (int) Math.Round(pbTitle.Left * screenMagnification, MidpointRounding.AwayFromZero);
            pbTitle.Top = (int) Math.Round(pbTitle.Top * screenMagnification, MidpointRounding.AwayFromZero);
            // Loaded images replace the designer's resource images and are read from files under
            // ImgPathBase at the current resolution.
            pbTitle.Image = GetImageFromFileByResolution("img_preview_title.png");

            // printer
            lblPrinter.Font = new Font(
                lblPrinter.Font.FontFamily, 
                lblPrinter.Font.Size * (float) screenMagnification, 
                lblPrinter.Font.Style);
            // Fonts are scaled by rebuilding the Font with size times magnification; positions use
            // rounding away from zero, so 12.5 becomes 13.
            lblPrinter.Left = (int) Math.Round(lblPrinter.Left * screenMagnification, MidpointRounding.AwayFromZero);
            lblPrinter.Top = (int) Math.Round(lblPrinter.Top * screenMagnification, MidpointRounding.AwayFromZero);

            // printerCbox
            cbPrinter.Font = new Font(
                cbPrinter.Font.FontFamily,
                cbPrinter.Font.Size * (float) screenMagnification,
                cbPrinter.Font.Style);
            cbPrinter.Width = (int) Math.Round(cbPrinter.Width * screenMagnification, MidpointRounding.AwayFromZero);
            cbPrinter.Left = (int) Math.Round(cbPrinter.Left * screenMagnification, MidpointRounding.AwayFromZero);
            cbPrinter.Top = (int) Math.Round(cbPrinter.Top * screenMagnification, MidpointRounding.AwayFromZero);

            // copyNum
            lblCoppyCount.Font = new Font(
               lblCoppyCount.Font.FontFamily,
               lblCoppyCount.Font.Size * (float) screenMagnification,
               lblCoppyCount.Font.Style);
            lblCoppyCount.Left = (int) Math.Round(lblCoppyCount.Left * screenMagnification, MidpointRounding.AwayFromZero);
            lblCoppyCount.Top = (int) Math.Round(lblCoppyCount.Top * screenMagnification, MidpointRounding.AwayFromZero);

            // copyNumText
            tbCopyCount.Font = new Font(
                tbCopyCount.Font.FontFamily,
                tbCopyCount.Font.Size * (float) screenMagnification,
                tbCopyCount.Font.Style);
            tbCopyCount.Left = (int) Math.Round(tbCopyCount.Left * screenMagnification, MidpointRounding.AwayFromZero);
            tbCopyCount.Top = (int) Math.Round(tbCopyCount.Top* screenMagnification, MidpointRounding.AwayFromZero);
            // Unlike the rest, the text box size is truncated by the cast rather than rounded, so
            // 75 × 1.5 = 112.5 becomes 112.
            tbCopyCount.Size = new System.Drawing.Size((int)(tbCopyCount.Size.Width * (float) screenMagnification),
                                                       (int)(tbCopyCount.Height * (float) screenMagnification));
            
            // plusNumBtn
            picButtonPlus.Width = (int) Math.Round(picButtonPlus.Width * screenMagnification, MidpointRounding.AwayFromZero);
            picButtonPlus.Height = (int) Math.Round(picButtonPlus.Height * screenMagnification, MidpointRounding.AwayFromZero);
            picButtonPlus.Left = (int) Math.Round(picButtonPlus.Left * screenMagnification, MidpointRounding.AwayFromZero);
            picButtonPlus.Top = (int) Math.Round(picButtonPlus.Top * screenMagnification, MidpointRounding.AwayFromZero);
            picButtonPlus.Image = GetImageFromFileByResolution("btn_zoom_inc.png");

            // minusNumBtn
            picButtonMinus.Width = (int) Math.Round(picButtonMinus.Width * screenMagnification, MidpointRounding.AwayFromZero);
            picButtonMinus.Height = (int) Math.Round(picButtonMinus.Height * screenMagnification, MidpointRounding.AwayFromZero);
            picButtonMinus.Left = (int) Math.Round(picButtonMinus.Left * screenMagnification, MidpointRounding.AwayFromZero);
            picButtonMinus.Top = (int) Math.Round(picButtonMinus.Top * screenMagnification, MidpointRounding.AwayFromZero);
            picButtonMinus.Image = GetImageFromFileByResolution("btn_zoom_dec.png");

            // color
            lblColor.Font = new Font(
               lblColor.Font.FontFamily,
               lblColor.Font.Size * (float) screenMagnification,
               lblColor.Font.Style);
            lblColor.Left = (int) Math.Round(lblColor.Left * screenMagnification, MidpointRounding.AwayFromZero);
            lblColor.Top = (int) Math.Round(lblColor.Top* screenMagnification, MidpointRounding.AwayFromZero);

            // colorCbox
            cbColor.Font = new Font(
                cbColor.Font.FontFamily,
                cbColor.Font.Size * (float) screenMagnification,
                cbColor.Font.Style);
            cbColor.Width = (int) Math.Round(cbColor.Width * screenMagnification, MidpointRounding.AwayFromZero);
            cbColor.Left= (int) Math.Round(cbColor.Left * screenMagnification, MidpointRounding.AwayFromZero);
            cbColor.Top = (int) Math.Round(cbColor.Top * screenMagnification, MidpointRounding.AwayFromZero);

            // size
            lblSize.Font = new Font(
               lblSize.Font.FontFamily,
               lblSize.Font.Size * (float) screenMagnification,
               lblSize.Font.Style);
            lblSize.Left = (int) Math.Round(lblSize.Left * screenMagnification, MidpointRounding.AwayFromZero);
            lblSize.Top = (int) Math.Round(lblSize.Top * screenMagnification, MidpointRounding.AwayFromZero);
           
            // sizeCbox
            cbSize.Font = new Font(
                cbSize.Font.FontFamily,
                cbSize.Font.Size * (float) screenMagnification,
                cbSize.Font.Style);
            cbSize.Width = (int) Math.Round(cbSize.Width * screenMagnification, MidpointRounding.AwayFromZero);
            cbSize.Left = (int) Math.Round(cbSize.Left * screenMagnification, MidpointRounding.AwayFromZero);
            cbSize.Top = (int) Math.Round(cbSize.Top* screenMagnification, MidpointRounding.AwayFromZero);

            // printBtn
            pbPrint.Width = (int) Math.Round(pbPrint.Width * screenMagnification, MidpointRounding.AwayFromZero);
            pbPrint.Height = (int) Math.Round(pbPrint.Height * screenMagnification, MidpointRounding.AwayFromZero);
            pbPrint.Font = new Font(
               pbPrint.Font.FontFamily,
               pbPrint.Font.Size * (float) screenMagnification,
               pbPrint.Font.Style);
            pbPrint.Left = (int) Math.Round(pbPrint.Left * screenMagnification, MidpointRounding.AwayFromZero);
            pbPrint.Top = (int) Math.Round(pbPrint.Top * screenMagnification, MidpointRounding.AwayFromZero);
            pbPrint.Image = GetImageFromFileByResolution("btn_print.png");

            // cancelBtn
            pbCancel.Width = (int) Math.Round(pbCancel.Width * screenMagnification, MidpointRounding.AwayFromZero);
            pbCancel.Height = (int) Math.Round(pbCancel.Height * screenMagnification, MidpointRounding.AwayFromZero);
            pbCancel.Font = new Font(
               pbCancel.Font.FontFamily,
               pbCancel.Font.Size * (float) screenMagnification,
               pbCancel.Font.Style);
            pbCancel.Left = (int) Math.Round(pbCancel.Left * screenMagnification, MidpointRounding.AwayFromZero);
            pbCancel.Top = (int) Math.Round(pbCancel.Top * screenMagnification, MidpointRounding.AwayFromZero);
            pbCancel.Image = GetImageFromFileByResolution("btn_cancel.png");

            // systemSetting
            lblButtonSystemPrint.Font = new Font(
                lblButtonSystemPrint.Font.FontFamily,
                lblButtonSystemPrint.Font.Size * (float) screenMagnification,
                lblButtonSystemPrint.Font.Style);
            lblButtonSystemPrint.Left = (int) Math.Round(lblButtonSystemPrint.Left * screenMagnification, MidpointRounding.AwayFromZero);
            lblButtonSystemPrint.Top = (int) Math.Round(lblButtonSystemPrint.Top * screenMagnification, MidpointRounding.AwayFromZero);

            // ページ数表示ラベル
            this.pbPageCount.Controls.Add(this.lblPageCount);
            // The label becomes a child of the page-count image box so its text sits over that
            // box's background image.
            this.lblPageCount.Dock = DockStyle.Fill;

            // page down
            this.pageButtonDown.Width = (int) Math.Round(this.pageButtonDown.Width * screenMagnification, MidpointRounding.AwayFromZero);
            this.pageButtonDown.Height = (int) Math.Round(this.pageButtonDown.Height * screenMagnification, MidpointRounding.AwayFromZero);
            // Aligns the button to the right edge: a 1259 px form with a 66 px button at 1.5 gives
            // 1259 − (66 + 12) = 1181.
            this.pageButtonDown.Left = (int) (this.Width - (this.pageButtonDown.Width + (8 * screenMagnification)));
            this.pageButtonDown.Image = GetImageFromFileByResolution("btn_page-prev.png");

            // page up
            this.pageButtonUp.Width = (int) Math.Round(this.pageButtonUp.Width * screenMagnification, MidpointRounding.AwayFromZero);
            this.pageButtonUp.Height = (int) Math.Round(this.pageButtonUp.Height * screenMagnification, MidpointRounding.AwayFromZero);
            // The next-page button shares the previous-page button's column.
            this.pageButtonUp.Left = this.pageButtonDown.Left;
            this.pageButtonUp.Image = GetImageFromFileByResolution("btn_page-next.png");

            // page count
            this.pbPageCount.Width = (int) Math.Round(this.pbPageCount.Width * screenMagnification, MidpointRounding.AwayFromZero);
            this.pbPageCount.Height = (int) Math.Round(this.pbPageCount.Height * screenMagnification, MidpointRounding.AwayFromZero);
            this.pbPageCount.Left = (int) (this.Width - (this.pbPageCount.Width + (8 * screenMagnification)));
            this.lblPageCount.Font = new Font(
                this.lblPageCount.Font.FontFamily,
                this.lblPageCount.Font.Size * (float) screenMagnification,
                this.lblPageCount.Font.Style);
            this.lblPageCount.Width = pbPageCount.Width;
            this.lblPageCount.Height = pbPageCount.Height;
            this.lblPageCount.Top = this.lblPageCount.Top - this.pbPageCount.Top;
            this.lblPageCount.Left = this.lblPageCount.Left - this.pbPageCount.Left;
            // Setting the text raises lblPageCount_TextChanged, which sets StartPage to 0 and
            // fixes the page-button states.
            this.SetDisplayPageCount(1, this.totalPageCount);

            // page button position
            this.pageButtonDown.Top = (int) (this.Height - (this.pageButtonDown.Height + this.pageButtonUp.Height + this.pbPageCount.Height + (18 * screenMagnification)));
            // The down, up and count boxes are stacked so the stack ends 10 × magnification above
            // the form bottom; at 1.0 with 44 px boxes on a 682 px form the tops are 532, 576 and
            // 628.
            this.pageButtonUp.Top = this.pageButtonDown.Top + this.pageButtonDown.Height;
            this.pbPageCount.Top = (int)(this.pageButtonUp.Top + this.pageButtonUp.Height + (8 * screenMagnification));

            // 「+」「-」ボタンの使用可能状態変更
            this.SetEnabledPlusMinusButton();

            // page UP/DOWNボタンの使用可能状態変更
            this.SetEnabledPageUpDownButton();
        }

        /// <summary>
        /// ディスプレイ用ページ数を設定する。
        /// </summary>
        /// <param name="pageCount"></param>
        /// <param name="totalPageCount"></param>
        private void SetDisplayPageCount(int pageCount, int totalPageCount) {
            // GetPageCountFromDisplayText depends on this "n / total" format, reading the part
            // before "/".
            this.lblPageCount.Text = string.Format("{0} / {1}", pageCount, totalPageCount);
        }

        /// <summary>
        /// ディスプレイ用ページ数からページ数を取得する。
        /// </summary>
        private string GetPageCountFromDisplayText() {
            // Returns the trimmed text before the first "/", e.g. "3 / 10" gives "3"; a null or
            // empty label, or any exception, gives an empty string.
            try {
                string displayCount = this.lblPageCount.Text;

                if (string.IsNullOrEmpty(displayCount)) {
                    return string.Empty;
                }

                return displayCount.Split('/')[0].Trim();
            }
            catch(Exception) {
                return string.Empty;
            }
        }

        /// <summary>
        /// 印刷プレビュー画面を閉じる。
        /// </summary>
        private void ClosePrintDialog() {
            // Both print paths and the cancel button close through here.
            this.Close();
        }

        /// <summary>
        /// ページ数変更時イベント
        /// </summary>
        private void lblPageCount_TextChanged(object sender, EventArgs e) {
            // Raised by every text change, including SetDisplayPageCount calls and the clearing
            // below.
            var pageNum = this.GetPageCountFromDisplayText();

            // A page above the total clears the label, which raises this handler again with empty
            // text; that second pass leaves StartPage alone and lets SetEnabledPageUpDownButton
            // enable only "next".
            if (!string.IsNullOrEmpty(pageNum) && this.totalPageCount < int.Parse(pageNum)) {
                // 総ページ数を超えるページ数は表示しない。
                this.lblPageCount.Text = null;
            }
            else {
                if (!string.IsNullOrEmpty(pageNum)) {
                    // The label is 1-based and StartPage is 0-based: "3 / 10" sets StartPage 2.
                    this.PrintPreviewControl.StartPage = int.Parse(pageNum) - 1;
                }

                this.SetEnabledPageUpDownButton();
            }
        }

        /// <summary>
        /// ページスライド（次のページに行くボタン押下）イベント
        /// </summary>
        private void pageUpButton_Click(object sender, EventArgs e) {
            // Moves one page forward: from "2" StartPage becomes 2, which is the third page, and
            // the label becomes "3 / total"; an empty label counts as page 1.
            var pageNum = this.GetPageCountFromDisplayText();

            if (string.IsNullOrEmpty(pageNum)) {
                pageNum = "1";
            }

            this.PrintPreviewControl.StartPage = int.Parse(pageNum);

            // The new label text re-raises lblPageCount_TextChanged, which sets the same StartPage
            // and refreshes the page buttons.
            var newStartPageNum = this.PrintPreviewControl.StartPage + 1;
            this.SetDisplayPageCount(newStartPageNum, this.totalPageCount);
        }

        /// <summary>
        /// ページスライド（前のページに行くボタン押下）イベント
        /// </summary>
        private void pageDownButton_Click(object sender, EventArgs e) {
            // Moves one page back: from "3" StartPage becomes 1 and the label "2 / total".
            var pageNum = this.GetPageCountFromDisplayText();

            this.PrintPreviewControl.StartPage = int.Parse(pageNum) - 2;
            this.SetDisplayPageCount(int.Parse(pageNum) - 1, this.totalPageCount);
        }

        /// <summary>
        /// ページスライド方向によるボタンの使用可能状態を変更する。
        /// </summary>
        private void SetEnabledPageUpDownButton() {
            // A one-page document disables both buttons, the last page or beyond enables only
            // "previous", page 1 or below enables only "next", middle pages enable both, and
            // unparsable text enables only "next".
            bool isEnabledPageUp = true;
            bool isEnabledPageDown = true;
            int currentPage;

            var pageNum = this.GetPageCountFromDisplayText();

            if (int.TryParse(pageNum, out currentPage)) {
                // The single-page test must come first: with total 1 and page 1, both later
                // branches would match and leave one button enabled.
                if (this.totalPageCount == 1) {
                    // 判定順に注意。
                    isEnabledPageUp = false;
                    isEnabledPageDown = false;
                }
                else if (currentPage >= this.totalPageCount) {
                    isEnabledPageUp = false;
                    isEnabledPageDown = true;
                }
                else if (currentPage <= 1) {
                    isEnabledPageUp = true;
                    isEnabledPageDown = false;
                }
            }
            else {
                isEnabledPageUp = true;
                isEnabledPageDown = false;
            }
            
            this.SetEnabledPictureBox(isEnabledPageUp, this.pageButtonUp, "btn_page-next.png");
            this.SetEnabledPictureBox(isEnabledPageDown, this.pageButtonDown, "btn_page-prev.png");
        }

        /// <summary>
        /// Enabling swaps images only when the box is currently disabled. Disabling always runs,
        /// after a 10 ms delay, and its continuation uses the UI synchronization context captured
        /// here. It loads the "_disable" variant, e.g. "btn_zoom_inc.png" becomes
        /// "btn_zoom_inc_disable.png" before the resolution suffix.
        /// </summary>
        private void SetEnabledPictureBox(bool isEnabled, PictureBox pb, string fileName) {
            // 変更前が有効、変更後が無効では処理に時間がかかり、
            // GetImageFromFileByResolution() が途中で呼ばれ
            // 画像が想定と違うものになってしまうため、待機して元画像参照時間を取る。
            if (isEnabled) {
                if (pb.Enabled == false) {
                    pb.Enabled = true;
                    Image oldImage = pb.Image;
                    pb.Image = this.GetImageFromFileByResolution(fileName);
                    // The replaced image is disposed right after the swap; Image.FromFile images
                    // hold their file until disposed.
                    oldImage.Dispose();
                }
            }
            else {
                Task.Factory.StartNew(() => System.Threading.Thread.Sleep(10))
                    .ContinueWith(
                        res => {
                            // The "_disable" marker goes before the extension, and
                            // GetImageFromFileByResolution then adds the resolution suffix after
                            // it.
                            string disableFileName = Path.GetFileNameWithoutExtension(fileName) + "_disable" + Path.GetExtension(fileName);
            
                            pb.Enabled = false;
                            Image oldImage = pb.Image;
                            pb.Image = this.GetImageFromFileByResolution(disableFileName);
                            oldImage.Dispose();
                        },
                        System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// 解像度に合わせた画像ファイル名を取得する。
        /// </summary>
        /// <param name="imageFileName">取得したい画像名</param>
        /// <returns></returns>
        private string GetImageFileNameByResolution(string imageFileName) {
            string scale = string.Empty;
            switch (sceenResolution) {
                case CommonUtil.ScreenResolution.Middle:
                    scale = "@1.5x";
                    break;
                case CommonUtil.ScreenResolution.High:
                    scale = "@2x";
                    break;
            }

            return Path.GetFileNameWithoutExtension(imageFileName) + scale + Path.GetExtension(imageFileName);
        }

        /// <summary>
        /// Set in LoadForm before any image is loaded; until then it holds the enum's default
        /// value.
        /// </summary>
        private PF.Util.CommonUtil.ScreenResolution sceenResolution;
        private int totalPageCount;
        private PictureBox pageButtonDown;
        private PictureBox pageButtonUp;
        private PictureBox pbPageCount;
        private Label lblPageCount;
        private PictureBox pbPrint;
        private PictureBox pbCancel;

        /// <summary>
        /// 解像度に合わせた画像を取得する。
        /// </summary>
        /// <param name="imageFileName">解像度に合わせて画像ファイルパスを取得する</param>
        /// <returns></returns>
        private Image GetImageFromFileByResolution(string imageFileName, bool isPress = false) {
            string pressed = string.Empty;
            if (isPress) {
                pressed = Path.GetFileNameWithoutExtension(imageFileName) + "_pressed" + Path.GetExtension(imageFileName);
            }
            else {
                pressed = imageFileName;
            }
            // ImgPathBase is relative, so the file is resolved against the process's current
            // directory.
            return Image.FromFile(Path.Combine(ImgPathBase, GetImageFileNameByResolution(pressed)));
        }

        /// <summary>
        /// 画像処理。
        /// </summary>
        /// <param name="sender">送信元画像ボックス</param>
        /// <param name="fileName">画像ファイル名</param>
        /// <param name="isPress">押下時はtrue</param>
        private void ChangeImageByMouseClick(object sender, string fileName, bool isPress) {
            // Senders that are not PictureBoxes are ignored, so these handlers only affect image
            // buttons.
            PictureBox pb = sender as PictureBox;
            if (pb == null) {
                return;
            }

            // 押された時は_pressed
            Image oldImage = pb.Image;
            pb.Image = GetImageFromFileByResolution(fileName, isPress);
            // The previous image is disposed after the swap, so each press and release loads a
            // fresh file.
            oldImage.Dispose();
        }

        /// <summary>
        /// 「+」「-」ボタンの使用可能状態を変更する。
        /// </summary>
        /// <remarks>
        /// ・ボタン押下によって使用可否を変更する画像が必要。
        /// ・テキストボックスに入力された場合にも使用可否が変更されるべき。
        /// </remarks>
        private void SetEnabledPlusMinusButton() {
            // At 999 or above only "-" stays enabled, at 1 or below only "+", in between both;
            // unparsable text such as "" enables only "+", matching the plus handler's empty-to-1
            // behavior.
            bool isEnabledPlus = true;
            bool isEnabledMinus = true;
            int currentNum;
            if (int.TryParse(tbCopyCount.Text, out currentNum)) {
                // The string constant is parsed here, so the limit of 999 is defined in one place
                // for the plus handler and this check.
                if (currentNum >= int.Parse(MaxCopyCount)) {
                    isEnabledPlus = false;
                    isEnabledMinus = true;
                }
                else if (currentNum <= 1) {
                    isEnabledPlus = true;
                    isEnabledMinus = false;
                }
            }
            else {
                isEnabledPlus = true;
                isEnabledMinus = false;
            }
            
            this.SetEnabledPictureBox(isEnabledPlus, this.picButtonPlus, "btn_zoom_inc.png");
            this.SetEnabledPictureBox(isEnabledMinus, this.picButtonMinus, "btn_zoom_dec.png");
        }

        /// <summary>
        /// 画面部品の初期化。
        /// </summary>
        private void InitializeComponent() {
            this.operationArea = new System.Windows.Forms.Panel();
            this.pbCancel = new System.Windows.Forms.PictureBox();
            this.pbPrint = new System.Windows.Forms.PictureBox();
            this.lblButtonSystemPrint = new System.Windows.Forms.Label();
            this.picButtonMinus = new System.Windows.Forms.PictureBox();
            this.picButtonPlus = new System.Windows.Forms.PictureBox();
            this.pbTitle = new System.Windows.Forms.PictureBox();
            this.lblSize = new System.Windows.Forms.Label();
            this.lblColor = new System.Windows.Forms.Label();
            this.lblCoppyCount = new System.Windows.Forms.Label();
            this.lblPrinter = new System.Windows.Forms.Label();
            this.cbSize = new System.Windows.Forms.ComboBox();
            this.cbColor = new System.Windows.Forms.ComboBox();
            this.tbCopyCount = new System.Windows.Forms.TextBox();
            this.cbPrinter = new System.Windows.Forms.ComboBox();
            this.pageButtonDown = new System.Windows.Forms.PictureBox();
            this.pageButtonUp = new System.Windows.Forms.PictureBox();
            this.pbPageCount = new System.Windows.Forms.PictureBox();
            this.lblPageCount = new System.Windows.Forms.Label();
            this.operationArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPrint)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picButtonMinus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picButtonPlus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbTitle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pageButtonDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pageButtonUp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPageCount)).BeginInit();
            this.SuspendLayout();
            // 
            // operationArea
            // 
            this.operationArea.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.operationArea.BackColor = System.Drawing.Color.Transparent;
            this.operationArea.Controls.Add(this.pbCancel);
            this.operationArea.Controls.Add(this.pbPrint);
            this.operationArea.Controls.Add(this.lblButtonSystemPrint);
            this.operationArea.Controls.Add(this.picButtonMinus);
            this.operationArea.Controls.Add(this.picButtonPlus);
            this.operationArea.Controls.Add(this.pbTitle);
            this.operationArea.Controls.Add(this.lblSize);
            this.operationArea.Controls.Add(this.lblColor);
            this.operationArea.Controls.Add(this.lblCoppyCount);
            this.operationArea.Controls.Add(this.lblPrinter);
            this.operationArea.Controls.Add(this.cbSize);
            this.operationArea.Controls.Add(this.cbColor);
            this.operationArea.Controls.Add(this.tbCopyCount);
            this.operationArea.Controls.Add(this.cbPrinter);
            this.operationArea.Location = new System.Drawing.Point(0, 0);
            this.operationArea.Name = "operationArea";
            this.operationArea.Size = new System.Drawing.Size(OperationAreaWidth, 682);
            this.operationArea.TabIndex = 2;
            // 
            // pbCancel
            // 
            this.pbCancel.Image = global::PF.Properties.Resources.btn_cancel;
            this.pbCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pbCancel.Location = new System.Drawing.Point(16, 486);
            this.pbCancel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 16);
            this.pbCancel.Name = "pbCancel";
            this.pbCancel.Size = new System.Drawing.Size(180, 41);
            this.pbCancel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbCancel.TabIndex = 17;
            this.pbCancel.TabStop = false;
            this.pbCancel.Click += new System.EventHandler(this.pbCansel_Click);
            this.pbCancel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbCancel_MouseDown);
            this.pbCancel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbCancel_MouseUp);
            // 
            // pbPrint
            // 
            this.pbPrint.Image = global::PF.Properties.Resources.btn_print;
            this.pbPrint.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pbPrint.Location = new System.Drawing.Point(16, 422);
            this.pbPrint.Margin = new System.Windows.Forms.Padding(3, 3, 3, 16);
            this.pbPrint.Name = "pbPrint";
            this.pbPrint.Size = new System.Drawing.Size(180, 49);
            this.pbPrint.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbPrint.TabIndex = 16;
            this.pbPrint.TabStop = false;
            this.pbPrint.Click += new System.EventHandler(this.pbPrint_Click);
            this.pbPrint.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbPrint_MouseDown);
            this.pbPrint.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbPrint_MouseUp);
            // 
            // lblButtonSystemPrint
            // 
            this.lblButtonSystemPrint.AutoSize = true;
            this.lblButtonSystemPrint.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblButtonSystemPrint.Font = new System.Drawing.Font("メイリオ", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblButtonSystemPrint.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(131)))), ((int)(((byte)(26)))));
            this.lblButtonSystemPrint.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblButtonSystemPrint.Location = new System.Drawing.Point(12, 558);
            this.lblButtonSystemPrint.Margin = new System.Windows.Forms.Padding(0);
            this.lblButtonSystemPrint.Name = "lblButtonSystemPrint";
            this.lblButtonSystemPrint.Size = new System.Drawing.Size(190, 69);
            this.lblButtonSystemPrint.TabIndex = 3;
            this.lblButtonSystemPrint.Text = "システムダイアログで印刷\r\n(上記設定で印刷できない/\r\n詳細設定等はこちらから）";
            this.lblButtonSystemPrint.Click += new System.EventHandler(this.printerSelectAndPrint);
            // 
            // picButtonMinus
            // 
            this.picButtonMinus.Image = global::PF.Properties.Resources.btn_zoom_dec;
            this.picButtonMinus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.picButtonMinus.Location = new System.Drawing.Point(148, 187);
            this.picButtonMinus.Margin = new System.Windows.Forms.Padding(0);
            this.picButtonMinus.Name = "picButtonMinus";
            this.picButtonMinus.Size = new System.Drawing.Size(49, 43);
            this.picButtonMinus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picButtonMinus.TabIndex = 15;
            this.picButtonMinus.TabStop = false;
            this.picButtonMinus.Click += new System.EventHandler(this.picButtonMinus_Click);
            this.picButtonMinus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picButtonMinus_MouseDown);
            this.picButtonMinus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picButtonMinus_MouseUp);
            // 
            // picButtonPlus
            // 
            this.picButtonPlus.Image = global::PF.Properties.Resources.btn_zoom_inc;
            this.picButtonPlus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.picButtonPlus.Location = new System.Drawing.Point(99, 187);
            this.picButtonPlus.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.picButtonPlus.Name = "picButtonPlus";
            this.picButtonPlus.Size = new System.Drawing.Size(49, 43);
            this.picButtonPlus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picButtonPlus.TabIndex = 14;
            this.picButtonPlus.TabStop = false;
            this.picButtonPlus.Click += new System.EventHandler(this.picButtonPlus_Click);
            this.picButtonPlus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picButtonPlus_MouseDown);
            this.picButtonPlus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picButtonPlus_MouseUp);
            // 
            // pbTitle
            // 
            this.pbTitle.Image = global::PF.Properties.Resources.img_preview_title;
            this.pbTitle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pbTitle.Location = new System.Drawing.Point(16, 21);
            this.pbTitle.Margin = new System.Windows.Forms.Padding(3, 3, 3, 16);
            this.pbTitle.Name = "pbTitle";
            this.pbTitle.Size = new System.Drawing.Size(180, 32);
            this.pbTitle.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbTitle.TabIndex = 13;
            this.pbTitle.TabStop = false;
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Font = new System.Drawing.Font("メイリオ", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblSize.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(57)))), ((int)(((byte)(61)))), ((int)(((byte)(71)))));
            this.lblSize.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblSize.Location = new System.Drawing.Point(13, 336);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(94, 21);
            this.lblSize.TabIndex = 12;
            this.lblSize.Text = "ようしサイズ";
            // 
            // lblColor
            // 
            this.lblColor.AutoSize = true;
            this.lblColor.Font = new System.Drawing.Font("メイリオ", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblColor.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(57)))), ((int)(((byte)(61)))), ((int)(((byte)(71)))));
            this.lblColor.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblColor.Location = new System.Drawing.Point(13, 257);
            this.lblColor.Name = "lblColor";
            this.lblColor.Size = new System.Drawing.Size(38, 21);
            this.lblColor.TabIndex = 11;
            this.lblColor.Text = "いろ";
            // 
            // lblCoppyCount
            // 
            this.lblCoppyCount.AutoSize = true;
            this.lblCoppyCount.Font = new System.Drawing.Font("メイリオ", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblCoppyCount.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(57)))), ((int)(((byte)(61)))), ((int)(((byte)(71)))));
            this.lblCoppyCount.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblCoppyCount.Location = new System.Drawing.Point(12, 165);
            this.lblCoppyCount.Name = "lblCoppyCount";
            this.lblCoppyCount.Size = new System.Drawing.Size(52, 21);
            this.lblCoppyCount.TabIndex = 10;
            this.lblCoppyCount.Text = "ぶすう";
            // 
            // lblPrinter
            // 
            this.lblPrinter.AutoSize = true;
            this.lblPrinter.Font = new System.Drawing.Font("メイリオ", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblPrinter.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(57)))), ((int)(((byte)(61)))), ((int)(((byte)(71)))));
            this.lblPrinter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblPrinter.Location = new System.Drawing.Point(13, 86);
            this.lblPrinter.Name = "lblPrinter";
            this.lblPrinter.Size = new System.Drawing.Size(66, 21);
            this.lblPrinter.TabIndex = 9;
            this.lblPrinter.Text = "プリンタ";
            // 
            // cbSize
            // 
            this.cbSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSize.Font = new System.Drawing.Font("メイリオ", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cbSize.ForeColor = System.Drawing.Color.Black;
            this.cbSize.FormattingEnabled = true;
            this.cbSize.ItemHeight = 23;
            this.cbSize.Location = new System.Drawing.Point(16, 358);
            this.cbSize.Margin = new System.Windows.Forms.Padding(0, 2, 0, 48);
            this.cbSize.Name = "cbSize";
            this.cbSize.Size = new System.Drawing.Size(180, 31);
            this.cbSize.TabIndex = 3;
            // 
            // cbColor
            // 
            this.cbColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColor.Font = new System.Drawing.Font("メイリオ", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cbColor.ForeColor = System.Drawing.Color.Black;
            this.cbColor.FormattingEnabled = true;
            this.cbColor.ItemHeight = 23;
            this.cbColor.Location = new System.Drawing.Point(16, 279);
            this.cbColor.Margin = new System.Windows.Forms.Padding(0, 2, 0, 32);
            this.cbColor.Name = "cbColor";
            this.cbColor.Size = new System.Drawing.Size(180, 31);
            this.cbColor.TabIndex = 2;
            // 
            // tbCopyCount
            // 
            this.tbCopyCount.Font = new System.Drawing.Font("メイリオ", 18.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.tbCopyCount.Location = new System.Drawing.Point(16, 187);
            this.tbCopyCount.Margin = new System.Windows.Forms.Padding(0, 2, 8, 32);
            this.tbCopyCount.MaxLength = 3;
            this.tbCopyCount.Name = "tbCopyCount";
            this.tbCopyCount.Size = new System.Drawing.Size(75, 44);
            this.tbCopyCount.TabIndex = 1;
            this.tbCopyCount.Text = "1";
            this.tbCopyCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbCopyCount.TextChanged += new System.EventHandler(this.tbCopyCount_TextChanged);
            this.tbCopyCount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbCopyCount_KeyPress);
            // 
            // cbPrinter
            // 
            this.cbPrinter.BackColor = System.Drawing.Color.White;
            this.cbPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPrinter.Font = new System.Drawing.Font("メイリオ", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cbPrinter.ForeColor = System.Drawing.Color.Black;
            this.cbPrinter.FormattingEnabled = true;
            this.cbPrinter.ItemHeight = 23;
            this.cbPrinter.Location = new System.Drawing.Point(16, 108);
            this.cbPrinter.Margin = new System.Windows.Forms.Padding(0, 2, 0, 32);
            this.cbPrinter.Name = "cbPrinter";
            this.cbPrinter.Size = new System.Drawing.Size(180, 31);
            this.cbPrinter.TabIndex = 0;
            this.cbPrinter.SelectedIndexChanged += new System.EventHandler(this.cbPrinter_SelectedIndexChanged);
            // 
            // pageButtonDown
            // 
            this.pageButtonDown.Image = global::PF.Properties.Resources.btn_page_prev;
            this.pageButtonDown.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pageButtonDown.Location = new System.Drawing.Point(533, 112);
            this.pageButtonDown.Margin = new System.Windows.Forms.Padding(0);
            this.pageButtonDown.Name = "pageButtonDown";
            this.pageButtonDown.Size = new System.Drawing.Size(44, 44);
            this.pageButtonDown.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pageButtonDown.TabIndex = 21;
            this.pageButtonDown.TabStop = false;
            this.pageButtonDown.Click += new System.EventHandler(this.pageDownButton_Click);
            // 
            // pageButtonUp
            // 
            this.pageButtonUp.Image = global::PF.Properties.Resources.btn_page_next;
            this.pageButtonUp.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pageButtonUp.Location = new System.Drawing.Point(533, 155);
            this.pageButtonUp.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.pageButtonUp.Name = "pageButtonUp";
            this.pageButtonUp.Size = new System.Drawing.Size(44, 44);
            this.pageButtonUp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pageButtonUp.TabIndex = 20;
            this.pageButtonUp.TabStop = false;
            this.pageButtonUp.Click += new System.EventHandler(this.pageUpButton_Click);
            // 
            // pbPageCount
            // 
            this.pbPageCount.Image = global::PF.Properties.Resources.img_page_bg;
            this.pbPageCount.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pbPageCount.Location = new System.Drawing.Point(492, 214);
            this.pbPageCount.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.pbPageCount.Name = "pbPageCount";
            this.pbPageCount.Size = new System.Drawing.Size(88, 44);
            this.pbPageCount.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbPageCount.TabIndex = 22;
            this.pbPageCount.TabStop = false;
            // 
            // lblPageCount
            // 
            this.lblPageCount.BackColor = System.Drawing.Color.Transparent;
            this.lblPageCount.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblPageCount.ForeColor = System.Drawing.Color.White;
            this.lblPageCount.Location = new System.Drawing.Point(496, 220);
            this.lblPageCount.Name = "lblPageCount";
            this.lblPageCount.Size = new System.Drawing.Size(81, 38);
            this.lblPageCount.TabIndex = 23;
            this.lblPageCount.Text = "99 / 99";
            this.lblPageCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblPageCount.TextChanged += new System.EventHandler(this.lblPageCount_TextChanged);
            // 
            // SelectPrintPreviewDialog
            // 
            this.ClientSize = new System.Drawing.Size(1259, 682);
            this.Controls.Add(this.pageButtonUp);
            this.Controls.Add(this.lblPageCount);
            this.Controls.Add(this.pbPageCount);
            this.Controls.Add(this.operationArea);
            this.Controls.Add(this.pageButtonDown);
            this.Name = "SelectPrintPreviewDialog";
            this.Controls.SetChildIndex(this.pageButtonDown, 0);
            this.Controls.SetChildIndex(this.operationArea, 0);
            this.Controls.SetChildIndex(this.pbPageCount, 0);
            this.Controls.SetChildIndex(this.lblPageCount, 0);
            this.Controls.SetChildIndex(this.pageButtonUp, 0);
            this.operationArea.ResumeLayout(false);
            this.operationArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPrint)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picButtonMinus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picButtonPlus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbTitle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pageButtonDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pageButtonUp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPageCount)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
