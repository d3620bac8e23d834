/*
 * Wraps a FileSystemWatcher over a directory and its subdirectories. Each create, delete, rename
 * or change event becomes a fresh timestamp in HelperDirectoryWatch under this watcher's id. Each
 * handler logs the event to the console and then calls autoRefresh, which ignores the names it is
 * given and only stamps the current time. The watcher raises events from the constructor on until
 * dispose is called.
 */
using System;
using System.IO;

namespace WormholeIndexService.Core
{
    /// <summary>
    /// 目录的修改时间监控
    /// </summary>
    public class MyWatcher
    {
        // 监控id
        public string uuid;
        public FileSystemWatcher watcher;


        /// <summary>
        /// 添加到监视列表的构造
        /// </summary>
        /// <param name="id">监控id 做唯一性判断</param>
        /// <param name="path">监控路径</param>
        public MyWatcher(string id, string path)
        {
            uuid = id;
            // The FileSystemWatcher constructor throws if the path does not exist. In that case
            // HelperDirectoryWatch.set fails before the id is added to its list.
            watcher = new FileSystemWatcher(path);
            watcher.IncludeSubdirectories = true;   // 包括子目录
            watcher.EnableRaisingEvents = true; // 启动监视
            watcher.Created += new FileSystemEventHandler(OnCreated);
            watcher.Deleted += new FileSystemEventHandler(OnDeleted);
            watcher.Renamed += new RenamedEventHandler(OnRenamed);
            watcher.Changed += new FileSystemEventHandler(OnChanged);
        }
        /// <summary>
        /// 更新监控目录 (监控目录不变不改动)
        /// </summary>
        public void update(string path)
        {
            // This is an exact string comparison, so a differently cased form of the same
            // directory, or one with a trailing separator, counts as a change.
            if (watcher.Path != path)
                watcher.Path = path;
        }
        /// <summary>
        /// 终止监视生命期
        /// </summary>
        public void dispose()
        {
            // After disposal no more events arrive, so the time stored for this id stops
            // advancing.
            watcher.Dispose();
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            Console.WriteLine("{0}:{1}", e.ChangeType, e.Name);
            autoRefresh("Deleted", e.Name);
        }
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            Console.WriteLine("{0}:{1}", e.ChangeType, e.Name);
            autoRefresh("Created", e.Name);
        }
        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            Console.WriteLine("{0}:原文件名{1},新文件名{2}", e.ChangeType, e.OldName, e.Name);
            autoRefresh("Renamed", e.Name, e.OldName);
        }
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Change events log and pass the full path, while the other handlers pass the name
            // relative to the watched directory.
            Console.WriteLine("{0}:文件名{1}", e.ChangeType, e.FullPath);
            autoRefresh("Changed", e.FullPath);
        }
        /// <summary>
        /// 2015-12-14 更新上次修改时间
        /// </summary>
        /// <param name="changeType">改变类型</param>
        /// <param name="name">改变后文件名</param>
        /// <param name="nameOld">改变前文件名(如果有的话)</param>
        private void autoRefresh(string changeType, string name, string nameOld = "")
        {
            // The drive key is the id this watcher was set under, the key GetDiskUpdateTime reads.
            HelperDirectoryWatch.Instance.SetDiskUpdateTime(uuid, Util.UtilString.getNowTimeStamp());
        }
    }
}
