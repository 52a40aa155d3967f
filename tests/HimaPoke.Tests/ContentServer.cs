using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// コンテンツ配信サーバのスタンドイン(stubs/content-server)を作り、その複製を 127.0.0.1:8765 で配信する。
    /// 複製を配信するので、テストは配信するファイルを置き換えられる。Disposeで止める。
    /// </summary>
    internal sealed class ContentServer : IDisposable
    {
        private readonly Process server;

        /// <summary>配信しているフォルダ(複製)。</summary>
        public string Root { get; private set; }

        public ContentServer()
        {
            string serve = Path.Combine(TestPaths.RepoRoot, "stubs", "content-server", "serve.sh");
            using (Process build = Process.Start(new ProcessStartInfo("bash", "\"" + serve + "\" --build-only") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                build.StandardOutput.ReadToEnd();
                build.WaitForExit();
                Assert.Equal(0, build.ExitCode);
            }
            string dist = Path.Combine(Path.GetDirectoryName(serve), "dist", "server");
            Root = TestPaths.TempDir();
            foreach (string file in Directory.GetFiles(dist, "*", SearchOption.AllDirectories))
            {
                string dst = Root + file.Substring(dist.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(dst));
                File.Copy(file, dst);
            }

            server = Process.Start(new ProcessStartInfo("python3", "-m http.server 8765 --bind 127.0.0.1 --directory \"" + Root + "\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            server.BeginErrorReadLine();
            server.BeginOutputReadLine();
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 8765))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            if (!server.HasExited)
            {
                server.Kill();
            }
            server.WaitForExit();
            server.Dispose();
        }
    }
}
