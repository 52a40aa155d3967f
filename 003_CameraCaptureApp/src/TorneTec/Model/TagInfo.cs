using System.Runtime.Serialization;

namespace TorneTec.Model
{
    /// <summary>
    /// タグ情報(tag.json)。画面から渡されるカテゴリと自由タグの一覧
    /// </summary>
    [DataContract]
    public class TagInfo
    {
        /// <summary>
        /// カテゴリ一覧
        /// </summary>
        [DataMember]
        public CategoryInfo[] Categories { get; set; }
    }

    /// <summary>
    /// カテゴリ情報
    /// </summary>
    [DataContract]
    public class CategoryInfo
    {
        /// <summary>
        /// カテゴリ名
        /// </summary>
        [DataMember]
        public string CategoryName { get; set; }

        /// <summary>
        /// カテゴリの色
        /// </summary>
        [DataMember]
        public string CategoryColor { get; set; }

        /// <summary>
        /// カテゴリの自由タグ一覧
        /// </summary>
        [DataMember]
        public FreeTagInfo[] Tags { get; set; }
    }

    /// <summary>
    /// 自由タグ情報
    /// </summary>
    [DataContract]
    public class FreeTagInfo
    {
        /// <summary>
        /// タグ名
        /// </summary>
        [DataMember]
        public string TagName { get; set; }
    }
}
