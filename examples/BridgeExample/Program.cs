/*
 * Turns command-line arguments into calls on the BridgeContent instance inside a running viewer.
 * It first resolves every call by reflection, then runs the viewer's entry point on its own STA
 * thread. The main thread polls until a Viewer form exists, and each call is marshalled onto the
 * UI thread through Control.Invoke.
 */
using System;
using System.Collections.Generic;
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
    /// ページのJavaScriptの代わりに BridgeContent のメソッドを呼ぶ例です。
    /// 使い方: BridgeExample.exe メソッド名 [引数...] [-- メソッド名 [引数...]]...
    /// ビューアーを PF.Program.Main と同じく起動し、ブリッジの初期化後にUIスレッドで "--" で区切った順に呼び出して結果を1行ずつ表示し、ビューアーを閉じます。
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // "--" で区切った呼び出しごとにメソッドを探す(1つでも無ければビューアーを起動しない)
            var calls = new List<(MethodInfo Method, string[] Args)>();
            var call = new List<string>();
            // The appended "--" lets the last group be handled by the same branch as the others.
            // An empty group, from adjacent separators or no arguments at all, is a usage error.
            foreach (string arg in args.Concat(new[] { "--" }))
            {
                if (arg != "--")
                {
                    call.Add(arg);
                    continue;
                }
                if (call.Count == 0)
                {
                    Console.Error.WriteLine("使い方: BridgeExample.exe メソッド名 [引数...] [-- メソッド名 [引数...]]...");
                    return 2;
                }
                string[] callArgs = call.Skip(1).ToArray();
                // Takes the first public instance method with this name whose required-parameter
                // count is at most the argument count and whose total parameter count is at least
                // that. For example, Foo(a, b = 1) matches one or two arguments.
                MethodInfo method = typeof(BridgeContent).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == call[0] && m.GetParameters().Count(p => !p.IsOptional) <= callArgs.Length && callArgs.Length <= m.GetParameters().Length);
                if (method == null)
                {
                    Console.Error.WriteLine("BridgeContent に {0} (引数{1}個) はありません。", call[0], callArgs.Length);
                    return 2;
                }
                calls.Add((method, callArgs));
                call.Clear();
            }

            // PF.Program.Main と同じ起動処理(チェックと準備)をUIスレッドで行う
            Thread viewerThread = new Thread(() => typeof(Viewer).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));
            viewerThread.SetApartmentState(ApartmentState.STA);
            viewerThread.Start();

            // Viewer がブリッジを初期化して表示されるまで待つ
            Form viewer = null;
            // Checking IsAlive ends the wait if the viewer thread finishes without a Viewer form
            // ever appearing.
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
                foreach (var (method, callArgs) in calls)
                {
                    object[] values = method.GetParameters()
                        .Select((p, i) => i < callArgs.Length ? Convert.ChangeType(callArgs[i], p.ParameterType, CultureInfo.InvariantCulture) : p.DefaultValue).ToArray();
                    object result = viewer.Invoke(new Func<object>(() => method.Invoke(BridgeContent.GetInstance(), values)));
                    Console.WriteLine(method.ReturnType == typeof(void) ? "(void)" : (result ?? "(null)"));
                }
            }
            catch (Exception ex)
            {
                // The first failing call stops the remaining ones. A wrapped exception, such as a
                // failing reflected method produces, is printed as its inner exception.
                Console.Error.WriteLine((ex.InnerException ?? ex).ToString());
                exitCode = 1;
            }
            // CloseViewer で閉じられていなければ閉じる
            if (!viewer.IsDisposed)
            {
                viewer.Invoke(new Action(viewer.Close));
            }
            viewerThread.Join();
            return exitCode;
        }
    }
}
