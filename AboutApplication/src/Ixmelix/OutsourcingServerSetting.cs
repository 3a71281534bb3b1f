/*
 * Holds connection and paging settings for the outsourcing server and opens a SugarCRM REST
 * session from them. ExistIncorrectServerSetting checks Url, User and Password in that order,
 * logging an error and returning true at the first one that is null or empty. Login depends on
 * those checks having passed, because it calls TrimEnd on Url, which throws when Url is null.
 */
using System.Reflection;
using System.Xml.Serialization;
using AboutSugarCrm;
using AboutUtil;

namespace AboutApplication.Ixmelix
{
	/// <summary>
	/// サーバ設定管理クラス
	/// </summary>
	public class OutsourcingServerSetting
	{
		/// <summary>
		/// URLを取得または設定
		/// </summary>
		public string Url { get; set; }

		/// <summary>
		/// User名を取得または設定
		/// </summary>
		public string User { get; set; }

		/// <summary>
		/// Passwordを取得または設定
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// 名刺情報取得時の1データ取得数を取得または設定
		/// </summary>
		public int CountPerPage { get; set; }

		/// <summary>
		/// 名刺情報取得時の最大データ取得回数
		/// </summary>
		public int MaxPage { get; set; }


		/// <summary>
		/// URLを編集し、ログインします。
		/// </summary>
		/// <returns></returns>
		public SugarCrmSession Login()
		{
			Url = Url.TrimEnd('/');
			Url += "/";
			var sugarCrmSession = new SugarCrmSession();
			// The login result goes through ThrowApiErrorIfExist before the session is returned.
			SugarCrmSessionHelper.ThrowApiErrorIfExist(sugarCrmSession.Login(Url + "service/v2/rest.php", User, Password));
			return sugarCrmSession;

		}


		/// <summary>
		/// サーバーの接続設定に不備がないかのチェック
		/// (空白。nullになっていないかをチェックしています）
		/// </summary>
		[XmlIgnore]
		public bool ExistIncorrectServerSetting
		{
			// XmlIgnore keeps this computed value out of the serialized settings. Each read logs
			// again if a value is missing.
			get
			{
				if (string.IsNullOrEmpty(Url) == true)
				{
					LogWriter.Write(LogLevel.Error, "接続先のアドレスが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
					return true;
				}
				if (string.IsNullOrEmpty(User) == true)
				{
					LogWriter.Write(LogLevel.Error, "接続ユーザーが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
					return true;
				}
				if (string.IsNullOrEmpty(Password) == true)
				{
					LogWriter.Write(LogLevel.Error, "接続パスワードが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
					return true;
				}
				return false;
			}
		}



	}
}
