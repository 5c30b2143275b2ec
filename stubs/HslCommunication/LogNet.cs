// 替身：代替 HslCommunication 程序包（此处的包源未提供），只与 stubs/PlcSimulator 通讯，不连接真实PLC。
namespace HslCommunication.LogNet
{
    /// <summary>
    /// 日志记录
    /// </summary>
    public interface ILogNet
    {
        void WriteInfo(string keyWord, string text);

        void WriteError(string keyWord, string text);

        void WriteException(string keyWord, string text, Exception ex);
    }

    /// <summary>
    /// 按文件大小存储的日志：当前文件超过大小后新建文件，只保留最新的若干个文件
    /// </summary>
    public class LogNetFileSize : ILogNet
    {
        private readonly string _folder;
        private readonly int _fileSize;
        private readonly int _fileCount;
        private readonly object _lock = new object();

        /// <param name="filePath">日志文件夹</param>
        /// <param name="fileSize">单个文件的最大字节数</param>
        /// <param name="fileCount">最多保留的文件数</param>
        public LogNetFileSize(string filePath, int fileSize, int fileCount)
        {
            _folder = filePath;
            _fileSize = fileSize;
            _fileCount = fileCount;
        }

        public void WriteInfo(string keyWord, string text) => Write("INFO", keyWord, text);

        public void WriteError(string keyWord, string text) => Write("ERROR", keyWord, text);

        public void WriteException(string keyWord, string text, Exception ex) => Write("FATAL", keyWord, text + Environment.NewLine + ex);

        private void Write(string level, string keyWord, string text)
        {
            // Each entry is written synchronously under this lock, whereas the library queues log
            // entries and writes them on a background thread.
            lock (_lock)
            {
                Directory.CreateDirectory(_folder);
                string[] files = Directory.GetFiles(_folder, "Logs_*.txt").Order().ToArray();
                string file = files.LastOrDefault();
                if (file == null || new FileInfo(file).Length > _fileSize)
                {
                    file = Path.Combine(_folder, $"Logs_{DateTime.Now:yyyyMMdd_HHmmss_fff}.txt");
                    files = files.Append(file).Distinct().ToArray();
                }
                File.AppendAllText(file, $"[{level}] {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {keyWord} : {text}{Environment.NewLine}");
                foreach (string old in files.Take(files.Length - _fileCount))
                {
                    File.Delete(old);
                }
            }
        }
    }
}
