/*
 * Integration tests that run the built UserAndShare.exe under mono with HOME and the working
 * directory set to a fresh temporary folder. Each run can put the repository's stubs folder ahead
 * of PATH. The tests then check the program's output, its exit code, the folders made under that
 * home, and the share table in SmbShares.json there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace UserAndShare.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Four levels up from the test binaries, where the src and stubs folders are expected to
        /// sit.
        /// </summary>
        static readonly string Root = Path.GetFullPath("../../../../", AppContext.BaseDirectory);
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty home.
        /// </summary>
        readonly string home = Directory.CreateTempSubdirectory().FullName;

        (string Output, int ExitCode) Run(bool withStubs = true)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(Root, "src/bin/Debug/net48/UserAndShare.exe"))
            {
                WorkingDirectory = home,
                RedirectStandardOutput = true
            };
            start.Environment["HOME"] = home;
            if (withStubs)
                start.Environment["PATH"] = Path.Combine(Root, "stubs") + ":" + start.Environment["PATH"];
            using var process = Process.Start(start);
            // Reading all output before waiting keeps a full pipe from blocking the child process.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (output, process.ExitCode);
        }

        string TablePath => Path.Combine(home, "SmbShares.json");

        /// <summary>
        /// Fails unless the table holds exactly one share.
        /// </summary>
        JsonNode Share() => Assert.Single(JsonNode.Parse(File.ReadAllText(TablePath)).AsArray());

        (string, string)[] Access() =>
            Share()["Access"].AsArray().Select(a => ((string)a["AccountName"], (string)a["AccessRight"])).ToArray();

        void AssertBothFolders()
        {
            string images = Directory.GetDirectories(home, "SharedImages", SearchOption.AllDirectories).Single();
            // The parent of the single SharedImages folder must hold exactly two folders.
            Assert.Equal(2, Directory.GetDirectories(Path.GetDirectoryName(images)).Length);
        }

        [Fact]
        public void WithoutPowerShellTheErrorIsPrintedAfterTheFoldersAreMade()
        {
            var (output, exitCode) = Run(withStubs: false);
            Assert.StartsWith("Error:", output);
            // The error is reported in output, yet the exit code stays 0.
            Assert.Equal(0, exitCode);
            AssertBothFolders();
        }

        [Fact]
        public void FirstRunSharesImagesToEveryoneReadOnlyAndSecondRunFindsTheShare()
        {
            var first = Run();
            Assert.Contains("Creating new share 'SharedImages'...", first.Output);
            AssertBothFolders();
            Assert.EndsWith(@"\SharedImages", (string)Share()["Path"]);
            Assert.Equal(new[] { ("Everyone", "Read") }, Access());
            Assert.False(File.Exists(Path.Combine(home, "myPS.ps1")));

            var second = Run();
            Assert.Equal(0, second.ExitCode);
            Assert.Contains("The folder is already shared as 'SharedImages'", second.Output);
            Assert.Contains("The share is already accessible to Everyone", second.Output);
            Assert.Equal(new[] { ("Everyone", "Read") }, Access());
        }

        [Fact]
        public void ShareWithoutEveryoneGetsEveryoneRead()
        {
            // Seeds a share whose only entry is Admin with Full access, so Everyone is absent.
            File.WriteAllText(TablePath,
                @"[{""Name"":""SharedImages"",""Path"":""C:\\x"",""Access"":[{""Name"":""SharedImages"",""AccountName"":""Admin"",""AccessRight"":""Full""}]}]");
            Assert.Contains("Adding Everyone...", Run().Output);
            Assert.Contains(("Everyone", "Read"), Access());
        }
    }
}
