/*
 * Carries three strings, a folder name, a content id and a grade, which the constructor sets
 * together; the properties stay publicly settable afterwards.
 */
using System;

using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// フォルダ名マッピングのデータをまとめたクラスです。
    /// </summary>
    [DataContract]
    public class FolderNameMappingInfo
    {
        public FolderNameMappingInfo(string folderName, string contentId, string grade)
        {
            this.FolderName = folderName;
            this.ContentId = contentId;
            this.Grade = grade;
        }
        public String FolderName { get; set; }
        public String ContentId { get; set; }
        public String Grade { get; set; }
    }
}
