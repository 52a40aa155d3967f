using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PF;
using PF.Util;

namespace BridgeExample
{
    /// <summary>
    /// ページのJavaScriptの代わりに BridgeContent のメソッドを1つ呼ぶ例です。
    /// 使い方: BridgeExample.exe メソッド名 [引数...]
    /// ビューアーを PF.Program.Main と同じく起動し、ブリッジの初期化後にUIスレッドで呼び出して結果を表示し、ビューアーを閉じます。
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("使い方: BridgeExample.exe メソッド名 [引数...]");
                return 2;
            }
            MethodInfo method = typeof(BridgeContent).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == args[0] && m.GetParameters().Count(p => !p.IsOptional) <= args.Length - 1 && args.Length - 1 <= m.GetParameters().Length);
            if (method == null)
            {
                Console.Error.WriteLine("BridgeContent に {0} (引数{1}個) はありません。", args[0], args.Length - 1);
                return 2;
            }

            // PF.Program.Main と同じ起動処理(チェックと準備)をUIスレッドで行う
            Thread viewerThread = new Thread(() => typeof(Viewer).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));
            viewerThread.SetApartmentState(ApartmentState.STA);
            viewerThread.Start();

            // Viewer がブリッジを初期化して表示されるまで待つ
            Form viewer = null;
            while (viewer == null && viewerThread.IsAlive)
            {
                Thread.Sleep(200);
                viewer = Application.OpenForms.OfType<Viewer>().FirstOrDefault();
            }
            if (viewer == null)
            {
                Console.Error.WriteLine("ビューアーが起動しませんでした。");
                return 1;
            }

            int exitCode = 0;
            try
            {
                object[] values = method.GetParameters()
                    .Select((p, i) => i + 1 < args.Length ? Convert.ChangeType(args[i + 1], p.ParameterType, CultureInfo.InvariantCulture) : p.DefaultValue).ToArray();
                object result = viewer.Invoke(new Func<object>(() => method.Invoke(BridgeContent.GetInstance(), values)));
                Console.WriteLine(method.ReturnType == typeof(void) ? "(void)" : (result ?? "(null)"));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine((ex.InnerException ?? ex).ToString());
                exitCode = 1;
            }
            viewer.Invoke(new Action(viewer.Close));
            viewerThread.Join();
            return exitCode;
        }
    }
}
