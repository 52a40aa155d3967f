/*
 * Dialog view model shown after recording stops, working on the shared CameraCapture model. It
 * subscribes to the model in its constructor and re-raises every change, so favorite, thumbnail
 * and scale bindings stay current. Retake, Save and Preview each do their own model or file step
 * and then go through Close, which detaches the handler and closes the window through
 * IWindowActionService.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Mvvm.ComponentModel;
using Mvvm.Windows.Input;
using Lumiria.ViewServices;

namespace TorneTec.ViewModel
{
    /// <summary>
    /// 確認画面ビューモデル
    /// </summary>
    internal sealed class ConfirmRecordViewModel : BaseViewModel
    {
        private readonly Model.CameraCapture _model;
        private RelayCommand<IViewServiceProvider> _retakeCommand;
        private RelayCommand<IViewServiceProvider> _saveCommand;
        private RelayCommand<IViewServiceProvider> _previewCommand;
        private RelayCommand _favoriteCommandConfirm;

        public ConfirmRecordViewModel(Model.CameraCapture model)
        {
            this._model = model;
            // Close is the only place that detaches this handler.
            this._model.PropertyChanged += Model_PropertyChanged;
        }
        public Uri MediaSource => new Uri(this._model.MediaFile);
        public ImageSource Thumbnail => this._model.Thumbnail;

        /// <summary>
        /// Every command here has a predicate that always returns true, so all of them stay
        /// enabled.
        /// </summary>
        public ICommand RetakeCommand => this._retakeCommand ?? (this._retakeCommand = new RelayCommand<IViewServiceProvider>(this.Retake, _ => true));

        public ICommand SaveCommand => this._saveCommand ?? (this._saveCommand = new RelayCommand<IViewServiceProvider>(this.Save, _ => true));

        public ICommand PreviewCommand => this._previewCommand ?? (this._previewCommand = new RelayCommand<IViewServiceProvider>(this.Preview, _ => true));

        public ICommand FavoriteCommandConfirm => this._favoriteCommandConfirm ?? (this._favoriteCommandConfirm = new RelayCommand(_model.ChangeFavoriteFlag));

        public ImageSource FavoriteImage => this._model.FavoriteImage;
        public double Scale => this._model.Scale;
        public double WidthScale => this._model.WidthScale;
        public double HeightScale => this._model.HeightScale;

        private void Retake(IViewServiceProvider provider)
        {
            // Deleting both the media file and the thumbnail discards the whole take before the
            // dialog closes. File.Delete does not throw when the file is already missing.
            System.IO.File.Delete(this._model.MediaFile);
            System.IO.File.Delete(this._model.ThumbnailFile);
            this.Close(provider);
        }

        private void Save(IViewServiceProvider provider)
        {
            this._model.Save();
            this.Close(provider);
        }

        private void Preview(IViewServiceProvider provider)
        {
            // Only the model flag is set here. The capture screen reacts because it forwards
            // IsPreviewing from the model.
            this._model.IsPreviewing = true;
            this.Close(provider);
        }

        private void Close(IViewServiceProvider provider)
        {
            // The handler is detached before closing, so the closed dialog stops re-raising model
            // changes.
            this._model.PropertyChanged -= Model_PropertyChanged;
            var service = provider.Get<IWindowActionService>();
            service.Close();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(e.PropertyName);
        }
    }
}
