/*
 * Checks a patcher that rewrites SchemaVersion "1.0" to "2.0" in the .csproj files under a folder.
 * NewFolder builds a throwaway folder for each test, and Run drives the patcher while capturing
 * its console output. Each test then checks file bytes, attributes and the per-file status lines
 * that were printed.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace LocalizationResxPatcher {
    public class PatcherTests {
        private const string Spaced   = "SchemaVersion = \"1.0\"";
        private const string Unspaced = "SchemaVersion=\"1.0\"";

        // Makes a new folder under the temp folder holding the given name, contents pairs.
        static string NewFolder(params string[] namesAndContents) {
            // GetRandomFileName gives each call its own folder. The folder itself is only created
            // inside the loop, so a call with no pairs returns a path that does not exist.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            for (int i = 0; i < namesAndContents.Length; i += 2) {
                string path = Path.Combine(dir, namesAndContents[i]);
                // For "sub/b.csproj", GetDirectoryName yields dir/sub, so nested names get their
                // parent folders made first.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, namesAndContents[i + 1]);
            }
            return dir;
        }

        // Runs the patcher as Main does and returns what it printed.
        static string Run(params string[] args) {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Console.SetOut is process-wide, so the finally restores the old writer even when the
            // patcher throws; otherwise later output would keep landing in this writer.
            Console.SetOut(output);
            try {
                new Patcher().Run(args);
            }
            finally {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void PatchesEveryProjectUnderTheNamedFolder() {
            string dir = NewFolder("sub/b.csproj", Unspaced, "c.csproj", "<Project />", "d.txt", Spaced);
            string b = Path.Combine(dir, "sub", "b.csproj");
            // Marking b read-only checks that the patcher can still rewrite it, and the later
            // assert expects the flag to be cleared.
            File.SetAttributes(b, FileAttributes.ReadOnly);
            // Encoding.Unicode writes UTF-16 with a byte-order mark, and the patched bytes must
            // keep both the mark and the encoding.
            File.WriteAllText(Path.Combine(dir, "a.csproj"), Spaced, Encoding.Unicode);
            string output = Run(dir);
            Assert.Equal(Encoding.Unicode.GetBytes("\uFEFFSchemaVersion = \"2.0\""), File.ReadAllBytes(Path.Combine(dir, "a.csproj")));
            // b was written with WriteAllText's default UTF-8 and no mark, and it must come back
            // the same way.
            Assert.Equal(Encoding.UTF8.GetBytes("SchemaVersion=\"2.0\""), File.ReadAllBytes(b));
            Assert.False(File.GetAttributes(b).HasFlag(FileAttributes.ReadOnly));
            Assert.Equal("<Project />", File.ReadAllText(Path.Combine(dir, "c.csproj")));
            Assert.Equal(Spaced, File.ReadAllText(Path.Combine(dir, "d.txt")));
            Assert.Contains("a.csproj\tPatched.", output);
            Assert.Contains("b.csproj\tPatched.", output);
            Assert.Contains("c.csproj\tSkipped.", output);
            // d.txt holds matching text but is not a project file, so it is neither changed nor
            // named.
            Assert.DoesNotContain("d.txt", output);
            Assert.EndsWith("Done." + Environment.NewLine, output);
            // A folder that does not exist yields no output at all, not even "Done.".
            Assert.Equal("", Run(Path.Combine(dir, "missing")));
        }

        [Fact]
        public void PatchesTheCurrentFolderWithoutAnArgument() {
            string dir = NewFolder("a.csproj", Spaced), current = Directory.GetCurrentDirectory(), output;
            Directory.SetCurrentDirectory(dir);
            try {
                output = Run();
            }
            finally {
                Directory.SetCurrentDirectory(current);
            }
            Assert.StartsWith("Processing all project files in the current directory", output);
            Assert.Equal("SchemaVersion = \"2.0\"", File.ReadAllText(Path.Combine(dir, "a.csproj")));
        }

        [Fact]
        public void LeavesTheUnspacedFormWhenTheSpacedOneIsPresent() {
            // With both forms present, only the spaced one is replaced.
            string dir = NewFolder("a.csproj", Spaced + Unspaced);
            Run(dir);
            Assert.Equal("SchemaVersion = \"2.0\"" + Unspaced, File.ReadAllText(Path.Combine(dir, "a.csproj")));
        }

        [Fact]
        public void ReportsAFileThatCannotBeReadAndGoesOn() {
            string dir = NewFolder("a.csproj", Spaced);
            // A link to a missing target is found as x.csproj but cannot be read, so the patcher
            // must report it and still patch a.csproj.
            File.CreateSymbolicLink(Path.Combine(dir, "x.csproj"), Path.Combine(dir, "missing"));
            string output = Run(dir);
            Assert.Contains("x.csproj\tFailed!", output);
            Assert.Contains("a.csproj\tPatched.", output);
        }
    }
}
