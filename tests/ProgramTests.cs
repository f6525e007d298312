/*
 * Runs the built BackgroundDelete.exe under mono as a child process, pointing XDG_CONFIG_HOME and
 * TMPDIR into a random temporary root so the program reads the credentials file and game folders
 * laid out there, then checks its exit code and which folders remain. xUnit builds a new instance
 * per test, so each test gets its own root, and Dispose removes it recursively.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BackgroundDelete.Tests
{
    public class ProgramTests : IDisposable
    {
        readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Game folders sit under the TMPDIR value given to the child, so Left sees what the
        /// program deleted.
        /// </summary>
        string Games => Path.Combine(Root, "tmp", "FenviDex");

        // Lays out a folder pair for each game, writes the credentials file and runs the built program on them.
        int Run(string credentials, params string[] games)
        {
            foreach (var game in games)
            {
                Directory.CreateDirectory(Path.Combine(Games, game + "_temp_folder", "sub"));
                File.WriteAllText(Path.Combine(Games, game + "_temp_folder", "sub", "f.bin"), "data");
                Directory.CreateDirectory(Path.Combine(Games, game + "_repacker_folder"));
            }
            var storage = Directory.CreateDirectory(Path.Combine(Root, "config", "Voxpop Games", "storage"));
            File.WriteAllText(Path.Combine(storage.FullName, "unpackingCredentials.json"), credentials);

            // The path is quoted so a build directory containing spaces stays one argument to
            // mono.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackgroundDelete.exe") + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Root, "config");
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(Root, "tmp");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public void Dispose() => Directory.Delete(Root, true);

        bool Left(string game, string kind) => Directory.Exists(Path.Combine(Games, game + kind));

        [Fact]
        public void DeletesBothFoldersOfEveryListedGame()
        {
            // Gone is listed but has no folders and Kept has folders but is not listed, so a zero
            // exit with Kept intact shows missing folders are tolerated and only listed games are
            // touched.
            int code = Run("{\"a\":{\"id\":1,\"name\":\"Gone\"},\"b\":{\"id\":2,\"name\":\"One\"},\"c\":{\"id\":3,\"name\":\"Two\"}}", "One", "Two", "Kept");

            Assert.Equal(0, code);
            foreach (var game in new[] { "One", "Two" })
            {
                Assert.False(Left(game, "_temp_folder"));
                Assert.False(Left(game, "_repacker_folder"));
            }
            Assert.True(Left("Kept", "_temp_folder"));
            Assert.True(Left("Kept", "_repacker_folder"));
        }

        [Fact]
        public void FirstEntryWithOneProperty_FailsBeforeTheNextGame()
        {
            // The first entry has no id, and Next's folders surviving shows the run stops before
            // reaching the second entry.
            int code = Run("{\"a\":{\"name\":\"Short\"},\"b\":{\"id\":2,\"name\":\"Next\"}}", "Next");

            Assert.NotEqual(0, code);
            Assert.True(Left("Next", "_temp_folder"));
        }

        [Fact]
        public void DirSize_AddsFilesAtEveryDepth()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Root, "size"));
            File.WriteAllText(Path.Combine(dir.FullName, "top.txt"), "12345");
            File.WriteAllText(Path.Combine(dir.CreateSubdirectory("deep").FullName, "low.txt"), "123");

            // The two files hold five and three ASCII characters, one byte each, so 5 + 3 = 8.
            Assert.Equal(8, Program.DirSize(dir));
        }
    }
}
