/*
 * Provides shared helpers: a mapping between empty strings and the "(空白)" marker in both
 * directions, and a builder for a column list that merges base columns with fields from an
 * HLCViewSetting. The builder keeps the base columns in order, then appends view fields, group
 * fields and the matching fields of bring fields, skipping any name already present under a
 * case-insensitive current-culture comparison.
 */
using System;
using System.Collections.Generic;

using AboutPlugin;
using AboutWpf;

namespace AboutWpfControl.Workers
{
    public static class HLCCommonFunctions
    {
        //========================================
        // 定数
        //========================================
        public static readonly string BLANK_MARK = "(空白)";

        //========================================
        // メソッド
        //========================================
        #region メソッド

        /// <summary>
        /// 空白文字を(空白)に変換する。
        /// </summary>
        /// <param name="baseValue"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        public static string ConvertStrBlankToBlankMark(string baseValue, bool reverse)
        {
            // Forward mode turns null or empty into the marker; reverse mode turns only the exact
            // marker into an empty string. Whitespace such as " " is left as it is, and reverse on
            // null returns null.
            string retStr = baseValue;

            // 逆変換
            if (reverse)
            {
                if (retStr == BLANK_MARK)
                {
                    retStr = string.Empty;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(retStr))
                {
                    retStr = BLANK_MARK;
                }
            }

            return retStr;
        }

        /// <summary>
        /// 空白文字を(空白)に変換する。
        /// </summary>
        /// <param name="list"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        public static List<string> ConvertListBlankToBlankMark(List<string> list, bool reverse)
        {
            // A null list gives null; otherwise a new list is returned and the input list is not
            // changed.
            if (list == null)
            {
                return null;
            }

            var retList = new List<string>();

            foreach(var item in list)
            {
                retList.Add(ConvertStrBlankToBlankMark(item, reverse));
            }

            return retList;
        }

        /// <summary>
        /// NPフィールドからソートエンジン向けの設定を作成する
        /// </summary>
        /// <param name="fieldInfo"></param>
        /// <returns></returns>
        private static ColumnItem ConvertNPFieldInfoToColumnItem(NPFieldInfo fieldInfo)
        {
            ColumnItem addItem = new ColumnItem();
            // A set Align of Right gives "RIGHT", and any other set value gives "LEFT"; an unset
            // Align gives an empty string.
            addItem.Align = fieldInfo.Align.HasValue ? (fieldInfo.Align.Value == System.Windows.HorizontalAlignment.Right) ? "RIGHT" : "LEFT" : string.Empty;
            addItem.Comment = string.Empty;
            addItem.FormatOption = null;
            addItem.Name = fieldInfo.Field;
            addItem.Text = fieldInfo.FieldName;
            addItem.Type = fieldInfo.FieldType == NPFieldInfo.NPFieldType.Numeric ? "NUMBER" : "STRING";
            // An unset Width becomes 0; Comment and FormatOption are always blank.
            addItem.Width = fieldInfo.Width.HasValue ? fieldInfo.Width.Value : 0;

            return addItem;
        }

        /// <summary>
        /// 連絡表集計向けの項目設定を作成する
        /// </summary>
        /// <param name="baseColumns">基本列</param>
        /// <param name="viewSsetting">ビュー設定</param>
        /// <returns></returns>
        public static List<ColumnItem> CreateLeadTableColumnItems(List<ColumnItem> baseColumns, HLCViewSetting viewSsetting)
        { 
            // Copying the list leaves the caller's list unchanged, though the ColumnItem objects
            // in it are shared.
            var columns = new List<ColumnItem>(baseColumns);

            foreach (NPFieldInfo field in viewSsetting.FieldSetting.ViewFields)
            {
                // 照合フィールドに該当するかもしれないフィールドの場合は除外する
                if(viewSsetting.FieldSetting.BringFields.Exists(s => s.Field.Equals(field.Field, StringComparison.CurrentCultureIgnoreCase)) == false)
                {
                    // 一致するフィールドが無い場合は
                    if (columns.Exists(s => s.Name.Equals(field.Field, StringComparison.CurrentCultureIgnoreCase)) == false)
                    {
                        columns.Add(ConvertNPFieldInfoToColumnItem(field));
                    }
                }
            }

            // Group fields are checked only against columns already added, not against bring
            // fields, so a group field with a bring field's name is still added.
            foreach (NPFieldInfo field in viewSsetting.FieldSetting.GroupFields)
            {
                // 設定済みのフィールドであるかチェック
                if (columns.Exists(s => s.Name.Equals(field.Field, StringComparison.CurrentCultureIgnoreCase)) == false)
                {
                    columns.Add(ConvertNPFieldInfoToColumnItem(field));
                }
            }

            foreach (HLCBringFieldInfo field in viewSsetting.FieldSetting.BringFields)
            {
                // 設定済みのフィールドであるかチェック
                if (columns.Exists(s => s.Name.Equals(field.MatchingField,  StringComparison.CurrentCultureIgnoreCase)) == false)
                {
                    // Alignment and width come from the bring field itself, then its name is
                    // replaced with MatchingField, its text is cleared and its type is forced to
                    // "STRING" whatever FieldType says.
                    var addItem = ConvertNPFieldInfoToColumnItem(field);
                    addItem.Text = string.Empty;
                    addItem.Name = field.MatchingField;
                    addItem.Type = "STRING";
                    columns.Add(addItem);
                }
            }

            return columns;
        }

        #endregion
    }
}
