/*
 * Lazily created single instance that picks a scratch folder by ApplicationType and empties it.
 * Initalize deletes any existing folder along with its contents and recreates it, so files from
 * earlier work are gone after each call. For OnlineMeishiExchange the instance keeps one GUID
 * folder name across calls until a call with finalize set clears it.
 */
using HotProfile.MeishiCenter.Request.Exceptions;
using System;
using System.IO;
using System.Reflection;

namespace HotProfile.MeishiCenter.Request.Core
{
    internal class WorkingFolder
    {
        private static WorkingFolder _current;

        public static WorkingFolder Current
        {
            get
            {
                _current = _current ?? new WorkingFolder();
                return _current;
            }
        }

        public DirectoryInfo Directory { get; private set; }
        protected string Id { get; set; }
        

        public void Initalize(bool finalize = false)
        {
            string path;

            switch (MeishiRequest.Current.Config.ApplicationType)
            {
                case ApplicationType.MeishiTransferTool:
                case ApplicationType.MFP:
                    var assemblyFile = new FileInfo(Assembly.GetExecutingAssembly().Location);
                    // A temp/r folder beside the running assembly.
                    path = Path.Combine(assemblyFile.Directory.FullName, "temp", "r");
                    break;

                case ApplicationType.SmartPhoneApp:
                    // The same fixed folder under the system temp path is used on every call.
                    path = Path.Combine(Path.GetTempPath(), "temp", "r");
                    break;
                case ApplicationType.OnlineMeishiExchange:
                    // The id survives later calls, so repeated Initalize calls clear and reuse the
                    // same folder.
                    if (Id == null)
                    {
                        Id = Guid.NewGuid().ToString();
                    }
                    path = Path.Combine(Path.GetTempPath(), "HotProfile-MeishiCenter-Request", Id);
                    break;

                default:
                    // Reached by any value outside the four named types, such as a cast integer.
                    throw new NotSupportApplicationTypeException($"{MeishiRequest.Current.Config.ApplicationType} is not supported.");
            }

            Directory = new DirectoryInfo(path);

            if (Directory.Exists)
            {
                Directory.Delete(true);
            }

            Directory.Create();

            // Directory still points at the folder just made, but the next call picks a new GUID.
            if (finalize)
            {
                Id = null;
            }
        }
    }
}
