/*
 * A selectable tag with a fixed name and an IsSelected flag that raises change notifications,
 * shared by the category and period selection panels.
 */
using Mvvm.ComponentModel;

namespace TorneTec.ViewModel
{
    /// <summary>
    /// タグの項目ビューモデル
    /// </summary>
    public sealed class TagItemViewModel : BaseViewModel
    {
        private bool _isSelected;

        public TagItemViewModel(string tagName)
        {
            this.TagName = tagName;
        }

        /// <summary>
        /// タグ名
        /// </summary>
        public string TagName { get; }

        /// <summary>
        /// 選択されているかどうか
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Set takes the backing field by ref so that it can both assign it and raise
                // IsSelected for this item's bindings.
                this.Set(ref _isSelected, value);
            }
        }
    }
}
