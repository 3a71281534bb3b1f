/*
 * Turns flat aggregated rows into a cross table. Each distinct value of the configured row field
 * becomes one output row, and each distinct non-empty value of the column field becomes a column
 * holding the value field, or DefaultValue when the pair has no value. When both aggregations and
 * group fields are configured, the input is first grouped through
 * AggregationFunction.GetGroupingData. ExecuteCrossTable then runs a fixed pipeline: compute sums,
 * sort and narrow columns by column sum, recompute sums, sort and narrow rows by row sum, and
 * strip the temporary RowSum cell. Column sums live in m_columnSum, which each AddAndUpdateSum
 * call rebuilds and which SortColumn and NarrowDownColumn read, so the pipeline depends on that
 * call order. InitializeAggregator must run first because it creates m_columnSum and loads the
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AboutPlugin;

namespace AboutAggregator.Group
{
    /// <summary>
    /// クロス集計を行う集計器
    /// </summary>
    public class CrossTabulationAggregator : AggregatorBase
    {
        /// <summary>
        /// Set in InitializeAggregator, either from the config file or by casting the config
        /// object. Its CrossFormat names the row, column and value fields that every step reads.
        /// </summary>
        private CrossTabulationAggregatorSettings m_crossSettings;

        /// <summary>
        /// 合計列の列名
        /// </summary>
        private const string ROW_SUM_FIELD = "RowSum";

        /// <summary>
        /// 合計行の行名
        /// </summary>
        private const string COLUMN_SUM_FIELD = "ColumnSum";

        /// <summary>
        /// 列の合計を保持するリスト
        /// </summary>
        private List<KeyValuePair<string, double>> m_columnSum;

        /// <summary>
        /// クロス集計を実施する
        /// </summary>
        /// <param name="data">対象とする集計済みデータ</param>
        /// <returns>クロス集計の結果</returns>
        public override List<AggregationData> ExecuteAggregation(List<AggregationData> data)
        {
            // The same settings object, seen as its base GroupingAggregatorSetting, supplies the
            // grouping step.
            GroupingAggregatorSetting settings = this.m_crossSettings;
            CrossFormatInfo format = this.m_crossSettings.CrossFormat;
            List<AggregationData> result = new List<AggregationData>();

            if (data == null)
            {
                return result;
            }

            // All three field names are required; if any is missing, an empty list is returned
            // rather than the input.
            if (string.IsNullOrEmpty(format.Row) || string.IsNullOrEmpty(format.Column) || string.IsNullOrEmpty(format.Value))
            {
                return result;
            }

            // Grouping runs only when both lists have entries; if either is empty, the rows are
            // cross-tabulated exactly as given.
            if (settings.Aggregations.Count < 1 || settings.GroupFields.Count < 1)
            {
                // データに対してクロス集計のみ行う
                result = ExecuteCrossTable(data);
            }
            else
            {
                // 集計した後クロス集計を行う
                List<AggregationData> grouping = AggregationFunction.GetGroupingData(data, settings);
                result = ExecuteCrossTable(grouping);
            }

            return result;
        }

        /// <summary>
        /// このクラスが持っているものを開放する
        /// </summary>
        public override void Dispose()
        {
            // 何もしない
        }

        /// <summary>
        /// 初期化を行う
        /// </summary>
        public override void InitializeAggregator()
        {
            // A fresh list per initialization, so sums from an earlier configuration do not carry
            // over.
            m_columnSum = new List<KeyValuePair<string, double>>();

            if (Setting.Config.ConfigObject == null)
            {
                // 引数としてオブジェクトが渡されていなかった場合はファイルから読み込む
                m_crossSettings = base.LoadConfig<CrossTabulationAggregatorSettings>();
            }
            else
            {
                // オブジェクトがしていされている場合はキャストして保持する
                m_crossSettings = Setting.Config.ConfigObject as CrossTabulationAggregatorSettings;
            }
        }

        /// <summary>
        /// Step order matters. The first AddAndUpdateSum fills m_columnSum. SortColumn orders that
        /// list and rebuilds each row in that column order. NarrowDownColumn keeps a prefix of the
        /// sorted list. The second AddAndUpdateSum recomputes RowSum over only the surviving
        /// columns, so row sorting and row narrowing see sums of the kept columns.
        /// </summary>
        private List<AggregationData> ExecuteCrossTable(List<AggregationData> data)
        {
            List<AggregationData> result = null;

            // データをクロス集計する
            result = ConvertCrossTabulation(data, this.m_crossSettings.CrossFormat);

            // 行合計を計算する
            AddAndUpdateSum(result);

            // 列をソートする
            result = SortColumn(result);

            // 列を絞込む
            result = NarrowDownColumn(result, this.m_crossSettings.ColumnSum);

            // 絞込んだ後の列を集計して行合計を再計算する
            AddAndUpdateSum(result);

            // 行をソートする
            result = SortRow(result);

            // 行を絞込む
            result = NarrowDownRow(result, this.m_crossSettings.RowSum);

            // 合計を消す
            RemoveSum(result);

            return result;
        }

        /// <summary>
        /// クロス集計を行う
        /// </summary>
        /// <param name="data">対象とする集計済みデータ</param>
        /// <param name="crossFormat">クロス集計の形式</param>
        /// <returns>クロス集計の結果</returns>
        private List<AggregationData> ConvertCrossTabulation(List<AggregationData> data, CrossFormatInfo crossFormat)
        {
            // Example: input (A,x,3), (A,y,5), (B,x,2) as row, column, value gives {Row:A, x:3,
            // y:5} and {Row:B, x:2, y:DefaultValue}. Every output row gets the same columns, in
            // order of first appearance in the data.
            List<AggregationData> result = new List<AggregationData>();
            // crossFormat.Rowが null ではないデータに対してのみクロス集計の対象にする
            IEnumerable<IGrouping<string, AggregationData>> groupedData = data.Where<AggregationData>(item => item[crossFormat.Row] != null).GroupBy(item => item[crossFormat.Row].ToString());
            // crossFormat.Column が null ではないデータに対してのみクロス集計の対象にする
            IEnumerable<IGrouping<string, AggregationData>> groupedColumn = data.Where<AggregationData>(item => item[crossFormat.Column] != null).GroupBy(item => item[crossFormat.Column].ToString());

            // Rows are keyed by the ToString of the row field, so values with equal text merge
            // into one row. Rows come out in order of first appearance.
            foreach (IGrouping<string, AggregationData> group in groupedData)
            {
                AggregationData rowItem = new AggregationData();
                rowItem.Add(crossFormat.Row, group.Key);
                foreach (IGrouping<string, AggregationData> column in groupedColumn)
                {
                    // 空白でなければ
                    if (!string.IsNullOrEmpty(column.Key))
                    {
                        // Only the first matching record is used. A repeated row/column pair
                        // ignores the later values.
                        AggregationData item = group.FirstOrDefault<AggregationData>(item2 => item2[crossFormat.Column] != null && item2[crossFormat.Column].ToString() == column.Key);
                        if (item == null)
                        {
                            rowItem.Add(column.Key, crossFormat.DefaultValue);
                        }
                        else
                        {
                            rowItem.Add(column.Key, item[crossFormat.Value]);
                        }
                    }
                }
                result.Add(rowItem);
            }

            return result;
        }

        /// <summary>
        /// データに列合計と行合計を加え、列の合計を更新する
        /// </summary>
        /// <param name="data">行合計と列合計を加え、列の合計を更新する対象となるデータ(行列はクロス済みのデータ)</param>
        private void AddAndUpdateSum(List<AggregationData> data)
        {
            // On null or empty data, this returns without rebuilding m_columnSum, so any earlier
            // sums stay in place.
            if (data == null || data.Count < 1)
            {
                return;
            }

            // 列合計を再計算する
            m_columnSum = new List<KeyValuePair<string, double>>();

            foreach (AggregationData row in data)
            {
                double rowSum = 0;
                double val = 0;
                // Cells that do not parse as numbers, including a non-numeric DefaultValue, add
                // nothing to either sum.
                foreach (KeyValuePair<string, object> field in row.GetDictionary())
                {
                    // Only cells that parse as numbers count toward the sums; the row label and
                    // the RowSum cell of the first pass are skipped.
                    if (field.Value != null && field.Key != m_crossSettings.CrossFormat.Row && field.Key != ROW_SUM_FIELD && double.TryParse(field.Value.ToString(), out val))
                    {
                        // 行の計算
                        rowSum += val;

                        // 列の計算
                        var keyAndValue = m_columnSum.SingleOrDefault<KeyValuePair<string, double>>(item => item.Key == field.Key);
                        // A default KeyValuePair has a null Key, which serves as the not-found
                        // check. Each key has at most one entry, so SingleOrDefault does not
                        // throw.
                        if (keyAndValue.Key != null)
                        {
                            // すでに存在していれば値を足して更新する
                            KeyValuePair<string, double> updatedItem = new KeyValuePair<string, double>(keyAndValue.Key, keyAndValue.Value + val);
                            // KeyValuePair is immutable, so the entry is replaced, which moves it
                            // to the end of the list. Example: rows A{x:3, y:5} and B{x:2} give
                            // [(y,5),(x,5)], with RowSum 8 for A and 2 for B when DefaultValue is
                            // not numeric.
                            m_columnSum.Remove(keyAndValue);
                            m_columnSum.Add(updatedItem);
                        }
                        else
                        {
                            // 存在していないなら追加する
                            KeyValuePair<string, double> newItem = new KeyValuePair<string, double>(field.Key, val);
                            m_columnSum.Add(newItem);
                        }
                    }
                }
                // 行の合計値として格納する
                row.AddOrUpdate(ROW_SUM_FIELD, rowSum);
            }
        }

        /// <summary>
        /// 合計を消去する
        /// </summary>
        /// <param name="data">消去対象</param>
        private void RemoveSum(List<AggregationData> data)
        {
            if (data == null)
            {
                return;
            }

            foreach (AggregationData row in data)
            {
                // Only the RowSum cell added by AddAndUpdateSum is removed, leaving the row label
                // and the data columns.
                row.GetDictionary().Remove(ROW_SUM_FIELD);
            }
        }

        /// <summary>
        /// 行のソートを行う
        /// </summary>
        /// <param name="data">ソート対象となるデータ</param>
        /// <returns>ソートを行ったデータ</returns>
        private List<AggregationData> SortRow(List<AggregationData> data)
        {
            // Rows stay in their current order when no RowSum setting is configured.
            if (data == null || data.Count < 1 || m_crossSettings == null || m_crossSettings.RowSum == null)
            {
                return data;
            }

            CrossAggregationInfo rowSumInfo = m_crossSettings.RowSum;

            // 一次元のList<AggregationData>に対してソートを行う
            SortAggregatorSetting sortSetting = new SortAggregatorSetting();
            AggregationSortInfo sortInfo = new AggregationSortInfo();
            // Sorts on the RowSum values from the second sum pass, which cover only the columns
            // kept by NarrowDownColumn.
            sortInfo.Field = ROW_SUM_FIELD;
            sortInfo.Direction = rowSumInfo.Direction;
            sortSetting.SortSettings = new List<AggregationSortInfo>();
            sortSetting.SortSettings.Add(sortInfo);
            return AggregationFunction.GetSortedData(data, sortSetting);
        }

        /// <summary>
        /// 列のソートを行う
        /// </summary>
        /// <param name="data">ソート対象となるデータ</param>
        /// <returns>ソートを行ったデータ</returns>
        private List<AggregationData> SortColumn(List<AggregationData> data)
        {
            // Without a ColumnSum setting, columns keep their first-appearance order and the rows
            // are returned as is, RowSum cell included.
            if (data == null || data.Count < 1 || this.m_crossSettings == null || this.m_crossSettings.ColumnSum == null)
            {
                return data;
            }

            CrossAggregationInfo columnSumInfo = this.m_crossSettings.ColumnSum;
            // Sorts ascending by sum, then reverses for Descending. List.Sort is not stable, so
            // columns with equal sums may appear in either order.
            m_columnSum.Sort(CompareKeyValuePair);
            if (m_crossSettings.ColumnSum.Direction == AggregationSortType.Descending)
            {
                m_columnSum.Reverse();
            }

            // Each row is rebuilt with the row label followed by the columns in m_columnSum order.
            // This drops the RowSum cell, and it drops any column with no numeric cell, since such
            // a column never entered m_columnSum.
            List<AggregationData> result = new List<AggregationData>();
            foreach (AggregationData dataItem in data)
            {
                AggregationData item = new AggregationData();
                item.Add(this.m_crossSettings.CrossFormat.Row, dataItem[m_crossSettings.CrossFormat.Row]);
                foreach (KeyValuePair<string, double> column in m_columnSum)
                {
                    item.Add(column.Key, dataItem[column.Key]);
                }
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// KeyValuePair同士を比較する
        /// </summary>
        /// <param name="x">ソート対象１</param>
        /// <param name="y">ソート対象２</param>
        /// <returns>比較結果(xのValueプロパティ-(引く)yのValueプロパティ)</returns>
        private int CompareKeyValuePair(KeyValuePair<string, double> x, KeyValuePair<string, double> y)
        {
            // Returns the sign from double.CompareTo, not the difference of the values. NaN sorts
            // before every number.
            return x.Value.CompareTo(y.Value);
        }

        /// <summary>
        /// 行の絞込みを行う
        /// </summary>
        /// <param name="data">絞込み対象となるデータ</param>
        /// <param name="settings">絞込みの設定(NullならそのままdataをReturnする)</param>
        /// <returns>絞込まれたデータ</returns>
        private List<AggregationData> NarrowDownRow(List<AggregationData> data, CrossAggregationInfo settings)
        {
            // Data is returned unchanged when there is no narrow-down setting.
            if (data == null || data.Count < 1 || settings == null || settings.NarrowDown == null)
            {
                return data;
            }

            if (string.IsNullOrEmpty(settings.NarrowDown.Type))
            {
                return data;
            }

            // Type names are matched case-insensitively.
            if (string.Compare(settings.NarrowDown.Type, "Threshold", true) == 0)
            {
                // This relies on SortRow having ordered rows by RowSum in the same direction,
                // because TakeWhile stops at the first failing row. Example: descending sums 10,
                // 7, 4 with threshold 5 keep the first two rows. A row without a RowSum also ends
                // the take.
                if (settings.Direction == AggregationSortType.Ascending)
                {
                    // 値が条件値より小さい場合に条件値以上になった時点で処理を抜ける(昇順の場合)
                    return data.TakeWhile<AggregationData>(item => item[ROW_SUM_FIELD] != null && Convert.ToDouble(item[ROW_SUM_FIELD]) <= settings.NarrowDown.ConditionValue).ToList<AggregationData>();
                }
                else
                {
                    // 値が条件値より大きい場合に条件値以下になった時点で処理を抜ける(降順の場合)
                    return data.TakeWhile<AggregationData>(item => item[ROW_SUM_FIELD] != null && Convert.ToDouble(item[ROW_SUM_FIELD]) >= settings.NarrowDown.ConditionValue).ToList<AggregationData>();
                }
            }
            else if (string.Compare(settings.NarrowDown.Type, "Top", true) == 0)
            {
                // ConditionValueが指定した値以上になった時点で処理を抜ける
                return data.Take(Convert.ToInt32(settings.NarrowDown.ConditionValue)).ToList<AggregationData>();
            }
            else
            {
                // Unrecognised types leave the rows untouched.
                return data;
            }
        }

        /// <summary>
        /// 列の絞込みを行う
        /// </summary>
        /// <param name="data">絞込み対象となるデータ</param>
        /// <param name="settings">絞込みの設定(NullならそのままdataをReturnする)</param>
        /// <returns>絞込まれたデータ</returns>
        private List<AggregationData> NarrowDownColumn(List<AggregationData> data, CrossAggregationInfo settings)
        {
            // With no narrow-down setting, all columns are kept.
            if (data == null || data.Count < 1 || settings == null || settings.NarrowDown == null)
            {
                return data;
            }

            if (string.IsNullOrEmpty(settings.NarrowDown.Type))
            {
                return data;
            }

            // This uses the order that SortColumn gave m_columnSum. If SortColumn returned early,
            // the list is in sum-update order instead.
            if (string.Compare(settings.NarrowDown.Type, "Threshold", true) == 0)
            {
                List<KeyValuePair<string, double>> narrowdown = null;
                if (m_crossSettings.ColumnSum.Direction == AggregationSortType.Ascending)
                {
                    // 値が条件値より小さい場合に条件値以上になった時点で処理を抜ける(昇順の場合)
                    narrowdown = m_columnSum.TakeWhile<KeyValuePair<string, double>>(item => item.Value <= settings.NarrowDown.ConditionValue).ToList<KeyValuePair<string, double>>();
                }
                else
                {
                    // 値が条件値より大きい場合に条件値以下になった時点で処理を抜ける(降順の場合)
                    narrowdown = m_columnSum.TakeWhile<KeyValuePair<string, double>>(item => item.Value >= settings.NarrowDown.ConditionValue).ToList<KeyValuePair<string, double>>();
                }

                // Rows are edited in place, so the same list is returned.
                ExtractColumn(data, narrowdown.Select<KeyValuePair<string, double>, string>(item => item.Key).ToList<string>());
            }
            else if (string.Compare(settings.NarrowDown.Type, "Top", true) == 0)
            {
                // ConditionValueが指定した値以上になった時点で処理を抜ける
                List<KeyValuePair<string, double>> narrowdown = m_columnSum.Take(Convert.ToInt32(settings.NarrowDown.ConditionValue)).ToList<KeyValuePair<string, double>>();
                ExtractColumn(data, narrowdown.Select<KeyValuePair<string, double>, string>(item => item.Key).ToList<string>());
            }

            // An unrecognised type keeps every column. m_columnSum still lists removed columns
            // until the next AddAndUpdateSum rebuilds it.
            return data;
        }

        /// <summary>
        /// 対象とするデータが持つ列のうち、指定した列以外を削除する
        /// </summary>
        /// <param name="data">絞込み対象となるデータ</param>
        /// <param name="targets">残す列の名前</param>
        private void ExtractColumn(List<AggregationData> data, List<string> targets)
        {
            if (data == null || targets == null)
            {
                return;
            }

            foreach (AggregationData row in data)
            {
                // The row's dictionary is edited directly, so the change is visible to the
                // caller's list.
                Dictionary<string, object> dictionary = row.GetDictionary();
                // 最後に削除するためのリスト
                List<string> removeList = new List<string>();
                foreach (KeyValuePair<string, object> item in dictionary)
                {
                    // 縦軸でない、かつtargetsに指定された対象もない場合はremoveListに追加
                    if ((m_crossSettings.CrossFormat.Row != item.Key) && !targets.Contains(item.Key))
                    {
                        removeList.Add(item.Key);
                    }
                }

                // 削除
                foreach (string item in removeList)
                {
                    dictionary.Remove(item);
                }
            }
        }
    }
}
