/*
 * Drives a Canon card scanner through the CPAPI library. It initializes the library once and lets
 * the user pick a device, or reloads the last pick from a JSON file under the working directory.
 * It then pushes a fixed set of scan parameters and runs a batch scan. Scan clears old images,
 * starts a FileSystemWatcher whose Created events feed the nested Handler's file list, and issues
 * ScanBatch. It then awaits Handler.Wait, which completes when the driver callback reports event
 * 32900. The static task source in Handler marks a scan in progress, so a second Scan call returns
 * null instead of starting another.
 */
using RenroVan.Exceptions;
using RenroVan.ViewModel;
using CP3APIDotNet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Timer = System.Timers.Timer;

namespace RenroVan.Model.CanonScanner
{
	class CanonScannerController
	{
		private static CanonScannerController _current = null;
		/// <summary>
		/// Lazily creates the shared instance on first access and returns the same one afterwards.
		/// </summary>
		public static CanonScannerController Current => _current ?? (_current = new CanonScannerController());
		private CanonDevice m_connectedCanonDevice = null;
		internal CanonDevice ConnectedDevice { get => m_connectedCanonDevice; private set => m_connectedCanonDevice = value; }

		/// <summary>
		/// Set only after CPAPI.Initialize succeeds, so a failed initialization is attempted again
		/// on the next Connect.
		/// </summary>
		private bool m_initalized = false;
		internal const string ScanResultFolder = "CanonScanner";
		private const string ScanResultFilePrefix = "image";
		/// <summary>
		/// Used both to delete leftovers before a scan and as the watcher filter, so it has to
		/// match the names the driver writes from ScanResultFilePrefix.
		/// </summary>
		private readonly string ScanResultFileFormat = "image*.png";
		/// <summary>
		/// Cached after the first build, so every SetScanParam call gets a struct carrying the same
		/// callback delegate.
		/// </summary>
		private CPAPISCANINFO? m_scanInfo = null;

		protected Handler HandlerInstance { get; } = new Handler();
		public class Handler
		{
			/// <summary>
			/// Static, so all Handler instances share it; a non-null value means a scan is waiting
			/// for the batch-end callback.
			/// </summary>
			private static TaskCompletionSource<int> _scanTaskCompletionSource = null;

			public bool Runing => _scanTaskCompletionSource != null;
			private List<FileInfo> m_scanResultFileInfo { get; } = new List<FileInfo>();

			public void Start()
			{
				_scanTaskCompletionSource = new TaskCompletionSource<int>();
				// Clearing the list here drops file entries collected by a previous run before new
				// watcher events arrive.
				m_scanResultFileInfo.Clear();
				AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Info, "Canonスキャナー スキャン: 受信開始", AboutUtil.Helpers.GetMethodFullName(MethodInfo.GetCurrentMethod()));
			}

			public void Stop()
			{
				// Clearing the source is what makes Runing report false and lets the next Scan
				// proceed.
				_scanTaskCompletionSource = null;
				AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Info, "Canonスキャナー スキャン: 受信終了", AboutUtil.Helpers.GetMethodFullName(MethodInfo.GetCurrentMethod()));
			}

			public async Task<IEnumerable<CanonScanImage>> Wait()
			{
				// Wait depends on Start having been called first; otherwise there is no task to
				// await.
				if (_scanTaskCompletionSource == null)
				{
					throw new InvalidOperationException($"{_scanTaskCompletionSource} == null.");
				}
				await _scanTaskCompletionSource.Task;
				List<FileInfo> files;
				// Watcher events arrive on another thread, so the list is copied under the same
				// lock that MoveScanResult takes.
				lock (m_scanResultFileInfo)
				{
					files = new List<FileInfo>(m_scanResultFileInfo);
				}
				return CanonScanImageManager.Current.Move(files, "\\d+");
			}

			public int ReciveCallBack(int nEvent, int wParam, int lParam, uint dwParam1)
			{
				var result = 0;

				// Only event 32900 is acted on: its lParam becomes both the return value and the
				// task result, releasing Wait. Every other event returns 0.
				if (nEvent == 32900)
				{
					result = lParam;
					// The null-conditional call means a callback arriving while no scan is pending
					// is ignored.
					_scanTaskCompletionSource?.SetResult(result);
					AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Info, "Canonスキャナー スキャン: WM_CPAPI_BATCHFINISH", AboutUtil.Helpers.GetMethodFullName(MethodInfo.GetCurrentMethod()));

				}
				return result;
			}

			public void MoveScanResult(object sender, FileSystemEventArgs e)
			{
				lock (m_scanResultFileInfo)
				{
					m_scanResultFileInfo.Add(new FileInfo(e.FullPath));
				}
			}
		}

		public bool Connect(Window owner)
		{
			// Interactive connect: shows the selection dialog and, only when a scanner is chosen,
			// applies the scan parameters and saves the device name so the parameterless Connect
			// can restore it.
			Initialize();
			var (selected, deviceName) = SelectScanner(owner);
			if (selected)
			{
				SetScanParam();
				ConnectedDevice = SaveConnectedDevice(deviceName);
			}
			return selected;
		}

		public IEnumerable<string> GetListProbedDevice()
		{
			// A null list from CPAPI is turned into an empty one so callers can enumerate without
			// checking.
			var result = CPAPI.ListProbedDevice();
			if (result == null)
			{
				return new List<string>();
			}
			return result;
		}

		public void Connect()
		{
			// Silent reconnect from the saved JSON; it does nothing when the file is missing or
			// the stored name is empty.
			var device = ReadConnectedDevice();
			if (device == null || string.IsNullOrEmpty(device.Device))
			{
				return;
			}
			Initialize();
			SetScanner(device.Device);
			SetScanParam();
			ConnectedDevice = device;

		}

		private void Initialize()
		{
			if (m_initalized)
			{
				return;
			}

			var result = CPAPI.Initialize(IntPtr.Zero);
			LogAndThrowExceptionIfError($"CPAPI.Initialize", result, nameof(Initialize));
			m_initalized = true;
		}

		private int UnloadScannerDriver()
		{
			var result = CPAPI.UnloadScannerDriver();
			LogAndThrowExceptionIfError($"CPAPI.UnloadScannerDriver", result, nameof(UnloadScannerDriver));
			return result;
		}

		/// <summary>
		/// スキャナーを選択する。
		/// </summary>
		/// <returns>選択ステータス、選択したスキャナーのデバイス名（キャンセルされた場合は<c>null</c>）</returns>
		private (bool, string) SelectScanner(Window owner)
		{
			var viewModel = new CanonScannerSelecterDialogViewModel();

			viewModel.ShowDialog(owner);
			// Either a Cancel result or no selection counts as not selected, and the current
			// driver is left loaded in that case.
			if (viewModel.Result == AboutWpf.AboutWindow.Result.Cancel || viewModel.SelectedScanner == null)
			{
				return (false, null);
			}

			// The current driver is unloaded before the newly chosen scanner is set.
			UnloadScannerDriver();
			SetScanner(viewModel.SelectedScanner);
			return (true, viewModel.SelectedScanner);
		}

		private int SetScanner(string deviceName)
		{
			var result = CPAPI.SetScanner(deviceName);
			LogAndThrowExceptionIfError($"CPAPI.SetScanner", result, nameof(SetScanner));
			return result;
		}

		/// <summary>
		/// <see cref="CPAPI.SetScanParam(ref CPAPISCANINFO)"/>に渡す引数を取得します。(コールバックが接続されていない場合、新規作成) 
		/// </summary>
		private CPAPISCANINFO ScanInfo
		{
			// CallBackは確定である為取得のみ
			get
			{
				if (m_scanInfo.HasValue)
				{
					return m_scanInfo.Value;
				}
				var scanInfo = new CPAPISCANINFO()
				{
					lpszProfile = string.Empty,								// ドライバとアプリケーションBの間でのデータ交換用ポインタ
					dwCallbackFunc = HandlerInstance.ReciveCallBack,		// コールバック関数が登録されます。コールバック関数は、画像の読み込みが完了した時やプレビュー画像の読み込みが完了した時、各イベントが発生した時に呼ばれます。
				};
				// The struct's unmanaged size is recorded after its other fields are filled.
				scanInfo.dwSize = Convert.ToInt32(Marshal.SizeOf(scanInfo));	// 構造体のサイズを登録します。
				m_scanInfo = scanInfo;
				return scanInfo;
			}
		}

		// スキャンパラメータ設定
		private void SetScanParam()
		{
			// ScanInfo returns a copy of the cached struct, so whatever the driver writes through
			// the ref stays in this local and never reaches m_scanInfo.
			var scanInfo = ScanInfo;
			// スキャンパラメータ設定
			// ※ドライバ選択後のスキャン動作で、必要となります。
			//   （必須というわけではありませんが、ドライバの選択だけ行い
			//     ドライバが自動的に設定を読み込んでくれることを期待すると、
			//     上手く動かない可能性が高くなります。）
			var result = CPAPI.SetScanParam(ref scanInfo); // CPAPIDotNetUsage.SetScanParam参考
			// Every step below is checked the same way, so the first negative result throws and
			// leaves the later parameters unset.
			LogAndThrowExceptionIfError($"CPAPI.SetScanParam", result, nameof(SetScanParam));

			// ピクセルモードが True Color（24bit）で
			// 固定されているドライバの場合、グレースケールに
			// 変換する必要がある為設定する
			// （グレースケールでも24bitのビット数で出力するため）
			result = CPAPI.SetParamNumber(PIXTAGS.TAG.BITSPERSAMPLE, 8, 0);
			LogAndThrowExceptionIfError($"PIXTAGS.TAG.BITSPERSAMPLE", result, nameof(SetScanParam));
			result = CPAPI.SetParamNumber(PIXTAGS.TAG.SAMPLESPERPIXEL, 3, 0);
			LogAndThrowExceptionIfError($"PIXTAGS.TAG.SAMPLESPERPIXEL", result, nameof(SetScanParam));
			result = CPAPI.SetParamNumber(PIXTAGS.TAG.DETECTPAGESIZE, PIXTAGS.TAG.DETECTPAGESIZE_ON, 0);
			LogAndThrowExceptionIfError($"PIXTAGS.TAG.DETECTPAGESIZE", result, nameof(SetScanParam));

			// Both sides of every card are scanned.
			result = CPAPI.SetParamNumber(PIXTAGS.TAG.SCANTYPE, PIXTAGS.TAG.SCANTYPE_DUPLEX, 0);
			LogAndThrowExceptionIfError($"PIXTAGS.TAG.SCANTYPE", result, nameof(SetScanParam));

			// dLVL機能無効
			result = CPAPI.SetParamNumber(PIXTAGS.TAG.AUTOREMOVE_WHITE_PAGES, 0, 0);
			LogAndThrowExceptionIfError($"PIXTAGS.TAG.AUTOREMOVE_WHITE_PAGES", result, nameof(SetScanParam));

			// 細長いファイル処理無効
			result = CPAPI.SetParamNumber(PIXTAGS.TAG.CEI_FOLDLARGESIZE, 0, 0);
			LogAndThrowExceptionIfError($"PIXTAGS.TAG.CEI_FOLDLARGESIZE", result, nameof(SetScanParam));

			// 縦横位置補正機能を有効にする（未設定だと縦位置固定になってしまう）
			result = CPAPI.SetParamNumber(PIXTAGS.TAG.CCAP_CEI_RECOGNIZE_DIRECTION, 1, 0);
			LogAndThrowExceptionIfError($"PIXTAGS.TAG.CCAP_CEI_RECOGNIZE_DIRECTION", result, nameof(SetScanParam));

			// 補正機能を有効、斜行補正機能を無効にする。（有効だと斜行補正走る）
			result = CPAPI.SetParamNumber(PIXTAGS.TAG.FILTER_DESKEW, 1, 0);
			LogAndThrowExceptionIfError($"PIXTAGS.TAG.FILTER_DESKEW", result, nameof(SetScanParam));

			//グレースケールでのエッジ強調強さを(-8(最弱)～8(最強))で設定する。（標準値は4となります。）
			result = CPAPI.SetParamNumber(PIXTAGS.TAG.FILTER_EDGE_EMPHASIS_INTENSITY, 0x0005, 0);
			LogAndThrowExceptionIfError($"PIXTAGS.TAG.FILTER_EDGE_EMPHASIS_INTENSITY", result, nameof(SetScanParam));
			// 指定されたディレクトリに、指定されたファイル拡張子の名刺画像を取り出す（取り込んだ画像をそのまま保存する）ように設定します。
			result = CPAPI.SetParamNumber(2, 4, 0);
			LogAndThrowExceptionIfError($"CPAPI.TAG_FFINDEX", result, nameof(SetScanParam));

			// The output file name is set to the scan directory's full path plus the "image"
			// prefix, which lines up with the image*.png filter used by Scan.
			DirectoryInfo directory = GetScanDirectoryInfo();
			// 名刺画像のファイル名を指定します。
			result = CPAPI.SetParamString(1, Path.Combine(directory.FullName, ScanResultFilePrefix));
			LogAndThrowExceptionIfError($"CPAPI.TAG_FNAME", result, nameof(SetScanParam));
		}

		/// <summary>
		/// スキャン結果ファイル一時保存用ディレクトリの<see cref="DirectoryInfo"/>を返す。
		/// </summary>
		private DirectoryInfo GetScanDirectoryInfo()
		{
			// Resolved against the process working directory and created on demand, so its
			// location follows the directory the application is started from.
			var directory = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), ScanResultFolder, "Scan"));
			if (!directory.Exists)
			{
				directory.Create();
			}
			return directory;
		}

		/// <summary>
		/// スキャナーデバイスの一時保存用ディレクトリの<see cref="FileInfo"/>を返す。
		/// </summary>
		private FileInfo GetConnectedCanonDeviceFileInfo()
		{
			var directoryInfo = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), ScanResultFolder));
			if (!directoryInfo.Exists)
			{
				directoryInfo.Create();
			}
			// Kept in the CanonScanner folder, one level above the Scan subfolder, so clearing old
			// scan images does not touch it.
			return new FileInfo(Path.Combine(directoryInfo.FullName, "canon_device.json"));
		}

		private CanonDevice SaveConnectedDevice(string deviceName)
		{
			var device = new CanonDevice()
			{
				Device = deviceName,
			};
			var serialized = JsonConvert.SerializeObject(device);
			// CreateText replaces any existing file, so only the most recently connected device is
			// remembered.
			using (var streamWriter = GetConnectedCanonDeviceFileInfo().CreateText())
			{
				streamWriter.Write(serialized);
				return device;
			}
		}

		private CanonDevice ReadConnectedDevice()
		{
			if (!GetConnectedCanonDeviceFileInfo().Exists)
			{
				return null;
			}
			using (var streamReader = GetConnectedCanonDeviceFileInfo().OpenText())
			{
				return JsonConvert.DeserializeObject<CanonDevice>(streamReader.ReadToEnd());
			}
		}

		private static void LogAndThrowExceptionIfError(string message, int? result, [CallerMemberName]string memberName = null)
		{
			var methodFullName = $@"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{memberName}";
			// Only negative codes count as errors; zero, positive and null results are logged and
			// return normally. For example, -5 logs "Error: ..., Code = -5" at Info level and then
			// throws a CanonScannerException.
			if (result.HasValue && result < 0)
			{
				AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Info, $"Error: {message}, Code = {result}", methodFullName);
				throw CanonScannerException.Create(message, result.Value);
			}

			AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Info, $@"Info: {message}", methodFullName);
		}

		/// <summary>
		/// スキャンを開始します。
		/// </summary>
		/// <returns>スキャンした名刺画像</returns>
		public async Task<IEnumerable<CanonScanImage>> Scan(Window owner)
		{
			if (HandlerInstance.Runing)
			{
				// スキャン待ち受け中の場合は、nullを返して処理を
				// 前に進める
				return null;
			}
			// Start runs before the try block so that the finally block's Stop pairs with it on
			// every path, including the early null return when no scanner gets connected.
			HandlerInstance.Start();

			try
			{
				// 古い名刺画像を削除する（二重スキャンの防止)
				var directoryInfo = GetScanDirectoryInfo();
				// Leftover images are removed before the watcher is enabled, so they cannot be
				// collected into this scan's results.
				foreach (FileInfo file in directoryInfo.GetFiles(ScanResultFileFormat))
				{
					file.Delete();
				}

				// スキャナを挿していない場合はスキャナ選択画面を出す
				// 挿していないスキャナをカレントにしてしまっているも含めて判定（名刺情報受取になるもの）
				// 以前使用したスキャナがサポート切れになった場合に、新しく買い替えた場合に発生する
				if (string.IsNullOrEmpty(ConnectedDevice?.Device) || !CPAPI.IsDeviceProbed(ConnectedDevice.Device))
				{
					// 候補のスキャナがない（取得系がおかしいので例外もあり得る）、選択されていない場合　はここで処理を抜ける
					if (!Connect(owner))
					{
						// The finally block still runs Stop here, so the next Scan call is not
						// blocked.
						return null;
					}
				}

				// 名刺の保存を監視し、サリサにスキャンディレクトリに移動する
				using (FileSystemWatcher watcher = new FileSystemWatcher
				{
					Path = directoryInfo.FullName,
					NotifyFilter = NotifyFilters.FileName,
					Filter = ScanResultFileFormat,
				})
				{
					// オブジェクトが有効な間、監視する
					watcher.Created += HandlerInstance.MoveScanResult;
					// 変更検知を有効にする
					watcher.EnableRaisingEvents = true;

					try
					{
						// The watcher is enabled before ScanBatch, so files written as soon as
						// scanning starts are seen.
						StartScan();
					}
					catch (CanonScannerException ex)
					{
						// ドライバーがスリープモード中は、名刺の受取ができないため、リトライを実施
						// ドライバーのスリープ処理とアプリのスリープ処理が意図せず同時に発動して、起動時僅かな期間は名刺受取に失敗っしているっぽい
						// その為リトライをする
						// スキャナドライバ側のNotReady（ CP_E_READY ）のみリトライを実施し、いつまでもずるずる何回もスキャン命令を出すのはおかしい為、trycatchでリトライをしている
						if (ex.Result == CanonScannerResult.NotReady)
						{
							// Only NotReady is retried, and only once: the parameters are sent
							// again and ScanBatch is reissued. A failure of any kind on the retry
							// propagates out of the catch block.
							SetScanParam();
							StartScan();
						}
						else
						{
							throw;
						}
					}

					// 名刺の受取完了の通知を待つ
					return await HandlerInstance.Wait();
				}
			}
			finally
			{
				// 新規で間違えて登録しようとしているのを防止
				// スキャナー起動状態で名刺管理画面へ戻ると、こっそりスキャナリスト追加画面が開いてしまうのを防ぐ
				HandlerInstance.Stop();
			}

		}

		/// <summary>
		/// スキャン開始する
		/// </summary>
		private int StartScan()
		{
			var result = CPAPI.ScanBatch();
			LogAndThrowExceptionIfError($"CPAPI.ScanBatch", result, nameof(StartScan));
			return result;
		}
	}
}
