/*
 * Main camera window, which uses a new CameraCaptureViewModel as DataContext and lets that view
 * model close the window through CloseAction. After the first render it initializes the camera and
 * shows an error and closes if no camera is available. The recording buttons start and stop a 500
 * ms timer that shows the time elapsed since the view model's RecordingDate. At 45 minutes the
 * timer stops recording and opens the confirm view. The preview button plays the view model's
 * media file in PreviewPanel, and closing the window cleans up the view model.
 */
using Lumiria.ViewServices;
using Lumiria.ViewServices.Dialogs;
using Lumiria.ViewServices.Dialogs.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TorneTec.ViewModel;
using Mvvm;
using System.Windows.Interop;
using Lumiria.ViewServices.Dialogs.Extensions;
using System.Windows.Threading;

namespace TorneTec.View {
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window {
        private readonly CameraCaptureViewModel _vm;
        private DispatcherTimer _timer;
        private DateTime _oldDateTime;
        private TimeSpan _countTimer;

        public MainWindow() {
            this._vm = new CameraCaptureViewModel();
            this.DataContext = this._vm;
            this.InitializeComponent();
            this.SetupTimer();

            // ViewModelからMainWindowを閉じられるようにする
            this._vm.CloseAction = () => this.Close();
        }

        private async void Window_ContentRendered(object sender, EventArgs e) {
            // Set before InitializeAsync so DispatcherHelper already holds this window's
            // dispatcher while initialization runs.
            DispatcherHelper.UIDispatcher = this.Dispatcher;
            await this._vm.InitializeAsync();
            if (!this._vm.HasInitialized) {
                MessageBox.Show("利用可能なカメラがありません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
            }

            this.PreviewImage.Source = this._vm.Preview;
            this.PreviewImage.Width = SystemParameters.WorkArea.Width;
            // The preview is as wide as the work area at a 16:9 ratio, for example 1920 wide and
            // 1080 high.
            this.PreviewImage.Height = this.PreviewImage.Width * 9d / 16d;
        }

        private void Window_Closed(object sender, EventArgs e) {
            this._vm.Cleanup();
        }

        private void StartPreviewButton_Click(object sender, RoutedEventArgs e) {
            // PreviewMediaFile must be an absolute path or URI, since new Uri(string) throws on a
            // relative one.
            this.PreviewPanel.Source = new Uri(this._vm.PreviewMediaFile);
            this._vm.IsPreviewing = true;
            this.PreviewPanel.Play();
        }

        private void MyTimerMethod(object sender, EventArgs e) {
            // A RecordingDate older than the start-button click is ignored, and the display then
            // stays at 00:00. The mm:ss format is enough because recording is stopped at 45
            // minutes.
            if (this._vm.RecordingDate >= _oldDateTime) {
                _countTimer = DateTime.Now.Subtract(this._vm.RecordingDate);
                Timer.Text = _countTimer.ToString(@"mm\:ss");
                
                // 45分を超えた場合は強制停止する
                if (_countTimer.TotalMinutes >= 45) {
                    // The timer is stopped first so that later ticks cannot stop recording a
                    // second time. The message and the confirm view run on the UI thread once
                    // StopRecoding completes.
                    StopRecordingButton_Click(null, null);
                    this._vm.StopRecoding()
                        .ContinueWith(_ => {
                            MessageBox.Show(this, "撮影を停止しました。最大連続撮影時間は45分です。");
                            this._vm.showConfirmRecordView((IViewServiceProvider)this.FindResource("ViewServiceProvider"));
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            
        }

        private void StartRecordingButton_Click(object sender, RoutedEventArgs e) {
            Timer.Text = "00:00";
            _timer.Start();
            _oldDateTime = DateTime.Now;
        }

        private void StopRecordingButton_Click(object sender, RoutedEventArgs e) {
            _timer.Stop();
        }

        private void SetupTimer() {
            _timer = new DispatcherTimer();

            //Implements the method which will be called.
            _timer.Tick += MyTimerMethod;

            //Sets the Interval to 0.5 seconds.
            _timer.Interval = TimeSpan.FromMilliseconds(500);
        }

    }
}
