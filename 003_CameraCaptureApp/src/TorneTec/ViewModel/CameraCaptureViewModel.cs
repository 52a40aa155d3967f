/*
 * View model for the capture screen. It shows the state of one CameraCapture model through
 * read-through properties and passes on every model PropertyChanged so that bindings refresh.
 * Commands are built lazily on first read, and most are disabled while the model reports IsBusy; a
 * change to IsBusy makes them re-check CanExecute. InitializeAsync must run before use, because it
 * hooks the model's events and initializes the model; Cleanup undoes both. The tag panels get
 * child view models that share the same model, and they hide themselves by clearing the model's
 * visibility flags. The two exit commands first save or delete restoration info, then set the
 * process exit code and invoke CloseAction.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

using Mvvm.ComponentModel;
using Mvvm.Windows.Input;
using Lumiria.ViewServices;

using TagNameConstant = TorneTec.Constant.TagNameConstant;

namespace TorneTec.ViewModel
{
    /// <summary>
    /// カメラキャプチャ画面表示用ビューモデル
    /// </summary>
    public sealed class CameraCaptureViewModel : BaseViewModel
    {
        /// <summary>
        /// This one model instance is also handed to SelectFreeTagViewModel,
        /// PeriodTagSelectionViewModel and ConfirmRecordViewModel. Their writes therefore show up
        /// here through the model's PropertyChanged.
        /// </summary>
        private readonly Model.CameraCapture _model;
        private Action _closeAction;

        /// <summary>
        /// Each command field is filled on the first read of its command property, and the same
        /// instance is reused afterwards.
        /// </summary>
        private RelayCommand _startRecordingCommand;
        private RelayCommand<IViewServiceProvider> _stopRecordingCommand;
        private RelayCommand<IViewServiceProvider> _confimRecordCommand;
        private RelayCommand _favoriteCommand;
        private RelayCommand _navigateTagSelectionCommand;
        private RelayCommand _navigatePeriodTagSelectionCommand;
        private RelayCommand _restorationViewCommand;
        private RelayCommand _endAppCommand;

        public CameraCaptureViewModel()
        {
            this._model = new Model.CameraCapture();
        }

        /// <summary>
        /// These properties keep no copies, so they update only when a matching name is raised.
        /// Model_PropertyChanged forwards the model's own property names, which is why most names
        /// here mirror the model's.
        /// </summary>
        public ImageSource Preview => _model.Preview;
        public bool IsBusy => _model.IsBusy;
        public bool IsRecording => _model.IsRecording;
        public string PreviewMediaFile => _model.MediaFile;
        public bool HasInitialized => _model.HasInitialized;
        public Model.TagInfo TagInfo => _model.TagInfo;
        public string PeriodSelect => _model.PeriodSelect;
        public string TagSelect => _model.TagSelect;
        public ImageSource FavoriteImage => this._model.FavoriteImage;
        public DateTime RecordingDate => this._model.RecordingDate;
        public bool IsPreviewing 
        {
            get { return this._model.IsPreviewing; }
            set { this._model.IsPreviewing = value; }
        }
        public bool IsSaved => this._model.IsSaved;
        public double Scale => this._model.Scale;
        public double WidthScale => this._model.WidthScale;
        public double HeightScale => this._model.HeightScale;
        /// <summary>
        /// A null MediaFile gives a null Uri rather than calling the Uri constructor with null,
        /// which would throw.
        /// </summary>
        public Uri MediaSource => this._model.MediaFile is null ? null : new Uri(this._model.MediaFile);

        /// <summary>
        /// The view must assign this before RestorationViewCommand or EndAppCommand runs, because
        /// CloseMainWindow invokes it directly.
        /// </summary>
        public Action CloseAction
        {
            get
            {
                return this._closeAction;
            }
            set
            {
                this._closeAction = value;
            }
        }

        #region コマンド
        public ICommand StartRecordingCommand
            => this._startRecordingCommand ?? (this._startRecordingCommand =
                new RelayCommand(
                    async () => await this._model.StartRecording(),
                    () => !this._model.IsBusy));

        /// <summary>
        /// The method group binds to the private StopRecoding overload that takes a provider, not
        /// to the public parameterless one. That overload stops recording and then opens the
        /// confirmation dialog.
        /// </summary>
        public  ICommand StopRecordingCommand
            => this._stopRecordingCommand ?? (this._stopRecordingCommand =
                new RelayCommand<IViewServiceProvider>(
                    StopRecoding,
                    _ => !this._model.IsBusy));

        public  ICommand ConfirmRecordCommand
            => this._confimRecordCommand ?? (this._confimRecordCommand =
                new RelayCommand<IViewServiceProvider>(
                    ShowConfirmRecoardDialog,
                    _ => !this._model.IsBusy));

        /// <summary>
        /// This command has no CanExecute predicate, so favoriting stays available while the model
        /// is busy, unlike the other commands.
        /// </summary>
        public  ICommand FavoriteCommand => this._favoriteCommand ?? (this._favoriteCommand = new RelayCommand(_model.ChangeFavoriteFlag));

        public ICommand NavigateTagSelectionCommand => this._navigateTagSelectionCommand ?? (this._navigateTagSelectionCommand = new RelayCommand(this.NavigateTagSelection, () => !this._model.IsBusy));
        public ICommand NavigatePeriodTagSelectionCommand => this._navigatePeriodTagSelectionCommand ?? (this._navigatePeriodTagSelectionCommand = new RelayCommand(() => this.NavigatePeriodTagSelection(), () => !this._model.IsBusy));

        // 復元情報を作成してアプリを終了するコマンド
        public ICommand RestorationViewCommand
            => this._restorationViewCommand ?? (this._restorationViewCommand =
                new RelayCommand(
                    async () =>
                    {
                        // Task.Run keeps the file work off the UI thread. The await then returns
                        // to the UI context before the window is closed.
                        await Task.Run(() => this._model.CreatRestorationInfoFile());
                        // Exit code 101 marks this exit apart from EndAppCommand's 100 for
                        // whatever reads the process exit code.
                        this.CloseMainWindow(101);
                    },
                    () => !this._model.IsBusy));

        // 復元情報を削除してアプリを終了するコマンド
        public ICommand EndAppCommand
            => this._endAppCommand ?? (this._endAppCommand =
                new RelayCommand(
                    async () =>
                    {
                        await Task.Run(() => this._model.DeleteRestorationInfoFile());
                        this.CloseMainWindow(100);
                    },
                    () => !this._model.IsBusy));

        //自由タグの表示を切り替えるコマンド用プロパティ
        public bool IsFreePanelVisible 
        {
            // The setter writes to the model only. The change comes back through
            // Model_PropertyChanged, which is also how a child panel's Close hides the panel.
            get { return this._model.IsFreePanelVisible; }
            set { this._model.IsFreePanelVisible = value; }
        }
        // 時期タグの表示を切り替えるコマンド用プロパティ
        public bool IsPeriodTagPanelVisible
        {
            get { return this._model.IsPeriodTagPanelVisible; }
            set { this._model.IsPeriodTagPanelVisible = value; }
        }
        #endregion

        private BaseViewModel _freeTagPanelView;
        public BaseViewModel FreeTagPanelView
        {
            get
            {
                return this._freeTagPanelView;
            }
            set
            {
                // Set raises a change, so the bound panel swaps to the new child view model.
                this.Set(ref _freeTagPanelView, value);
            }
        }

        private BaseViewModel _periodTagSelectionViewModel;
        public BaseViewModel PeriodTagSelectionViewModel
        {
            get
            {
                return this._periodTagSelectionViewModel;
            }
            set
            {
                this.Set(ref _periodTagSelectionViewModel, value);
            }
        }

        #region コマンド処理
        public void NavigateTagSelection()
        {
            // A new child is built on each navigation, so it starts from the model's current
            // category and tag. It is assigned before the panel is made visible, so the panel
            // never shows the old content.
            this.FreeTagPanelView = new SelectFreeTagViewModel(this._model);
            this.IsFreePanelVisible = true;
        }

        private void NavigatePeriodTagSelection()
        {
            this.PeriodTagSelectionViewModel = new PeriodTagSelectionViewModel(this._model);
            this.IsPeriodTagPanelVisible = true;
        }
        #endregion

        /// <summary>
        /// 非同期初期化
        /// </summary>
        /// <returns></returns>
        public async override Task InitializeAsync()
        {
            // The handler is attached before the model initializes, so changes raised during
            // initialization already reach the view.
            this._model.PropertyChanged += Model_PropertyChanged;
            await this._model.InitializeAsync();

            return;
        }

        /// <summary>
        /// ビューモデルのクリンナップ
        /// </summary>
        public override void Cleanup()
        {
            // The handler is detached before Dispose, so any notifications raised during disposal
            // no longer call into this view model.
            this._model.PropertyChanged -= Model_PropertyChanged;
            this._model.Dispose();
            base.Cleanup();
        }

        /// <summary>
        /// 録画を停止する
        /// </summary>
        public async Task StopRecoding() {
            //撮影終了
            await this._model.StopRecording();
        }
        
        /// <summary>
        /// 確認画面を表示する
        /// </summary>
        /// <param name="provider"></param>
        public void showConfirmRecordView(IViewServiceProvider provider)
        {
            // "ConfirmRecord" must match the key under which the view registered its window
            // service.
            var windowService = provider.Get<IWindowService>("ConfirmRecord");
            windowService.ShowDialog(new ConfirmRecordViewModel(this._model));
        }

        /// <summary>
        /// 録画停止時
        /// </summary>
        /// <param name="provider"></param>
        private void StopRecoding(IViewServiceProvider provider)
        {
            //撮影終了
            this._model.StopRecording().ContinueWith(
                _ =>
                {
                    var windowService = provider.Get<IWindowService>("ConfirmRecord");
                    windowService.ShowDialog(new ConfirmRecordViewModel(this._model));
                },
                System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// 録画停止ボタン押下時
        /// </summary>
        /// <param name="provider"></param>
        private void ShowConfirmRecoardDialog(IViewServiceProvider provider)
        {
            var windowService = provider.Get<IWindowService>("ConfirmRecord");
            windowService.ShowDialog(new ConfirmRecordViewModel(this._model));
        }

        /// <summary>
        /// モデルの値が変更された時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Every model property name is re-raised unchanged, which keeps the mirrored
            // read-through properties current.
            this.RaisePropertyChanged(e.PropertyName);

            //録画終了時にメディアソースを更新する
            if (e.PropertyName == nameof(this._model.IsRecording) && !this._model.IsRecording)
            {
                this.RaisePropertyChanged(nameof(this.MediaSource));
            }
            else if (e.PropertyName == nameof(this._model.IsPreviewing)
            || e.PropertyName == nameof(this._model.IsFreePanelVisible)
            || e.PropertyName == nameof(this._model.IsPeriodTagPanelVisible))
            {
                this.RaisePropertyChanged(e.PropertyName);
            }

            //撮影中のボタン制御
            if (e.PropertyName == nameof(this._model.IsBusy))
            {
                this._startRecordingCommand.RaiseCanExecuteChanged();
                this._stopRecordingCommand.RaiseCanExecuteChanged();
                this._endAppCommand.RaiseCanExecuteChanged();
                this._restorationViewCommand.RaiseCanExecuteChanged();
                this._navigatePeriodTagSelectionCommand.RaiseCanExecuteChanged();
                this._navigateTagSelectionCommand.RaiseCanExecuteChanged();
                this._confimRecordCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// 終了コードを設定してメイン画面を閉じる
        /// </summary>
        /// <param name="exitCode"></param>
        private void CloseMainWindow(int exitCode)
        {
            // The exit code is set before CloseAction runs, so the value is already in place when
            // the window closes.
            Environment.ExitCode = exitCode;
            this.CloseAction.Invoke();
        }
    }

}
