namespace PF.Model
{
    /// <summary>
    /// バージョン種別(t_version.type)です。サブコンテンツ(Directory)は呼出し側のリテラル 3。
    /// </summary>
    public enum VersionType
    {
        Kiso = 1,
        Directory = 3
    }
}
