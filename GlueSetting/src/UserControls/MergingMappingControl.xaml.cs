/*
 * Implements IMergingValueEditor with members that do no work: the methods return null or have
 * empty bodies, and the properties only store whatever is assigned.
 */
using AboutPlugin;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GlueSetting.UserControls
{
    public partial class MergingMappingControl : UserControl, IMergingValueEditor
    {
        #region Constructor
        public MergingMappingControl()
        {
            InitializeComponent();
        }
        #endregion

        public List<OutPutFileInfo> GetOutPutFileInfoIfEdited()
        {
            // Returns null whatever the value of IsEdited.
            return null;
        }

        public void SetOutPutFileInfo(List<OutPutFileInfo> infoList)
        {
        }

        public void LoadSetting()
        {
        }

        public TemplateSettings MergingSetting { get; set; }

        public string ApplicationPath { get; set; }

        public string ApplicationTitle { get; set; }

        public bool IsEdited { get; set; }

        public IAboutConfigManager ConfigManager { get; set; }

        public bool BlockItemHeaderOption { get; set; }
    }
}
