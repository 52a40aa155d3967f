// スタブ: MediaCaptureWPF.CapturePreview(MMaitre.MediaCaptureWPF のカメラプレビュー。D3DImage へ描くネイティブのシンクを持つ)の代替。
// カメラアプリが呼ぶメンバー(コンストラクタ、StartAsync)のみ。プレビューのストリームをフレームリーダーで開始するが、
// フレームを D3DImage へ描くには Direct3D 9 のサーフェス(ネイティブ)が要るため描画はしない。
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Interop;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;

namespace MediaCaptureWPF
{
    /// <summary>
    /// MediaCapture のプレビューを表示するイメージ
    /// </summary>
    public class CapturePreview : D3DImage
    {
        private readonly MediaCapture _capture;
        private MediaFrameReader _reader;

        public CapturePreview(MediaCapture capture)
        {
            this._capture = capture;
        }

        /// <summary>
        /// プレビューを開始します(プレビュー用のストリームがあればそれを使う)。
        /// </summary>
        public async Task StartAsync()
        {
            var source = this._capture.FrameSources.Values
                .Where(x => x.Info.SourceKind == MediaFrameSourceKind.Color)
                .OrderBy(x => x.Info.MediaStreamType != MediaStreamType.VideoPreview)
                .First();
            this._reader = await this._capture.CreateFrameReaderAsync(source);
            await this._reader.StartAsync();
        }
    }
}
