/*
 * Exercises HelperShell against real temp files: appOP copy, move and delete into a folder, the
 * file-properties check, and the app launch with a folder argument.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WormholeIndexService.Tests
{
    public class HelperShellTests
    {
        [Fact]
        public void AppOpCopiesMovesAndDeletesIntoAFolder()
        {
            string source = TestFiles.NewFolder();
            string[] files = { Path.Combine(source, "a.txt"), Path.Combine(source, "b.txt") };
            foreach (string file in files)
            {
                File.WriteAllText(file, Path.GetFileName(file));
            }
            string copies = TestFiles.NewFolder();
            string moved = TestFiles.NewFolder();

            // With an empty target, nothing lands in the copies folder.
            HelperShell.Instance.appOP("copy", files, "");
            Assert.Empty(Directory.GetFiles(copies));
            // Each file goes into the target folder under its own name; reading b.txt shows that
            // the second file was copied too, not just the first.
            HelperShell.Instance.appOP("copy", files, copies);
            Assert.Equal("b.txt", File.ReadAllText(Path.Combine(copies, "b.txt")));

            // Move takes the files out of the source folder, so the delete below works on the
            // moved copies.
            HelperShell.Instance.appOP("move", files, moved);
            Assert.False(File.Exists(files[0]));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(moved, "a.txt")));

            // Delete is called without a target argument.
            HelperShell.Instance.appOP("delete", Directory.GetFiles(moved));
            Assert.Empty(Directory.GetFiles(moved));
        }

        [Fact]
        public void ShowFilePropertiesIsTrueOnlyForAnExistingFile()
        {
            string file = Path.Combine(TestFiles.NewFolder(), "shown.txt");
            File.WriteAllText(file, "shown");
            // The result is true for the existing file and false for the same path with ".missing"
            // added.
            Assert.True(HelperShell.ShowFileProperties(file));
            Assert.False(HelperShell.ShowFileProperties(file + ".missing"));
        }

        [Fact]
        public void AppRunPassesAFolderWithSpacesAsOneArgument()
        {
            string folder = TestFiles.NewFolder("my folder");
            string app = Path.Combine(TestFiles.NewFolder(), "WormContext.exe");
            string received = app + ".txt";
            // The script appends one line per run holding its argument count and first argument. A
            // folder path split at its space would therefore show a count above 1.
            File.WriteAllText(app, "#!/bin/sh\nprintf '%s|%s\\n' \"$#\" \"$1\" >> '" + received + "'\n");
            Process.Start("chmod", "+x \"" + app + "\"").WaitForExit();

            HelperShell.Instance.wormAppRun(app, folder);
            // The test polls for up to 10 seconds rather than expecting the record to be there at
            // once.
            Assert.True(TestFiles.WaitFor(() => File.Exists(received), 10));
            Assert.Equal(new[] { "1|" + folder }, File.ReadAllLines(received));
            // A trailing backslash must still arrive inside the same single argument.
            HelperShell.Instance.wormAppRun(app, folder + "\\");
            Assert.True(TestFiles.WaitFor(() => File.ReadAllLines(received).Length == 2, 10));
            Assert.Equal("1|" + folder + "\\", File.ReadAllLines(received)[1]);
        }
    }
}
