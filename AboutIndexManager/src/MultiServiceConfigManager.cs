/*
 * Keeps per-name template overrides and merges them into the templates that the base config
 * manager returns. GetTemplate lowercases the name and fetches the base template. If AddTemplate
 * registered an override under that name, its blocks are then swapped in by block name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// マルチサービスのコンフィグマネージャー
    /// </summary>
    class MultiServiceConfigManager : SimpleConfigManager
    {
        /// <summary>
        /// マージ用テンプレート
        /// </summary>
	    protected Dictionary<string,TemplateSettings> m_templates;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path"></param>
	    public MultiServiceConfigManager(String path) : base(path)
	    {
		    m_templates = new Dictionary<string,TemplateSettings>();
	    }

        /// <summary>
        /// マージ用テンプレートの追加
        /// </summary>
        /// <param name="name">名称(WebFormから知りたいファイルの名称で指定する</param>
        /// <param name="template">マージ用テンプレートの設定</param>
	    public void AddTemplate(String name, TemplateSettings template)
	    {
		    // Keys are lowercased so that GetTemplate lookups ignore case. A second name that
		    // differs only in case throws, because Dictionary.Add rejects duplicate keys.
		    m_templates.Add(name.ToLower(),template);
	    }

        /// <summary>
        /// テンプレートの取得
        /// </summary>
        /// <param name="name">テンプレート名称</param>
        /// <returns>テンプレート情報</returns>
	    public override TemplateSettings GetTemplate(String name)
	    {
		    name = name.ToLower();

		    TemplateSettings original = base.GetTemplate(name);
		    if (m_templates.ContainsKey(name) == false)
			    return original;
			
		    // Each override block replaces the base block with the same Name, or is appended if
		    // there is none. For example, base blocks A,B merged with B',C end up as A,B',C.
		    foreach (MergingBlock block in m_templates[name].Blocks)
		    {
			    var find = original.Blocks.Find(T => T.Name == block.Name);
			    if (find != null)
				    original.Blocks.Remove(find);
			    original.Blocks.Add(block);
		    }
		    return original;
	    }
    }
}
