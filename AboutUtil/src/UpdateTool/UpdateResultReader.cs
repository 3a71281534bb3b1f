/*
 * Loads the previous update run's result from updatetoolResult.xml once per process and caches it
 * in static fields. Later calls return the cached result, a cached null included, whatever
 * directory they pass.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace AboutUtil.UpdateTool
{
    public static class UpdateResultReader
    {
        private const string FileName = "updatetoolResult.xml";

        private static UpdateResult _readedResult;
        private static bool _readed;
        public static FileInfo GetUpdateResultFile(DirectoryInfo directory)
        {
            return new FileInfo(Path.Combine(directory.FullName, FileName));
        }

        public static UpdateResult Read(DirectoryInfo directory)
        {
            if (_readed)
            {
                return _readedResult;
            }

            // The name match is exact and case-sensitive, whereas GetUpdateResultFile only builds
            // the path and never checks that the file exists.
            var resultFile = directory.GetFiles().FirstOrDefault(f => (f.Name == FileName));

            // updatetoolResult.xmlが存在しない場合
            if ((null == resultFile) || (!resultFile.Exists))
            {
				LogWriter.Write(LogLevel.Normal, $"前回のアップデート結果が存在しません。Dir:{Directory.GetCurrentDirectory()} / File:{FileName}", $"{MethodInfo.GetCurrentMethod().DeclaringType.FullName}.{MethodInfo.GetCurrentMethod().Name}");
                _readed = true;
                return null;
            }

			// updatetoolResult.xmlが存在した場合
			LogWriter.Write(LogLevel.Normal, $"前回のアップデート結果を読み込みます。File:{resultFile.FullName}", $"{MethodInfo.GetCurrentMethod().DeclaringType.FullName}.{MethodInfo.GetCurrentMethod().Name}");
            // The XML reader refuses DTDs and resolves no external resources. A malformed file
            // makes Deserialize throw before _readed is set, so the next call tries again.
            using (var reader = new StreamReader(resultFile.FullName))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                var serializer = new XmlSerializer(typeof(UpdateResult));
                _readedResult = (UpdateResult) serializer.Deserialize(xmlReader);
                _readed = true;
                return _readedResult;
            }
        }
    }
}
