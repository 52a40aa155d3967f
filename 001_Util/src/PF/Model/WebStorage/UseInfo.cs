namespace PF.Model.WebStorage
{
    /// <summary>
    /// 利用者情報です(画面から受け取り、そのまま返す)。
    /// </summary>
    public class UseInfo
    {
    }
}
