/*
 * Exposes the directory of the entry assembly, worked out once when the type is initialized.
 */
using System.IO;
using System.Reflection;

namespace Mvvm.IO
{
    public static class PathUtility
    {
        public static string StartupDirectory { get; } = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
    }
}
