/*
 * Prepares and drives the embedded WebBrowser. Registry settings make it render in IE11 edge mode
 * with zoom turned off, an injected script blocks Backspace navigation, and transition pages show
 * text or a splash image before moving on. Both transition helpers feed ShowTransitionPage, which
 * builds the page and sets it on the UI thread. A separate check compares a notification version
 * file with the version stored through ContentCommonLogic.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using PF.Logic;
using PF.Model;

namespace PF.Util
{
    /// <summary>
    /// WebBrowser(IEコンポーネント)に関する処理です。
    /// </summary>
    public static class WebUtil
    {
        /// <summary>
        /// IEの互換モード(IE11 エッジモード)の値
        /// </summary>
        private const int IE_EMULATION_VERSION = 11001;

        /// <summary>
        /// PFのスプラッシュを表示する時間(ミリ秒)
        /// </summary>
        private const int PLATFORM_SPLASH_TIME = 3000;

        /// <summary>
        /// コンテンツのスプラッシュを表示する時間(ミリ秒)
        /// </summary>
        private const int CONTENT_SPLASH_TIME = 1000;

        /// <summary>
        /// ブラウザの互換モードを設定・解除する
        /// </summary>
        /// <param name="isSet">true:設定、false:解除</param>
        public static void SetBrowserCompatibilityMode(bool isSet)
        {
            string exeName = Path.GetFileName(Application.ExecutablePath);
            // The key lives under the current user and is named after the executable's file name,
            // so it affects only this program; DeleteValue with false does nothing if the value is
            // already gone, so clearing twice is harmless.
            using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (isSet)
                {
                    rKey.SetValue(exeName, IE_EMULATION_VERSION, RegistryValueKind.DWord);
                }
                else
                {
                    rKey.DeleteValue(exeName, false);
                }
            }
            using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Zoom", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (isSet)
                {
                    // Unlike the emulation value, this one is not tied to the executable name.
                    rKey.SetValue("ZoomDisabled", 1, RegistryValueKind.DWord);
                }
                else
                {
                    rKey.DeleteValue("ZoomDisabled", false);
                }
            }
        }

        /// <summary>
        /// BackSpaceキーによる画面戻りを抑止するJavaScriptを登録する
        /// </summary>
        /// <param name="wbb">WebBrowser</param>
        public static void RegisterBackSpaceControleJS(WebBrowser wbb)
        {
            // Takes the first head element of the loaded document, so the document must already
            // have been loaded when this is called.
            HtmlElement head = wbb.Document.GetElementsByTagName("head")[0];
            HtmlElement script = wbb.Document.CreateElement("script");
            // The handler cancels key code 8 unless the target is an INPUT or TEXTAREA that is not
            // read-only, so Backspace still deletes text in editable fields.
            script.SetAttribute("text",
                "document.attachEvent('onkeydown', function () {" +
                " var e = window.event; var t = e.srcElement.tagName.toUpperCase();" +
                " if (e.keyCode == 8 && !((t == 'INPUT' || t == 'TEXTAREA') && !e.srcElement.readOnly)) { e.returnValue = false; }" +
                " });");
            head.AppendChild(script);
        }

        /// <summary>
        /// ローディング画面を表示してから遷移する
        /// </summary>
        /// <param name="path">遷移先</param>
        /// <param name="wbb">WebBrowser</param>
        public static void NavigateSplashPage(string path, WebBrowser wbb)
        {
            // A wait of 0 means navigation is scheduled right after the loading text is shown.
            ShowTransitionPage("<p style=\"margin-top:40vh;text-align:center;font-size:24px\">読み込み中...</p>", path, 0, wbb);
        }

        /// <summary>
        /// スプラッシュ画像を表示してから遷移する
        /// </summary>
        /// <param name="imagePath">スプラッシュ画像のパス</param>
        /// <param name="transitionPath">遷移先</param>
        /// <param name="isPlatform">PFのスプラッシュかどうか</param>
        /// <param name="wbb">WebBrowser</param>
        public static void OpenSplash(string imagePath, string transitionPath, bool isPlatform, WebBrowser wbb)
        {
            string body = "<img src=\"" + new Uri(imagePath).AbsoluteUri + "\" style=\"display:block;margin:auto;max-width:100%;max-height:100%\">";
            ShowTransitionPage(body, transitionPath, isPlatform ? PLATFORM_SPLASH_TIME : CONTENT_SPLASH_TIME, wbb);
        }

        /// <summary>
        /// 最新情報のお知らせがあるかをデータセンタの通知ファイルから判定する
        /// </summary>
        /// <returns>true:通知済みバージョンと異なるお知らせがある</returns>
        public static bool GetServerPushNotificationFromWeb()
        {
            ContentCommonLogic logic = new ContentCommonLogic();
            string filePath = logic.GetNotificationVersionFilePath(CommonUtil.GetPlatformSetting().NotificationFilePath);
            // Without a notification file path there is nothing to compare, so no news is
            // reported.
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            string version = File.ReadAllText(filePath).Trim();
            string notifiedVersion = CommonUtil.ConvertJson2Entity<List<CommonInfo>>(logic.GetNotificationDBVersion("update_notification_version"))[0].UpdateNotificationVersion;
            // An empty or whitespace-only file counts as no news; otherwise any difference from
            // the stored version, newer or not, returns true.
            return !string.IsNullOrEmpty(version) && version != notifiedVersion;
        }

        /// <summary>
        /// 指定の内容を表示し、指定時間後に遷移するページを表示する
        /// </summary>
        private static void ShowTransitionPage(string body, string transitionPath, int waitTime, WebBrowser wbb)
        {
            Uri uri;
            if (!Uri.TryCreate(transitionPath, UriKind.Absolute, out uri))
            {
                // Anything that is not an absolute URI is treated as a path and resolved with
                // GetFullPathForPF first.
                uri = new Uri(CommonUtil.GetFullPathForPF(transitionPath));
            }
            // The target is embedded in a single-quoted script string, so apostrophes become %27
            // to keep the literal intact; the timeout then navigates after waitTime milliseconds.
            string html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"></head>"
                + "<body style=\"margin:0;height:100%;overflow:hidden;background:#fff\">" + body
                + "<script>setTimeout(function () { location.href = '" + uri.AbsoluteUri.Replace("'", "%27") + "'; }, " + waitTime + ");</script>"
                + "</body></html>";

            MethodInvoker func = () => wbb.DocumentText = html;
            // DocumentText must be set on the control's thread, and Invoke waits until it has been
            // set.
            if (wbb.InvokeRequired)
            {
                wbb.Invoke(func);
            }
            else
            {
                func.Invoke();
            }
        }
    }
}
