// スタブ: System.Speech.Synthesis.SpeechSynthesizer とそのイベント引数の代替。
// 音声デバイスが無いため音は出さない。与えられた SSML を先頭から順にたどり、
// <mark/> ごとに BookmarkReached、語ごとに SpeakProgress を発生させる(Rate に応じた間隔)。
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace System.Speech.Synthesis
{
    /// <summary>
    /// 合成器の状態です。
    /// </summary>
    public enum SynthesizerState
    {
        Ready = 0,
        Speaking = 1,
        Paused = 2
    }

    /// <summary>
    /// 読み上げ要求です。
    /// </summary>
    public class Prompt
    {
    }

    /// <summary>
    /// 読み上げ要求に関するイベントの引数です。
    /// </summary>
    public abstract class PromptEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// The prompt is kept only as UserState here, while the System.Speech PromptEventArgs also
        /// exposes it through a Prompt property.
        /// </summary>
        internal PromptEventArgs(Prompt prompt) : base(null, false, prompt)
        {
        }
    }

    /// <summary>
    /// ブックマーク(&lt;mark/&gt;)到達時の引数です。
    /// </summary>
    public class BookmarkReachedEventArgs : PromptEventArgs
    {
        internal BookmarkReachedEventArgs(Prompt prompt, string bookmark) : base(prompt)
        {
            Bookmark = bookmark;
        }

        /// <summary>
        /// Only Bookmark is set in this stub, while the System.Speech class also reports
        /// AudioPosition.
        /// </summary>
        public string Bookmark { get; private set; }
    }

    /// <summary>
    /// 語の読み上げ開始時の引数です。
    /// </summary>
    public class SpeakProgressEventArgs : PromptEventArgs
    {
        internal SpeakProgressEventArgs(Prompt prompt, string text) : base(prompt)
        {
            Text = text;
        }

        /// <summary>
        /// Only Text is set in this stub, while the System.Speech class also gives AudioPosition,
        /// CharacterPosition and CharacterCount.
        /// </summary>
        public string Text { get; private set; }
    }

    /// <summary>
    /// 音声合成器です(音声出力なし)。
    /// </summary>
    public sealed class SpeechSynthesizer : IDisposable
    {
        /// <summary>
        /// 標準速度(Rate 0)での 1 文字あたりの時間(ミリ秒)です。
        /// </summary>
        private const int BaseMillisecondsPerChar = 150;

        private readonly object sync = new object();
        private readonly Queue<Prompt> queue = new Queue<Prompt>();
        private readonly Dictionary<Prompt, string> ssmls = new Dictionary<Prompt, string>();
        private Thread worker;
        private bool paused;
        private int cancelGeneration;
        private int rate;

        public event EventHandler<BookmarkReachedEventArgs> BookmarkReached;

        public event EventHandler<SpeakProgressEventArgs> SpeakProgress;

        /// <summary>
        /// 状態です。
        /// </summary>
        public SynthesizerState State { get; private set; } = SynthesizerState.Ready;

        /// <summary>
        /// 速度(-10～10)です。
        /// </summary>
        public int Rate
        {
            get { return rate; }
            set
            {
                if (value < -10 || value > 10)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                rate = value;
            }
        }

        /// <summary>
        /// 既定の音声デバイスへ出力します(ここには音声デバイスが無いため何もしない)。
        /// </summary>
        public void SetOutputToDefaultAudioDevice()
        {
        }

        /// <summary>
        /// SSML を非同期に読み上げます。
        /// </summary>
        public Prompt SpeakSsmlAsync(string textToSpeak)
        {
            if (textToSpeak == null)
            {
                throw new ArgumentNullException("textToSpeak");
            }
            var prompt = new Prompt();
            var operation = AsyncOperationManager.CreateOperation(prompt);
            lock (sync)
            {
                queue.Enqueue(prompt);
                ssmls[prompt] = textToSpeak;
                if (!paused)
                {
                    // State changes in this stub raise no StateChanged event, whereas
                    // System.Speech raises one.
                    State = SynthesizerState.Speaking;
                }
                if (worker == null)
                {
                    int generation = cancelGeneration;
                    worker = new Thread(() => Run(operation, generation)) { IsBackground = true };
                    worker.Start();
                }
            }
            return prompt;
        }

        /// <summary>
        /// 一時停止します。
        /// </summary>
        public void Pause()
        {
            lock (sync)
            {
                if (!paused)
                {
                    paused = true;
                    State = SynthesizerState.Paused;
                }
            }
        }

        /// <summary>
        /// 再開します。
        /// </summary>
        public void Resume()
        {
            lock (sync)
            {
                paused = false;
                State = queue.Count > 0 ? SynthesizerState.Speaking : SynthesizerState.Ready;
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// 全ての読み上げを取り消します。
        /// </summary>
        public void SpeakAsyncCancelAll()
        {
            lock (sync)
            {
                cancelGeneration++;
                queue.Clear();
                ssmls.Clear();
                worker = null;
                State = paused ? SynthesizerState.Paused : SynthesizerState.Ready;
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// 破棄します(読み上げ中のものは取り消す)。
        /// </summary>
        public void Dispose()
        {
            SpeakAsyncCancelAll();
        }

        /// <summary>
        /// キューの読み上げ要求を順に処理します。
        /// </summary>
        private void Run(AsyncOperation operation, int generation)
        {
            while (true)
            {
                Prompt prompt;
                string ssml;
                lock (sync)
                {
                    if (generation != cancelGeneration)
                    {
                        break;
                    }
                    if (queue.Count == 0)
                    {
                        worker = null;
                        if (!paused)
                        {
                            State = SynthesizerState.Ready;
                        }
                        break;
                    }
                    prompt = queue.Peek();
                    ssml = ssmls[prompt];
                }
                if (!Walk(ssml, prompt, operation, generation))
                {
                    break;
                }
                lock (sync)
                {
                    if (generation != cancelGeneration)
                    {
                        break;
                    }
                    queue.Dequeue();
                    ssmls.Remove(prompt);
                }
            }
            // This stub raises no SpeakStarted or SpeakCompleted event for a prompt, even when it
            // is cancelled, unlike System.Speech.
            operation.OperationCompleted();
        }

        /// <summary>
        /// SSML を文書順にたどり、mark と語ごとにイベントを発生させます。取り消された場合は false。
        /// </summary>
        private bool Walk(string ssml, Prompt prompt, AsyncOperation operation, int generation)
        {
            using (var reader = XmlReader.Create(new StringReader(ssml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
                while (reader.Read())
                {
                    if (!WaitWhilePaused(generation))
                    {
                        return false;
                    }
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "mark")
                    {
                        var args = new BookmarkReachedEventArgs(prompt, reader.GetAttribute("name"));
                        operation.Post(_ => BookmarkReached?.Invoke(this, args), null);
                    }
                    else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                    {
                        foreach (Match word in Regex.Matches(reader.Value, @"\S+"))
                        {
                            if (!WaitWhilePaused(generation))
                            {
                                return false;
                            }
                            var args = new SpeakProgressEventArgs(prompt, word.Value);
                            operation.Post(_ => SpeakProgress?.Invoke(this, args), null);
                            Thread.Sleep((int)(BaseMillisecondsPerChar * word.Length * Math.Pow(3.0, -rate / 10.0)));
                        }
                    }
                }
            }
            return WaitWhilePaused(generation);
        }

        /// <summary>
        /// 一時停止中は待機します。取り消された場合は false。
        /// </summary>
        private bool WaitWhilePaused(int generation)
        {
            lock (sync)
            {
                while (paused && generation == cancelGeneration)
                {
                    Monitor.Wait(sync);
                }
                return generation == cancelGeneration;
            }
        }
    }
}
