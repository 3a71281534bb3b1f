using System.Collections.Generic;
using System.IO;

namespace HotProfile.MeishiCenter.Request.Data
{
    /// <summary>
    /// One request: the cards' images, their owner and the data zipped with them. ScannedProfileZip and
    /// ScannedProfileUri are filled by the run (zip, then upload).
    /// </summary>
    public class MeishiRequestData
    {
        public RequestType RequestType { get; set; }
        public PriorityLanguageType PriorityLanguageType { get; set; }
        public bool PriorityHandWritten { get; set; }
        public bool SecondLanguage { get; set; }
        public Owner Owner { get; set; }
        public BusinessCardAdditionalDataList AdditionalDataList { get; set; }
        public List<MeishiImageData> MeishiImageFiles { get; set; } = new List<MeishiImageData>();
        public ReportDataList ReportDataList { get; set; }
        public DealDataList DealDataList { get; set; }
        public DealDetailDataList DealDetailDataList { get; set; }
        public CameraType CameraType { get; set; }
        public FileInfo ScannedProfileZip { get; set; }
        public string ScannedProfileUri { get; set; }
    }
}
