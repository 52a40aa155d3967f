/*
 * Panel for choosing a free tag. It builds one CategoryItemViewModel for each model category, plus
 * two single-tag pseudo-categories for Unselect and Other, and marks the model's current category
 * and tag. Save writes the chosen category and tag names to the model and hides the panel through
 * the model's IsFreePanelVisible flag; Cancel only hides it. Button size comes from layout
 * constants. Width splits a fixed 896 among the largest category's tags. Height splits the content
 * height left after the header, tag title and footer among the category rows. The view must call
 * SetupTagButtonSize with its content height to apply both.
 */
using Mvvm.ComponentModel;
using Mvvm.Windows.Input;
using System;
using System.Linq;
using System.Windows.Input;

using TagNameConstant = TorneTec.Constant.TagNameConstant;

namespace TorneTec.ViewModel
{
    /// <summary>
    /// タグを選択する（自由タグ）のビューモデル
    /// </summary>
    public sealed class SelectFreeTagViewModel : BaseViewModel
    {
        #region 定数宣言
        // レイアウト規定値（仮）
        private const double AREA_HEIGHT_HEADER = 64.0;        // ヘッダ部のコントロール合計高さ（現時点でのXamlのコントロールをもとに - Margin[64]
        private const double AREA_HEIGHT_TAG_TITLE = 98.0;     // タグ一覧のタグ名部分のコントロールの高さ 14(タグ名のテキスト部+Padding) + 40(十字キーのボタンの高さ) * 2(上下)
        private const double AREA_HEIGHT_FOOTER = 64.0;        // フッタ部のコントロール合計高さ（現時点でのXamlのコントロールをもとに + Margin[64]）
        private const double AREA_HEIGHT_CATEGORY = 21.0;      // カテゴリ名の高さ

        // マージン
        private const double MARGIN_HEIGHT_BETWEEN_FREETAG = 36.0;     // 自由タグ（タグ一覧）の1タグごとの縦マージン
        private const double MARGIN_WIDTH_BETWEEN_FREETAG = 8.0;      // 自由タグ（タグ一覧）の1タグごとの横マージン

        // 人が見やすい動画の再生幅
        private const double MAX_WIDE = 896;

        #endregion

        #region 変数
        /// <summary>撮影データ</summary>
        private readonly Model.CameraCapture _model;

        /// <summary>未選択のタグVM</summary>
        private readonly CategoryItemViewModel _unselectionTagVm;

        /// <summary>その他のタグVM</summary>
        private readonly CategoryItemViewModel _otherTagVm;

        /// <summary>タグボタンの幅</summary>
        private double _tagButtonWidth;

        /// <summary>タグボタンの高さ</summary>
        private double _tagButtonHeight;

        private RelayCommand _saveCommand;
        private RelayCommand _cancelCommand;
        #endregion

        public SelectFreeTagViewModel(Model.CameraCapture model)
        {
            this._model = model;
            this._unselectionTagVm = new CategoryItemViewModel(TagNameConstant.Unselect, string.Empty, new[] { TagNameConstant.Unselect });
            this._otherTagVm = new CategoryItemViewModel(TagNameConstant.Other, string.Empty, new[] { TagNameConstant.Other });
            // Distinct drops duplicate tag names within one category, so SelectTag and
            // IsTagContained each hit a single item. The same name can still appear in two
            // different categories.
            this.CategoryItems = this._model.TagInfo.Categories
                                            .Select(data => new CategoryItemViewModel(data.CategoryName, data.CategoryColor, data.Tags.Select(x => x.TagName).Distinct()))
                                            .ToArray();
            // Must run after CategoryItems is assigned, because SelectTag searches it.
            this.SelectTag(this._model.CategorySelect, this._model.TagSelect);
        }

        /// <summary>
        /// カテゴリ項目一覧
        /// </summary>
        public CategoryItemViewModel[] CategoryItems { get; }

        /// <summary>
        /// タグボタンの幅
        /// </summary>
        public double TagButtonWidth
        {
            get
            {
                return _tagButtonWidth;
            }
            set
            {
                this.Set(ref _tagButtonWidth, value);
            }
        }

        /// <summary>
        /// タグボタンの高さ
        /// </summary>
        public double TagButtonHeight
        {
            get
            {
                return _tagButtonHeight;
            }
            set
            {
                this.Set(ref _tagButtonHeight, value);
            }
        }

        /// <summary>
        /// 未選択のタグが選択されているか
        /// </summary>
        public bool IsUnselectionTagSelected
        {
            get
            {
                // First is safe here because the pseudo-category was built with exactly one tag.
                return _unselectionTagVm.TagItems.First().IsSelected;
            }
            set
            {
                if (_unselectionTagVm.TagItems.First().IsSelected == value) { return; }
                _unselectionTagVm.TagItems.First().IsSelected = value;
                this.RaisePropertyChanged(nameof(this.IsUnselectionTagSelected));
            }
        }

        /// <summary>
        /// その他のタグが選択されているか
        /// </summary>
        public bool IsOtherTagSelected
        {
            get
            {
                return _otherTagVm.TagItems.First().IsSelected;
            }
            set
            {
                if (_otherTagVm.TagItems.First().IsSelected == value) { return; }
                _otherTagVm.TagItems.First().IsSelected = value;
                this.RaisePropertyChanged(nameof(this.IsOtherTagSelected));
            }
        }

        /// <summary>
        /// タグボタンのサイズを設定する
        /// </summary>
        /// <param name="contentHeight">レイアウト全体の高さ"</param>
        public void SetupTagButtonSize(double contentHeight)
        {
            // Width depends only on the tag counts, while height needs the measured content
            // height. Both are assigned through Set, so the bound buttons resize.
            this.TagButtonWidth = this.GetTagButtonWidth();
            this.TagButtonHeight = this.GetTagButtonHeight(contentHeight);
        }

        #region メソッド
        /// <summary>
        /// タグを選択する
        /// </summary>
        /// <param name="selectedCategoryName"></param>
        /// <param name="selectedTagName"></param>
        private void SelectTag(string selectedCategoryName, string selectedTagName)
        {
            // Unselect and Other are matched by tag name alone, and the category name is ignored
            // for them. Any other tag needs both the category and the tag to match; no match makes
            // First throw.
            if(selectedTagName == TagNameConstant.Unselect)
            {
                this.IsUnselectionTagSelected = true;
            }
            else if (selectedTagName == TagNameConstant.Other)
            {
                this.IsOtherTagSelected = true;
            }
            else
            {
                var selectedCategory = this.CategoryItems.Where(x => x.Name == selectedCategoryName)
                                                         .Where(x => x.IsTagContained(selectedTagName))
                                                         .First();
                selectedCategory.SelectTag(selectedTagName);
            }
        }

        /// <summary>
        /// 選択済みのタグ情報を取得する
        /// </summary>
        /// <returns>カテゴリ名、タグ名のタプル</returns>
        private Tuple<string, string> GetSelectedTagInfo()
        {
            // Priority order is Unselect, then Other, then the first category in CategoryItems
            // with a selected tag. If nothing is selected at all, First throws.
            if (this._unselectionTagVm.IsSelectedTagContained()) return new Tuple<string, string>(this._unselectionTagVm.Name, this._unselectionTagVm.TagItems.First().TagName);
            if (this._otherTagVm.IsSelectedTagContained()) return new Tuple<string, string>(this._otherTagVm.Name, this._otherTagVm.TagItems.First().TagName);

            return CategoryItems.Where(x => x.IsSelectedTagContained())
                                .Select(x => x.GetSelectedTagInfo())
                                .First();
        }

        /// <summary>
        /// タグボタンの幅を取得する
        /// </summary>
        /// <returns></returns>
        private double GetTagButtonWidth()
        {
            // カテゴリ内にあるタグの最大個数
            int maxTagNum = this.CategoryItems.Select(x  => x.TagItems).Select(x => x.Count()).Max();

            // タグ間のマージンの合計
            double marginSum = MARGIN_WIDTH_BETWEEN_FREETAG * maxTagNum;

            // 表示エリアの最大幅 - マージンの合計 を タグの数 で割ったものがボタンの幅
            // WPFのタグのボタンに関しては、タグが縦に1列で並んでいるため高さの最大値は考えない
            return (MAX_WIDE - marginSum) / maxTagNum;
        }

        /// <summary>
        /// タグボタンの高さを取得する
        /// </summary>
        /// <param name="contentHeight">レイアウト全体の高さ</param>
        /// <returns></returns>
        private double GetTagButtonHeight(double contentHeight)
        {
            // タグボタンが貼られるエリアの高さ = 全体の高さ - ヘッダ部の高さ - タグ名の高さ - フッタの高さ
            int tagCategoryCount = this.CategoryItems.Count();
            // Example: with a content height of 800 and 3 categories, the area is 800 − 64 − 98 −
            // 64 = 574. The margins total 36 × 3 = 108, so the height is (574 − 108) / 3 ≈ 155.3.
            // The pseudo-categories are not counted as rows.
            double tagButtonAreaHeight = contentHeight - AREA_HEIGHT_HEADER - AREA_HEIGHT_TAG_TITLE - AREA_HEIGHT_FOOTER;
            double marginHeightSum = MARGIN_HEIGHT_BETWEEN_FREETAG * tagCategoryCount;

            // タグボタンの高さ = (タグが貼られるエリアの高さ - 行数 * マージンの高さ) / Tag部分の行数
            return (tagButtonAreaHeight - marginHeightSum) / tagCategoryCount;
        }
        #endregion

        #region コマンド
        public ICommand SaveCommand => this._saveCommand ?? (this._saveCommand = new RelayCommand(SaveSelectedTags));
        public ICommand CancelCommand => this._cancelCommand ?? (this._cancelCommand = new RelayCommand(Close));
        #endregion

        #region コマンド処理
        private void SaveSelectedTags()
        {
            // The category is written before the tag, and the panel is hidden only after both are
            // stored in the model.
            var selectedTagInfo = this.GetSelectedTagInfo();
            this._model.CategorySelect = selectedTagInfo.Item1;
            this._model.TagSelect = selectedTagInfo.Item2;

            this.Close();
        }

        /// <summary>
        /// 画面を閉じる（自由タグ選択画面を消す）
        /// </summary>
        private void Close()
        {
            // Only the model flag is cleared here. The capture view model forwards it, and the
            // panel disappears.
            this._model.IsFreePanelVisible = false;
        }
        #endregion
    }
}
