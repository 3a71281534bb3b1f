/*
 * Pairs an id with a file; both are set once in the constructor and are read-only from outside.
 */
using System.IO;

namespace HotProfile.MeishiCenter.Request.Data
{
    public class FileData
    {
        public FileData(string id, FileInfo file)
        {
            Id = id;
            File = file;
        }

        public string Id { get; private set; }
        public FileInfo File { get; private set; }
    }
}
