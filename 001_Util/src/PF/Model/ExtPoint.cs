namespace PF.Model
{
    /// <summary>
    /// 判定結果の座標です。
    /// </summary>
    public class ExtPoint
    {
        /// <summary>
        /// X座標です。
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Y座標です。
        /// </summary>
        public int Y { get; set; }
    }
}
