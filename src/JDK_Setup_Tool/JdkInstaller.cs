/*
 * Downloads, unpacks and registers a 64-bit Windows JDK of a requested major version for the
 * current user. InstallAsync first reuses a valid JDK already under the per-user install root.
 * Otherwise it scrapes mirror directory listings for a zip URL, using one listing for JDK 8 and
 * versioned subdirectories of another root for the rest. It downloads the zip to a uniquely named
 * temp file, checks its size and extracts it. It then finds the folder holding bin\java.exe and
 * bin\javac.exe, moves that folder into place, sets JAVA_HOME and the user Path, and verifies the
 * result with java -version. VersionSortKey orders candidate names by their numbers so the newest
 * is chosen, and progress reaches the caller as InstallProgress values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace JDK_Setup_Tool
{
    internal sealed class JdkInstaller
    {
        /// <summary>
        /// Read once at type initialization. Only a missing key falls back to the built-in root; an
        /// empty value is used as is. Relative links in the listing are resolved against this URL,
        /// so without a trailing slash its last segment would be replaced.
        /// </summary>
        private static readonly string HuaweiOpenJdkRoot = ConfigurationManager.AppSettings["HuaweiOpenJdkRoot"] ?? "https://mirrors.huaweicloud.com/openjdk/";
        /// <summary>
        /// Follows the same rules as the root above, for the single directory listing used for JDK
        /// 8.
        /// </summary>
        private static readonly string TunaAdoptium8WindowsX64Directory = ConfigurationManager.AppSettings["TunaAdoptium8WindowsX64Directory"] ?? "https://mirrors.tuna.tsinghua.edu.cn/Adoptium/8/jdk/x64/windows/";
        private const string UserAgent = "JDK Setup Tool/1.0";

        /// <summary>
        /// When installRoot\jdk-N already holds java.exe and javac.exe, the fast path skips the
        /// network and only reapplies environment settings. Otherwise each stage after the download
        /// reports a fixed percentage (90, 96, 98, 100). The finally block deletes the archive and
        /// the extraction folder on both success and failure.
        /// </summary>
        public async Task<InstallResult> InstallAsync(int majorVersion, IProgress<InstallProgress> progress)
        {
            if (!Environment.Is64BitOperatingSystem)
            {
                throw new NotSupportedException("当前版本暂只支持 64 位 Windows。");
            }

            string installRoot = GetInstallRoot();
            string installDirectory = Path.Combine(installRoot, "jdk-" + majorVersion);
            if (IsValidJdkHome(installDirectory))
            {
                Report(progress, "已检测到本地 JDK " + majorVersion + "，正在配置环境变量...", 92, false);
                ConfigureUserEnvironment(installDirectory);

                string existingJavaVersion = await GetJavaVersionAsync(installDirectory).ConfigureAwait(false);
                Report(progress, "JDK " + majorVersion + " 已安装并配置完成。", 100, false);
                return new InstallResult(installDirectory, existingJavaVersion);
            }

            Directory.CreateDirectory(installRoot);

            string tempRoot = Path.Combine(Path.GetTempPath(), "JDK Setup Tool");
            Directory.CreateDirectory(tempRoot);

            // GUID suffixes keep repeated or concurrent runs from sharing an archive or an
            // extraction folder, e.g. temurin-jdk-17-<32 hex digits>.zip.
            string archivePath = Path.Combine(
                tempRoot,
                "temurin-jdk-" + majorVersion + "-" + Guid.NewGuid().ToString("N") + ".zip");
            string extractRoot = Path.Combine(tempRoot, "extract-" + Guid.NewGuid().ToString("N"));

            try
            {
                Directory.CreateDirectory(extractRoot);

                string mirrorName = majorVersion == 8 ? "清华 TUNA Adoptium 镜像" : "华为云 OpenJDK 镜像";
                Report(progress, "正在从" + mirrorName + "查找 JDK " + majorVersion + "...", 0, true);
                await DownloadJdkArchiveAsync(majorVersion, archivePath, progress).ConfigureAwait(false);
                // Checked before extraction, so a missing or tiny download fails with a clear
                // message instead of a zip error.
                ValidateArchive(archivePath);

                Report(progress, "下载完成，正在解压...", 90, true);
                await Task.Run(() => ZipFile.ExtractToDirectory(archivePath, extractRoot)).ConfigureAwait(false);

                string extractedJdkHome = await Task.Run(() => FindJdkHome(extractRoot)).ConfigureAwait(false);
                if (string.IsNullOrEmpty(extractedJdkHome))
                {
                    throw new InvalidOperationException("安装包中没有找到 java.exe 和 javac.exe。");
                }

                Report(progress, "正在写入安装目录...", 96, true);
                // Runs only after a JDK home has been found in the archive, so an existing install
                // directory is deleted only once a replacement is ready.
                await Task.Run(() => ReplaceInstallDirectory(installRoot, installDirectory, extractedJdkHome)).ConfigureAwait(false);

                Report(progress, "正在配置 JAVA_HOME 和 Path...", 98, true);
                await Task.Run(() => ConfigureUserEnvironment(installDirectory)).ConfigureAwait(false);

                // Runs the installed java.exe, so a copy that cannot start fails the install even
                // though its files and variables are already in place.
                string javaVersion = await GetJavaVersionAsync(installDirectory).ConfigureAwait(false);
                Report(progress, "安装完成：" + javaVersion, 100, false);
                return new InstallResult(installDirectory, javaVersion);
            }
            finally
            {
                TryDeleteFile(archivePath);
                TryDeleteDirectory(extractRoot);
            }
        }

        private static string GetInstallRoot()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs",
                "JDK Setup Tool");
        }

        /// <summary>
        /// Resolves the URL first and then streams the file to archivePath. WebClient's own
        /// percentage drives the progress as a determinate 0 to 100 value.
        /// </summary>
        private static async Task DownloadJdkArchiveAsync(int majorVersion, string archivePath, IProgress<InstallProgress> progress)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            string downloadUrl = await ResolveMirrorDownloadUrlAsync(majorVersion).ConfigureAwait(false);

            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.UserAgent] = UserAgent;
                client.DownloadProgressChanged += (sender, args) =>
                {
                    // TotalBytesToReceive is negative when the server sends no length, so the
                    // total appears only when it is positive, e.g. '42% (12.5 MB / 180 MB)'.
                    string total = args.TotalBytesToReceive > 0
                        ? " / " + FormatBytes(args.TotalBytesToReceive)
                        : string.Empty;
                    string message = "正在下载 JDK " + majorVersion + "：" +
                        args.ProgressPercentage + "% (" + FormatBytes(args.BytesReceived) + total + ")";
                    Report(progress, message, args.ProgressPercentage, false);
                };

                await client.DownloadFileTaskAsync(new Uri(downloadUrl), archivePath).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// JDK 8 uses its own listing. Other versions try each matching version directory from
        /// newest to oldest, skipping any that fail to load or lack a Windows x64 zip, and throw
        /// when none yields one.
        /// </summary>
        private static async Task<string> ResolveMirrorDownloadUrlAsync(int majorVersion)
        {
            if (majorVersion == 8)
            {
                return await ResolveTunaAdoptium8DownloadUrlAsync().ConfigureAwait(false);
            }

            var versionDirectoryUrls = await GetVersionDirectoryUrlsAsync(majorVersion).ConfigureAwait(false);
            if (versionDirectoryUrls.Count == 0)
            {
                throw new InvalidOperationException("华为云 OpenJDK 镜像未提供 JDK " + majorVersion + "。");
            }

            foreach (string directoryUrl in versionDirectoryUrls)
            {
                string html;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.UserAgent] = UserAgent;
                    try
                    {
                        html = await client.DownloadStringTaskAsync(directoryUrl).ConfigureAwait(false);
                    }
                    catch (WebException)
                    {
                        continue;
                    }
                }

                string archiveUrl = FindWindowsZipArchiveUrl(directoryUrl, html);
                if (!string.IsNullOrEmpty(archiveUrl))
                {
                    return archiveUrl;
                }
            }

            throw new InvalidOperationException("华为云 OpenJDK 镜像暂未提供 JDK " + majorVersion + " 的 Windows x64 zip 包。");
        }

        /// <summary>
        /// Scrapes .zip links from the JDK 8 listing, keeps names containing jdk, x64 and windows,
        /// and returns the one with the highest VersionSortKey. An unreadable listing or no
        /// matching name throws.
        /// </summary>
        private static async Task<string> ResolveTunaAdoptium8DownloadUrlAsync()
        {
            string html;
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.UserAgent] = UserAgent;
                try
                {
                    html = await client.DownloadStringTaskAsync(TunaAdoptium8WindowsX64Directory).ConfigureAwait(false);
                }
                catch (WebException ex)
                {
                    throw new InvalidOperationException("无法读取清华 TUNA Adoptium JDK 8 下载目录。", ex);
                }
            }

            // Links are HTML-decoded first (e.g. &amp; becomes &), then made absolute against the
            // listing URL before their file names are tested.
            List<string> archiveUrls = Regex.Matches(html, "href=[\"'](?<href>[^\"']+\\.zip)[\"']", RegexOptions.IgnoreCase)
                .Cast<Match>()
                .Select(match => System.Net.WebUtility.HtmlDecode(match.Groups["href"].Value))
                .Select(href => new Uri(new Uri(TunaAdoptium8WindowsX64Directory), href).AbsoluteUri)
                .Where(url =>
                {
                    string fileName = Path.GetFileName(new Uri(url).LocalPath);
                    return fileName.IndexOf("jdk", StringComparison.OrdinalIgnoreCase) >= 0
                        && fileName.IndexOf("x64", StringComparison.OrdinalIgnoreCase) >= 0
                        && fileName.IndexOf("windows", StringComparison.OrdinalIgnoreCase) >= 0
                        && fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
                })
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (archiveUrls.Count == 0)
            {
                throw new InvalidOperationException("清华 TUNA Adoptium 镜像暂未提供 JDK 8 的 Windows x64 zip 包。");
            }

            // An ascending sort followed by Last gives the highest key. For names that differ only
            // in the update number, e.g. ...8u402.zip and ...8u412.zip, the second wins. Every
            // digit run in the name takes part, including the 64 of x64.
            return archiveUrls
                .OrderBy(url => new VersionSortKey(Path.GetFileName(new Uri(url).LocalPath)))
                .Last();
        }

        /// <summary>
        /// Returns absolute URLs of the root's subdirectories whose names are purely numeric
        /// versions with the requested major. For 17, '17.0.2/' and '17/' qualify, but '170/' and
        /// 'jdk-17/' do not.
        /// </summary>
        private static async Task<List<string>> GetVersionDirectoryUrlsAsync(int majorVersion)
        {
            string html;
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.UserAgent] = UserAgent;
                try
                {
                    html = await client.DownloadStringTaskAsync(HuaweiOpenJdkRoot).ConfigureAwait(false);
                }
                catch (WebException ex)
                {
                    throw new InvalidOperationException("无法读取华为云 OpenJDK 镜像目录。", ex);
                }
            }

            // Only hrefs ending in a slash are taken as directory links. After filtering, they are
            // made absolute and sorted newest first by the directory name with its slash trimmed,
            // e.g. '17.0.2'.
            return Regex.Matches(html, "href=[\"'](?<href>[^\"']+/)[\"']", RegexOptions.IgnoreCase)
                .Cast<Match>()
                .Select(match => System.Net.WebUtility.HtmlDecode(match.Groups["href"].Value))
                .Where(href => IsVersionDirectoryForMajor(href, majorVersion))
                .Select(href => new Uri(new Uri(HuaweiOpenJdkRoot), href).AbsoluteUri)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(url => new VersionSortKey(Path.GetFileName(new Uri(url).LocalPath.TrimEnd('/'))))
                .ToList();
        }

        /// <summary>
        /// Accepts only dot-separated digit runs whose first number equals majorVersion. Empty
        /// hrefs and the parent link are rejected up front, and a first number too large for int
        /// fails TryParse and is rejected.
        /// </summary>
        private static bool IsVersionDirectoryForMajor(string href, int majorVersion)
        {
            if (string.IsNullOrEmpty(href) || href == "../")
            {
                return false;
            }

            string version = href.Trim('/').Trim();
            if (!Regex.Match(version, @"^\d+(\.\d+)*$").Success)
            {
                return false;
            }

            int directoryMajorVersion;
            return int.TryParse(version.Split('.')[0], out directoryMajorVersion) && directoryMajorVersion == majorVersion;
        }

        /// <summary>
        /// Among the .zip links in one version directory, keeps names containing openjdk and
        /// windows-x64 and returns the highest by VersionSortKey. It returns null when none match,
        /// so the caller moves on to the next directory.
        /// </summary>
        private static string FindWindowsZipArchiveUrl(string directoryUrl, string html)
        {
            return Regex.Matches(html, "href=[\"'](?<href>[^\"']+\\.zip)[\"']", RegexOptions.IgnoreCase)
                .Cast<Match>()
                .Select(match => System.Net.WebUtility.HtmlDecode(match.Groups["href"].Value))
                .Select(href => new Uri(new Uri(directoryUrl), href).AbsoluteUri)
                .Where(url =>
                {
                    string fileName = Path.GetFileName(new Uri(url).LocalPath);
                    return fileName.IndexOf("openjdk", StringComparison.OrdinalIgnoreCase) >= 0
                        && fileName.IndexOf("windows-x64", StringComparison.OrdinalIgnoreCase) >= 0
                        && fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
                })
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(url => new VersionSortKey(Path.GetFileName(new Uri(url).LocalPath)))
                .LastOrDefault();
        }

        /// <summary>
        /// Requires the file to exist and hold at least 1 MiB (1,048,576 bytes).
        /// </summary>
        private static void ValidateArchive(string archivePath)
        {
            FileInfo info = new FileInfo(archivePath);
            if (!info.Exists || info.Length < 1024 * 1024)
            {
                throw new InvalidOperationException("JDK 下载文件无效，请检查网络后重试。");
            }
        }

        /// <summary>
        /// Checks the root first, then every descendant in the order Directory.GetDirectories
        /// returns them. Returns the first JDK home found, or null when there is none.
        /// </summary>
        private static string FindJdkHome(string rootDirectory)
        {
            if (IsValidJdkHome(rootDirectory))
            {
                return rootDirectory;
            }

            foreach (string directory in Directory.GetDirectories(rootDirectory, "*", SearchOption.AllDirectories))
            {
                if (IsValidJdkHome(directory))
                {
                    return directory;
                }
            }

            return null;
        }

        /// <summary>
        /// A folder counts as a JDK home only when bin\java.exe and bin\javac.exe both exist, so a
        /// runtime-only folder fails.
        /// </summary>
        private static bool IsValidJdkHome(string directory)
        {
            return !string.IsNullOrEmpty(directory)
                && File.Exists(Path.Combine(directory, "bin", "java.exe"))
                && File.Exists(Path.Combine(directory, "bin", "javac.exe"));
        }

        /// <summary>
        /// Checks the target path before the recursive delete, removes any previous contents, then
        /// moves the extracted home into place. The move also takes it out of the temp extraction
        /// folder that the caller deletes afterwards.
        /// </summary>
        private static void ReplaceInstallDirectory(string installRoot, string installDirectory, string extractedJdkHome)
        {
            EnsureChildPath(installRoot, installDirectory);

            if (Directory.Exists(installDirectory))
            {
                Directory.Delete(installDirectory, true);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(installDirectory));
            Directory.Move(extractedJdkHome, installDirectory);
        }

        /// <summary>
        /// Both paths are made absolute, with any ..\ segments resolved, and end in one separator
        /// before the prefix test. So C:\Root\Tool\jdk-17 passes under C:\Root\Tool, while
        /// C:\Root\Toolbox does not.
        /// </summary>
        private static void EnsureChildPath(string parentDirectory, string childDirectory)
        {
            string parent = Path.GetFullPath(parentDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string child = Path.GetFullPath(childDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            if (!child.StartsWith(parent, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("安装目录不安全，已取消安装。");
            }
        }

        /// <summary>
        /// Sets JAVA_HOME for the user and for this process, ensures the user Path contains
        /// %JAVA_HOME%\bin, puts the concrete bin folder at the front of this process's Path, then
        /// broadcasts the change.
        /// </summary>
        private static void ConfigureUserEnvironment(string jdkHome)
        {
            string normalizedJdkHome = jdkHome.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string javaHomeBin = @"%JAVA_HOME%\bin";

            Environment.SetEnvironmentVariable("JAVA_HOME", normalizedJdkHome, EnvironmentVariableTarget.User);
            // Set for the process before the Path check, so expanding an existing %JAVA_HOME%\bin
            // entry below resolves to the new home.
            Environment.SetEnvironmentVariable("JAVA_HOME", normalizedJdkHome, EnvironmentVariableTarget.Process);

            string rawUserPath;
            using (RegistryKey environmentKey = Registry.CurrentUser.CreateSubKey("Environment"))
            {
                // Read raw from the registry so entries such as %SystemRoot% stay unexpanded when
                // the list is written back. A missing value becomes an empty list.
                rawUserPath = (string)environmentKey.GetValue("Path", string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
            }

            List<string> paths = rawUserPath
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Trim())
                .Where(item => item.Length > 0)
                .ToList();

            // An entry counts as present if it is literally %JAVA_HOME%\bin or expands to this
            // JDK's bin folder, ignoring letter case.
            bool exists = paths.Any(item =>
                string.Equals(item, javaHomeBin, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(Environment.ExpandEnvironmentVariables(item), Path.Combine(normalizedJdkHome, "bin"), StringComparison.OrdinalIgnoreCase));

            if (!exists)
            {
                // Prepended so this JDK comes before other java.exe folders on the user Path. The
                // rewrite drops empty entries ('a;;b' becomes 'a;b'), and ExpandString keeps
                // %JAVA_HOME% expandable.
                paths.Insert(0, javaHomeBin);
                using (RegistryKey environmentKey = Registry.CurrentUser.CreateSubKey("Environment"))
                {
                    environmentKey.SetValue("Path", string.Join(";", paths.ToArray()), RegistryValueKind.ExpandString);
                }
            }

            string currentProcessPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process) ?? string.Empty;
            string jdkBin = Path.Combine(normalizedJdkHome, "bin");
            bool currentProcessHasJdkBin = currentProcessPath
                .Split(';')
                .Any(item => string.Equals(item.Trim(), jdkBin, StringComparison.OrdinalIgnoreCase));

            if (!currentProcessHasJdkBin)
            {
                // This process's Path gets the concrete folder, so programs it starts can find
                // java without rereading the registry.
                Environment.SetEnvironmentVariable("Path", jdkBin + ";" + currentProcessPath, EnvironmentVariableTarget.Process);
            }

            NativeMethods.BroadcastEnvironmentChange();
        }

        /// <summary>
        /// Runs java -version on a worker thread and returns the first non-empty line of its
        /// combined output. Java prints its version banner on standard error, which is why error
        /// comes first in the join.
        /// </summary>
        private static async Task<string> GetJavaVersionAsync(string jdkHome)
        {
            string javaPath = Path.Combine(jdkHome, "bin", "java.exe");

            return await Task.Run(() =>
            {
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = javaPath,
                        Arguments = "-version",
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        StandardErrorEncoding = Encoding.UTF8,
                        StandardOutputEncoding = Encoding.UTF8
                    };

                    process.Start();
                    string error = process.StandardError.ReadToEnd();
                    string output = process.StandardOutput.ReadToEnd();

                    // Waits up to 10 seconds; on timeout the process is killed and a
                    // TimeoutException is thrown. A non-zero exit code throws with both streams in
                    // the message.
                    if (!process.WaitForExit(10000))
                    {
                        process.Kill();
                        throw new TimeoutException("java -version 执行超时。");
                    }

                    if (process.ExitCode != 0)
                    {
                        throw new InvalidOperationException("java -version 验证失败：" + error + output);
                    }

                    string firstLine = (error + output).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                    return string.IsNullOrEmpty(firstLine) ? "java -version 验证通过" : firstLine;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit reaches GB, and prints up to
        /// two decimals. For example, 1536 gives '1.5 KB', 5368709120 gives '5 GB', 2 TiB stays
        /// '2048 GB' and 0 gives '0 B'. Negative sizes give the unknown-size text.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes < 0)
            {
                return "未知大小";
            }

            string[] units = { "B", "KB", "MB", "GB" };
            double value = bytes;
            int unitIndex = 0;
            while (value >= 1024 && unitIndex < units.Length - 1)
            {
                value /= 1024;
                unitIndex++;
            }

            return value.ToString("0.##") + " " + units[unitIndex];
        }

        /// <summary>
        /// A null progress sink is allowed and turns reporting into a no-op.
        /// </summary>
        private static void Report(IProgress<InstallProgress> progress, string message, int percent, bool isIndeterminate)
        {
            if (progress != null)
            {
                progress.Report(new InstallProgress(message, percent, isIndeterminate));
            }
        }

        /// <summary>
        /// Cleanup is best effort: every exception is swallowed, so a locked file in the finally
        /// block cannot replace the install's own exception or result.
        /// </summary>
        private static void TryDeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }

        private static void TryDeleteDirectory(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// One progress step. IsIndeterminate is true for stages of unknown length, such as lookup,
    /// extraction and environment setup.
    /// </summary>
    internal sealed class InstallProgress
    {
        public InstallProgress(string message, int percent, bool isIndeterminate)
        {
            Message = message;
            Percent = percent;
            IsIndeterminate = isIndeterminate;
        }

        public string Message { get; private set; }

        public int Percent { get; private set; }

        public bool IsIndeterminate { get; private set; }
    }

    /// <summary>
    /// Returned by InstallAsync, holding the JDK home path and the first line of java -version
    /// output.
    /// </summary>
    internal sealed class InstallResult
    {
        public InstallResult(string installDirectory, string javaVersion)
        {
            InstallDirectory = installDirectory;
            JavaVersion = javaVersion;
        }

        public string InstallDirectory { get; private set; }

        public string JavaVersion { get; private set; }
    }

    /// <summary>
    /// Orders file or directory names by the integers found in them, compared from left to right.
    /// </summary>
    internal sealed class VersionSortKey : IComparable<VersionSortKey>
    {
        private readonly int[] numbers;

        public VersionSortKey(string fileName)
        {
            // Every run of digits becomes one number. A run too long for int becomes 0, and a null
            // name gives an empty array.
            numbers = Regex.Matches(fileName ?? string.Empty, @"\d+")
                .Cast<Match>()
                .Select(match =>
                {
                    int value;
                    return int.TryParse(match.Value, out value) ? value : 0;
                })
                .ToArray();
        }

        /// <summary>
        /// Missing positions count as zero, so [17] equals [17, 0] but is less than [17, 0, 2]. Any
        /// key is greater than null.
        /// </summary>
        public int CompareTo(VersionSortKey other)
        {
            if (other == null)
            {
                return 1;
            }

            int maxLength = Math.Max(numbers.Length, other.numbers.Length);
            for (int i = 0; i < maxLength; i++)
            {
                int left = i < numbers.Length ? numbers[i] : 0;
                int right = i < other.numbers.Length ? other.numbers[i] : 0;
                int compare = left.CompareTo(right);
                if (compare != 0)
                {
                    return compare;
                }
            }

            return 0;
        }
    }
}
