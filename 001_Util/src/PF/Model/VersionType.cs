/*
 * Numeric codes stored in the type column of t_version.
 */
namespace PF.Model
{
    /// <summary>
    /// バージョン種別(t_version.type)です。
    /// </summary>
    public enum VersionType
    {
        Kiso = 1,
        Directory = 3
    }
}
