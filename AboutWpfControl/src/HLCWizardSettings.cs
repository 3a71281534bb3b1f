/*
 * Holds the wizard's configuration values: the list of search settings, the connection data
 * format, a date format string, a flag, a path, two service settings and the window title. It has
 * no behaviour of its own.
 */
using AboutContainer;
using AboutRestResponse.API;
using AboutRestResponse.Applications;
using AboutRestResponse.Indexes;
using AboutRestResponse.Schemas;
using AboutUtil;
using AboutWpfControl.Workers;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;
namespace AboutWpfControl
{
    public class HLCWizardSettings
    {
        public List<HLCWizardSearchSetting> HLCWizardSearchSettings { get; set; }
        /// <summary>
        /// ConnectionFormat is a public field, while every other member of the class is an
        /// auto-property.
        /// </summary>
        public AboutRestResponse.API.DataFormat ConnectionFormat;
        public string BoughtDateFormat { get; set; }
        public bool ShowAllBottomApplications { get; set; }
        public string PrecautionsPath { get; set; }
        public ServiceSetting SearchService { get; set; }
        public ServiceSetting AddAttributeService { get; set; }
        public string WindowTitle { get; set; }
    }
}
