/*
 * Declares install flag states: 0 for not installed and 1 for installed.
 */
namespace PF.Util.Common
{
    /// <summary>
    /// インストール状態(t_content_setting.install_flg)です。
    /// </summary>
    public enum InstallStatus
    {
        NotInstalled = 0,
        Installed = 1
    }
}
