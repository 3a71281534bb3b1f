/*
 * Routes documents and queries across several index managers, one for each pair of service name
 * and contract ID. MultiServiceIndexManager loads a list of server definitions. On the first
 * request for a pair it builds and caches a ServiceServer whose own index manager lives in that
 * definition's folder. MultiServiceWriter reads each document's service and contract fields to
 * pick its server and writes through that server's writer. MultiServiceSearcher queries every
 * cached server on background workers, and MultiServiceResponse merges the results lazily. Load
 * must run first, since it creates the server cache and reads the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using System.Threading;

using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// マルチサービスのインデックス設定
    /// </summary>
    public class MultiServiceIndexManagerSettings
    {
        /// <summary>
        /// サービス名称フィールド
        /// </summary>
        public String ServiceNameField;

        /// <summary>
        /// 契約フィールド
        /// </summary>
        public String ContractIdField;
        
        /// <summary>
        /// 結果を書き込むリクエストIDフィールド
        /// </summary>
        public String RequestIdField;

        /// <summary>
        /// 原画像を表示するためのフィ－ルド
        /// </summary>
        public String ImagePathField;

        /// <summary>
        /// サーバーリスト
        /// </summary>
        public List<ServiceServer> Servers;
    }

    /// <summary>
    /// マルチインデックスマネージャーのサーバーリスト
    /// </summary>
    public class ServiceServer
    {
        /// <summary>
        /// サーバーの名称
        /// </summary>
        public String Name;

        /// <summary>
        /// サービス名
        /// </summary>
        public String ServiceName;

        /// <summary>
        /// 契約ID
        /// </summary>
        public String ContractId;

        /// <summary>
        /// インデックスを保存するパス
        /// </summary>
        public String Path;

        /// <summary>
        /// 追加テンプレートのリスト
        /// </summary>
        public List<AddTemplate> Templates;
        
        /// <summary>
        /// インデックスマネジャー
        /// </summary>
        [XmlIgnore]
        public IAboutIndexManager IndexManager;

        /// <summary>
        /// インデックスライター
        /// </summary>
        [XmlIgnore]
        public IAboutWriter IndexWriter;

        /// <summary>
        /// ステータスモニター(読み込みエラー)
        /// </summary>
        [XmlIgnore]
        public IAboutStatusMonitor StatusMonitor;

        /// <summary>
        /// キー(ファイル出力フォルダ)
        /// </summary>
        public String Key
        {
            get
            {
                // An empty or "*" ServiceName falls back to ContractId, so ServiceName "*" with
                // ContractId "c1" gives "c1". Any other ServiceName, e.g. "svc", is used as is.
                if( String.IsNullOrEmpty(ServiceName) || ServiceName == "*" )
					return ContractId;
				return ServiceName;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ServiceServer()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ServiceServer(ServiceServer server)
        {
            // The fields are reference assignments, so the copy shares the source's Templates
            // list, IndexManager and IndexWriter. GetServiceServer then gives the copy its own
            // IndexManager.
            Name = server.Name;
            ServiceName = server.ServiceName;
            ContractId = server.ContractId;
            Path = server.Path;
            IndexManager = server.IndexManager;
            IndexWriter = server.IndexWriter;
            Templates = server.Templates;
        }
        public ServiceServer Duplicate()
        {
            return new ServiceServer();
        }
    }

    /// <summary>
    /// 追加テンプレート
    /// </summary>
    public class AddTemplate
    {
        /// <summary>
        /// 対象となる実行ファイルの名称
        /// </summary>
        public String Name;
        
        /// <summary>
        /// テンプレート
        /// </summary>
        public TemplateSettings Template;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AddTemplate()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="t"></param>
        public AddTemplate(AddTemplate t)
        {
            Name = t.Name;
            // A new TemplateSettings is built from the source template instead of reusing the same
            // object; Name is a string.
            Template = new TemplateSettings(t.Template);
        }
    }

    /// <summary>
    /// インデックスを操作するインタフェイス
    /// </summary>
    public class MultiServiceIndexManager : SimpleIndexManager, IAboutStatusSource
    {
        /// <summary>
        /// サーバーリストを管理するテーブル
        /// </summary>
        protected Dictionary<String, ServiceServer> m_servers;

        /// <summary>
        /// サービス名称もしくは契約Idに*が指定された場合のサーバー
        /// </summary>
        protected ServiceServer m_defaultServer;

        /// <summary>
        /// ステータスモニター
        /// </summary>
        protected IAboutStatusMonitor m_monitor;

        /// <summary>
        /// マルチインデックス用の設定
        /// </summary>
        public MultiServiceIndexManagerSettings Settings { get; protected set; }
        
        /// <summary>
        /// インデックスに登録するフィールド
        /// </summary>
		public String Field { get; protected set; }

        /// <summary>
        /// モニターシステム
        /// </summary>
        public IAboutStatusMonitor StatusMonitor
        {
            get { return m_monitor; }
            set
            {
                m_monitor = value;
                // Pushes the monitor to every already cached index manager that accepts one;
                // servers built later get it in GetServiceServer. m_servers is created in Load, so
                // this setter needs Load to have run first.
                foreach( var sv in m_servers )
                {
                    var ss = sv.Value.IndexManager as IAboutStatusSource;
                    if( ss != null )
                        ss.StatusMonitor = m_monitor;
                }
            }
        }
		
		/// <summary>
        /// 設定からインスタンスをロードする
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="manager">コンフィグマネージャー</param>
        /// <param name="settings">設定</param>
		/// <param name="field">フィールド名</param>
        public override void Load(String path, IAboutConfigManager manager, IndexManagerSettings settings, string field)
        {
			base.Load(path,manager,settings,field);
			// The default server serves documents that have no contract ID. It gets a file-system
			// index under path/DocumentDatabase with the configured row count.
			m_defaultServer			= new ServiceServer();
			m_defaultServer.IndexManager	= new FileSystemIndexManager(Path.Combine(path,"DocumentDatabase"),field,settings.Rows,manager);
			Field					= field;
            // The as cast leaves Settings null if the file yields another type. GetServiceServer
            // and the writer both dereference Settings.
            Settings                = manager.Deserialize(typeof(MultiServiceIndexManagerSettings),"multiserviceindexmanager-settings.txt") as MultiServiceIndexManagerSettings;
			// The cache is created fresh here, so calling Load again drops every server built so
			// far.
			m_servers                = new Dictionary<string, ServiceServer>();
        }

		/// <summary>
		/// サーバー一覧の取得
		/// </summary>
		public List<ServiceServer> Servers
		{
			get
			{
				// Returns a new list of the servers built so far by GetServiceServer, excluding
				// the configured definitions and the default server. Callers cannot alter the
				// cache through it, and a query only reaches pairs that have already been
				// requested.
				var ss = new List<ServiceServer>();
				foreach( var kv in m_servers )
					ss.Add(kv.Value);
				return ss;
			}
		}

		/// <summary>
		/// サービス定義テーブル格納キー
		/// </summary>
		/// <param name="service">サービス定義名</param>
		/// <param name="id">契約者id</param>
		/// <returns></returns>
		public String GetServerKey(String service,String id)
		{
			// Null parts become empty. So ("svc", null) and ("svc", "") both give "svc_", and
			// ("svc", "c1") gives "svc_c1".
			if( service == null )
				service = "";
			if( id == null )
				id = "";
			return String.Format("{0}_{1}",service,id);
		}
		/// <summary>
		/// サーバー設定取得
		/// </summary>
		/// <param name="server">サービス定義名</param>
		/// <returns></returns>
		public String GetServerKey(ServiceServer server)
		{
			// A null server yields a null key instead of an exception.
			if( server == null )
				return null;
			return GetServerKey(server.ServiceName,server.ContractId);
		}

        /// <summary>
        /// サーバー定義の取得
        /// </summary>
        /// <param name="service">サービス名称</param>
        /// <param name="id">契約者ID</param>
        /// <returns>サーバー定義もしくはnull</returns>
		public ServiceServer GetServiceServer(String service,String id)
		{
			// Without a service name no server is chosen. A missing or empty contract ID always
			// maps to the shared default server, which is never put in the cache.
			if( String.IsNullOrEmpty(service) )
				return null;
			if( id == null )
				id = "";

            // 契約ＩＤが指定されてなかったらデフォ値を返す
			if( id == "" )
				return m_defaultServer;
                
            // サーバーテーブルから検索する
			var key = GetServerKey(service,id);
			// Pairs already built come from the cache, so the definition list is scanned only on
			// the first request for each pair.
			if( m_servers.ContainsKey(key) )
				return m_servers[key];

            // 新しく作って返す。
            // 過去バージョンとの互換性のため、サービス名や契約者ＩＤを*に設定した場合は
            // 例外なくマッチングさせる。
            foreach( ServiceServer server in Settings.Servers )
            {
                // サービス名のマッチング
                if( server.ServiceName != service && server.ServiceName != "*" )
                    continue;

                // 契約IDのマッチング
                if( server.ContractId != id && server.ContractId != "*" )
                    continue;
                
                // このサーバーのインスタンスを作る
                var newserver = new ServiceServer(server);

                // コンフィグマネージャー
                var cm = new MultiServiceConfigManager(Path.Combine(m_path,newserver.Path));

                // テンプレートを追加する
                foreach( var t in newserver.Templates )
                {
                    // テンプレートを複製する
                    var newTemplate = new TemplateSettings(t.Template);
                    foreach( MergingBlock block in newTemplate.Blocks )
                    {
                        // Relative user-list paths are resolved against m_path, so the block still
                        // finds its file when read through the server's own config manager.
                        if( block.UserList != null && String.IsNullOrEmpty(block.UserList.Path) == false )
                        {
                            var up = Path.Combine(m_path,block.UserList.Path);
                            block.UserList.Path = up;
                        }
                        // Block names get the pair as a prefix, keeping blocks of different pairs
                        // apart. For example, block "header" for service "svc" and contract "c1"
                        // becomes "svc_c1_header".
                        block.Name = String.Format("{0}_{1}_{2}",service,id,block.Name);
                    }
                    // Registered under the definition's Name, which MultiServiceConfigManager
                    // lowercases.
                    cm.AddTemplate(t.Name,newTemplate);
                }

                // インデックスマネージャーを作る。
                if( cm.Exists("index-module.txt") == false )
                {
                    // Without an index-module.txt in the server folder, a plain file-system index
                    // is made under its home path. It uses this manager's Field and its Rows at
                    // this moment.
                    newserver.IndexManager = new FileSystemIndexManager(Path.Combine(cm.HomePath,"DocumentDatabase"),Field,Rows,cm);
                }
                else
                {
                    // Otherwise the module named in the file is instantiated and loaded with the
                    // server's own config manager. A failure at either step throws, and nothing is
                    // cached.
                    var ims = cm.Deserialize(typeof(IndexManagerSettings),"index-module.txt") as IndexManagerSettings;
                    if( ims == null )
                        throw new Exception("オリジナルのインデックスマネージャーの定義が読み込めません。");
                    newserver.IndexManager = cm.CreateModuleInstance(ims.Module) as IAboutIndexManager;
					if( newserver.IndexManager == null )
						throw new Exception("オリジナルのインデックスマネージャーをインスタンス化できません。");
					newserver.IndexManager.Load(cm.HomePath,cm,ims,Field);
                }

                // ステータスモニタを教える
				var ss = newserver.IndexManager as IAboutStatusSource;
                // Index managers that report status get whichever monitor is set at the time they
                // are created.
                if( ss != null )
                    ss.StatusMonitor = StatusMonitor;

				// Cached under the exact pair key, not the definition's wildcard, so one "*"
				// definition matched by contracts "c1" and "c2" yields two instances. Caching
				// happens only after the build succeeds, so a failed build is tried again on the
				// next call.
				m_servers.Add(key,newserver);
				return newserver;
            }
            // Reached when no definition matches. Definitions are tried in list order and the
            // first match wins: for ("svc","c1"), an entry ("*","c9") is skipped on its contract
            // and a later ("svc","*") is taken.
            return null;
        }

        /// <summary>
        /// サーチャーを作成する
        /// </summary>
        /// <returns></returns>
        public override IAboutSearcher CreateSearcher()
        {
            // The searcher reads this manager's Rows once, when it is constructed.
            return new MultiServiceSearcher(this);
        }

        /// <summary>
        /// 結果表示数を指定してサーチャーを作成する
        /// </summary>
        /// <param name="rows">表示数</param>
        /// <returns></returns>
        public override IAboutSearcher CreateSearcher(int rows)
        {
            // Rows is also stored on the manager, so servers created by GetServiceServer
            // afterwards build their default index with this row count.
            Rows = rows;
            return new MultiServiceSearcher(this,rows);
        }

        /// <summary>
        /// ライターの作成
        /// </summary>
        /// <param name="create">新規作成モード</param>
        /// <returns></returns>
        public override IAboutWriter CreateWriter(bool create)
        {
            return new MultiServiceWriter(this,create);
        }

        /// <summary>
        /// ライターの作成
        /// </summary>
        /// <param name="create">新規作成モード</param>
        /// <param name="subFolder">サブフォルダ名称</param>
        /// <param name="backupRoot">バックアップフォルダのルートパス</param>
        /// <returns></returns>
        public override IAboutWriter CreateWriter(bool create, String subFolder, String backupRoot)
        {
            // The sub-folder and backup root are used when the writer opens each server's own
            // writer.
            return new MultiServiceWriter(this,create,subFolder,backupRoot);
        }

        /// <summary>
        /// ドキュメントを作成する
        /// </summary>
        /// <returns></returns>
        public override IAboutDocument CreateDocument()
        {
            // Callers fill these documents before AddDocument. In the synchronous path, their
            // fields are copied into a document of the target server's own type.
            return new MultiServiceDocument(this);
        }
    }
    
    /// <summary>
    /// クエリーのスレッドを管理する
    /// </summary>
    public class QueryWorkerInfo
    {
        /// <summary>
        /// クエリー実行のBGW
        /// </summary>
        public BackgroundWorker Worker;

        /// <summary>
        /// クエリーの応答
        /// </summary>
        public IAboutResponse Response;

        /// <summary>
        /// 例外情報
        /// </summary>
        public Exception Exception;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="server">実行先のサーバー</param>
        /// <param name="text">クエリー</param>
        /// <param name="sortText">並び替え条件</param>
        /// <param name="reverse">逆順</param>
        public QueryWorkerInfo(ServiceServer server,String text,String sortText,Boolean reverse)
        {
            // The inputs are fixed at construction. The worker thread later fills in either
            // Response or Exception.
            Server = server;
            Text = text;
            SortText = sortText;
            Reverse = reverse;
        }

        /// <summary>
        /// クエリー本文
        /// </summary>
        public String Text { get; protected set; }

        /// <summary>
        /// 並び替え文字列
        /// </summary>
        public String SortText { get; protected set; }

        /// <summary>
        /// 並び替えの方向
        /// </summary>
        public Boolean Reverse { get; protected set; }

        /// <summary>
        /// 実行先サーバー
        /// </summary>
        public ServiceServer Server { get; protected set;}
    }

    /// <summary>
    /// マルチサービスのサーチャー
    /// </summary>
    public class MultiServiceSearcher : IAboutSearcher
    {
        /// <summary>
        /// 参照しているマルチサービスのインデックスマネージャー
        /// </summary>
        protected MultiServiceIndexManager m_indexManager;

        /// <summary>
        /// 取得行数
        /// </summary>
        protected Int32 m_rows;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="im">参照しているマルチサービスのインデックスマネージャー</param>
        public MultiServiceSearcher(MultiServiceIndexManager im)
        {
            m_indexManager = im;
            // Because the row count is read only once, a later change to the manager's Rows does
            // not affect this searcher.
            m_rows = im.Rows;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="im">参照しているマルチサービスのインデックスマネージャー</param>
        /// <param name="rows">取得行数</param>
        public MultiServiceSearcher(MultiServiceIndexManager im, Int32 rows)
        {
            m_indexManager = im;
            m_rows = rows;
        }

        /// <summary>
        /// サーチャーの照会実行
        /// </summary>
        /// <param name="text">クエリー</param>
        /// <param name="sortText">並び替えフィールド名</param>
        /// <param name="reverse">逆順</param>
        /// <returns>クエリー応答</returns>
        public IAboutResponse Query(String text, String sortText, Boolean reverse)
        {
            // サーバーのすべてのインデックスマネージャーにクエリーを実行する
            // 各インデックスマネージャーの読み込みが失敗した場合は、そこで処理は中断される。
            // ここのスレッド化は参照が目的！！
            var queryWorkers = new List<QueryWorkerInfo>();
            // Each cached server gets its own BackgroundWorker, which runs QueryWorkerStart with
            // that server's QueryWorkerInfo.
            foreach( ServiceServer server in m_indexManager.Servers )
            {
                var queryWorker = new QueryWorkerInfo(server,text,sortText,reverse);
                queryWorkers.Add(queryWorker);
                queryWorker.Worker = new BackgroundWorker();
                queryWorker.Worker.DoWork += new DoWorkEventHandler(QueryWorkerStart);
                queryWorker.Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(QueryWorkerCompleted);
                queryWorker.Worker.RunWorkerAsync(queryWorker);
            }
            // Polls every 100 ms until no worker is busy. With no cached servers the loop ends on
            // the first pass and the response is empty.
            while( true )
            {
                Int32 busyCount = 0;
                foreach( var qwi in queryWorkers )
                {
                    if( qwi.Worker.IsBusy )
                        busyCount ++;
                }
                if( busyCount == 0 )
                    break;
                Thread.Sleep(100);
            }

            // A failure on one server stays in its Exception and does not stop the others. That
            // server is simply missing from the response totals.
            return new MultiServiceResponse(m_indexManager,queryWorkers);
        }

        private void QueryWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }
        private void QueryWorkerStart(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and searches the server through its own index manager with
            // this searcher's row count. Exceptions are stored, not rethrown, so Query's polling
            // still ends.
            var qwi = e.Argument as QueryWorkerInfo;
            try
            {
                // このサーバーのインデックスを実行する
                var s = qwi.Server.IndexManager.CreateSearcher(m_rows);
                qwi.Response = s.Query(qwi.Text,qwi.SortText,qwi.Reverse);
            }
            catch( Exception ex )
            {
                qwi.Exception = ex;
            }
        }

        /// <summary>
        /// カウント照会
        /// </summary>
        /// <remarks>
        /// マルチサービスのカウント照会には対応していません。
        /// </remarks>
        /// <param name="text">クエリー</param>
        /// <param name="info">カウント先定義</param>
        /// <returns>カウント結果</returns>
        public QueryCountTable QueryCount(String text, QueryCounter info)
        {
            throw new NotImplementedException("この機能はサポートされていません。");
        }
    }

    /// <summary>
    /// マルチサービスのレスポンス
    /// </summary>
    public class MultiServiceResponse : IAboutResponse
    {
        /// <summary>
        /// クエリーのスレッド管理
        /// </summary>
        protected List<QueryWorkerInfo> m_infos;

        /// <summary>
        /// 管理しているマルチサービスのインデックスマネージャー
        /// </summary>
        protected MultiServiceIndexManager m_indexManager;

        /// <summary>
        /// ドキュメントリスト
        /// </summary>
        protected List<IAboutDocument> m_documents;

        /// <summary>
        /// クエリー結果数
        /// </summary>
        protected Int32 m_numFound;

        /// <summary>
        /// 実行時間
        /// </summary>
        protected Int32 m_qTime;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="im">管理しているマルチサービスのインデックスマネージャー</param>
        /// <param name="infos">クエリーのスレッド管理</param>
        public MultiServiceResponse(MultiServiceIndexManager im,List<QueryWorkerInfo> infos)
        {
            m_infos = infos;
            m_indexManager = im;
            // null and -1 mark the list and totals as not yet computed. Each getter fills its
            // value from the worker results on first read.
            m_documents = null;
            m_numFound = -1;
            m_qTime = -1;
        }

        /// <summary>
        /// ドキュメントリスト
        /// </summary>
        public List<IAboutDocument> Documents
        {
            get
            {
                if( m_documents == null )
                {
                    // Documents are concatenated server by server in worker order. Each server
                    // keeps its own sort, but no merged sort is done across servers.
                    m_documents = new List<IAboutDocument>();
                    foreach( var qinfo in m_infos )
                    {
                        if( qinfo.Response != null )
                            m_documents.AddRange(qinfo.Response.Documents);
                    }
                }
                return m_documents;
            }
        }

        /// <summary>
        /// クエリー結果数
        /// </summary>
        public Int32 NumFound
        {
            get
            {
                if( m_numFound == -1 )
                {
                    // Adds up the per-server counts, so 12 and 5 hits give 17. Servers without a
                    // response add nothing.
                    m_numFound = 0;
                    foreach( var qinfo in m_infos )
                    {
                        if( qinfo.Response != null )
                            m_numFound += qinfo.Response.NumFound;
                    }
                }
                return m_numFound;
            }
        }
        
        /// <summary>
        /// ドキュメントの取得開始位置
        /// </summary>
        public Int32 StartIndex
        {
            get { return 0; }
            set
            {
                // The assigned value is not stored. Setting it only clears the cached list and
                // totals, so the next reads rebuild them.
                m_documents = null;
                m_numFound = -1;
                m_qTime = -1;
            }
        }

        /// <summary>
        /// 応答ステータス
        /// </summary>
        public Int32 Status
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// 実行時間(ミリセカンド)
        /// </summary>
        public Int32 QTime
        {
            get
            {
                if( m_qTime == -1 )
                {
                    // Server times are added together even though the queries ran in parallel, so
                    // 30 ms and 50 ms report 80.
                    m_qTime = 0;
                    foreach( var qinfo in m_infos )
                    {
                        if( qinfo.Response != null )
                            m_qTime += qinfo.Response.QTime;
                    }
                }
                return m_qTime;
            }
        }

        /// <summary>
        /// クエリー本文
        /// </summary>
        public String QueryString
        {
            get
            {
                // The query text comes from the first worker's response. With no workers, an empty
                // string is returned.
                if( m_infos.Count == 0 )
                    return "";
                return m_infos[0].Response.QueryString;
            }
        }
    }

    /// <summary>
    /// ライターのスレッド管理情報
    /// </summary>
    public class WriterWorkerInfo
    {
        /// <summary>
        /// 実行先のBGW
        /// </summary>
        public BackgroundWorker Worker;

        /// <summary>
        /// 実行先で発生した例外
        /// </summary>
        public Exception Exception;

        /// <summary>
        /// 追加するドキュメント
        /// </summary>
        public IAboutDocument Document;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="server">追加先のサーバー</param>
        public WriterWorkerInfo(ServiceServer server)
        {
            // Document is set just before a worker starts and is cleared by the completion
            // handler.
            Server = server;
        }

        /// <summary>
        /// 追加先のサーバー
        /// </summary>
        public ServiceServer Server { get; protected set; }
    }

    /// <summary>
    /// マルチサービス用のドキュメントライター
    /// </summary>
    public class MultiServiceWriter : IAboutWriter
    {
        /// <summary>
        /// マルチサービスインデックスマネージャー
        /// </summary>
		protected MultiServiceIndexManager m_indexManager;

        /// <summary>
        /// 出力先スレッド管理情報テーブル
        /// </summary>
        protected Dictionary<String,WriterWorkerInfo> m_infos;

        /// <summary>
        /// 作成モード
        /// </summary>
        public Boolean CreateMode { get; protected set; }

        /// <summary>
        /// サブフォルダ
        /// </summary>
        protected String m_subFolder;

        /// <summary>
        /// バックアップ先
        /// </summary>
        protected String m_backupRoot;

        /// <summary>
        /// 追加先処理スレッド数
        /// </summary>
        protected Int32 m_threadCount;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="im">マルチサービスインデックスマネージャー</param>
        /// <param name="create">作成モード</param>
        public MultiServiceWriter(MultiServiceIndexManager im,Boolean create)
        {
            m_indexManager = im;
            CreateMode = create;
            // With zero threads, every AddDocument writes synchronously, and Optimize and Close
            // never wait on workers.
            m_threadCount = 0;
			m_infos = new Dictionary<string, WriterWorkerInfo>();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="im">マルチサービスインデックスマネージャー</param>
        /// <param name="create">作成モード</param>
        /// <param name="subFolder">サブフォルダ</param>
        /// <param name="backupRoot">バックアップ先</param>
        public MultiServiceWriter(MultiServiceIndexManager im,Boolean create, String subFolder, String backupRoot) : this(im,create)
        {
            m_subFolder = subFolder;
            m_backupRoot = backupRoot;
        }

        /// <summary>
        /// Clearing Document marks this target as free for the next document; AddDocument refuses a
        /// new one while it is still set.
        /// </summary>
        void WriterWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
			(e.Result as WriterWorkerInfo).Document = null;
        }
        void WriterWorkerStart(object sender, DoWorkEventArgs e)
        {
			var wi = e.Argument as WriterWorkerInfo;
            // Result is set before the write, so the completion handler receives the info even
            // when the write throws. The exception is kept on the info.
            e.Result = wi;
            try
            {
                AddDocument(wi);
            }
            catch( Exception ex )
            {
				wi.Exception = ex;
			}
        }
        /// <summary>
        /// サーバーにドキュメントを追加する。
        /// </summary>
        /// <param name="info">転送情報</param>
        protected void AddDocument(WriterWorkerInfo info)
        {
            // 本時点で書き込み先のインデックスマネージャーが確定されている。
            // ドキュメントを書き込み
            info.Server.IndexWriter.AddDocument(info.Document);
        }
        
        /// <summary>
        /// ドキュメントを追加する
        /// </summary>
        /// <param name="doc">ドキュメント</param>
        public void AddDocument(IAboutDocument doc)
        {
			WriterWorkerInfo target = null;

            // どこに書き込むかを判断する
            var service = doc.Get(m_indexManager.Settings.ServiceNameField);
            // Both the service name and the contract ID are required. Documents therefore never
            // reach the default server through this writer.
            if( String.IsNullOrEmpty(service) )
                throw new Exception("ドキュメントにサービス名が指定されていません。");
            var id = doc.Get(m_indexManager.Settings.ContractIdField);
            if( String.IsNullOrEmpty(id) )
                throw new Exception("ドキュメントに契約IDが指定されていません。");
            // This is the same key GetServiceServer caches under, so m_infos holds at most one
            // entry per server.
            var key = m_indexManager.GetServerKey(service,id);
			var server = m_indexManager.GetServiceServer(service,id);
            if( server == null )
                throw new Exception(String.Format("サービス名 : {0}、契約ID : {1}のインデックスマネージャーをロードできませんでした。",service,id));

            // ライターをオープンする
            if( server.IndexWriter == null )
            {
                // The writer is opened once per server and stored on the ServiceServer, where it
                // stays open across documents until Close. The overload with sub-folder and backup
                // root is used when either of them was given.
                if( m_subFolder == null && m_backupRoot == null )
                    server.IndexWriter = server.IndexManager.CreateWriter(CreateMode);
                else
                    server.IndexWriter = server.IndexManager.CreateWriter(CreateMode,m_subFolder,m_backupRoot);
            }
            
            // 出力先スレッド管理
            if( m_infos.ContainsKey(key) == false )
            {
                // One info per target server, reused for later documents with the same key.
                target = new WriterWorkerInfo(server);
                m_infos.Add(key,target);
            }
            else
            {
                target = m_infos[key];
            }

            // 書き込みスレッドが０だったらインデックスマネージャーに直接書き込む
            if( m_threadCount == 0 )
            {
				// With no writer threads the document is written synchronously, and no worker is
				// created. The server's index manager gets its own kind of document (a
				// FileSystemWriter takes FileSystemDocuments only).
				var serverDoc = server.IndexManager.CreateDocument();
				// Fields are copied into a document of the server's own type before the direct
				// write.
				doc.Fields.ForEach(serverDoc.Add);
				server.IndexWriter.AddDocument(serverDoc);
                return;
            }

            // 出力先スレッド管理
            if( target == null )
                return;
            {
                // Each call puts a fresh worker on the target in place of the previous one, then
                // attaches the write and completion handlers.
                var worker = new BackgroundWorker();
                target.Worker = worker;
            }

            // BGWに書き込み処理を記述する
            target.Worker.DoWork += new DoWorkEventHandler(WriterWorkerStart);
            target.Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WriterWorkerCompleted);
            while( target.Worker.IsBusy )
            {
                Thread.Sleep(100);
            }
            // A document still set means the previous write for this server has not completed;
            // this throws instead of overwriting it.
            if( target.Document != null )
                throw new Exception("ドキュメント書き込みの同期に失敗しました。");
			target.Document = doc;
            target.Worker.RunWorkerAsync(target);
        }

        /// <summary>
        /// インデックスの最適化
        /// </summary>
        public void Optimize()
        {
            // Works on a copy so entries can be nulled as they finish without touching m_infos.
            // Only servers this writer has written to are optimized.
            var infos = new Dictionary<String, WriterWorkerInfo>(m_infos);
			while(true)
			{
                for( int i = 0; i < infos.Count; i ++ )
				{
					if( infos.ElementAt(i).Value != null )
					{
						// When threads are in use, busy workers are skipped and retried on the
						// next pass.
						if( m_threadCount > 0 )
						{
							if( infos.ElementAt(i).Value.Worker.IsBusy )
								continue;
						}
						infos.ElementAt(i).Value.Server.IndexWriter.Optimize();
						// Nulling marks the server as done; the loop ends once no entry remains.
						infos[infos.ElementAt(i).Key] = null;
					}
				}
                if( infos.Count(T => T.Value != null ) == 0 )
                    break;
				// The 100 ms pause applies only when worker threads are in use. Otherwise every
				// entry is handled in the first pass.
				if( m_threadCount > 0 )
					Thread.Sleep(100);
			}
        }
        
        /// <summary>
        /// クローズ
        /// </summary>
        public void Close()
        {
            // Same pass-and-retry pattern as Optimize, over a copy of the targets.
            var infos = new Dictionary<String, WriterWorkerInfo>(m_infos);
            while(true)
			{
                for( int i = 0; i < infos.Count; i ++ )
				{
                    if( infos.ElementAt(i).Value != null )
					{
						if( m_threadCount > 0 )
						{
							if( infos.ElementAt(i).Value.Worker.IsBusy )
								continue;
						}
						infos.ElementAt(i).Value.Server.IndexWriter.Close();
						// Dropping the writer from the ServiceServer means a later AddDocument for
						// that server opens a fresh one.
						infos.ElementAt(i).Value.Server.IndexWriter = null;
						infos[infos.ElementAt(i).Key] = null;
					}
				}
                if( infos.Count(T => T.Value != null ) == 0 )
                    break;
				if( m_threadCount > 0 )
					Thread.Sleep(100);
			}
        }

        /// <summary>
        /// ドキュメントを削除する
        /// </summary>
        /// <param name="field">削除先のフィールド</param>
        /// <param name="text">削除キー</param>
        public void DeleteDocuments(String field, String text)
        {
        }

        /// <summary>
        /// すべてのドキュメントを削除する
        /// </summary>
        public void DeleteAll()
        {
        }
    }

    /// <summary>
    /// マルチサービス用のドキュメント表現
    /// </summary>
    public class MultiServiceDocument : IAboutDocument
    {
        /// <summary>
        /// マルチサービスのインデックスマネージャー
        /// </summary>
        protected MultiServiceIndexManager m_indexManager;

        /// <summary>
        /// ファイルの保存情報
        /// </summary>
        protected List<IAboutBinaryFile> m_files;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="im">マルチサービスのインデックスマネージャー</param>
        public MultiServiceDocument(MultiServiceIndexManager im)
        {
            m_indexManager = im;
            // Binary-file fields are kept in a separate list as well, so GetFiles returns them
            // without scanning Fields.
            m_files = new List<IAboutBinaryFile>();
            Fields = new List<IAboutField>();
        }

        /// <summary>
        /// フィールドの取得
        /// </summary>
        /// <param name="name">フィールド名</param>
        /// <returns></returns>
        public String Get(String name)
        {
            // The first field with the name wins. A missing field and a field with a null value
            // both give null.
            var f = Fields.Find(T => T.Name == name);
            if( f == null || f.Value == null )
                return null;
            return f.Value;
        }
        
        /// <summary>
        /// フィールドリスト
        /// </summary>
        public List<IAboutField> Fields { get; protected set; }
        
        /// <summary>
        /// フィールド名に合致するフィールドを探す
        /// </summary>
        /// <param name="name">フィールド名</param>
        /// <returns></returns>
        public List<IAboutField> GetFields(String name)
        {
            // Returns every field with the name in insertion order, or an empty list when none
            // match.
            return Fields.FindAll(T => T.Name == name);
        }

        /// <summary>
        /// フィールドの追加
        /// </summary>
        /// <param name="field">追加するフィールド</param>
        public void Add(IAboutField field)
        {
            // フィールドの追加
            Fields.Add(field);

            // ファイルだったらファイルＤＢにも追加する
            if( field is IAboutBinaryFile )
                m_files.Add(field as IAboutBinaryFile);
        }
        /// <summary>
        /// 読み込まれたファイルアイテムを返却する
        /// </summary>
        /// <returns></returns>
        public List<IAboutBinaryFile> GetFiles() { return m_files; }
    }
}
