using System;
using System.IO;
using UnityEngine;

namespace ElroDex.Core
{
    /// Tiny session logger. Writes to Debug.Log AND to a file at
    /// Application.persistentDataPath/session_log.txt so a logout can be
    /// diagnosed even when the Unity console isn't visible. Rotates the file
    /// when it grows beyond ~512 KB so it doesn't fill phone storage.
    public static class GameLog
    {
        /// <summary>
        /// Size check is made before each append, so the file can run slightly past 512 KB (524288
        /// bytes) by one line before rotating.
        /// </summary>
        private const long MaxBytes = 512 * 1024;  // 512 KB

        // Lazy and reset on domain reload so "Unity Play" can be pressed
        // repeatedly in the editor without a stale path.
        private static string logPath;
        private static string LogPath
        {
            get
            {
                if (string.IsNullOrEmpty(logPath))
                {
                    logPath = Path.Combine(Application.persistentDataPath, "session_log.txt");
                }
                return logPath;
            }
        }
        private static readonly object fileLock = new();

        public static void Log(string message)
        {
            // Local time with milliseconds; the console line gets no timestamp because Unity adds
            // its own.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " | " + message;
            Debug.Log("[SESSION] " + message);
            try
            {
                // The lock keeps rotation and append from interleaving when Log is called from
                // several threads.
                lock (fileLock)
                {
                    RotateIfNeeded();
                    File.AppendAllText(LogPath, line + Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                // A failed file write must never break the caller; the message still reached the
                // console above.
                Debug.LogWarning("GameLog write failed: " + e.Message);
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStaticsForDomainReload()
        {
            logPath = null;
        }

        private static void RotateIfNeeded()
        {
            try
            {
                var info = new FileInfo(LogPath);
                // Only one backup is kept, so at most about 1 MB of history exists on disk.
                if (info.Exists && info.Length > MaxBytes)
                {
                    string backup = LogPath + ".1";
                    // File.Move throws if the target exists, so the old backup is removed first.
                    if (File.Exists(backup)) File.Delete(backup);
                    File.Move(LogPath, backup);
                }
            }
            catch { /* ignore rotation errors */ }
        }
    }
}
