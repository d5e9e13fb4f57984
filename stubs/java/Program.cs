// Stand-in for the JDK's launchers (java.exe, javac.exe) inside the stand-in mirror's zips.
// It writes `openjdk version "<v>"` to stderr, v taken from the JAVA_VERSION line of the
// `release` file in the JDK home above its bin folder, and exits 0.
using System;
using System.IO;
using System.Linq;

namespace JavaStandIn
{
    internal static class Program
    {
        /// <summary>
        /// Ignores arguments; the JDK's launchers act on them.
        /// </summary>
        private static int Main()
        {
            string jdkHome = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Program).Assembly.Location));
            string versionLine = File.ReadAllLines(Path.Combine(jdkHome, "release"))
                .First(line => line.StartsWith("JAVA_VERSION=", StringComparison.Ordinal));
            string version = versionLine.Substring("JAVA_VERSION=".Length).Trim('"');
            Console.Error.WriteLine("openjdk version \"" + version + "\"");
            return 0;
        }
    }
}
