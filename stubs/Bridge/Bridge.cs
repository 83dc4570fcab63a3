// Stand-in for the host program's bridge weldavik.bridge: the folders, the texts and the calls back into the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace weldavik.bridge
{
    public interface IDirectories
    {
        string projectDirectory();
        IEnumerable<string> userDirectories();
        string configurationsDirectory();
        string exeDirectory();
        IEnumerable<string> sysDirectories();

        /// <summary>
        /// The first of directories that has the sub folder, or null when none has.
        /// </summary>
        string directoryWithSubfolder(IEnumerable<string> directories, string subfolder);
    }

    /// <summary>
    /// The folders the host gives its modules.
    /// </summary>
    public class Directories : IDirectories
    {
        private static Directories sInstance;

        private readonly string m_sProject;
        private readonly string m_sUser;
        private readonly string m_sConfigurations;
        private readonly string m_sExe;
        private readonly string m_sSys;

        /// <summary>
        /// The host makes one; instance() returns it.
        /// </summary>
        public Directories(string sProject, string sUser, string sConfigurations, string sExe, string sSys)
        {
            m_sProject = sProject;
            m_sUser = sUser;
            m_sConfigurations = sConfigurations;
            m_sExe = sExe;
            m_sSys = sSys;
            sInstance = this;
        }

        public static IDirectories instance()
        {
            return sInstance;
        }

        public string projectDirectory() { return m_sProject; }

        public IEnumerable<string> userDirectories() { return new[] { m_sUser }; }

        public string configurationsDirectory() { return m_sConfigurations; }

        public string exeDirectory() { return m_sExe; }

        public IEnumerable<string> sysDirectories() { return new[] { m_sSys }; }

        public string directoryWithSubfolder(IEnumerable<string> directories, string subfolder)
        {
            return directories.FirstOrDefault(sDir => Directory.Exists(Path.Combine(sDir, subfolder)));
        }
    }

    public interface ILocalization
    {
        string localize(string module, string key);
    }

    /// <summary>
    /// Texts from a plain file of "key=text" lines; an unknown key gives the key back.
    /// </summary>
    public class Localization : ILocalization
    {
        private readonly Dictionary<string, string> m_texts;

        public Localization(string sFile)
        {
            m_texts = File.ReadAllLines(sFile)
                .Where(sLine => sLine.Contains("="))
                .ToDictionary(sLine => sLine.Substring(0, sLine.IndexOf('=')), sLine => sLine.Substring(sLine.IndexOf('=') + 1));
        }

        public string localize(string module, string key)
        {
            string sText;
            return m_texts.TryGetValue(key, out sText) ? sText : key;
        }
    }
}

namespace weldavik.bridge.csharp
{
    /// <summary>
    /// Implemented by the host: what the Archiver asks of it.
    /// </summary>
    public interface ArchiverNetInterface
    {
        void openHelp();
        void closeProject();
        void openProject();
        void saveFiles();
    }
}
