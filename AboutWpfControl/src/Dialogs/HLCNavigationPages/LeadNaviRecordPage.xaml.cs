/*
 * Shows the outcome of a lead data purchase as the final page of a navigation wizard. The
 * constructor stores a CSV text, InitializePage parses it into rows with the header removed, and
 * the row count is written to two text blocks. The Next button is relabelled as the finishing step
 * and closes the hosting window. When that host is an HLCLeadInfoWizard, the button first sets the
 * wizard's ForceClosedFlag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using AboutWpfControl.Dialogs;
using AboutUtil;
using System.Reflection;

namespace AboutWpfControl.Dialogs.HLCNavigationPages
{
    public partial class LeadNaviRecordPage : Page
    {
        private List<string> m_accounts;
        private string m_csv;

        public LeadNaviRecordPage()
        {
            InitializeComponent();
            InitializePage();
        }

        /// <summary>
        /// Fields are assigned before InitializePage runs because InitializePage parses m_csv
        /// straight away.
        /// </summary>
        public LeadNaviRecordPage(List<string> accounts, string csv)
        {
            m_accounts = accounts;
            m_csv = csv;
            InitializeComponent();
            InitializePage();
        }

        private void InitializePage()
        {
            // Going back is turned off on this result page, and only the Next button gets a
            // handler here.
            this.pagePrevOrBackButtonControl.PrevButtonIsEnabled = false;
            this.pagePrevOrBackButtonControl.NextButtonClicked += new EventHandler(pagePrevOrBackButtonControl_NextButtonClicked);
            this.pagePrevOrBackButtonControl.NextButtonText = "完了";

            this.pageTitleControl.Title = "データの購入結果";
            this.pageTitleControl.Description = "データの購入結果を確認して下さい。";

            // Example: "id,name\n1,a\n2,b" parses to two rows, so both text blocks show 2. "N0"
            // formats with group separators and no decimals, e.g. 1234 becomes "1,234" under a
            // culture that uses commas.
            List<List<string>> result = ParseCSVData(this.m_csv);
            int resultCount = GetSavedResultCount(result);
            this.textSavedResultCount.Text = resultCount.ToString("N0");
            // Both text blocks get the same value, the number of CSV data rows.
            this.textBoughtLeadCount.Text = resultCount.ToString("N0");
        }

        private void pagePrevOrBackButtonControl_PrevButtonClicked(object sender, EventArgs e)
        {
            LogWriter.Write(LogLevel.INFO,
                "pagePrevOrBackButtonControl_PrevButtonClicked Start",
                string.Format("{0}.{1}",
                        MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));

            // GoBack is called only when the journal has an entry to return to. Otherwise the
            // click does nothing.
            if (this.NavigationService.CanGoBack == true) this.NavigationService.GoBack();

            LogWriter.Write(LogLevel.INFO,
                "pagePrevOrBackButtonControl_PrevButtonClicked End",
                string.Format("{0}.{1}",
                        MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));
        }

        private void pagePrevOrBackButtonControl_NextButtonClicked(object sender, EventArgs e)
        {
            LogWriter.Write(LogLevel.INFO,
                "pagePrevOrBackButtonControl_NextButtonClicked Start",
                string.Format("{0}.{1}",
                        MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));

            // The flag is set before Close so it is already true while the wizard window handles
            // its closing.
            if (this.Parent is HLCLeadInfoWizard)
            {
                HLCLeadInfoWizard w = this.Parent as HLCLeadInfoWizard;
                w.ForceClosedFlag = true;
                w.Close();
            }
            else
            {
                (this.Parent as Window).Close();
            }

            LogWriter.Write(LogLevel.INFO,
                "pagePrevOrBackButtonControl_NextButtonClicked End",
                string.Format("{0}.{1}",
                        MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// Splits the text into comma-delimited records with TextFieldParser, which also handles
        /// quoted fields, and drops the first record as a header.
        /// </summary>
        private static List<List<string>> ParseCSVData(string text)
        {
            LogWriter.Write(LogLevel.INFO,
                "ParseCSVData Start",
                string.Format("{0}.{1}",
                        MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));

            var textReader = new System.IO.StringReader(text);
            using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(textReader))
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.SetDelimiters(",");

                List<List<string>> returnValues = new List<List<string>>();

                bool isHeaderSkip = false;
                // Empty text yields an empty list, and so does text containing only a header line.
                while ( ! parser.EndOfData)
                {
                    List<string> returnValue = new List<string>();

                    string[] textLine = parser.ReadFields();
                    // The first record read is treated as the header and skipped. Every later
                    // record is copied field by field into its own list.
                    if (isHeaderSkip == false)
                    {
                        isHeaderSkip = true;
                        continue;
                    }

                    foreach (string value in textLine)
                    {
                        returnValue.Add(value);
                    }
                    returnValues.Add(returnValue);
                }

                LogWriter.Write(LogLevel.INFO,
                    "ParseCSVData End",
                    string.Format("{0}.{1}",
                            MethodBase.GetCurrentMethod().DeclaringType.FullName,
                            MethodBase.GetCurrentMethod().Name));

                return returnValues;
            }
        }

        private int GetSavedResultCount(List<List<string>> csv)
        {
            LogWriter.Write(LogLevel.INFO,
                "GetSavedResultCount Start",
                string.Format("{0}.{1}",
                        MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));

            // ParseCSVData has already removed the header, so this is the number of data rows.
            int count = csv.Count;

            LogWriter.Write(LogLevel.INFO,
                "GetSavedResultCount End",
                string.Format("{0}.{1}",
                        MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));

            return count;
        }

    }
}
