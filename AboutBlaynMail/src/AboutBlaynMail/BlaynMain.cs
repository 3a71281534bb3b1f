/*
 * Builds index documents from a mail service's web API according to settings read from
 * blaynmail-settings.txt. For each document source it picks the BlaynMailItem with the matching
 * Name, logs in and fetches a list, or runs without one. Each list node then becomes one list
 * document, or is expanded through a detail request (XML or CSV) into one document per detail
 * record. Every builder adds default fields, node or mapped fields, then a "text" field joining
 * all appended values with newlines. AddDocument may then skip the document when UpdateSettings
 * finds an unchanged copy. m_activeItem is shared state set per source and read by every later
 * step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Web;
using System.Xml.Serialization;
using System.Reflection;
using Microsoft.VisualBasic.FileIO;
using AboutPlugin;
using AboutIndexManager;
using AboutUtil;

namespace AboutBlaynMail
{
	// メイン設定情報
    public class BlaynMainSettings
    {
		/// <summary>
		/// AppKey is passed to each new session; User and Password are sent on login.
		/// </summary>
		public string AppKey { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
		/// <summary>
		/// Searched by Name for the entry that matches the source being indexed.
		/// </summary>
		public List<BlaynMailItem> Items;
		// マッピング定義によらず、取得した全ての列からフィールドを作成するか否かの設定情報
		public bool AutoCreateFields;
		// フィールドが存在しない場合に、ドキュメントにフィールドを作成するか否かの設定情報
		public bool PutEmptyString;
		// デフォルトフィールド(appname,name)を追加しないか否かの設定情報
		public bool Naked;
    }
    // サーバーの呼び出し処理情報
    public class BlaynMailItem
    {
		/// <summary>
		/// Compared case-sensitively with the document source name to select this item.
		/// </summary>
		public string Name;
		public string Type;
		/// <summary>
		/// When empty, no list request is made and a single detail pass runs using DetailValue.
		/// </summary>
		public string Uri;
		/// <summary>
		/// XPath that selects one node per list record in the list response.
		/// </summary>
		public string DocumentPath;
		/// <summary>
		/// Appended as is after the access token, so it needs its own leading &amp;.
		/// </summary>
		public string Option;
		// 詳細のみか否か、表示対象が問い合わせ要素のみか否かを指定する設定情報
		public bool DetailOnly;
		/// <summary>
		/// Name of the child element read from each list node, and also the parameter name in the
		/// detail request; when empty, only list documents are built.
		/// </summary>
		public string DetailField;
		/// <summary>
		/// Detail parameter value used when there is no list node.
		/// </summary>
		public string DetailValue;
		/// <summary>
		/// csv, in any case, reads the detail response as Shift_JIS CSV; any other value treats it
		/// as XML selected by DetailPath.
		/// </summary>
		public string DetailType;
		public string DetailPath;
		/// <summary>
		/// Endpoint queried once per list node for its detail records.
		/// </summary>
		public string DetailUri;
		public string DetailOption;
		// 返り値がCSVの場合にヘッダー列をマッピングする定義情報
		public List<BlaynMailFieldMappingItem> MappingItems;
		// インデックスの更新時に利用する処理情報
		public UpdateSettings Update;
		// 取得した返却値の件数制限を行うための処理情報
		public int LimitCount;
	}
	// 更新設定情報
	public class UpdateSettings {
		// 更新対象を削除するか否かを指定する設定情報
		public bool DeletePast;
		// 取得したドキュメントが有効か否かの判定を行うキーの指定をする処理情報
		[XmlArrayItem(ElementName = "FieldName")]
		public List<string> UniqueKeys;
		// 取得したドキュメントが更新対象か否かの判定を行うキーの指定をする処理情報
		[XmlArrayItem(ElementName = "FieldName")]
		public List<string> UpdateKeys;
		// 有効判定
		[XmlIgnore()]
		public bool IsEnabled {
			get {
				// True only when at least one unique key is configured; with none, every document
				// is added without an index lookup.
				if(UniqueKeys.Count > 0) {
					return true;
				} else {
					return false;
				}
			}
		}

		/// <summary>
		/// Starts both key lists empty, so IsEnabled stays false until keys are configured.
		/// </summary>
		public UpdateSettings()
		{
			UniqueKeys = new List<string>();
			UpdateKeys = new List<string>();
		}
	}
	// アプリケーション
	class BlaynMailApplication : SimpleApplication
    {
		/// <summary>
		/// Filled by Load and handed out by GetProfile under the name BlaynMailSettings.
		/// </summary>
		protected BlaynMainSettings m_blaynMailSettings;
		/// <summary>
		/// Item chosen for the source currently being indexed; set in CreateDocumentItemIndex and
		/// read by every later step for that source.
		/// </summary>
		protected BlaynMailItem m_activeItem;
		/// <summary>
		/// アプリケーション設定の読込処理
		/// </summary>
		/// <param name="path"></param>
		public override void Load(string path) {
			LogWriter.Write(LogLevel.Info, "アプリケーション設定ファイルの読込 Start",
				string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name)
			);

			base.Load(path);
			// Deserializes blaynmail-settings.txt through ConfigManager; every later step reads
			// this object.
			m_blaynMailSettings = (BlaynMainSettings)ConfigManager.Deserialize(typeof(BlaynMainSettings), "blaynmail-settings.txt");

			LogWriter.Write(LogLevel.Info, "アプリケーション設定ファイルの読込 Start",
				string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name)
			);
		}
		/// <summary>
		/// アプリケーション設定の取得処理
		/// </summary>
		/// <param name="name"></param>
		/// <param name="caller"></param>
		/// <returns></returns>
		public override Object GetProfile(string name, Object caller) {
			if(name == "BlaynMailSettings") {
				return m_blaynMailSettings;
			}
			return base.GetProfile(name, caller);
		}

		/// <summary>
		/// 初期化処理を行う
		/// </summary>
		/// <param name="indexWriter"></param>
		/// <param name="bw"></param>
		protected override void BeginDocumentCreation(IAboutWriter indexWriter, BackgroundWorker bw) {
			LogWriter.Write(LogLevel.Info, "初期化処理を実行しています Start",
				string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name)
			);

			WriteMessage(bw, 0, "インデックス作成を開始しました。");

			// Clears results left from any previous run before documents are created.
			results.RemoveRange(0, results.Count);

			WriteMessage(bw, 0, "");

			LogWriter.Write(LogLevel.Info, "初期化処理を実行しています End",
				string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name)
			);
		}
		/// <summary>
		/// ソースデータからインデックスドキュメントを作成する
		/// </summary>
		/// <param name="indexWriter"></param>
		/// <param name="source"></param>
		/// <param name="bw"></param>
		/// <returns></returns>
		protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result) {
			LogWriter.Write(LogLevel.Info, "CreateDocumentItemIndex Start",
				string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name)
			);

			m_activeItem = null;
			// The first item whose Name equals the source name wins, and the comparison is
			// case-sensitive.
			foreach (BlaynMailItem item in m_blaynMailSettings.Items) {
				if (string.Compare(item.Name, source.Name, false) == 0) {
					m_activeItem = item;
					break;
				}
			}
			// Stops here because every later step reads m_activeItem.
			if (m_activeItem == null) {
				throw new System.Exception(source.Name + "に対応するBlaynMailItem+が存在しません。");
			}

			//*****************
			//text用アドオン
			//*****************
			if (source.TextField == null) {
				// Gives the text field a default of unstored and tokenized when the source defines
				// none, because every builder writes the text field with these settings.
				source.TextField = new DocumentField();
				source.TextField.Store = DocumentField.FieldStore.No;
				source.TextField.Index = DocumentField.FieldIndex.Tokenized;
			}
			//*****************

			WriteMessage(bw, 0, "サーバーにログイン中...");
			// Each source gets a fresh session. The login's access token goes with every later
			// request, so an empty token ends the run here.
			BlaynMailSession session = new BlaynMailSession(m_blaynMailSettings.AppKey);
			if (String.IsNullOrEmpty(session.Login(source.Path,m_blaynMailSettings.User, m_blaynMailSettings.Password).AccessToken)) {
				throw new System.Exception("BlaynMailサーバーにログインすることができません。");
			}
			// ドキュメント生成
			CreateDocumentsFromBlaynMailServer(session, indexWriter, source, bw, ref result);

			LogWriter.Write(LogLevel.Info, "CreateDocumentItemIndex End",
				string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name)
			);
		}
		/// <summary>
		/// BlaynMailサーバー(Webページ)からデータを取得し、ドキュメントを作成する
		/// </summary>
		/// <param name="session"></param>
		/// <param name="indexWriter"></param>
		/// <param name="source"></param>
		/// <param name="bw"></param>
		/// <returns></returns>
		protected virtual void CreateDocumentsFromBlaynMailServer(BlaynMailSession session, IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result) {
			WriteMessage(bw, 0, "サーバーからデータを取得中...");
			// With a list Uri the list is fetched once, without paging. Each node is handled on
			// its own, so one failing node only adds to skipCount.
			if (!String.IsNullOrEmpty(m_activeItem.Uri)) {
				string param = string.Format("access_token={0}", session.AccessToken);
				if (!string.IsNullOrEmpty(m_activeItem.Option)) {
					param += m_activeItem.Option;
				}
				BlaynMailBaseResponse response = session.Search(m_activeItem.Uri, param);
				XmlNodeList nodes = response.Response.SelectNodes(m_activeItem.DocumentPath);

				// コレクションが取得できた場合は明細をドキュメント作成
				foreach (XmlNode node in nodes) {

					if (bw != null && bw.CancellationPending) {
						break;
					}

					try {
						CreateDocumentByNode(node, session, indexWriter, source, bw, ref result);
					} catch (Exception ex) {
						// 詳細情報の取得ができなかった場合は更新しない
						++result.skipCount;
					}
				}
			} else {
				// Without a list Uri a single pass runs with a null node, which makes
				// CreateDocumentByNode use DetailValue.
				try {
					CreateDocumentByNode(null, session, indexWriter, source, bw, ref result);
					} catch (Exception ex) {
					// 詳細情報の取得ができなかった場合は更新しない
					++result.skipCount;
				}
			}
		}

		/// <summary>
		/// データ要素からドキュメントを作成する。（検索の詳細タイプ）
		/// </summary>
		/// <param name="documentNode"></param>
		/// <param name="session"></param>
		/// <param name="indexWriter"></param>
		/// <param name="source"></param>
		/// <param name="bw"></param>
		/// <returns></returns>
		protected virtual void CreateDocumentByNode(XmlNode documentNode, BlaynMailSession session, IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result) {
			// When a detail field is set, each list record is expanded through a detail request;
			// without one, the list node itself becomes the document.
			if (!string.IsNullOrEmpty(m_activeItem.DetailField)) {
				string queryString = null;
				string detailValue = null;
				if(documentNode != null){
					// Reads the detail key from the list node; for example, a DetailField of id
					// with <id>42</id> gives 42.
					detailValue = documentNode.SelectSingleNode(m_activeItem.DetailField).InnerText;
				} else {
					// 問い合わせ要素がない場合は、設定された値を利用する
					detailValue = m_activeItem.DetailValue;
				}

				// Gives, for example, access_token=T&id=42, followed by any DetailOption.
				queryString = string.Format("access_token={0}&{1}={2}", session.AccessToken, m_activeItem.DetailField, detailValue);
				if (!string.IsNullOrEmpty(m_activeItem.DetailOption)) {
					queryString += m_activeItem.DetailOption;
				}

				if (string.Compare(m_activeItem.DetailType, "csv", true) == 0) {
					// The CSV body is fetched as text decoded as Shift_JIS.
					System.IO.StringReader stringReader = new System.IO.StringReader(session.SearchText(m_activeItem.DetailUri, queryString, "shift_jis"));
					using (TextFieldParser parser = new TextFieldParser(stringReader)) {
						parser.Delimiters = new string[] { "," };
						parser.TextFieldType = FieldType.Delimited;

						// 先頭行はヘッダー行とする
						string[] header = parser.ReadFields();
						// A body with no rows means there are no detail records, so nothing is
						// added.
						if(header == null) {
							// 検索結果なし
							return;
						}

						// ヘッダ列とマッピング対象列の位置を作成
						List<BlaynMailFieldMappingItem> lstHeaderHints = new List<BlaynMailFieldMappingItem>();
						foreach (string h in header) {
							BlaynMailFieldMappingItem item = null;
							// With no mapping items, every header becomes a field under its own
							// name. With mapping items, only headers equal to an item's Text are
							// kept and the rest are dropped.
							if (this.m_activeItem.MappingItems == null || this.m_activeItem.MappingItems.Count == 0) {
								item = new BlaynMailFieldMappingItem();
								item.Name = h;
							} else {
								item = this.m_activeItem.MappingItems.Find(delegate(BlaynMailFieldMappingItem f) { return (f.Text == h);} );
							}
							// Array.IndexOf gives the first column with that header, so duplicate
							// headers all point at their first column. The Hint is written onto
							// the configured mapping item itself.
							if (item != null) {
								// Hint is the position of the column in the CSV row.
								item.Hint = Array.IndexOf(header, h);
								lstHeaderHints.Add(item);
							}
						}

						// 折返し行は明細行とする
						string[] fields;
						// Each row after the header is one detail record and becomes one document;
						// cancellation is checked before each row.
						while ((fields = parser.ReadFields()) != null) {

							if (bw != null && bw.CancellationPending) {
								break;
							}

							// 明細ドキュメントの作成を行う
							CreateDetailDocumentByArray(lstHeaderHints, fields, documentNode, detailValue, indexWriter, source, bw, ref result);
						}

						stringReader.Close();
						stringReader.Dispose();
					}
				} else {
					// For XML details, one document is built per node that DetailPath selects in
					// the detail response.
					XmlNodeList detailNodes = session.Search(m_activeItem.DetailUri, queryString).Response.SelectNodes(m_activeItem.DetailPath);

					// コレクションが取得できた場合は明細をドキュメント作成
					foreach (XmlNode detailNode in detailNodes) {

						if (bw != null && bw.CancellationPending) {
							break;
						}

						CreateDetailDocumentByNode(detailNode, documentNode, detailValue, indexWriter, source, bw, ref result);
					}
					
				}
			} else {
				// 問い合わせのみの情報の場合は、ドキュメント生成開始
				CreateListDocument(documentNode, indexWriter, source, bw, ref result);
			}
		}
		/// <summary>
		/// ドキュメントを作成する(明細ノードあり)
		/// </summary>
		/// <param name="detailNode"></param>
		/// <param name="documentNode"></param>
		/// <param name="indexWriter"></param>
		/// <param name="source"></param>
		/// <param name="bw"></param>
		protected virtual void CreateDetailDocumentByNode(XmlNode detailNode, XmlNode documentNode, string detailValue, IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result) {
			// Fields are added in a fixed order: defaults, then list-node fields (or only the
			// DetailField key when DetailOnly is set or there is no list node), then detail
			// fields, then the text field holding every appended value.
			IAboutDocument doc = IndexManager.CreateDocument();

			StringBuilder sb = new StringBuilder();
			// デフォルトフィールドを追加
			this.AddDefaultFields(indexWriter, source, doc);

			// ドキュメントノード内のフィールドを追加
			if (!this.m_activeItem.DetailOnly && documentNode != null) {
				// 明細と問い合わせ情報のフィールド内容を表示する場合
				this.AddDocumentField(doc, documentNode, ref sb);
			} else {
				// 問い合わせ情報のIDのみの場合
				doc.Add(IndexManager.CreateField(this.m_activeItem.DetailField, detailValue, DocumentField.FieldStore.Yes ,DocumentField.FieldIndex.Tokenized));
			}

			// AutoCreateFields copies every child element of the detail node as a stored,
			// tokenized field named after the element, and ignores the source field settings.
			if (this.m_blaynMailSettings.AutoCreateFields) {
				// マッピング定義がなくても、存在するフィールドのさデータは取得する
				foreach(XmlNode node in detailNode.ChildNodes) {
					sb.Append(node.InnerText);
					sb.Append("\n");
					doc.Add(IndexManager.CreateField(node.Name, node.InnerText, DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
				}
			} else {
				foreach (DocumentField field in source.DefaultSetting.Fields) {
					// Fixed fields add their configured Value as is, and that value also goes into
					// the text.
					if (string.Compare(field.Type, "Fixed", false) == 0) {
						sb.Append(field.Value);
						sb.Append("\n");
						doc.Add(IndexManager.CreateField(field.Name, field.Value, field.Store, field.Index));
					} else {
						// 指定された位置のフィールドを抜き出す
						XmlNodeList lstFields = (string.Compare(field.Source, "Detail") == 0 ? detailNode : documentNode).SelectNodes(field.Value);
						// A field whose Source is Detail reads its XPath from the detail node; any
						// other Source reads from the list node. When no node list comes back, an
						// empty field is added only if PutEmptyString is set.
						if (lstFields == null) {
							// ドキュメント要素内にフィールドがない場合は空で登録
							if (m_blaynMailSettings.PutEmptyString) {
								doc.Add(IndexManager.CreateField(field.Name, "", field.Store, field.Index));
							}
						} else {
							// ドキュメント要素内に複数フィールドが存在する場合はそれぞれ登録
							foreach (XmlNode node in lstFields) {
								string fieldText = node.InnerText;
								// Each match is formatted by type first; an XPath that matches
								// three nodes adds three fields with the same name.
								fieldText = StringFormatter.Format(doc, field.Type, field.SubType, fieldText, field.Formats, field.Default);
								// Without PutEmptyString, an empty formatted value adds neither a
								// field nor text. With it, null becomes an empty field that still
								// stays out of the text.
								if (! m_blaynMailSettings.PutEmptyString) {
									if (String.IsNullOrEmpty(fieldText)) {
										//----
										// 空文字の場合、ドキュメントにはフィールドを登録しない
										//----
										continue;
									}
									sb.Append(fieldText);
									sb.Append("\n");
								} else {
									//----
									// 空文字の場合、ドキュメント対象のフィールドにも空文字を入れる
									// 一度Formatで処理を噛ませているため、Formatを通した状態でデータがnullの場合は、文字列に変更
									//----
									if (fieldText == null) {
										fieldText = "";
									}
									if(fieldText != "") {
										sb.Append(fieldText);
										sb.Append("\n");
									}
								}
								doc.Add(IndexManager.CreateField(field.Name, fieldText, field.Store, field.Index));
							}
						}
					}
				}
			}

			//*****************************
			//Cedarに入る全文検索
			//*****************************
			doc.Add(indexManager.CreateField("text", sb.ToString(), source.TextField.Store, source.TextField.Index));
			//*****************************

			// ドキュメント追加
			AddDocument(indexWriter, doc, ref result);
		}
		/// <summary>
		/// ドキュメントを作成する(明細ノードなし）
		/// </summary>
		/// <param name="header"></param>
		/// <param name="fields"></param>
		/// <param name="documentNode"></param>
		protected virtual void CreateDetailDocumentByArray(List<BlaynMailFieldMappingItem> header, string[] fields, XmlNode documentNode, string detailValue, IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result) {
			// Follows the same field order as the XML builder, but detail values come from the CSV
			// row at each mapping item's Hint.
			IAboutDocument doc = IndexManager.CreateDocument();

			StringBuilder sb = new StringBuilder();
			// デフォルトフィールドを追加
			this.AddDefaultFields(indexWriter, source, doc);

			// ドキュメントノード内のフィールドを追加
			if (!this.m_activeItem.DetailOnly && documentNode != null) {
				// 明細と問い合わせ情報のフィールド内容を表示する場合
				this.AddDocumentField(doc, documentNode, ref sb);
			} else {
				// 問い合わせ情報のIDのみの場合
				doc.Add(IndexManager.CreateField(this.m_activeItem.DetailField, detailValue, DocumentField.FieldStore.Yes ,DocumentField.FieldIndex.Tokenized));
			}

			if (this.m_blaynMailSettings.AutoCreateFields) {
				// マッピング定義がなくても、存在するフィールドのさデータは取得する
				foreach (BlaynMailFieldMappingItem item in header) {
					// Rows shorter than the header are allowed here; for example, a five-column
					// header with a three-field row adds only the first three columns.
					if (item.Hint < fields.Length) {
						sb.Append(fields[item.Hint]);
						sb.Append("\n");
						doc.Add(IndexManager.CreateField(item.Name, fields[item.Hint], DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
					}
				}
			} else {
				foreach (DocumentField field in source.DefaultSetting.Fields) {
					if (string.Compare(field.Type, "Fixed", false) == 0) {
						sb.Append(field.Value);
						sb.Append("\n");
						doc.Add(IndexManager.CreateField(field.Name, field.Value, field.Store, field.Index));
					} else {
						// Detail-sourced fields are found by a mapping item whose Name (not its
						// Text) equals the field's Value; other sources are read by XPath from the
						// list node.
						if (string.Compare(field.Source, "Detail") == 0) {
							// マッピング定義から対象のフィールドを抜き出す
							BlaynMailFieldMappingItem item = header.Find(delegate(BlaynMailFieldMappingItem f) { return (f.Name == field.Value); });
							// When no column matches, an empty field is added only with
							// PutEmptyString.
							if (item == null) {
								// ドキュメント要素内にフィールドがない場合は空で登録
								if (m_blaynMailSettings.PutEmptyString) {
									doc.Add(IndexManager.CreateField(field.Name, "", field.Store, field.Index));
								}
							} else {
								// フィールドが存在する場合マッピングしたフィールドを登録
								string value = fields[item.Hint];
								value = StringFormatter.Format(doc, field.Type, field.SubType, value, field.Formats, field.Default);
								// Uses the same empty-value rule as the XML builder: the value is
								// either skipped entirely or kept as an empty field outside the
								// text.
								if (!m_blaynMailSettings.PutEmptyString) {
									if (String.IsNullOrEmpty(value)) {
										//----
										// 空文字の場合、ドキュメントにはフィールドを登録しない
										//----
										continue;
									}
									sb.Append(value);
									sb.Append("\n");
								} else {
									//----
									// 空文字の場合、ドキュメント対象のフィールドにも空文字を入れる
									// 一度Formatで処理を噛ませているため、Formatを通した状態でデータがnullの場合は、文字列に変更
									//----
									if (value == null) {
										value = "";
									}
									if (value != "") {
										sb.Append(value);
										sb.Append("\n");
									}
								}
								doc.Add(IndexManager.CreateField(field.Name, value, field.Store, field.Index));
							}
						} else {
							// 指定された位置のフィールドを抜き出す
							XmlNodeList lstFields = documentNode.SelectNodes(field.Value);
							// List-node lookups behave as in the other builders.
							if (lstFields == null) {
								// ドキュメント要素内にフィールドがない場合は空で登録
								if (m_blaynMailSettings.PutEmptyString) {
									doc.Add(IndexManager.CreateField(field.Name, "", field.Store, field.Index));
								}
							} else {
								// コレクションが存在する場合はそれぞれ登録
								foreach (XmlNode node in lstFields) {
									string fieldText = node.InnerText;
									fieldText = StringFormatter.Format(doc, field.Type, field.SubType, fieldText, field.Formats, field.Default);
									if (!m_blaynMailSettings.PutEmptyString) {
										if (String.IsNullOrEmpty(fieldText)) {
											//----
											// 空文字の場合、ドキュメントにはフィールドを登録しない
											//----
											continue;
										}
										sb.Append(fieldText);
										sb.Append("\n");
									} else {
										//----
										// 空文字の場合、ドキュメント対象のフィールドにも空文字を入れる
										// 一度Formatで処理を噛ませているため、Formatを通した状態でデータがnullの場合は、文字列に変更
										//----
										if (fieldText == null) {
											fieldText = "";
										}
										if (fieldText != "") {
											sb.Append(fieldText);
											sb.Append("\n");
										}
									}
									doc.Add(IndexManager.CreateField(field.Name, fieldText, field.Store, field.Index));
								}
							}
						}
					}
				}
			}

			//*****************************
			//Cedarに入る全文検索
			//*****************************
			doc.Add(indexManager.CreateField("text", sb.ToString(), source.TextField.Store, source.TextField.Index));
			//*****************************

			// ドキュメント追加
			AddDocument(indexWriter, doc, ref result);
		}
		/// <summary>
		/// ドキュメントを作成する(問い合わせノード時のみ利用）
		/// </summary>
		/// <param name="documentNode"></param>
		/// <param name="indexWriter"></param>
		/// <param name="source"></param>
		/// <param name="bw"></param>
		protected virtual void CreateListDocument(XmlNode documentNode, IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result) {
			// Builds one document straight from a list node, with no detail request.
			IAboutDocument doc = IndexManager.CreateDocument();

			StringBuilder sb = new StringBuilder();

			// デフォルトフィールドを追加
			this.AddDefaultFields(indexWriter, source, doc);

			// AutoCreateFields copies every child element of the list node; a null node adds
			// nothing here, since AddDocumentField returns early.
			if (this.m_blaynMailSettings.AutoCreateFields) {
				// マッピング定義がなくても、存在するフィールドのさデータは取得する
				this.AddDocumentField(doc, documentNode, ref sb);
			} else {
				foreach (DocumentField field in source.DefaultSetting.Fields) {
					if (string.Compare(field.Type, "Fixed", false) == 0) {
						sb.Append(field.Value);
						sb.Append("\n");
						doc.Add(IndexManager.CreateField(field.Name, field.Value, field.Store, field.Index));
					} else {
						// 指定された位置のフィールドを抜き出す
						XmlNodeList lstFields = documentNode.SelectNodes(field.Value);
						if (lstFields == null) {
							// ドキュメント要素内にフィールドがない場合は空で登録
							if (m_blaynMailSettings.PutEmptyString) {
								doc.Add(IndexManager.CreateField(field.Name, "", field.Store, field.Index));
							}
						} else {
							// エントリーが存在する場合は明細をドキュメント化
							foreach (XmlNode node in lstFields) {
								string fieldText = node.InnerText;
								fieldText = StringFormatter.Format(doc, field.Type, field.SubType, fieldText, field.Formats, field.Default);
								if (!m_blaynMailSettings.PutEmptyString) {
									if (String.IsNullOrEmpty(fieldText)) {
										//----
										// 空文字の場合、ドキュメントにはフィールドを登録しない
										//----
										continue;
									}
									sb.Append(fieldText);
									sb.Append("\n");
								} else {
									//----
									// 空文字の場合、ドキュメント対象のフィールドにも空文字を入れる
									// 一度Formatで処理を噛ませているため、Formatを通した状態でデータがnullの場合は、文字列に変更
									//----
									if (fieldText == null) {
										fieldText = "";
									}
									if (fieldText != "") {
										sb.Append(fieldText);
										sb.Append("\n");
									}
								}
								doc.Add(IndexManager.CreateField(field.Name, fieldText, field.Store, field.Index));
							}
						}
					}
				}
			}

			//*****************************
			//Cedarに入る全文検索
			//*****************************
			doc.Add(indexManager.CreateField("text", sb.ToString(), source.TextField.Store, source.TextField.Index));
			//*****************************

			// ドキュメント追加
			AddDocument(indexWriter, doc, ref result);
		}

		/// <summary>
		/// ドキュメント要素内のフィールドを追加する
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="documentNode"></param>
		/// <param name="sb"></param>
		protected virtual void AddDocumentField(IAboutDocument doc, XmlNode documentNode, ref StringBuilder sb) {
			// A null node adds no fields, as in the single pass made without a list Uri.
			if (documentNode == null) {
				return;
			}
			// Each child becomes a stored, tokenized field named after the element, and its text
			// is appended to the text buffer with a trailing newline.
			foreach (XmlNode node in documentNode.ChildNodes) {
				sb.Append(node.InnerText);
				sb.Append("\n");
				doc.Add(IndexManager.CreateField(node.Name, node.InnerText, DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
			}
		}
		/// <summary>
		/// ドキュメントをインデックスライターに追加する
		/// </summary>
		/// <param name="writer">IAboutWriter</param>
		/// <param name="doc">IAboutDocument</param>
		/// <param name="result"></param>
		protected virtual void AddDocument(IAboutWriter writer, IAboutDocument doc, ref ResultInfo result) {
			// Documents with no Update settings are always added; otherwise IsUpdatedDocument
			// decides, and a skipped document does not raise fileCount.
			if (this.m_activeItem.Update != null && !this.IsUpdatedDocument(this.m_activeItem.Update, indexManager, writer, doc)) {
				return; // 更新の必要なし
			}
			// 作成したインデックスドキュメントをインデックスライターに渡す
			writer.AddDocument(doc);
			result.fileCount++;
		}
		/// <summary>
		/// ドキュメントが更新対象かを確認する
		/// </summary>
		/// <param name="settings">UpdateSettings</param>
		/// <param name="indexManager">IAboutIndexManager</param>
		/// <param name="writer">IAboutWriter</param>
		/// <param name="doc">IAboutDocument</param>
		/// <returns></returns>
		protected virtual bool IsUpdatedDocument(UpdateSettings settings, IAboutIndexManager indexManager, IAboutWriter writer, IAboutDocument doc) {
			bool retVal = true;

			// Skips the lookup in create mode, on an empty index or with no unique keys, and
			// always adds the document in those cases.
			if (writer.CreateMode || indexManager.NumDocs < 1 || !settings.IsEnabled) {
				// インデックスの容量が0の場合、新規作成の場合は、常に更新
				// unique条件なしの場合、常に更新
				return retVal;
			}
			StringBuilder query = new StringBuilder();
			foreach (string key in settings.UniqueKeys) {
				if (query.Length > 0) {
					query.Append(" AND ");
				}
				// Builds, for example, (id:42) AND (kind:a) from the new document's values for the
				// unique keys, each escaped for the query.
				query.Append(string.Format("({0}:{1})", key, SimpleApplication.EscapeQueryValue(doc.Get(key))));
			}

			// 各項目からクエリを作成する
			IAboutResponse response = indexManager.CreateSearcher().Query(query.ToString(),"", false);

			// Any hit means a copy already exists, so the default becomes skip.
			if (response.NumFound > 0) {
				retVal = false;
			}
			// The document is added when any hit differs from it on any update key; for example,
			// UpdateKeys date with a stored X and a new Y gives true. With no hits, or equal
			// update keys on every hit, the earlier value stands.
			foreach(IAboutDocument d in response.Documents) {
				foreach (string key in settings.UpdateKeys) {
					if (string.Compare(d.Get(key), doc.Get(key)) != 0) {
						// 一部でも変化していれば更新する
						retVal = true;
						// 設定に応じて最新データ以外削除する
						if (settings.DeletePast) {
							// With DeletePast, DeleteDocuments is called with the text field and
							// the unique-key query before the new document is added.
							writer.DeleteDocuments("text", query.ToString());
						}
						return retVal;
					}
				}
			}
			return retVal;
		}
		/// <summary>
		/// デフォルトフィールドをドキュメントに登録する
		/// </summary>
		/// <param name="indexWriter"></param>
		/// <param name="source"></param>
		/// <param name="doc"></param>
		/// 
		protected virtual void AddDefaultFields(IAboutWriter indexWriter, DocumentSource source, IAboutDocument doc) {
			// Naked leaves out the appname and name fields, so documents carry only source data.
			if (!m_blaynMailSettings.Naked) {
				doc.Add(indexManager.CreateField("appname", AppTitle, DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
				doc.Add(indexManager.CreateField("name", source.Name, DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
			}
		}
	}
}
