/*
 * Panel for choosing the period tag. It builds a fixed list of period items plus a separate
 * "unselect" item, then marks the one that matches the model's PeriodSelect. Save writes the
 * chosen name back to the model's PeriodSelect and hides the panel; Cancel only hides it. The
 * panel is hidden by setting the model's IsPeriodTagPanelVisible to false, which the capture view
 * model forwards to the view.
 */
using Mvvm.ComponentModel;
using Mvvm.Windows.Input;
using System.Linq;
using System.Windows.Input;

using TorneTec.Constant;

namespace TorneTec.ViewModel
{
    /// <summary>
    /// タグを選択する（時期タグ）のビューモデル
    /// </summary>
    internal sealed class PeriodTagSelectionViewModel : BaseViewModel
    {
        private readonly Model.CameraCapture _cameraCapture;
        /// <summary>
        /// The unselect item is kept out of PeriodTagItemCollection, so it is bound on its own
        /// through IsUnselectionTagSelected.
        /// </summary>
        private readonly TagItemViewModel _unselectionTagVm;

        private RelayCommand _saveCommand;
        private RelayCommand _cancelCommand;

        public PeriodTagSelectionViewModel(Model.CameraCapture cameraCapture)
        {
            this._cameraCapture = cameraCapture;
            this._unselectionTagVm = new TagItemViewModel(TagNameConstant.Unselect);

            // The collection must exist before SelectTag runs, because SelectTag searches it.
            this.PeriodTagItemCollection = this.CreatePeriodTagItemCollection();
            this.SelectTag(this._cameraCapture.PeriodSelect);
        }

        /// <summary>
        /// 時期タグのコレクション
        /// </summary>
        public TagItemViewModel[] PeriodTagItemCollection { get; }

        /// <summary>
        /// 未選択のタグが選択されているか
        /// </summary>
        public bool IsUnselectionTagSelected
        {
            get
            {
                return _unselectionTagVm.IsSelected;
            }
            set
            {
                // Setting the same value again is a no-op. Otherwise the change is raised under
                // this view model's own property name, which the item's own notification does not
                // cover.
                if (_unselectionTagVm.IsSelected == value) { return; }
                _unselectionTagVm.IsSelected = value;
                this.RaisePropertyChanged(nameof(this.IsUnselectionTagSelected));
            }
        }

        #region コマンド
        public ICommand SaveCommand => this._saveCommand ?? (this._saveCommand = new RelayCommand(this.Save));
        public ICommand CancelCommand => this._cancelCommand ?? (this._cancelCommand = new RelayCommand(this.Close));
        #endregion

        /// <summary>
        /// 時期タグの項目を作成する
        /// </summary>
        /// <returns></returns>
        private TagItemViewModel[] CreatePeriodTagItemCollection()
        {
            // The array order is the display order: seven periods and then Other, eight names in
            // total. Only these names and Unselect can be selected.
            var periodTag = new[] { TagNameConstant.FirstPeriod,
                                    TagNameConstant.SecondPeriod,
                                    TagNameConstant.ThirdPeriod,
                                    TagNameConstant.FourthPeriod,
                                    TagNameConstant.FifthPeriod,
                                    TagNameConstant.SixthPeriod,
                                    TagNameConstant.SeventhPeriod,
                                    TagNameConstant.Other};
            return periodTag.Select(tagName => new TagItemViewModel(tagName))
                            .ToArray();
        }

        /// <summary>
        /// タグを選択する
        /// </summary>
        /// <param name="selectedTagName"></param>
        private void SelectTag(string selectedTagName)
        {
            if (selectedTagName == TagNameConstant.Unselect)
            {
                this.IsUnselectionTagSelected = true;
                return;
            }

            // Precondition: PeriodSelect must be Unselect or one of the eight names. Any other
            // value makes First throw InvalidOperationException, and the constructor fails.
            var selectedTagVm = this.PeriodTagItemCollection.Where(x => x.TagName == selectedTagName)
                                                            .First();
            selectedTagVm.IsSelected = true;
        }

        /// <summary>
        /// 選択済みのタグを取得する
        /// </summary>
        /// <returns></returns>
        private string GetSelectedTag()
        {
            // Unselect is checked first, so it wins if a period is also marked. Otherwise the
            // first selected item in array order is returned, and if none is selected, First
            // throws.
            if (this._unselectionTagVm.IsSelected) return this._unselectionTagVm.TagName;

            return this.PeriodTagItemCollection.Where(x => x.IsSelected)
                                               .First()
                                               .TagName;
        }

        #region コマンド処理
        private void Save()
        {
            // The model's PeriodSelect is set before the panel is hidden.
            this._cameraCapture.PeriodSelect = this.GetSelectedTag();

            this.Close();
        }

        private void Close()
        {
            // Only the model flag is cleared here. This view model never subscribes to the model,
            // so there is nothing to detach.
            this._cameraCapture.IsPeriodTagPanelVisible = false;
        }
        #endregion
    }
}
