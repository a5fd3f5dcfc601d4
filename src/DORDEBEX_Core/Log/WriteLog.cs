/*
 * Appends timestamped entries to text files in a Log folder under the application's base
 * directory.
 */
namespace DORDEBEX_Core.Log
{
    /// <summary>
    /// 日志: each name appends to its own file under Log/.
    /// </summary>
    public class WriteLog
    {
        /// <summary>
        /// Static, so one lock serializes writes from every instance and every file within this
        /// process.
        /// </summary>
        static readonly object FileLock = new object();
        readonly string _path;

        WriteLog(string name)
        {
            _path = Path.Combine(AppContext.BaseDirectory, "Log", name + ".log");
        }

        /// <summary>
        /// Builds a new writer on each call; nothing is cached.
        /// </summary>
        public static WriteLog GetLog(string name) => new WriteLog(name);

        public void Write(string text, string name)
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                // Each entry starts with the local time and the name argument, which can differ
                // from the file name given to GetLog.
                File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {name}{Environment.NewLine}{text}{Environment.NewLine}");
            }
        }
    }
}
