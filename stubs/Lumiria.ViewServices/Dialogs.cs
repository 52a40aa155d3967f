// スタブ: Lumiria.ViewServices の Dialogs 系名前空間の代替。カメラアプリは using するだけで型を使わない。
// 型の無い名前空間は参照アセンブリ越しに見えないため、このファイルは MediaCapture.csproj がコンパイルする。
namespace Lumiria.ViewServices.Dialogs { }
namespace Lumiria.ViewServices.Dialogs.ViewModels { }
namespace Lumiria.ViewServices.Dialogs.Extensions { }
