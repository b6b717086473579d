using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// Where the engine reads and writes its files: the ESI files, the files they reference, the
    /// ESI cache, external schemas and the log file.
    /// </summary>
    public interface IEcDataIo
    {
        /// <summary>The names of the ESI files, or null when the ESI folder cannot be read.</summary>
        IList<string> GetEsiSet();
        Stream GetReadEsiStream(string esiName);
        /// <summary>A file named in an ESI (module, dictionary, diagnosis or EDS file), relative to that ESI.</summary>
        Stream GetReadRelativeFileStream(string reference, string referer);
        /// <summary>The ESI cache, or null when there is none yet.</summary>
        Stream GetReadEsiCacheStream();
        Stream GetWriteEsiCacheStream();
        /// <summary>The folder of external schema files, or null to use the embedded ones.</summary>
        string GetSchemaPath();
        Stream GetReadSchemaStream(string fileName);
        string GetLogFileName();
        /// <summary>Closes a stream got from this object; null is allowed.</summary>
        void ReleaseStream(Stream stream);
    }

    /// <summary>
    /// Files in folders: by default the ESI folder "EtherCAT", the cache "ESICache.xml", the log
    /// and the schema folder "Schemas" all lie in the install folder.
    /// </summary>
    public class EcDefaultFileIo : IEcDataIo
    {
        public string EsiPath { get; set; }
        public string EsiCacheFilename { get; set; }
        public string LogFileName { get; set; }

        public EcDefaultFileIo()
        {
            var dir = GetInstallDir();
            EsiPath = Path.Combine(dir, "EtherCAT") + Path.DirectorySeparatorChar;
            EsiCacheFilename = Path.Combine(dir, "ESICache.xml");
            LogFileName = Path.Combine(dir, "EcEniEngine.log");
        }

        /// <summary>The folder of the engine's assembly.</summary>
        public static string GetInstallDir()
        {
            return Path.GetDirectoryName(typeof(EcDefaultFileIo).Assembly.Location);
        }

        public IList<string> GetEsiSet()
        {
            if (!Directory.Exists(EsiPath)) return null;
            return Directory.GetFiles(EsiPath, "*.xml").Select(Path.GetFileName).OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase).ToList();
        }

        public Stream GetReadEsiStream(string esiName)
        {
            return OpenRead(Path.Combine(EsiPath, esiName));
        }

        public Stream GetReadRelativeFileStream(string reference, string referer)
        {
            var dir = referer == null ? EsiPath : Path.GetDirectoryName(Path.Combine(EsiPath, referer));
            return OpenRead(Path.Combine(dir, reference));
        }

        public Stream GetReadEsiCacheStream()
        {
            return OpenRead(EsiCacheFilename);
        }

        public Stream GetWriteEsiCacheStream()
        {
            return File.Create(EsiCacheFilename);
        }

        public string GetSchemaPath()
        {
            var dir = Path.Combine(GetInstallDir(), "Schemas");
            return Directory.Exists(dir) ? dir : null;
        }

        public Stream GetReadSchemaStream(string fileName)
        {
            return OpenRead(Path.Combine(GetSchemaPath() ?? "", fileName));
        }

        public string GetLogFileName()
        {
            return LogFileName;
        }

        public void ReleaseStream(Stream stream)
        {
            if (stream != null) stream.Dispose();
        }

        private static Stream OpenRead(string fileName)
        {
            return File.Exists(fileName) ? File.OpenRead(fileName) : null;
        }
    }
}
