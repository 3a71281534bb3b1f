/*
 * Builds a library tree from a delimited text file. CsvPluginFactory reads its settings in Load;
 * CreatePlugins then walks every data row and, for each configured top-level node, descends the
 * QueryNodeByCsv tree. A node with child definitions becomes a QueryIndexPackage whose query is
 * field:value for that row's column. When a later row produces the same query, the existing
 * package is reused, so rows sharing a value merge under one branch. A node without children
 * becomes a QueryIndexApplication leaf. Load must run before CreatePlugins, and the header row
 * stored in Headers is shared state read by GetFiledValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

using AboutPlugin;
using AboutUtil;
using Microsoft.VisualBasic.FileIO;

namespace AboutQueryPackage
{
	/// <summary>
	/// CSV読込みプラグイン構成ファクトリの設定情報を格納するクラス。
	/// </summary>
	public class CsvPluginFactorySettings
	{
		/// <summary>
		/// 読込むCSVファイルの文字フィールド中に保管している情報の種類。
		/// "ColumnNumber"は、項目の番号、"ColumnName"は項目の題名。
		/// </summary>
		public string Type;

		/// <summary>
		/// CSVファイルのパス名（必須）。
		/// </summary>
		public string Path;

		/// <summary>
		/// CSVファイルの文字コード（デフォルトはUTF8）。
		/// </summary>
		public string Charset;

		/// <summary>
		/// 読込みを開始する行番号。0以外のとき1行目は見出しの行として扱われ、
		/// 文字フィールド中の情報の種類が"ColumnName"としたときに使用される。
		/// </summary>
		public int Header;

		/// <summary>
		/// 文字フィールドの区切り文字。
		/// </summary>
		public string Delimit;

		/// <summary>
		/// 書庫プログラムに表示する書庫構成のアプリケーション情報の一覧。
		/// </summary>
		public List<QueryNodeByCsv> Nodes; // ツリーノード

		/// <summary>
		/// 設定情報の初期化。
		/// </summary>
		public CsvPluginFactorySettings()
		{
			// Defaults are column-number mode, UTF-8 and comma separators; Header stays 0, so no
			// row is treated as a header.
			this.Type = String.Empty;
			this.Charset = "UTF-8";
			this.Delimit = ",";
		}
	}

	/// <summary>
	/// 書庫構成のアプリケーション情報を格納するクラス
	/// </summary>
	public class QueryNodeByCsv
	{
		/// <summary>
		/// ツリーに表示するテキスト。
		/// </summary>
		public string Text; // ツリーテキスト
		
		/// <summary>
		/// 文字フィールド中の情報の番号。最初の番号は0から表す。
		/// </summary>
		public int ColumnNumber;

		/// <summary>
		/// 文字フィールド中の情報の名前。
		/// </summary>
		public string ColumnName;

		/// <summary>
		/// 表示するアイコンのファイル名。
		/// </summary>
		public string Image; // アイコンファイル

		/// <summary>
		/// 件数を表示しない場合は<c>true</c>、それ以外は<c>false</c>。
		/// </summary>
		public bool NoCounting; // 件数を0とみなす
		
		/// <summary>
		/// 標準と詳細の切替え時に表示する状態。
		/// </summary>
		public LibraryDisplayedStatus DisplayedStatus; // 表示状態

		/// <summary>
		/// 書庫構成情報。自身の配下に表示する子の書庫構成。
		/// </summary>
		public List<QueryNodeByCsv> Nodes; // 子構成リスト
	}

	/// <summary>
	/// CSV読込みプラグインファクトリクラス。
	/// </summary>
	internal class CsvPluginFactory : IAboutPluginFactory
	{
		protected CsvPluginFactorySettings m_settings;
		protected IAboutConfigManager m_configManager;
		/// <summary>
		/// Fields of the header row; reset on each CreatePlugins call and left null when Header is
		/// 0.
		/// </summary>
		protected string[] Headers;

		/// <summary>
		/// 書庫構成の読込みを行います。
		/// </summary>
		/// <param name="cm">設定ファイルを利用するオブジェクト</param>
		public void Load(IAboutConfigManager cm)
		{
			LogWriter.Write(LogLevel.DEBUG, "書庫構成設定の初期化を開始しました。",
				String.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name
				)
			);

			// m_settings is null when the deserialized result is not a CsvPluginFactorySettings.
			this.m_settings = cm.Deserialize(typeof(CsvPluginFactorySettings), "csvpluginfactory-settings.txt") as CsvPluginFactorySettings;
			m_configManager = cm;

			LogWriter.Write(LogLevel.DEBUG, "書庫構成設定の初期化を完了しました。",
				String.Format("{0}.{1}",
					MethodBase.GetCurrentMethod().DeclaringType.FullName,
					MethodBase.GetCurrentMethod().Name
				)
			);
		}

		/// <summary>
		/// 書庫構成の作成を行います。
		/// </summary>
		/// <param name="owner">親オブジェクト: QueryIndexPackageでなければならない</param>
		/// <returns>構成に含まれる子の一覧</returns>
		public List<IAboutPlugin> CreatePlugins(IAboutPluginPackage owner)
		{
			List<IAboutPlugin> apps = new List<IAboutPlugin>();
			// Only a QueryIndexPackage owner with a configured Path gets children; otherwise the
			// empty list is returned.
			if ((!String.IsNullOrEmpty(this.m_settings.Path)) &&
			    (owner is QueryIndexPackage))
			{
				string charset = this.m_settings.Charset;
				using (Stream stream = m_configManager.GetInputStream(this.m_settings.Path))
				{
					TextFieldParser parser = new TextFieldParser(stream, Encoding.GetEncoding(charset));
					// The literal two-character texts backslash-t and backslash-s stand for tab
					// and space; any other value is used as is.
					string delimit = String.Copy(this.m_settings.Delimit);
					if (delimit.Equals("\\t"))
					{
						delimit = "\t";
					}
					else if (delimit.Equals("\\s"))
					{
						delimit = " ";
					}
					parser.Delimiters = new string[] { delimit };
					// lineCount is 1-based. With Header 2, row 1 is skipped, row 2 becomes
					// Headers, and data starts at row 3.
					int lineCount = 0;
					this.Headers = null;
					while (!parser.EndOfData)
					{
						string[] row = null;
						try
						{
							row = parser.ReadFields();
							lineCount++;

							if (lineCount < this.m_settings.Header)
							{
								continue;
							}
							if (lineCount == this.m_settings.Header)
							{
								this.Headers = row;
								continue;
							}
							
							if (row.Length < 1)
							{
								continue;
							}
							// Rows whose first field is blank or starts with # are treated as
							// comments.
							string filed = row[0].Trim();
							if ((filed.Length == 0) || (filed.Substring(0, 1) == "#"))
							{
								continue;
							}

							// Every top-level node definition is applied to each row, so one row
							// can add entries under several branches.
							for (int x = 0 ; x < this.m_settings.Nodes.Count; x++)
							{
								CreatePackageStructure(
									owner as QueryIndexPackage,
									this.m_settings.Nodes[x],
									apps,
									row
								);
							}
						}
						catch (Exception e)
						{
							LogWriter.WriteException("書庫構成の作成に失敗しました。", e,
								String.Format("{0}.{1}",
									MethodBase.GetCurrentMethod().DeclaringType.FullName,
									MethodBase.GetCurrentMethod().Name
								)
							);
							// Any error stops reading, but children built from earlier rows are
							// still returned.
							break;
						}
					}
				}
			}
			return apps;
		}

		/// <summary>
		/// 書庫構成を作成するメソッド。
		/// </summary>
		/// <param name="parent">親の書庫構成</param>
		/// <param name="item">書庫構成情報</param>
		/// <param name="children">親の配下に格納する子の一覧</param>
		/// <param name="fileds">文字フィールドの要素一覧</param>
		protected virtual void CreatePackageStructure(QueryIndexPackage parent, QueryNodeByCsv item, List<IAboutPlugin> children, string[] fileds)
		{
			string value = GetFiledValue(item, fileds);
			// A node with child definitions becomes a package and recurses. An empty value for
			// such a node places its children directly under parent, skipping that level.
			if ((item.Nodes != null) && (item.Nodes.Count > 0))
			{
				QueryIndexPackage appMatch = null;
				if (String.IsNullOrEmpty(value))
				{
					appMatch = parent;
				}
				else
				{
					// Add Node
					AddChildNode(parent, item, children, value, out appMatch);
				}
				if (appMatch != null)
				{
					for (int x = 0; x < item.Nodes.Count; x++)
					{
						// Adds into appMatch.Applications, which is the empty list the package
						// constructor created, so children land in the package itself.
						CreatePackageStructure(appMatch, item.Nodes[x], appMatch.Applications, fileds);
					}
				}
			}
			else
			{
				// A leaf with an empty value adds nothing.
				if (String.IsNullOrEmpty(value))
				{
					return;
				}
				// Add Node
				AddChildNode(parent, item, children, value);
			}
		}

		/// <summary>
		/// 要素名に該当する文字フィールドの値を返します。
		/// </summary>
		/// <param name="item">書庫構成情報</param>
		/// <param name="fileds">文字フィールドの要素一覧</param>
		protected virtual string GetFiledValue(QueryNodeByCsv item, string[] fileds)
		{
			if ((item == null) || (fileds == null))
			{
				return null;
			}
			// The setting is matched case-insensitively, but ColumnName is matched against the
			// headers case-sensitively; without a header row the result is null.
			if (string.Compare(this.m_settings.Type, "ColumnName", true) == 0)
			{
				if (this.Headers == null)
				{
					return null;
				}
				for (int index = 0; index < this.Headers.Length; index++)
				{
					if (string.Compare(item.ColumnName, this.Headers[index]) == 0)
					{
						if (fileds.Length <= index)
						{
							return null;
						}
						return fileds[index];
					}
				}
			}
			else
			{
				// Column numbers are zero-based. For example, ColumnNumber 2 reads the third
				// field, and a row with only 2 fields gives null.
				if (fileds.Length <= item.ColumnNumber)
				{
					return null;
				}
				return fileds[item.ColumnNumber];
			}
			return null;
		}

		/// <summary>
		/// 書庫構成のノードを作成し、同じ索引オプションの書庫構成がなければ、親のpackageに追加し記録する
		/// </summary>
		/// <param name="parent">親の書庫構成</param>
		/// <param name="item">構成情報</param>
		/// <param name="children">親の書庫構成に書庫構成一覧</param>
		/// <param name="value">字句解析結果で得られた値</param>
		/// <param name="nextParent">次の親になる子の書庫構成</param>
		protected virtual void AddChildNode(QueryIndexPackage parent, QueryNodeByCsv item, List<IAboutPlugin> children, string value, out QueryIndexPackage nextParent)
		{
			// For example, Text "genre" gives "genre:" followed by the escaped value. The
			// constructor combines this with the parent's query option when the parent provides
			// one.
			string query = String.Format("{0}:{1}", item.Text, SimpleApplication.EscapeQueryValue(value));
			// The package is built, and counted unless NoCounting is set, before the duplicate
			// check, so a duplicate is discarded only after that work.
			QueryIndexPackage app = CreateQueryPackage(parent, item, value, query);
			IAboutPlugin appMatch = null;
			nextParent = null;
		
			// A package with the same query already in children becomes the next parent instead,
			// so later rows merge into it.
			if (!CheckDuplicateNode(app, children, out appMatch))
			{
				children.Add(app);
				nextParent = app;
			}
			else
			{
				if (appMatch is QueryIndexPackage)
				{
					nextParent = appMatch as QueryIndexPackage;
				}
			}
		}

		/// <summary>
		/// 書庫構成のノードを作成し、同じ索引オプションの書庫構成がなければ、親のpackageに追加し記録する。
		/// </summary>
		/// <param name="parent">親となるオブジェクト</param>
		/// <param name="item">構成情報</param>
		/// <param name="children">親の書庫構成に書庫構成一覧</param>
		/// <param name="value">字句解析結果で得られた値</param>
		protected virtual void AddChildNode(QueryIndexPackage parent, QueryNodeByCsv item, List<IAboutPlugin> children, string value)
		{
			QueryIndexApplication app = CreateQueryApplication(parent, item, value);
			IAboutPlugin appMatch = null;
		
			// A leaf whose query option equals an existing child's is dropped.
			if (!CheckDuplicateNode(app, children, out appMatch))
			{
				children.Add(app);
			}
		}

		/// <summary>
		/// 書庫構成オブジェクト(QueryIndexPackage)を作成。
		/// </summary>
		/// <param name="item">書庫構成情報</param>
		/// <param name="value">字句解析結果で得られた値</param>
		protected virtual QueryIndexPackage CreateQueryPackage(QueryIndexPackage parent, QueryNodeByCsv item, string value, string query)
		{
			// Add Node
			if (item == null)
			{
				return null;
			}
			QueryIndexPackageSettings settings = new QueryIndexPackageSettings();
			settings.Name = value;
			settings.QueryOption = query;
			settings.Image = item.Image;
			settings.DisplayedStatus = item.DisplayedStatus;
			settings.NoCounting = item.NoCounting;

			// true starts an empty child list so default child creation never runs; false combines
			// the query with the parent's.
			return new QueryIndexPackage(parent, settings, true, false);
		}

		/// <summary>
		/// 書庫構成オブジェクト(QueryIndexApplication)を作成。
		/// </summary>
		/// <param name="item">書庫構成情報</param>
		/// <param name="value">Search Value</param>
		protected virtual QueryIndexApplication CreateQueryApplication(QueryIndexPackage parent, QueryNodeByCsv item, string value)
		{
			// Add Node
			if (item == null)
			{
				return null;
			}
			// Path and Type stay null; only Text, Image and NoCounting are copied from the node
			// definition.
			QueryNodeSource source = new QueryNodeSource();
			source.NoCounting = item.NoCounting;
			source.Text = item.Text;
			source.Image = item.Image;
			return new QueryIndexApplication(source, parent, value);
		}

		/// <summary>
		/// 索引オプションが重複する書庫構成を探すメソッド。重複がある場合は<c>true</c>、ない場合は<c>false</c>。
		/// </summary>
		/// <param name="node">対象となるオブジェクト</param>
		/// <param name="apps">比較する書庫構成の一覧</param>
		/// <param name="match">索引オプションが重複する書庫構成。</param>
		/// <returns>
		/// 重複がある場合は<c>true</c>。<br />
		/// 重複がない場合は<c>false</c>。
		/// </returns>
		protected virtual bool CheckDuplicateNode(IAboutPlugin2 node, List<IAboutPlugin> apps, out IAboutPlugin match)
		{
			bool result = false;
			match = null;

			// Linear scan that returns the first child whose query option equals node's under an
			// exact, case-sensitive comparison; two null options also count as equal.
			for (int index = 0; index < apps.Count; index++)
			{
				IAboutPlugin2 app = apps[index] as IAboutPlugin2;
				if (string.Compare(node.QueryOption, app.QueryOption) == 0)
				{
					result = true;
					match = apps[index];
					break;
				}
			}
			return result;
		}
	}
}
