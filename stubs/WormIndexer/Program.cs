// Stand-in for WormIndexer.exe, the separate indexer program that WormholeIndexService runs once
// per changed drive; the real one is not in this repository.
// Arguments: the fixed token, the drive letter, the action and the priority. It lists every file
// under the drive's folder (environment variable WORM_DRIVE_<letter>, else "<letter>:\") into the
// table filelist of data\wormhole_index.db, marking the work with the doing and done tags that
// HelperIndexControl waits for.
using System;
using System.Data.SQLite;
using System.IO;

namespace WormIndexer
{
    static class Program
    {
        static void Main(string[] args)
        {
            string drive = args[1].ToUpper();
            // The data root is the folder of the settings file named in the info file beside this
            // exe, as the service finds it; else the working folder.
            string root = "";
            string infoFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WormholeIndexEngine.info");
            string settingsFile = File.Exists(infoFile) ? File.ReadAllText(infoFile).Trim() : "";
            if (File.Exists(settingsFile))
            {
                root = Path.GetDirectoryName(settingsFile);
            }
            string folder = Environment.GetEnvironmentVariable("WORM_DRIVE_" + drive) ?? drive + ":\\";
            string tagDoing = Path.Combine(root, "data\\wormhole_index.doing");
            string tagDone = Path.Combine(root, "data\\wormhole_index.done");
            string dbFile = Path.Combine(root, "data\\wormhole_index.db");

            File.WriteAllText(tagDoing, "");
            try
            {
                File.Delete(tagDone);
                File.Delete(dbFile);
                SQLiteConnection.CreateFile(dbFile);
                using (SQLiteConnection connection = new SQLiteConnection("Data Source =" + dbFile + ";"))
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        new SQLiteCommand("create table filelist (name text, path text);", connection, transaction).ExecuteNonQuery();
                        SQLiteCommand insert = new SQLiteCommand("insert into filelist (name, path) values (@name, @path);", connection, transaction);
                        foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                        {
                            insert.Parameters.Clear();
                            insert.Parameters.AddWithValue("@name", Path.GetFileName(file));
                            insert.Parameters.AddWithValue("@path", file);
                            insert.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
                File.WriteAllText(tagDone, "");
            }
            finally
            {
                File.Delete(tagDoing);
            }
        }
    }
}
