// Stand-in for the maker's library ClrLib (served by no registry): logging.
using System;
using System.IO;

namespace ClrLib.Logging.Intf
{
    public interface LoggerInterface
    {
        void Info(string message);
        void Error(string message);
    }
}

namespace ClrLib.Logging.Impl
{
    /// <summary>
    /// Appends time-stamped lines to a file; the file starts afresh once it grows past the given
    /// number of kilobytes.
    /// </summary>
    public class FileLogger : Intf.LoggerInterface
    {
        private readonly string m_sPath;
        private readonly long m_iMaxBytes;
        private readonly object m_Lock = new object();

        public FileLogger(string sPath, int iMaxKiloBytes)
        {
            m_sPath = sPath;
            m_iMaxBytes = iMaxKiloBytes * 1024L;
        }

        public void Info(string message) { vWrite("INFO", message); }

        public void Error(string message) { vWrite("ERROR", message); }

        private void vWrite(string sLevel, string message)
        {
            lock (m_Lock)
            {
                if (File.Exists(m_sPath) && new FileInfo(m_sPath).Length > m_iMaxBytes)
                {
                    File.Delete(m_sPath);
                }
                File.AppendAllText(m_sPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {sLevel} {message}{Environment.NewLine}");
            }
        }
    }
}
