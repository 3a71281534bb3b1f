using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

// JSONライブラリを作って使う方法
//  JSON形式の文字列からデータ変換クラスを作り、クラスにjson形式の文字列を登録する方法
// 
// メリットは、JsonDataクラスをそのままサーバーからのresult受付や、
// Jsonのデータの受付に使いまわせる
// デメリットはJsonDataクラスの作成が必要なこと
namespace RenroVan.Lib {
  public class JsonLoginData {
    /// <summary>
    /// The password is sent as plain text, not as an MD5 hash.
    /// </summary>
    public string user_name; //ログインID
    public string password; //パスワード(MD5ではない)
  }

  /// <summary>
  /// 試験的に作った名刺箱JSONクラス
  /// </summary>
  public class JsonSample {
    //情報
    public string id;
  }

  /// <summary>
  /// サーバー返信Jsonデータクラス
  /// </summary>
  public class JsonResult {
    public int result_count; //サーバーから返された件数
  }

  /// <summary>
  /// JSONデータのセット
  /// ログ引数情報
  /// </summary>
  [DataContract]
  public class SugarJsonSetEntry {
    /// <summary>
    /// A DataMember with no Order defaults to -1 and is written first, so session comes ahead of
    /// every ordered member.
    /// </summary>
    [DataMember]
    public string session;//ログイン情報
    [DataMember(Order = 1)]
    public string module_name;//操作対象
  }

  [DataContract]
  public class SugarJsonEntryList {
    [DataMember]
    public string session;//ログイン情報
    [DataMember(Order = 1)]
    public string module_name;//操作対象
    /// <summary>
    /// The query is placed directly in the server's WHERE clause, so it must be valid SQL for that
    /// server.
    /// </summary>
    [DataMember(Order = 2)]
    public string query; //MySQLのwhere句に入る検索条件を突っ込む
    [DataMember(Order = 3)]
    public string order_by; // 結果のソート条件
    [DataMember(Order = 4)]
    public int offset;//検索結果の表示開始位置
    [DataMember(Order = 5)]
    public String[] selected_fields;//返してほしい項目フィールド
    /// <summary>
    /// The member name, typo included, becomes the JSON key, so renaming it changes the request.
    /// </summary>
    [DataMember(Order = 6)]
    public String[] link_name_to_fields_arrayt;//返してほしいリレーション対象フィールド
    [DataMember(Order = 7)]
    public int max_result;//1回の返信最大数
    /// <summary>
    /// The deleted flag controls whether deleted records are included in the results.
    /// </summary>
    [DataMember(Order = 8)]
    public int deleted;//データの削除フラグ
  }
}
