using System;
using System.IO;
using pelneza;

namespace Diary
{
    /// <summary>
    /// The program's log: each record is appended as one line to a file in PermanentData.TempPath.
    /// </summary>
    public static class DiaryLog
    {
        private static readonly object locker = new object();

        public static void WriteRecord(string message, RecordType type)
        {
            lock (locker)
            {
                Directory.CreateDirectory(PermanentData.TempPath);
                File.AppendAllText(Path.Combine(PermanentData.TempPath, "diary.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + message + Environment.NewLine);
            }
        }
    }
}
