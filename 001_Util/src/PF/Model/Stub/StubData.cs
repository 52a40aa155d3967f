/*
 * Holds stub settings read from an XML document with root element stubSetting, each property bound
 * to one child element by XmlSerializer attributes. An absent element leaves a string property
 * null and StartupMode at 0. The on/off flags stay raw strings, so code that reads them must
 * interpret the text.
 */
using System.Xml;
using System.Xml.Serialization;


namespace PF.Model.Stub
{
    /// <summary>
    /// XmlSerializer rejects a document whose root has another name. Clazz binds to the element
    /// "class", a C# keyword. Non-numeric text in startupMode makes deserialization fail, since it
    /// is parsed as an int.
    /// </summary>
    [XmlRoot("stubSetting")]

    public class StubData
    {
        /// <summary>topページのファイルパス</summary>
        [XmlElement("topPagePath")]
        public string TopPagePath { get; set; }

        /// <summary>コンテンツ起動後のセリフ表示前のステータスイメージファイルパス</summary>
        [XmlElement("contentSplashImagePath")]
        public string ContentSplashImagePath { get; set; }

        /// <summary>STUBデータ使用有無</summary>
        [XmlElement("enabledStubData")]
        public string EnabledStubData { get; set; }

        /// <summary>JavaScriptエラー表示有無</summary>
        [XmlElement("enabledJavaScriptError")]
        public string EnabledJavaScriptError { get; set; }

        /// <summary>モード、test = テスト用</summary>
        [XmlElement("mode")]
        public string Mode { get; set; }

        /// <summary>起動するコンテンツID</summary>
        [XmlElement("contentId")]
        public string ContentId { get; set; }

        /// <summary>教科ID</summary>
        [XmlElement("standardId")]
        public string StandardId { get; set; }

        /// <summary>教材ID</summary>
        [XmlElement("materialId")]
        public string MaterialId { get; set; }

        /// <summary>学年</summary>
        [XmlElement("grade")]
        public string Grade { get; set; }

        /// <summary>クラス</summary>
        [XmlElement("class")]
        public string Clazz { get; set; }

        /// <summary>番号</summary>
        [XmlElement("number")]
        public string Number { get; set; }

        /// <summary>コンテンツ保存ディレクトリp</summary>
        [XmlElement("contentInstallPath")]
        public string ContentInstallPath { get; set; }

        /// <summary>
        /// スタートアッププログラムの起動設定（0:一覧表表示　1:直接コンテンツを起動）
        /// </summary>
        [XmlElement("startupMode")]
        public int StartupMode { get; set; } 
    }
}
