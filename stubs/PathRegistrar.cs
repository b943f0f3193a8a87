// Stand-in for the host data framework's PathRegistrar.
using System;
using System.IO;

namespace Sage.Configuration
{
    public static class PathRegistrar
    {
        private const string Scheme = "tsPath://";

        /// <summary>
        /// The setting that names the root folder of tsPath URLs. When it is not set, the
        /// application's base folder is the root.
        /// </summary>
        public const string RootVariable = "TSPATH_ROOT";

        /// <summary>
        /// Turns a tsPath URL into a real path under the root folder, e.g.
        /// tsPath://Shared/X.dll becomes &lt;root&gt;/Shared/X.dll.
        /// </summary>
        public static string ResolveUrl(string url)
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root))
            {
                root = AppContext.BaseDirectory;
            }

            string relative = url.Substring(Scheme.Length).Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(Path.GetFullPath(root), relative);
        }
    }
}
