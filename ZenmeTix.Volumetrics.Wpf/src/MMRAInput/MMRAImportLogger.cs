using System;
using System.IO;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    /// <summary>
    /// Text log of one MMRA import; the import dialog opens the file afterwards.
    /// </summary>
    public class MMRAImportLogger
    {
        StreamWriter _Writer;

        public string FileName { get; } = Path.GetFullPath(@"Logs/MMRAImport/MMRAImportLog.txt");

        /// <summary>
        /// Starts a new log file; while the log is open, further calls keep writing to it.
        /// </summary>
        public void Init()
        {
            if (_Writer != null)
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            _Writer = new StreamWriter(FileName, false) { AutoFlush = true };
        }

        public void Write(string message)
        {
            Init();
            _Writer.WriteLine(message);
        }

        public void WriteHeader(string header)
        {
            Write(Environment.NewLine + "==== " + header + " ====");
        }

        public void Close()
        {
            _Writer?.Dispose();
            _Writer = null;
        }
    }
}
