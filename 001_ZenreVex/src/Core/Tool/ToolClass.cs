/*
 * Small helpers shared by the sensors and CalvaBex.
 */
using System;
using System.IO;

namespace ZenreVex.Core.Tool
{
    public static class ToolClass
    {
        /// <summary>
        /// Microseconds elapsed since start, the unit in which the sensor configs give
        /// CommandTimeOut (ForceSensor adds it with AddMicroseconds; EMGSensor compares it here).
        /// </summary>
        public static double TimeDiff(DateTime start)
        {
            return (DateTime.Now - start).TotalMicroseconds;
        }

        /// <summary>
        /// Deletes the files under path (sub-folders included) last written more than saveDays
        /// days ago, then every folder left empty, path itself included; with 0 the whole folder
        /// goes. A missing folder is nothing to do; a file that cannot be deleted is logged.
        /// </summary>
        public static void DeleteFile(int saveDays, string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            DateTime limit = DateTime.Now.AddDays(-saveDays);
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    if (saveDays <= 0 || File.GetLastWriteTime(file) < limit)
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }
            DeleteEmptyFolders(path);
        }

        private static void DeleteEmptyFolders(string path)
        {
            foreach (string folder in Directory.GetDirectories(path))
            {
                DeleteEmptyFolders(folder);
            }
            try
            {
                if (Directory.GetFileSystemEntries(path).Length == 0)
                {
                    Directory.Delete(path);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }
}
