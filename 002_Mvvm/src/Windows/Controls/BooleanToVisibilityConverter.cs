using System;
using System.Windows;
using System.Windows.Data;

namespace Mvvm.Windows.Controls
{
    /// <summary>
    /// <see cref="bool"/> と <see cref="Visibility"/> 間で値を変換する <see cref="IValueConverter"/> を表します。
    /// </summary>
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// <seealso cref="bool"/> が <c>true</c> のときの <see cref="Visibility"/> を取得/設定
        /// </summary>
        public Visibility WhenTrue { get; set; } = Visibility.Visible;

        /// <summary>
        /// <seealso cref="bool"/> が <c>false</c> のときの <see cref="Visibility"/> を取得/設定
        /// </summary>
        public Visibility WhenFalse { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// <see cref="bool"/> を <see cref="Visibility"/> へ変換します。
        /// </summary>
        /// <param name="value">Binding ターゲットから渡されるデータです。</param>
        /// <param name="targetType">Binding ターゲットが持つ型です。</param>
        /// <param name="parameter">使用する変換時のパラメーターです。</param>
        /// <param name="culture">変換時におけるカルチャーです。</param>
        /// <returns>
        /// ターゲットが持つ値です。<see cref="Binding.DoNothing"/> の値が返された場合は、バインディング システムは値を使用して処理を行わないかデフォルト値を使用します。
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value is bool ? ((bool)value ? WhenTrue : WhenFalse) : Binding.DoNothing;

        /// <summary>
        /// <see cref="Visibility"/> を <see cref="bool"/> へ変換
        /// </summary>
        /// <param name="value">Binding ターゲットから渡されるデータです。</param>
        /// <param name="targetType">Binding ターゲットが持つ型です。</param>
        /// <param name="parameter">使用する変換時のパラメーターです。</param>
        /// <param name="culture">変換時におけるカルチャーです。</param>
        /// <returns>
        /// ターゲットが持つ値です。<see cref="Binding.DoNothing"/> の値が返された場合は、バインディング システムは値を使用して処理を行わないかデフォルト値を使用します。
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value is Visibility ? (((Visibility)value) == WhenTrue ? true : ((Visibility)value) == WhenFalse ? false : Binding.DoNothing) : Binding.DoNothing;

    }
}
