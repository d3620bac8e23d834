/*
 * Keeps one shared registry that maps an id to a directory watcher and records, per id, the time
 * of the last detected change. set creates a watcher for a new id or points an existing one at a
 * new path, while remove and dispose stop watchers. Watcher events write the time through
 * SetDiskUpdateTime. GetDiskUpdateTime reads it and stores the current time the first time an id
 * is asked for.
 */
using System;
using System.Collections.Generic;
using WormholeIndexService.Util;

namespace WormholeIndexService.Core
{
    /// <summary>
    /// 磁盘状态更改检测
    /// </summary>
    public sealed class HelperDirectoryWatch
    {
        /// <summary>
        /// The single shared instance. Watcher callbacks write DiskChangedTime from thread-pool
        /// threads, so every access to it holds its lock.
        /// </summary>
        private static readonly HelperDirectoryWatch instance = new HelperDirectoryWatch();
        /// <summary>
        /// Holds at most one watcher per id, because set repoints an existing entry instead of
        /// adding a second one.
        /// </summary>
        private Dictionary<string, MyWatcher> myWatcherList = new Dictionary<string, MyWatcher>();
        /// <summary>
        /// Holds the last change timestamp per id, taken from UtilString.getNowTimeStamp. Both time
        /// methods lock on this dictionary object itself.
        /// </summary>
        private Dictionary<string, long> DiskChangedTime = new Dictionary<string, long>();

        // 静态构造函数
        static HelperDirectoryWatch()
        {

        }
        // 私有构造函数
        private HelperDirectoryWatch()
        {

        }
        public static HelperDirectoryWatch Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// 启动检测
        /// </summary>
        /// <param name="uuid">映射的盘符</param>
        /// <param name="dir">实际的目录地址</param>
        public void set(string uuid, string dir)
        {
            // A blank or whitespace-only dir is ignored, so no watcher is created or repointed. A
            // null dir throws here.
            if (dir.Trim() == "")
                return;
            // An existing id keeps its watcher and only changes its path. This also avoids the
            // ArgumentException that Add throws on a duplicate key.
            if (myWatcherList.ContainsKey(uuid))
            {
                myWatcherList[uuid].update(dir);
                return;
            }
            MyWatcher watcher = new MyWatcher(uuid, dir);
            myWatcherList.Add(uuid, watcher);
        }

        /// <summary>
        /// 根据转换后的盘符移除 对应的监控目录
        /// </summary>
        public void remove(string uuid)
        {
            if (myWatcherList.ContainsKey(uuid))
            {
                // The watcher is disposed before it leaves the list, so it stops raising events
                // once it is no longer tracked.
                myWatcherList[uuid].dispose();
                myWatcherList.Remove(uuid);
            }
        }

        /// <summary>
        /// 设置磁盘最后更改时间
        /// </summary>
        /// <param name="drive">磁盘盘符</param>
        /// <param name="iTime">时间戳</param>
        public void SetDiskUpdateTime(string drive, long iTime)
        {
            lock (DiskChangedTime)
            {
                if (DiskChangedTime.ContainsKey(drive))
                {
                    DiskChangedTime[drive] = iTime;
                    return;
                }
                DiskChangedTime.Add(drive, iTime);
            }
        }

        /// <summary>
        /// 获取磁盘最后更改时间
        /// </summary>
        /// <param name="drive">磁盘盘符</param>
        /// <returns>更改时间，没有返回当前时间并设置</returns>
        public long GetDiskUpdateTime(string drive)
        {
            lock (DiskChangedTime)
            {
                if (DiskChangedTime.ContainsKey(drive))
                    return DiskChangedTime[drive];
                long timeNow = UtilString.getNowTimeStamp();
                // Taking the same lock again works because C# monitors are reentrant on the owning
                // thread. The first read for an id therefore fixes its time to now.
                SetDiskUpdateTime(drive, timeNow);
                return timeNow;
            }
        }

        /// <summary>
        /// 关闭时，要停止检测
        /// </summary>
        public void dispose()
        {
            // The list is cleared after the loop because removing entries inside a foreach over
            // the dictionary would throw.
            foreach (KeyValuePair<string, MyWatcher> pair in myWatcherList)
                pair.Value.dispose();
            myWatcherList.Clear();
        }
    }
}
