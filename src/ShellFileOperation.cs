/*
 * Carries out copy, move and delete on path lists. Copy and Move walk the source and target
 * sequences in step, pairing the i-th source with the i-th target. Copy recurses through folders
 * by way of CopyItem. Delete takes a single list and removes each folder together with its
 * contents, or each file on its own.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WormholeIndexService
{
    /// <summary>
    /// File operations for HelperShell.appOP: the i-th source goes to the i-th target, files and
    /// folders alike.
    /// </summary>
    public static class ShellFileOperation
    {
        public static void Copy(IEnumerable<string> from, IEnumerable<string> to)
        {
            // Zip stops at the shorter list, so extra sources or targets are dropped: sources {a,
            // b} with targets {x} copy only a to x.
            foreach (var pair in from.Zip(to, (source, target) => new { source, target }))
            {
                CopyItem(pair.source, pair.target);
            }
        }

        static void CopyItem(string source, string target)
        {
            // For a folder, the target folder is created first, which raises no error if it
            // already exists. Each entry is then copied into it under its own name, recursing so
            // that nested folders keep their layout.
            if (Directory.Exists(source))
            {
                Directory.CreateDirectory(target);
                foreach (string entry in Directory.GetFileSystemEntries(source))
                {
                    CopyItem(entry, Path.Combine(target, Path.GetFileName(entry)));
                }
            }
            else
            {
                // Anything that is not a folder is copied as a file, and an existing target is
                // overwritten.
                File.Copy(source, target, true);
            }
        }

        public static void Move(IEnumerable<string> from, IEnumerable<string> to)
        {
            foreach (var pair in from.Zip(to, (source, target) => new { source, target }))
            {
                // Unlike Copy, nothing here overwrites an existing target; Directory.Move and
                // File.Move throw instead.
                if (Directory.Exists(pair.source))
                {
                    Directory.Move(pair.source, pair.target);
                }
                else
                {
                    File.Move(pair.source, pair.target);
                }
            }
        }

        public static void Delete(IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                // A path that is neither a folder nor a file is skipped without error.
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }
    }
}
