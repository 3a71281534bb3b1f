/*
 * Fills an OcrResultValue from a recognition result text file, one line per property. A static
 * constructor builds a map from each LineNumberAttribute.LineNum on OcrResultValue's public
 * properties to that property. Read then assigns line n of the file to the property mapped to n,
 * starting at 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AboutMediaDrive
{
    /// <summary>
    ///【名刺認識DLL】 結果リーダー
    /// </summary>
    public class OcrResultReader
    {
        /// <summary>
        /// 結果行抽象プロパティディクショナリー
        /// </summary>
        private static Dictionary<int, PropertyInfo> propertyDictionary;

        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static OcrResultReader()
        {

            var dic = typeof(OcrResultValue).GetProperties()
                         .Select(p =>
                         {
                             var atts = p.GetCustomAttributes(typeof(LineNumberAttribute), false);

                             return new { Property = p, Attribute = (LineNumberAttribute)atts.FirstOrDefault() };
                         })
                         .Where(p => p.Attribute != null);

            propertyDictionary = new Dictionary<int, PropertyInfo>();
            foreach (var p in dic)
            {
                // Add throws on a duplicate LineNum, which makes the type initializer fail and
                // every use of OcrResultReader throw.
                propertyDictionary.Add(p.Attribute.LineNum, p.Property);
            }
        }

        /// <summary>
        ///【名刺認識DLL】 結果リーダー
        /// </summary>
        /// <param name="filePath">OCR結果ファイルパス</param>
        /// <returns>【名刺認識DLL】図書データ</returns>
        public OcrResultValue Read(string filePath)
        {
            OcrResultValue result = new OcrResultValue();

            using (var sr = new System.IO.StreamReader(filePath))
            {
                var index = 1;
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    // The indexer throws KeyNotFoundException when the file has more lines than
                    // mapped numbers, or when it reaches a number no property carries. A shorter
                    // file leaves the remaining properties at their constructor values.
                    var property = propertyDictionary[index++];

                    property.SetValue(result, line, null);
                }
            }

            return result;
        }
    }
}
