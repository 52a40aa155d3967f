/*
 * Plays SSML through System.Speech text-to-speech and reports its progress to a WinForms
 * WebBrowser page by invoking named script functions. ReadingBook acts as a play, pause and resume
 * toggle driven by the synthesizer state. changePlaySpeed rebuilds the synthesizer at the new rate
 * and either restarts speech at once or stores the SSML and sets readingSettingFlg, so that the
 * next ReadingBook call starts it. The bookmark handler updates highlightPosition, and the
 * progress handler sends that value along with the spoken text. SetVolume is static and uses
 * NAudio to set the master volume of active output devices.
 */
using System;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Forms;
using NAudio.CoreAudioApi;

namespace PF.Util
{
    class SpeechSynthesizerLogic
    {
        //SpeechSynthesizer クラスのインスタンスを取得
        private SpeechSynthesizer synth = new SpeechSynthesizer();

        //ssmlタグ付け文字列を格納する変数
        private string currentSsml = "";

        //タグ付されていない文字列を格納する変数
        private string originSsml = "";

        //ハイライト箇所を指定するIDを格納する変数
        private string highlightPosition = "";

        //WebBrowserのインスタンスを格納する変数
        private WebBrowser wbb;

        //再生と読み上げ設定のタイミングを調整するフラグ
        private bool readingSettingFlg = false;

        /// <summary>
        /// テキスト朗読処理
        /// </summary>
        /// <param name="ssml">タグ付き文字列</param>
        /// <param name="rate">朗読速度</param>
        /// <param name="webBrowser">WebBrowserインスタンス</param>
        public void ReadingBook(string ssml, int rate, WebBrowser webBrowser)
        {
            // The browser is stored on every call because both event handlers read wbb later.
            wbb = webBrowser;
            //朗読直前に速度が変わっていた時にそれを反映する
            if (readingSettingFlg)
            {
                // This plays the SSML that changePlaySpeed stored, on the synthesizer it rebuilt
                // with the new rate and handlers. The ssml and rate arguments are ignored in this
                // branch.
                synth.SpeakSsmlAsync(currentSsml);
                readingSettingFlg = false;
                return;
            }

            //朗読状態に応じて朗読設定を行う
            switch (synth.State.ToString())
            {
                // The state is matched by its enum name, so a call while speaking pauses and a
                // call while paused resumes.
                case "Speaking":
                    synth.Pause();
                    break;

                case "Paused":
                    synth.Resume();
                    break;

                default: // "Ready"
                    currentSsml = ssml;
                    originSsml = ssml;
                    synth.SetOutputToDefaultAudioDevice();
                    synth.Rate = rate;
                    // Removing a handler before adding it keeps it from being attached twice when
                    // reading restarts, so each event makes one script call.
                    synth.BookmarkReached -= bookmarkReach;
                    synth.BookmarkReached += bookmarkReach;
                    synth.SpeakProgress -= speakProgress;
                    synth.SpeakProgress += speakProgress;
                    synth.SpeakSsmlAsync(ssml);
                    break;
            }
        }

        /// <summary>
        /// 一時停止処理
        /// </summary>
        public void PauseReading()
        {
            //状態に応じた処理を行う
            switch (synth.State.ToString())
            {
                // Only Speaking leads to an action. Ready and Paused leave the synthesizer
                // unchanged.
                case "Ready":
                    break;

                case "Speaking":
                    synth.Pause();
                    break;

                case "Paused":
                    break;
            }
        }

        /// <summary>
        /// 停止処理
        /// </summary>
        public void CancelSpeaking()
        {
            //SpeechSynthesizer クラスのインスタンスを再作成する
            readingSettingFlg = false;
            // The synthesizer is replaced rather than reused. The new instance has no rate or
            // handlers, so the next ReadingBook call takes the Ready branch and sets them up
            // again.
            synth.SpeakAsyncCancelAll();
            synth.Dispose();
            synth = new SpeechSynthesizer();
        }

        /// <summary>
        /// 現在の読み上げ対象のsmmlから、呼び出されたBookmarkに該当する文字にハイライトを設定する
        /// ハイライトの設定はkbnBookmarkEventを呼ぶ
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">BookmarkReachedEventArgs</param>
        public void bookmarkReach(object sender, BookmarkReachedEventArgs e)
        {
            var currentHighlightName = e.Bookmark;
            object[] param = { currentHighlightName };

            // One bookmark can carry several space-separated tokens. For example, "hl12 mihiraki3"
            // sets highlightPosition to "hl12" and calls kbnMemoryEnclosureNo with "3". If several
            // tokens contain "hl", the last one wins.
            string[] bookmarkName = currentHighlightName.Split(' ');
            for (var i = 0; i < bookmarkName.Length; i++)
            {
                if (bookmarkName[i].IndexOf("hl") != -1)
                {
                    highlightPosition = bookmarkName[i];
                }
                if (bookmarkName[i].IndexOf("mihiraki") != -1)
                {
                    object[] param2 = { bookmarkName[i].Replace("mihiraki", "") };
                    var js = new JavaScriptHelper(wbb);
                    js.InvokeScript("kbnMemoryEnclosureNo", param2);
                }
            }
            // kbnBookmarkEvent runs once per bookmark with the unsplit name, after any
            // kbnMemoryEnclosureNo calls.
            var jsHelper = new JavaScriptHelper(wbb);
            jsHelper.InvokeScript("kbnBookmarkEvent", param);
        }

        /// <summary>
        /// 読み上げ進捗率
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">スピーク時の発生イベント（文字位置）</param>
        public void speakProgress(object sender, SpeakProgressEventArgs e)
        {
            // highlightPosition is the last "hl" token seen, or empty before the first such
            // bookmark.
            object[] param = { e.Text, highlightPosition };
            var jsHelper = new JavaScriptHelper(wbb);
            jsHelper.InvokeScript("kbnMarkScroll", param);
        }

        /// <summary>
        /// 再生速度変更処理
        /// </summary>
        /// <param name="ssml">タグ付き文字列</param>
        /// <param name="rate">朗読速度</param>
        /// <param name="webBrowser">WebBrowserインスタンス</param>
        public void changePlaySpeed(string ssml, int rate, WebBrowser webBrowser)
        {
            wbb = webBrowser;
            // The state is read before disposal, because the new instance always starts as Ready.
            var state = synth.State.ToString();

            synth.SpeakAsyncCancelAll();
            synth.Dispose();
            synth = new SpeechSynthesizer();
            synth.Rate = rate;
            synth.BookmarkReached -= bookmarkReach;
            synth.BookmarkReached += bookmarkReach;
            synth.SpeakProgress -= speakProgress;
            synth.SpeakProgress += speakProgress;

            switch (state)
            {
                // Nothing is spoken here. The SSML is kept and the flag is set, so the next
                // ReadingBook call plays it from the start at the new rate.
                case "Ready":
                    //読み上げ対象が存在する状態での速度変更だった場合は速度を反映仕様とする
                    readingSettingFlg = true;
                    currentSsml = ssml;
                    break;

                // Speech in progress restarts from the beginning of the given SSML at the new
                // rate.
                case "Speaking":
                    synth.SpeakSsmlAsync(ssml);
                    break;

                // Any paused position is dropped, and the next ReadingBook call starts the given
                // SSML from its beginning.
                case "Paused":
                    //読み上げ対象が存在する状態での速度変更だった場合は速度を反映仕様とする
                    readingSettingFlg = true;
                    currentSsml = ssml;
                    break;
            }
        }

        /// <summary>
        /// 音量調整
        /// </summary>
        /// <param name="value">音量レベル</param>
        public static void SetVolume(int value)
        {
            var deviceEnum = new MMDeviceEnumerator();
            var devices = deviceEnum.EnumerateAudioEndPoints(
            DataFlow.Render, DeviceState.Active).ToList();
            for (var i = 0; i < devices.Count(); i++)
            {
                // Only devices whose meter reports hardware support are changed. The value maps
                // onto the 0 to 1 scalar, so 75 becomes 0.75.
                if (devices[i].AudioMeterInformation.HardwareSupport != 0)
                {
                    devices[i].AudioEndpointVolume.MasterVolumeLevelScalar = value / 100f;
                }
            }
        }
    }
}
