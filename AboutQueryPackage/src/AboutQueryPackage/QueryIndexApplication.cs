/*
 * Builds one query-backed entry under a parent plugin. The constructors form a search query,
 * either from the parent's base query, the source's field text and an escaped value, or from a
 * query passed in as is. They then count matching documents unless the source disables counting,
 * and create the entry's commands. Several display properties fall back to the parent plugin or
 * the base class when this entry has no value of its own. Reindexing goes through
 * ModifyDocumentIndex: it checks the license, runs the begin hook, then runs the "report" command
 * in a timed ResultInfo that is added to results, and finally runs the end hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using AboutUtil;
using AboutPlugin;

namespace AboutQueryPackage
{
	public class QueryIndexApplication : SimpleApplication
	{
		protected QueryNodeSource m_source;
		protected IAboutPlugin m_parent;

		protected string m_value;
		protected int m_documentCount;

		/// <summary>
		/// queryOption must be built before the count, because GetDocumentCount reads it.
		/// </summary>
		public QueryIndexApplication(QueryNodeSource source, IAboutPlugin parent, string value)
		{
			this.m_source = source;
			this.m_parent = parent;
			this.indexManager = m_parent.IndexManager;
			this.configManager = m_parent.ConfigManager;

			this.m_value = value;
			CreateQueryOption();
			if (!this.NoCounting)
			{
				m_documentCount = VirtualApplicationPackage.GetDocumentCount(indexManager, queryOption);
			}


			this.m_commands = CreateApplicationCommands(this);

		}

		/// <summary>
		/// A null or empty query falls back to the value-based query, with name used as the field
		/// value.
		/// </summary>
		public QueryIndexApplication(QueryNodeSource source, IAboutPlugin parent, string name, string query)
		{
			this.m_source = source;
			this.m_parent = parent;
			this.indexManager = m_parent.IndexManager;
			this.configManager = m_parent.ConfigManager;

			this.m_value = name;
			CreateQueryOption(query);
			if (!this.NoCounting)
			{
				m_documentCount = VirtualApplicationPackage.GetDocumentCount(indexManager, queryOption);
			}

			this.m_commands = CreateApplicationCommands(this);

		}

		/// <summary>
		/// Example: parent query "type:doc", source text "author", value v gives "(type:doc) AND
		/// (author:v escaped)". Without IAboutPlugin2 and without a source, the query matches
		/// everything with "*:*". With IAboutPlugin2 and no source, the parent's query is kept
		/// unchanged.
		/// </summary>
		protected void CreateQueryOption()
		{
			if (m_parent is IAboutPlugin2)
			{
				queryOption = (m_parent as IAboutPlugin2).QueryOption;
				if (m_source != null)
				{
					this.queryOption = string.Format(string.IsNullOrEmpty(this.queryOption) ? "({1}:{2})" : "({0}) AND ({1}:{2})", this.queryOption, this.m_source.Text, EscapeQueryValue(this.m_value));
				}
			}
			else
			{
				if (m_source != null)
				{
					this.queryOption = string.Format("({1}:{2})", this.queryOption, this.m_source.Text, EscapeQueryValue(this.m_value));
				}
				else
				{
					queryOption = "*:*";
				}
			}
		}

		protected void CreateQueryOption(string query)
		{
			if (string.IsNullOrEmpty(query))
			{
				CreateQueryOption();
				return;
			}

			queryOption = query;
		}

		/// <summary>
		/// Uses the parent's columns when this entry has no uiSettings.
		/// </summary>
		public override List<ColumnItem> Columns
		{
			get
			{
				if (uiSettings == null)
				{
					return m_parent.Columns;
				}
				return base.Columns;
			}
		}

		/// <summary>
		/// The only work here is the "report" command. When no such command exists, nothing happens
		/// and nothing is counted in result.
		/// </summary>
		protected override void CreateDocumentItemIndex(IAboutWriter indexWriter,
			DocumentSource source,
			BackgroundWorker bw,
			ref ResultInfo result)
		{
			IAboutPluginCommand cmd = GetAppCommand("report");
			if (cmd == null)
			{
				return;
			}

			cmd.Exec(this, indexManager, bw);
		}

		protected override void BeginDocumentCreation(IAboutWriter indexWriter, BackgroundWorker bw)
		{
		}

		protected override void EndDocumentCreation(IAboutWriter indexWriter, BackgroundWorker bw)
		{
		}

		protected override void ModifyDocumentIndex(bool create, BackgroundWorker bw, string subFolder, string backupRoot)
		{

			// When unlicensed, only a fatal log entry is written, and no ResultInfo is added.
			if (this.HasLicense == false)
			{
				LogWriter.Write(LogLevel.Fatal, "ModifyDocumentIndex Expired", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
				return;
			}
			LogWriter.Write(LogLevel.Debug, "ModifyDocumentIndex Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

			IAboutWriter indexWriter = null;
			Exception bgE = null;
			try
			{
				BeginDocumentCreation(indexWriter, bw);
			}
			catch (System.Exception e)
			{
				LogWriter.WriteException("ModifyDocumentIndex", e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
				bgE = e;
			}

			LogWriter.WriteMesuring("ModifyDocumentIndex Loop Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			// The item step runs only if the begin hook succeeded. Its own exceptions are stored
			// in ri.e and not rethrown.
			if (bgE == null)
			{
				ResultInfo ri = new ResultInfo();
				ri.start = System.DateTime.Now;
				ri.e = null;
				ri.fileCount = 0;
				ri.skipCount = 0;
				ri.fileSize = 0;

				try
				{
					CreateDocumentItemIndex(indexWriter, null, bw, ref ri);
				}
				catch (System.Exception e)
				{
					LogWriter.WriteException("ModifyDocumentIndex", e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
					ri.e = e;
				}
				finally
				{
					// The finally block clears the progress message, stamps the end time and
					// records the result even when the command throws.
					WriteMessage(bw, 0, "");
					ri.end = System.DateTime.Now;

					results.Add(ri);
				}
			}
			LogWriter.WriteMesuring("ModifyDocumentIndex Loop End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

			EndDocumentCreation(indexWriter, bw);

			// A begin-hook failure is rethrown only after the end hook has run.
			if (bgE != null) throw bgE;
			LogWriter.Write(LogLevel.Debug, "ModifyDocumentIndex End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

		}

		public override string AppTitle
		{
			get { return this.m_value; }
		}

		public override string Name
		{
			get { return base.Name; }
		}

		public override string Type
		{
			get { return typeof(QueryIndexApplication).ToString(); }
		}

		public override string AppPath
		{
			get { return this.configManager.HomePath; }
		}

		public override List<IAboutResourceContainer> Resources
		{
			get { return new List<IAboutResourceContainer>(); }
		}

		public override string Comment
		{
			get { return queryOption; }
		}

		public override long DocumentCount
		{
			get { return this.m_documentCount; }
		}

		public override bool NoCounting
		{
			get
			{
				if (this.m_source != null && this.m_source.NoCounting == true)
				{
					return true;
				}
				return false;
			}
		}

		public override List<CommandButton> CommandButtons
		{
			get
			{
				// The entry's own buttons win if there is at least one; otherwise the parent's
				// buttons are used.
				if (base.CommandButtons != null && base.CommandButtons.Count >= 1)
				{
					return base.CommandButtons;
				}
				return m_parent.CommandButtons;
			}
		}

		public override System.Drawing.Image Image
		{
			get
			{
				// An image key on the source is resolved through the config manager; otherwise the
				// base image is used.
				if (this.m_source == null || string.IsNullOrEmpty(this.m_source.Image))
				{
					return base.Image;
				}
				return this.configManager.GetImage(this.m_source.Image);
			}
		}
	}
}
