/*
 * Finds the repository by walking up from the test binaries to the folder holding
 * Directory.Build.props. Builds the PF root path under dist from it. Hands out unique temp folders
 * that are deleted when the AppDomain unloads.
 */
using System.IO;

namespace HimaPoke.Tests
{
    /// <summary>
    /// テストが使うリポジトリとビルド済みPFROOT(dist/)の場所。
    /// </summary>
    internal static class TestPaths
    {
        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
                // Starts at the base directory itself and stops at the nearest ancestor holding
                // the props file.
                while (!File.Exists(Path.Combine(dir.FullName, "Directory.Build.props")))
                {
                    dir = dir.Parent;
                }
                return dir.FullName;
            }
        }

        public static string PFRoot
        {
            get { return Path.Combine(RepoRoot, "dist"); }
        }

        /// <summary>テスト用の一時フォルダ(テストの終了時に消す)。</summary>
        public static string TempDir()
        {
            // The "N" format gives 32 hex digits without dashes, so each call gets a fresh folder
            // name.
            string dir = Path.Combine(Path.GetTempPath(), "himapoke-test-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Deletion is recursive, so anything a test writes inside goes with the folder.
            System.AppDomain.CurrentDomain.DomainUnload += (s, e) => Directory.Delete(dir, true);
            return dir;
        }
    }
}
