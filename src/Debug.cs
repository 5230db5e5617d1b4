/*
 * Appends timestamped lines to a log file next to the executable. The file is opened once in the
 * static constructor and shared by all callers under a lock.
 */
using System;
using System.IO;
using System.Text;

namespace Transmitter {
    class Debug {
        readonly static object locker;
        public const string LogName = "transmitter.log";
        static FileStream fs;

        ~Debug() {
            if (fs != null) {
                fs.Close();
            }
        }

        /// <summary>
        /// If the open fails, fs stays null, and every later Log call throws inside its try and
        /// drops the message.
        /// </summary>
        static Debug() {
            locker = new object();
            fs = null;
            string path = Global.GetExecuteDirectory() + "\\" + LogName;
            try {
                fs = new FileStream(path, FileMode.Append, FileAccess.Write);
            }
            catch {
                fs = null;
            }
        }

        public static void Log(string mess) {
            string correctMessage = string.Format("# {0} # {1}\r\n", DateTime.Now, mess);

            lock (locker) {
                try {
                    byte[] buffer = Encoding.GetEncoding(1251).GetBytes(correctMessage);
                    fs.Write(buffer, 0, buffer.Length);
                    // Flushed after each line so the entry is on disk even if the process ends
                    // abruptly.
                    fs.Flush();
                }
                catch {
                    ;
                }
            }
        }
    }
}
