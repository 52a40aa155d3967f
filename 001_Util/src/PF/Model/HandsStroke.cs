namespace PF.Model
{
    /// <summary>
    /// 手書きストロークの点です。
    /// </summary>
    public class HandsStroke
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
