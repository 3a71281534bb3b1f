/*
 * Ends the chain. It stamps UpdateResult.EndDateTime, writes UpdateResult as XML to the result
 * file found from the working directory's parent, calls Start on the update target controller, and
 * returns null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AboutUtil;
using AboutUtil.UpdateTool;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class SaveInstallResultState : ViewModelStateBase
    {
        public SaveInstallResultState()
        {
            this.ShowHyperlink = false;
            this.ShowLoadingIcon = true;
            this.Message = MainWindowResource.NowUpdating;
        }

        public FileInfo ResultFileInfo { get; private set; }

        public override async Task<ViewModelStateBase> MoveNext(RunUpdateContext context)
        {
            context.UpdateResult.EndDateTime = DateTime.Now;
            var workDir = new DirectoryInfo(Directory.GetCurrentDirectory());
            // The result file is located from the parent of the current working directory.
            ResultFileInfo = UpdateResultReader.GetUpdateResultFile(workDir.Parent);

            LogWriter.Write(LogLevel.Normal, string.Format("更新結果ファイルを保存します。{0}", ResultFileInfo.FullName), $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");

            // StreamWriter replaces any existing file. The serializer uses the runtime type of
            // UpdateResult, which must be non-null.
            using (StreamWriter sr = new StreamWriter(ResultFileInfo.FullName))
            {
                XmlSerializer serializer = new XmlSerializer(context.UpdateResult.GetType());
                serializer.Serialize(sr, context.UpdateResult);
            }

            context.UpdateTargetController.Start();

            return null;
        }
    }
}
