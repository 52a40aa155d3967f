/*
 * Finds processes by window title, shows, detects and closes on-screen keyboards, and plays audio.
 * The keyboard methods handle two programs: the touch keyboard, found by its window class through
 * user32, and the osk process, found by name. PlayAudio blocks the calling thread until playback
 * finishes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NAudio.Wave;

namespace PF.Util
{
    /// <summary>
    /// ウィンドウ・ソフトウェアキーボード・音声再生の処理です。
    /// </summary>
    public class WindowUtil
    {
        /// <summary>
        /// タッチキーボード(TabTip)のウィンドウクラス名
        /// </summary>
        private const string TABTIP_WINDOW_CLASS = "IPTip_Main_Window";

        /// <summary>
        /// Win32 message, system-command and window-style constants passed to the imported user32
        /// functions at the end of the class.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;
        private const int GWL_STYLE = -16;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_DISABLED = 0x08000000;

        /// <summary>
        /// ウィンドウのタイトルからプロセスを取得する
        /// </summary>
        /// <param name="title">ウィンドウタイトル(部分一致)</param>
        /// <returns>プロセス</returns>
        public static Process[] GetProcessesByWindow(string title)
        {
            // Contains is a case-sensitive ordinal match, and processes without a main window have
            // an empty title, so an empty title argument returns every process.
            return Process.GetProcesses().Where(p => p.MainWindowTitle.Contains(title)).ToArray();
        }

        /// <summary>
        /// ソフトウェアキーボードが表示されているか
        /// </summary>
        /// <returns>true:表示中</returns>
        public static bool IsShowSoftwareKeyboard()
        {
            IntPtr hWnd = FindWindow(TABTIP_WINDOW_CLASS, null);
            if (hWnd == IntPtr.Zero)
            {
                // When no touch keyboard window exists, a running osk process alone counts as
                // shown.
                return Process.GetProcessesByName("osk").Length > 0;
            }
            int style = GetWindowLong(hWnd, GWL_STYLE);
            // The touch keyboard window can exist while hidden, so it counts as shown only when it
            // is visible and not disabled.
            return (style & WS_VISIBLE) != 0 && (style & WS_DISABLED) == 0;
        }

        /// <summary>
        /// ソフトウェアキーボードを表示する
        /// </summary>
        /// <param name="mode">0:タッチキーボード、1:スクリーンキーボード</param>
        public static void ShowSoftwareKeyboard(int mode)
        {
            // Any mode other than 1 starts the touch keyboard.
            if (mode == 1)
            {
                Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "osk.exe"));
                return;
            }
            string tabTip = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"microsoft shared\ink\TabTip.exe");
            Process.Start(tabTip);
        }

        /// <summary>
        /// ソフトウェアキーボードを閉じる
        /// </summary>
        /// <param name="isKill">true:プロセスを終了する、false:ウィンドウを閉じる</param>
        public static void HideSoftwareKeyboard(bool isKill)
        {
            // osk processes are always killed, whichever mode was used; isKill only decides how
            // the touch keyboard is closed.
            foreach (var p in Process.GetProcessesByName("osk"))
            {
                p.Kill();
            }

            if (isKill)
            {
                foreach (var p in Process.GetProcessesByName("TabTip"))
                {
                    p.Kill();
                }
                return;
            }

            IntPtr hWnd = FindWindow(TABTIP_WINDOW_CLASS, null);
            if (hWnd != IntPtr.Zero)
            {
                // PostMessage queues the close command and returns without waiting, so the window
                // may still be open when this method returns.
                PostMessage(hWnd, WM_SYSCOMMAND, (IntPtr)SC_CLOSE, IntPtr.Zero);
            }
        }

        /// <summary>
        /// 音声ファイルを再生する(再生終了まで戻らない)
        /// </summary>
        /// <param name="path">音声ファイルのパス</param>
        public void PlayAudio(string path)
        {
            using (var reader = new AudioFileReader(path))
            using (var output = new WaveOutEvent())
            {
                output.Init(reader);
                output.Play();
                // Polls every 100 ms; the using blocks dispose the reader and output only after
                // playback stops.
                while (output.PlaybackState == PlaybackState.Playing)
                {
                    Thread.Sleep(100);
                }
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
