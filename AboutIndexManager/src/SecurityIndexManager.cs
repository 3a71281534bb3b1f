/*
 * Adds an allow or deny filter to the file-system index: documents are kept or dropped depending
 * on whether their field values appear in a delimited list file. SecurityIndexManager reads
 * securityindexmanager-settings.txt during Load and hands out SecurityWriter instances. On
 * construction, each writer reads the list file through the manager's config manager into a table
 * from field name to values, and AddDocument consults that table before indexing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AboutPlugin;
using Lucene.Net.Analysis;
using System.Xml.Serialization;
using System.IO;
using Microsoft.VisualBasic.FileIO;


namespace AboutIndexManager
{
  public class SecurityIndexManagerSettings : FileSystemIndexManagerSettings
  {
    /// <summary>
    /// セキュリティタイプ
    /// </summary>
    public SecurityIndexType Type;

    /// <summary>
    /// リストファイル
    /// </summary>
    public SecurityFile SecurityFile;
  }

  /// <summary>
  /// セキュリティ機能用著名情報ロードファイル
  /// </summary>
  public class SecurityFile
  {
    /// <summary>
    /// 著名情報ロードファイルのパス
    /// </summary>
    public String Path;

    /// <summary>
    /// 著名情報ロードファイルのエンコーディング(未指定の場合は、shift-jis)
    /// </summary>
    public String Encoding;

    /// <summary>
    /// 著名情報ロードファイルの区切り文字
    /// </summary>
    public String Delimit;
  }

  /// <summary>
  /// セキュリティのためのインデックスマネージャー
  /// </summary>
  public class SecurityIndexManager : FileSystemIndexManager
  {
    private SecurityIndexManagerSettings securityManagerSettings;

	public IAboutConfigManager configManager;

    public override void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings, string field)
    {
      base.Load(path, manager, settings, field);
      
      // The security settings file is optional. When present, it replaces the base file-system
      // settings and its WordFreq is applied again. Without it, SecuritySettings stays null and
      // writers filter nothing.
      if (manager.Exists("securityindexmanager-settings.txt"))
      {
        securityManagerSettings = (SecurityIndexManagerSettings)manager.Deserialize(typeof(SecurityIndexManagerSettings), "securityindexmanager-settings.txt");
        fileSystemManagerSettings = securityManagerSettings;
        SetPositionsOffsets(fileSystemManagerSettings.WordFreq);
      }
      // Kept so that SecurityWriter can open the list file through this manager's configuration.
      configManager = manager;
    }

    protected override FileSystemWriter CreateFileSystemWriter(IAboutIndexManager im, String path, Analyzer a, Boolean create)
    {
      // Every writer the base class creates through this hook is a filtering SecurityWriter.
      return new SecurityWriter(im, path, a, create);
    }
    
    public IAboutConfigManager ConfigManager
    {
		get 
		{
			return configManager;
		}
    }
  
    public SecurityIndexManagerSettings SecuritySettings
    {
		get 
		{
			return securityManagerSettings;
		}
    }
  }

  public class SecurityWriter : FileSystemWriter
  {
    protected Dictionary<String, List<String>> securityList;
    protected SecurityIndexManager securityIndexManager;

	public SecurityWriter(IAboutIndexManager im, Analyzer a, Boolean create) : base(im, a, create) {
      CreateSecurityList();
    }
    public SecurityWriter(IAboutIndexManager im, String path, Analyzer a, Boolean create) : base(im, path, a, create)
    {
        CreateSecurityList();
    }

    private void CreateSecurityList()
    {
      // The writer must belong to a SecurityIndexManager; otherwise the cast gives null and the
      // next line fails.
      securityIndexManager = indexManager as SecurityIndexManager;

      // With no settings or no list file, securityList stays null, and AddDocument then accepts
      // every document.
      if (securityIndexManager.SecuritySettings == null || securityIndexManager.SecuritySettings.SecurityFile == null) return;

      securityList = new Dictionary<string, List<string>>();

      Stream stream = (securityIndexManager.ConfigManager).GetInputStream(securityIndexManager.SecuritySettings.SecurityFile.Path);
      // The encoding defaults to shift_jis when none is given.
      Encoding enc = String.IsNullOrEmpty(securityIndexManager.SecuritySettings.SecurityFile.Encoding) ? Encoding.GetEncoding("shift_jis") : Encoding.GetEncoding(securityIndexManager.SecuritySettings.SecurityFile.Encoding);
      TextFieldParser reader = new TextFieldParser(stream, enc);

      using (reader)
      {
		reader.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
		// The delimiter is taken literally, with three exceptions: no value means a comma, and the
		// two-character texts \t and \s mean tab and space.
		if( securityIndexManager.SecuritySettings.SecurityFile.Delimit == null )
			reader.SetDelimiters(",");
		else if( securityIndexManager.SecuritySettings.SecurityFile.Delimit == "\\t" )
			reader.SetDelimiters("\t");
		else if( securityIndexManager.SecuritySettings.SecurityFile.Delimit == "\\s" )
			reader.SetDelimiters(" ");
		else
			reader.SetDelimiters(securityIndexManager.SecuritySettings.SecurityFile.Delimit);

        reader.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;

        while (!reader.EndOfData)
        {
          string[] timeRecord = reader.ReadFields();
          // Rows with fewer than two columns are skipped, as are rows whose first column starts
          // with #. A row dept,sales adds sales to the allowed or denied values of field dept.
          if( timeRecord.Length < 2 ) continue;
          if( timeRecord[0].StartsWith("#") ) continue;

          AddSecurityItem(securityList, timeRecord[0], timeRecord[1]);
        }
      }
    }

    static void AddSecurityItem(Dictionary<String, List<String>> list, String key, String value)
    {
      if (!list.ContainsKey(key)) list.Add(key, new List<String>());
      list[key].Add(value);
    }

    static Boolean HitSecurityItem(Dictionary<String, List<String>> list, IAboutDocument doc)
    {
      foreach (String key in list.Keys)
      {
        String value = doc.Get(key);
        // Only the first key, in dictionary order, for which the document has a non-empty value
        // decides the result. With keys dept and owner, a document whose dept value is not in the
        // dept list returns false even if its owner value is listed.
        if (!String.IsNullOrEmpty(value)) return list[key].IndexOf(value) == -1 ? false : true;
      }
      return false;
    } 

    public override void AddDocument(IAboutDocument doc)
    {
      if (securityList != null)
      {
        // A black list keeps documents without a hit, and a white list keeps only hits. With a
        // list loaded, any other Type value adds nothing.
        if (securityIndexManager.SecuritySettings.Type == SecurityIndexType.BlackList)
        {
          // ブラックリストのとき
          if (!HitSecurityItem(securityList, doc)) base.AddDocument(doc);
        }
        else if(securityIndexManager.SecuritySettings.Type == SecurityIndexType.WhiteList)
        {
          if (HitSecurityItem(securityList, doc)) base.AddDocument(doc);
        }
      }
      else
      {
        base.AddDocument(doc);
      }
    }
  }
}
