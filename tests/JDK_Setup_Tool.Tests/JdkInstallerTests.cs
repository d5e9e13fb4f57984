/*
 * Runs JdkInstaller end to end against the local mirror server for several major versions, inside
 * a throwaway environment. The constructor saves the variables and the user registry Path value it
 * is about to touch. It then points XDG_DATA_HOME into a fresh scratch folder and seeds the
 * registry Path with a known entry. Dispose puts every saved value back and deletes the scratch
 * folder. xUnit builds a new instance for each test, so every test starts from this same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace JDK_Setup_Tool.Tests
{
    [Collection("Stand-in server")]
    public sealed class JdkInstallerTests : IDisposable
    {
        // Mono reads TMPDIR once per process, so the scratch folder goes inside the temp folder instead:
        // the installer's temp files and its install root then stay on one file system.
        private static readonly string[] RedirectedVariables = { "XDG_DATA_HOME", "JAVA_HOME", "Path" };

        /// <summary>
        /// Holds the values of RedirectedVariables before the test, with null for a variable that
        /// was unset.
        /// </summary>
        private readonly Dictionary<string, string> savedVariables;
        private readonly object savedUserPath;
        private readonly RegistryValueKind savedUserPathKind;
        private readonly string scratch;

        public JdkInstallerTests()
        {
            savedVariables = RedirectedVariables.ToDictionary(name => name, Environment.GetEnvironmentVariable);
            scratch = Path.Combine(Path.GetTempPath(), "jdk-setup-tool-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(scratch, "data"));

            // Mono keeps the user registry under HOME, which it also reads once per process: the test puts back what it found.
            using (RegistryKey environmentKey = Registry.CurrentUser.CreateSubKey("Environment"))
            {
                savedUserPath = environmentKey.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                // The kind is used only when a value existed; with no value, Dispose deletes Path
                // instead, so this ExpandString fallback is never written.
                savedUserPathKind = savedUserPath == null ? RegistryValueKind.ExpandString : environmentKey.GetValueKind("Path");
                // A fixed ExpandString value makes the expected registry Path in the JDK 17 test
                // exact.
                environmentKey.SetValue("Path", @"%USERPROFILE%\tools", RegistryValueKind.ExpandString);
            }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, string> variable in savedVariables)
            {
                // Setting a null value removes the variable, which restores the ones that were
                // unset before.
                Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            }

            using (RegistryKey environmentKey = Registry.CurrentUser.CreateSubKey("Environment"))
            {
                if (savedUserPath == null)
                {
                    // Passing false keeps DeleteValue from throwing when there is no Path value to
                    // remove.
                    environmentKey.DeleteValue("Path", false);
                }
                else
                {
                    environmentKey.SetValue("Path", savedUserPath, savedUserPathKind);
                }
            }

            Directory.Delete(scratch, true);
        }

        [Fact]
        public async Task InstallsTheNewestJdk17FromTheOpenJdkMirror()
        {
            RecordingProgress progress = new RecordingProgress();

            InstallResult result = await new JdkInstaller().InstallAsync(17, progress);

            // Expects the install root to follow the XDG_DATA_HOME that the constructor set inside
            // scratch.
            Assert.StartsWith(scratch, result.InstallDirectory);
            Assert.EndsWith("jdk-17", result.InstallDirectory);
            Assert.Equal("openjdk version \"17.0.2\"", result.JavaVersion);
            Assert.Equal(result.InstallDirectory, Environment.GetEnvironmentVariable("JAVA_HOME"));
            Assert.Equal(100, progress.Reports.Last().Percent);
            using (RegistryKey environmentKey = Registry.CurrentUser.OpenSubKey("Environment"))
            {
                Assert.Equal(RegistryValueKind.ExpandString, environmentKey.GetValueKind("Path"));
                // Expects %JAVA_HOME%\bin placed in front of the seeded entry, still unexpanded
                // and still of kind ExpandString.
                Assert.Equal(@"%JAVA_HOME%\bin;%USERPROFILE%\tools", environmentKey.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }
        }

        [Fact]
        public async Task InstallsTheNewestJdk8FromTheAdoptiumListing()
        {
            // A null progress sink must be accepted.
            InstallResult result = await new JdkInstaller().InstallAsync(8, null);

            Assert.EndsWith("jdk-8", result.InstallDirectory);
            Assert.Equal("openjdk version \"1.8.0_442\"", result.JavaVersion);
        }

        [Fact]
        public async Task ReusesAnInstalledJdkWithoutDownloading()
        {
            InstallResult first = await new JdkInstaller().InstallAsync(21, null);
            RecordingProgress progress = new RecordingProgress();

            // A second installer for the same major version should find the first install and
            // report no download step, meaning no message containing 下载.
            InstallResult second = await new JdkInstaller().InstallAsync(21, progress);

            Assert.Equal(first.InstallDirectory, second.InstallDirectory);
            Assert.Equal("openjdk version \"21.0.2\"", second.JavaVersion);
            Assert.DoesNotContain(progress.Reports, report => report.Message.Contains("下载"));
            Assert.Equal(first.InstallDirectory, Environment.GetEnvironmentVariable("JAVA_HOME"));
        }

        [Fact]
        public async Task RejectsAMajorVersionTheMirrorLacks()
        {
            InvalidOperationException error = await Assert.ThrowsAsync<InvalidOperationException>(
                () => new JdkInstaller().InstallAsync(16, null));

            // The exact message text is asserted, so changing the installer's wording breaks this
            // test.
            Assert.Equal("华为云 OpenJDK 镜像未提供 JDK 16。", error.Message);
        }

        private sealed class RecordingProgress : IProgress<InstallProgress>
        {
            public readonly List<InstallProgress> Reports = new List<InstallProgress>();

            public void Report(InstallProgress value)
            {
                // The lock serialises Add calls in case reports arrive from more than one thread.
                lock (Reports)
                {
                    Reports.Add(value);
                }
            }
        }
    }
}
