/*
 * Builds a tree of query option strings and flattens it into one parenthesized OR expression by
 * recursing through each child in list order.
 */
using System.Collections.Generic;

namespace AboutPlugin
{
	public class PluginFactoryQueryOption
	{
		public string QueryOption;

		private PluginFactoryQueryOption m_parent;
		private List<PluginFactoryQueryOption> m_children;

		public PluginFactoryQueryOption()
		{
			m_children = new List<PluginFactoryQueryOption>();
		}
		public PluginFactoryQueryOption(PluginFactoryQueryOption parent)
			: this()
		{
			m_parent = parent;
		}

		public void AddChild(PluginFactoryQueryOption child)
		{
			m_children.Add(child);
		}

		public List<PluginFactoryQueryOption> Children
		{
			get { return m_children; }
		}

		/// <summary>
		/// Example: root "a" with children "b" and "c" gives "(a OR (b) OR (c))", because each
		/// child comes back already wrapped. A leaf alone gives "(a)", and a null QueryOption adds
		/// nothing, so a lone null leaf gives "()".
		/// </summary>
		public static string GetQueryOROption(PluginFactoryQueryOption query)
		{
			string text = query.QueryOption;
			foreach (PluginFactoryQueryOption cquery in query.Children)
			{
				text = text + " OR " + GetQueryOROption(cquery);
			}
			return "(" + text + ")";
		}
	}
}
