/*
 * Declares authentication type codes 2 to 4; no member is named for 0 or 1.
 */
namespace PF.Model
{
    /// <summary>
    /// 認証種別(m_rel_content_authcode.authentication_type)です。
    /// </summary>
    public enum AuthenticationType
    {
        ForceClose = 2,
        DemoForceClose = 3,
        DemoNonForceClose = 4
    }
}
