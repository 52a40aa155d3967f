// スタブ: System.DirectoryServices.AccountManagement(PrincipalContext, UserPrincipal.Current.GetAuthorizationGroups)の代替。
// Mono(Linux)には無いため、現在のユーザーの所属グループを OS(id -Gn)から取得する。
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// ストアの種類です。
    /// </summary>
    public enum ContextType
    {
        Machine = 0
    }

    /// <summary>
    /// プリンシパルのストアです。OS のユーザー/グループ情報を指します。
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        /// <summary>
        /// This stub ignores the context type and opens nothing, so Dispose has nothing to release.
        /// The library binds to the local machine store.
        /// </summary>
        public PrincipalContext(ContextType contextType)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// プリンシパル(ユーザーまたはグループ)です。
    /// </summary>
    public abstract class Principal
    {
        public string Name { get; protected set; }
    }

    /// <summary>
    /// グループのプリンシパルです。
    /// </summary>
    public class GroupPrincipal : Principal
    {
        internal GroupPrincipal(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// ユーザーのプリンシパルです。
    /// </summary>
    public class UserPrincipal : Principal
    {
        internal UserPrincipal(string name)
        {
            Name = name;
        }

        /// <summary>
        /// 現在のスレッドを実行しているユーザーです。
        /// </summary>
        public static UserPrincipal Current
        {
            get { return new UserPrincipal(Environment.UserName); }
        }

        /// <summary>
        /// ユーザーが所属するグループ(OS の id -Gn の結果)を返します。
        /// </summary>
        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            // This stub reads groups by running id -Gn for the user name and splitting the output
            // on spaces and newlines, rather than using the library's account lookup. A nonzero
            // exit status becomes PrincipalOperationException.
            var psi = new ProcessStartInfo("id", "-Gn " + Name)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new PrincipalOperationException("グループを取得できません: " + Name);
                }
                return new PrincipalSearchResult<Principal>(
                    output.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                          .Select(g => (Principal)new GroupPrincipal(g)).ToList());
            }
        }
    }

    /// <summary>
    /// 検索結果です。
    /// </summary>
    public class PrincipalSearchResult<T> : IEnumerable<T>
    {
        private readonly List<T> items;

        internal PrincipalSearchResult(List<T> items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// ストアへの操作が失敗したときの例外です。
    /// </summary>
    public class PrincipalOperationException : Exception
    {
        public PrincipalOperationException(string message) : base(message)
        {
        }
    }
}
