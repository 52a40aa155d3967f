/*
 * One tag category: a name, a color, and a fixed array of selectable tag items.
 * SelectFreeTagViewModel uses it to look up, mark and read back the selected tag within the
 * category.
 */
using Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorneTec.ViewModel
{
    /// <summary>
    /// カテゴリの項目ビューモデル
    /// </summary>
    public sealed class CategoryItemViewModel : BaseViewModel
    {
        public CategoryItemViewModel(string name, string color, IEnumerable<string> tagNames)
        {
            this.Name = name;
            this.Color = color;
            // ToArray builds the items only once. A deferred Select would create fresh
            // TagItemViewModel objects on each enumeration, and their IsSelected flags would be
            // lost.
            this.TagItems = tagNames.Select(tagName => new TagItemViewModel(tagName)).ToArray();
        }

        /// <summary>
        /// カテゴリ名
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// カテゴリの色
        /// </summary>
        public string Color { get; }

        /// <summary>
        /// タグ項目
        /// </summary>
        public TagItemViewModel[] TagItems { get; }

        /// <summary>
        /// 指定タグを含んでいるかどうか
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        public bool IsTagContained(string tagName)
        {
            // Matches tag names exactly, using ordinal string equality.
            return TagItems.Any(x => x.TagName == tagName);
        }

        /// <summary>
        /// 選択済みのタグが存在しているかどうか
        /// </summary>
        /// <returns>ここのカテゴリで選択済みのタグが存在していたらtrue</returns>
        public bool IsSelectedTagContained()
        {
            return TagItems.Any(x => x.IsSelected);
        }

        /// <summary>
        /// 選択済みのタグを取得する
        /// </summary>
        /// <returns>（カテゴリ名,タグ名）</returns>
        public Tuple<string, string> GetSelectedTagInfo()
        {
            // Only the first selected item is reported, in array order. Returns null when nothing
            // in this category is selected.
            var selectedTag = this.TagItems.FirstOrDefault(x => x.IsSelected);
            return (selectedTag is null) ? null : new Tuple<string, string>(this.Name, selectedTag.TagName);
        }

        /// <summary>
        /// 指定タグを選択する
        /// </summary>
        /// <param name="tagName"></param>
        public void SelectTag(string tagName)
        {
            // An unknown tag name is silently ignored. Selecting a tag does not clear IsSelected
            // on the other items.
            var selectedTag = this.TagItems.FirstOrDefault(x => x.TagName == tagName);
            if(!(selectedTag is null))
            {
                selectedTag.IsSelected = true;
            }
        }
    }
}
