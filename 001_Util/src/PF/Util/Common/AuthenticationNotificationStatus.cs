/*
 * Declares the authentication flag states; only the value 0 has a name.
 */
namespace PF.Util.Common
{
    /// <summary>
    /// 認証状態(t_content_setting.authentication_flg)です。
    /// </summary>
    public enum AuthenticationNotificationStatus
    {
        Authentication_Non = 0
    }
}
