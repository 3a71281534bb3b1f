/*
 * Loads aggregation workers from a settings file through a config manager and sends aggregation
 * requests to them by name. Callers may first use CanInitializeController to check that the file
 * exists. InitializeController then reads the settings and builds one worker per entry: a plain
 * AggregationWorker when an entry gives no module, otherwise a module instance from the config
 * manager. AddWorker can add or replace workers afterwards. Every Aggregate overload finds a
 * worker by name and delegates to its StartAggregation, and Dispose releases all workers. The file
 * also holds two XML-serializable setting classes.
 */
using System;
using System.Collections.Generic;
using AboutPlugin;


namespace AboutAggregator
{
	public class AggregationController : IDisposable, IAggregationWorkerContainer
	{
		/// <summary>
		/// Null until InitializeController or AddWorker runs; holds the worker settings read from
		/// MODULE_FILE_NAME plus any added through AddWorker.
		/// </summary>
		private AggregationModuleSettings m_moduleSettings = null;
		
		/// <summary>
		/// Null before initialization and after Dispose; while null every Aggregate overload throws
		/// and GetAppAggregationWorker returns null.
		/// </summary>
		private List<IAboutAggregationWorker> m_aggregationWorkers;

		private IAboutConfigManager m_configManager;

		private const string MODULE_FILE_NAME = "aggregation-module-settings.txt";

		public AggregationController(IAboutConfigManager configManager)
		{
			m_configManager = configManager;
		}

		/// <summary>
		/// Turns a missing config manager or a failing Exists call into false, so callers can check
		/// before InitializeController, which throws in those cases.
		/// </summary>
		public bool CanInitializeController()
		{
			try
			{
				if (m_configManager == null)
				{
					return false;
				}

				//結果拡張モジュールファイルが有るか判定
				return m_configManager.Exists(MODULE_FILE_NAME);
			}
			catch
			{
				return false;
			}
		}

		public void InitializeController()
		{
			try
			{
				// Cleared first so that a failed load cannot leave settings from an earlier call
				// in place.
				m_moduleSettings = null;

				if (m_configManager == null)
				{
					throw new Exception("ConfigManagerが指定されていません。");
				}

				if (m_configManager.Exists(MODULE_FILE_NAME) == true)
				{
					m_moduleSettings = (AggregationModuleSettings)m_configManager.Deserialize(typeof(AggregationModuleSettings), MODULE_FILE_NAME);
				}
				else
				{
					throw new Exception("aggregation-module-settings.txtが見つかりません。");
				}
				
				// Replaces the worker list with a new one, so workers added through AddWorker
				// before this call are dropped.
				CreateModuleInstance();
			}
			catch (Exception e)
			{
				throw e;
			}
		}


		/// <summary>
		/// 計算処理を追加する
		/// </summary>
		/// <param name="setting"></param>
		public void AddWorker(AggregationWorkerSetting setting)
		{
			// Creating the list here lets AddWorker run without InitializeController.
			if (m_aggregationWorkers == null)
			{
				m_aggregationWorkers = new List<IAboutAggregationWorker>();
			}

			var worker = CreateWorker(setting);
			// The name match here is case-sensitive (==), while lookups elsewhere ignore case; a
			// replaced worker keeps its list position, e.g. with workers A and B, adding another B
			// overwrites index 1.
			IAboutAggregationWorker addedWorker = m_aggregationWorkers.Find(s => s.Name == setting.Name);
			if (addedWorker == null)
			{
				m_aggregationWorkers.Add(worker);
			} 
			else
			{ 
				m_aggregationWorkers[m_aggregationWorkers.IndexOf(addedWorker)] = worker;
			}

			if(m_moduleSettings == null)
			{ 
				m_moduleSettings = new AggregationModuleSettings();
			}

			if(m_moduleSettings.WorkerSettings == null)
			{
				m_moduleSettings.WorkerSettings = new List<AggregationWorkerSetting>();
			}

			// The setting is appended on every call, whether its worker was new or replaced.
			m_moduleSettings.WorkerSettings.Add(setting);
		}

		/// <summary>
		/// 結果表示用の拡張モジュールファイルから
		/// アプリケーション拡張部品のインスタンスを生成する
		/// </summary>
		private void CreateModuleInstance()
		{
			m_aggregationWorkers = new List<IAboutAggregationWorker>();
			if (m_moduleSettings == null)
			{
				throw new Exception("aggregation-module-settings.txtが正しく読み込めませんでした。");
			}

			// The order of WorkerSettings becomes the order of workers, and name lookups return
			// the first match.
			foreach (AggregationWorkerSetting setting in m_moduleSettings.WorkerSettings)
			{
				//実装が指定されていない場合は、ブランク用の実装を追加したとみなす
				if (setting.Module == null || string.IsNullOrEmpty(setting.Module.Path) || string.IsNullOrEmpty(setting.Module.Type) == true)
				{
					//条件設定指示オブジェクトを生成
					var blankWorker = CreateWorker(setting);
					//実装リストに追加
					m_aggregationWorkers.Add(blankWorker);
					continue;
				}

				//実際に出力表示拡張部品を生成
				var worker = m_configManager.CreateModuleInstance(setting.Module) as IAboutAggregationWorker;
				worker.Initialize(m_configManager, setting);
				//生成した結果出力機能実装オブジェクトを
				//リストに追加
				m_aggregationWorkers.Add(worker);
			}
		}

		/// <summary>
		/// 実装用のWorkerを生成します。
		/// 実装用のWorker設定のTypeが空白だったり他の値であってエラーと
		/// ならないように、ここは直接AggregationWorkerオブジェクト
		/// で生成する
		/// 他の実装ワーカーを実装する際は決められた設定の場合に別途
		/// 実装ワーカーを生成するようにする
		/// </summary>
		/// <param name="setting"></param>
		/// <returns></returns>
		private AggregationWorker CreateWorker(AggregationWorkerSetting setting)
		{
			// The result is always the built-in AggregationWorker whatever setting.Module holds,
			// so AddWorker never loads an external module.
			var worker = new AggregationWorker();
			worker.Initialize(m_configManager, setting);
			return worker;
		}

		/// <summary>
		/// 文書オブジェクトリスト (ex. IAboutDocument) を
		/// 指定したnameの実装で計算します。
		/// </summary>
		/// <param name="name"></param>
		/// <param name="docs"></param>
		/// <returns></returns>
		public AggregationResult Aggregate(string name, List<IAboutDocument> docs)
		{
			if (m_aggregationWorkers == null)
			{
				throw new Exception("計算機能が準備されていません。");
			}

			// Matching uses the current culture and ignores case, so "sum" finds a worker named
			// "Sum".
			var worker = m_aggregationWorkers.Find(s => s.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
			if (worker == null)
			{
				throw new Exception("計算種別が見つかりません。");
			}

			return worker.StartAggregation(docs);
		}


		/// <summary>
		/// 検索オブジェクト (ex. IAboutSearcher) を
		/// 指定したnameの実装で計算する。
		/// 
		/// 指定する検索オブジェクトは検索実行済みであることに注意
		/// </summary>
		/// <param name="name"></param>
		/// <param name="searcher"></param>
		/// <returns></returns>
		public AggregationResult Aggregate(string name, IAboutSearcher searcher, bool withBaseLog)
		{
			// Wraps the single searcher in a one-item list so both searcher overloads share the
			// list overload's checks and lookup.
			List<IAboutSearcher> searchers = new List<IAboutSearcher>();
			searchers.Add(searcher);
			return Aggregate(name, searchers, withBaseLog);
		}


		/// <summary>
		/// 検索オブジェクト (ex. IAboutSearcher) を
		/// 指定したnameの実装で計算する。
		/// 
		/// 指定する検索オブジェクトは検索実行済みであることに注意
		/// </summary>
		/// <param name="name"></param>
		/// <param name="searcher"></param>
		/// <returns></returns>
		public AggregationResult Aggregate(string name, List<IAboutSearcher> searchers, bool withBaseLog)
		{
			if (m_aggregationWorkers == null)
			{
				throw new Exception("計算機能が準備されていません。");
			}

			var worker = m_aggregationWorkers.Find(s => s.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
			if (worker == null)
			{
				throw new Exception("計算種別が見つかりません。");
			}

			return worker.StartAggregation(searchers, withBaseLog);
		}

		/// <summary>
		/// 設定文字列 (ex. XML) を指定したnameの実装で計算
		/// </summary>
		/// <param name="name"></param>
		/// <param name="option"></param>
		/// <returns></returns>
		public AggregationResult Aggregate(string name, string option)
		{
			if (m_aggregationWorkers == null)
			{
				throw new Exception("計算機能が準備されていません。");
			}

			var worker = m_aggregationWorkers.Find(s => s.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
			if (worker == null)
			{
				throw new Exception("計算種別が見つかりません。");
			}

			return worker.StartAggregation(option);
		}

		/// <summary>
		/// 検索オブジェクト (ex. IAboutSearcher) を
		/// 指定したnameの実装で計算する。
		/// レスポンスを返す
		/// 
		/// 指定する検索オブジェクトは検索実行済みであることに注意
		/// </summary>
		/// <param name="name"></param>
		/// <param name="searcher"></param>
		/// <returns></returns>
		public IAboutResponse AggregateResponse(string name, IAboutSearcher searcher)
		{
			// ベースログは計算の対象外で良い
			AggregationResult result = Aggregate(name, searcher, false);
			// Only the DataList of the result goes into the response.
			return new AggregationAboutResponse(result.DataList);
		}

		/// <summary>
		/// 文書オブジェクトリスト (ex. IAboutDocument) を
		/// 指定したnameの実装で計算する。レスポンスを返す
		/// </summary>
		/// <param name="name"></param>
		/// <param name="docs"></param>
		/// <returns></returns>
		public IAboutResponse AggregateResponse(string name, List<IAboutDocument> docs)
		{
			AggregationResult result = Aggregate(name, docs);
			return new AggregationAboutResponse(result.DataList);
		}

		public void Dispose()
		{
			try
			{
				if (m_aggregationWorkers == null)
				{
					return;
				}

				foreach (IAboutAggregationWorker worker in m_aggregationWorkers)
				{
					worker.Dispose();
				}

				m_aggregationWorkers.Clear();
				// Setting the list to null makes later Aggregate calls throw instead of reaching
				// disposed workers.
				m_aggregationWorkers = null;
			}
			catch (Exception e)
			{
				// A failure is logged with the declaring type and method name as its location and
				// is not rethrown.
				AboutUtil.LogWriter.WriteException("計算機能の終了処理に失敗しました。", e, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Returns the live list rather than a copy; it is null before initialization and after
		/// Dispose.
		/// </summary>
		public List<IAboutAggregationWorker> AppAggregationWorkers { get { return m_aggregationWorkers; } }

		public IAboutAggregationWorker GetAppAggregationWorker(string name)
		{
			if (m_aggregationWorkers == null)
			{
				return null;
			}
			
			return m_aggregationWorkers.Find(s => s.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
		}
	}

	public class AccelSetting
	{
		public string BaseFolder { get; set; }
		public string IndexFolder { get; set; }
		public string Query { get; set; }
		/// <summary>
		/// Each entry of Fields is written as a Field element when serialized to XML.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItem("Field")]
		public List<string> Fields { get; set; }
	}

	public class AccelQueryInfo
	{
		public string Query { get; set; }
		public string QueryName { get; set; }
		/// <summary>
		/// Each entry of Fields is written as a FieldInfo element when serialized to XML.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItem("FieldInfo")]
		public List<AggregatorFieldInfo> Fields { get; set; }
	}
}
