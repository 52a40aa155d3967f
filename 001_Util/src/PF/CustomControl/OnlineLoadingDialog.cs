/*
 * Shows a borderless, centered dialog holding one message label while online material loads, and
 * lets code on another thread close it through invokeClose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PF.CustomControl
{
    /// <summary>
    /// オンライン教材の読み込み中ダイアログです。
    /// </summary>
    public class OnlineLoadingDialog : Form
    {
        public OnlineLoadingDialog()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(320, 80);
            this.Controls.Add(new Label
            {
                Text = "読み込み中です。しばらくお待ちください。",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            });
        }

        /// <summary>
        /// ダイアログを表示しているスレッドで閉じます。
        /// </summary>
        public void invokeClose()
        {
            // Close has to run on the thread that created the form, so a call from a worker thread
            // is passed to that thread with a blocking Invoke; on the UI thread it closes
            // directly.
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)this.Close);
            }
            else
            {
                this.Close();
            }
        }
    }
}
