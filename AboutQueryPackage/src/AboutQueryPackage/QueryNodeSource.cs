/*
 * Holds one leaf-node source. QueryIndexPackage reads Path as a tab-separated file, and
 * CsvPluginFactory fills Text, Image and NoCounting.
 */
using System;
using System.IO;

using AboutPlugin;
using AboutUtil;
using Microsoft.VisualBasic.FileIO;

namespace AboutQueryPackage
{
	/// <summary>
	/// 索引適用情報（文書）で格納されるクラス。
	/// </summary>
	public class QueryNodeSource
	{
		public string Type;
		public string Path;
		public string Text;
		public bool NoCounting;
		public string Image;
	}
}
