using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AboutUtil;
using AboutPlugin;
using AboutIndexManager;

namespace AboutSugarCrm
{
    /// <summary>
    /// Writes each document as an entry of the manager's module: its fields under their source names (the field
    /// settings), fields of Type "Relationship" as links (source = link field name, value = related ids separated by
    /// commas) and its binary fields handed to SetEntry.
    /// </summary>
    public class SugarCrmWriter : SimpleWriter
    {
        public class RelationshipIds
        {
            public List<string> Ids = new List<string>();
        }

        public SugarCrmWriter(SimpleIndexManager indexManager, bool create) : base(indexManager, create)
        {
        }

        public override void AddDocument(IAboutDocument doc)
        {
            SugarCrmIndexManager indexManager = m_indexManager as SugarCrmIndexManager;
            Dictionary<string, object> entryList = new Dictionary<string, object>();
            Dictionary<string, RelationshipIds> relationships = new Dictionary<string, RelationshipIds>();
            foreach (IAboutField f in doc.Fields)
            {
                if (f is IAboutBinaryFile) continue;
                string name = indexManager.GetDatabaseFieldName(f.Name, true);
                if (string.IsNullOrEmpty(name)) continue;
                DocumentField df = indexManager.GetDocumentField(f.Name);
                if (df != null && df.Type == "Relationship")
                {
                    if (!relationships.ContainsKey(name)) relationships[name] = new RelationshipIds();
                    relationships[name].Ids.AddRange((f.Value ?? "").Split(',').Select(v => v.Trim()).Where(v => v.Length > 0));
                }
                else if (!entryList.ContainsKey(name))
                {
                    entryList.Add(name, f.Value);
                }
            }
            SetEntry(indexManager, entryList, null, new List<Dictionary<string, RelationshipIds>> { relationships }, doc.GetFiles());
        }

        /// <summary>
        /// Sends the entry and its relationships; returns the entry's id. An empty id in the answer is an error.
        /// </summary>
        protected virtual string SetEntry(SugarCrmIndexManager indexManager, Dictionary<string, object> entryList, string id, List<Dictionary<string, RelationshipIds>> relationshipList, List<IAboutBinaryFile> binaries)
        {
            SugarCrmSetEntryResponse response = indexManager.SugarCrmSession.SetEntry(indexManager.Settings.Module, entryList, id);
            if (string.IsNullOrEmpty(response.Id))
            {
                string message = "レコードを登録することができません。 " + response.ErrorDescription;
                LogWriter.Write(LogLevel.Error, message, string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                throw new Exception(message);
            }
            SetRelationShips(indexManager, response, relationshipList);
            return response.Id;
        }

        /// <summary>
        /// Links the written entry to the related ids, one set_relationship per link field.
        /// </summary>
        protected void SetRelationShips(SugarCrmIndexManager indexManager, SugarCrmSetEntryResponse response, List<Dictionary<string, RelationshipIds>> relationshipList)
        {
            if (relationshipList == null) return;
            foreach (Dictionary<string, RelationshipIds> relationships in relationshipList)
            {
                foreach (KeyValuePair<string, RelationshipIds> link in relationships)
                {
                    if (link.Value.Ids.Count == 0) continue;
                    SugarCrmSetRelationshipResponse result = indexManager.SugarCrmSession.SetRelationship(indexManager.Settings.Module, response.Id, link.Key, link.Value.Ids.ToArray());
                    if (result.ErrorNumber != 0)
                    {
                        throw new Exception("リレーションシップを登録することができません。 " + result.ErrorDescription);
                    }
                }
            }
        }
    }
}
