/*
 * Runs a correspondence analysis on tabular records and returns the scores as flat records.
 * ExecuteAggregation reads each record's first enumerated entry as its category label and the
 * remaining entries as numeric item values, building a category-by-item matrix. It passes that
 * matrix and the names to AboutR.Calculator.Correspondence. It then converts the resulting column
 * and row scores into records holding Type, Name, XValue and YValue, and logs how long that
 * conversion took. InitializeAggregator and Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using AboutPlugin;
using AboutUtil;
using AboutR;

namespace AboutAggregator.Statistics
{
    /// <summary>
    /// コレスポンデンス解析のアグリゲーター
    /// </summary>
    public class CorrespondenceAggregator : AggregatorBase
    {
        /// <summary>
        /// 集計を実行する
        /// </summary>
        public override List<AggregationData> ExecuteAggregation(List<AggregationData> data)
        {
            // A null or empty input yields an empty list, and no analysis is run.
            if (data == null || data.Count < 1)
            {
                return new List<AggregationData>();
            }

            List<string> tempItemNames = new List<string>();
            List<string> tempCategoryNames = new List<string>();

            // The matrix width comes from the first record alone, minus its label entry, so every
            // record must have the same number of entries.
            int itemCount = data[0].GetDictionary().Count - 1;
            double[,] originalData = new double[data.Count, itemCount];
            for (int absIndex = 0; absIndex < data.Count; absIndex++)
            {
                AggregationData adata = data[absIndex];

                List<double> original = new List<double>();
                // The flag tells the label entry, which gives the row's category name, apart from
                // the value entries.
                bool isFirst = false;
                int countIndex = 0;
                foreach (KeyValuePair<string, object> kvp in adata.GetDictionary())
                {
                    if (!isFirst)
                    {
                        tempCategoryNames.Add(kvp.Value.ToString());
                        isFirst = true;
                    }
                    else
                    {
                        // Item names are taken from the first record's keys only, so each column
                        // is named by that record's key at the same position.
                        if (absIndex < 1)
                        {
                            tempItemNames.Add(kvp.Key);
                        }
                        // For example, the record {Region:"East", A:3, B:5} gives the category
                        // "East" and the matrix row [3, 5]; a value that cannot be converted to
                        // double throws.
                        originalData[absIndex, countIndex] = Convert.ToDouble(kvp.Value);
                        countIndex++;
                    }
                }
            }

            CorrespondenceResult corres = AboutR.Calculator.Correspondence(originalData, tempItemNames.ToArray(), tempCategoryNames.ToArray());

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            List<AggregationData> retData = ConvertAggregationDataList(corres);

            stopwatch.Stop();
            // The logged time covers only the conversion, not the correspondence calculation
            // above.
            LogWriter.WriteMesuring(string.Format("コレスポンデンス結果のコンバート 完了 処理時間[{0} ms]", stopwatch.ElapsedMilliseconds), string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

            return retData;
        }

        /// <summary>
        /// アグリゲーターを初期化する
        /// </summary>
        public override void InitializeAggregator()
        {
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// 集計のコンバート処理
        /// </summary>
        /// <param name="corres">集計結果</param>
        /// <returns></returns>
        private List<AggregationData> ConvertAggregationDataList(CorrespondenceResult corres)
        {
            List<AggregationData> ret = new List<AggregationData>();

            if (corres != null)
            {
                // Column scores are added before row scores, so every "Column" record comes ahead
                // of every "Row" record.
                ConvertAggregationDataList("Column", corres.ColumnScores, ret);
                ConvertAggregationDataList("Row", corres.RowScores, ret);
            }
            return ret;
        }

        /// <summary>
        /// 集計のコンバート処理
        /// </summary>
        /// <param name="scores">集計結果</param>
        private void ConvertAggregationDataList(string type, Dictionary<string, AxesValue> scores, List<AggregationData> output)
        {
            if (output == null)
            {
                output = new List<AggregationData>();
            }

            // Null scores add nothing to the output.
            if (scores == null)
            {
                return;
            }
            
            foreach (KeyValuePair<string, AxesValue> kvp in scores)
            {
                AggregationData retData = new AggregationData();
                retData.Add("Type", type);
                retData.Add("Name", kvp.Key);
                retData.Add("XValue", kvp.Value.XValue);
                retData.Add("YValue", kvp.Value.YValue);

                output.Add(retData);
            }
        }
    }
}
