/*
 * Writes documents to the mail service as contacts, sending either one request per contact or
 * pooling contacts into CSV that is imported in batches. AddDocument maps each document field to
 * its source name through the field settings and collects unique key values into a comma-joined
 * search string. It hands both to SetContactBase, which pools or sends them. In create mode the
 * first AddDocument deletes all contacts first. The constructor fills the pool through
 * InitializePoolContact, and Close imports whatever remains below the pool limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AboutPlugin;
using AboutIndexManager;
using AboutUtil;
using System.IO;

namespace
   AboutBlaynMail
{
   public class BlaynMailWriter : SimpleWriter
   {
      protected CsvFormat m_poolContacts; // 追加するコンテクストのプール
      /// <summary>
      /// Set true once the first AddDocument in create mode has run DeleteAll, so the wipe happens
      /// only once per writer.
      /// </summary>
      protected bool m_create = false; // プールCSVを作成済みかどうか
      protected List<string> m_uniqueKeys; // ドキュメントの一意キー

      public BlaynMailWriter(SimpleIndexManager indexManager, bool create)
         : base(indexManager, create)
      {
         m_create = false;
         // Runs in the constructor, so any export requests it makes happen as soon as the writer
         // is built.
         InitializePoolContact();
      }

      /// <summary>
      /// In create mode the first added document first wipes every existing contact. A failure
      /// there is passed on to the caller and m_create stays false.
      /// </summary>
      public override void AddDocument(IAboutDocument doc)
      {
         try
         {
            if (!m_create &&
                CreateMode) // 初回のドキュメント追加時にすべてのコンタクトを削除する
            {
               DeleteAll();
               m_create = true;
            }
         }
         catch (Exception)
         {
            throw;
         }

         BlaynMailIndexManager
         indexManager =
               m_indexManager
                     as
                     BlaynMailIndexManager;
               var
               contactField
                  =
                  new
                  Dictionary
                        <string, object>();


               StringBuilder sb
                  =
                  new StringBuilder();
               foreach
                  (IAboutField f
                        in
                        doc.Fields)
               {
                  // Binary file fields are not sent as contact values.
                  if
                     (!(f
                           is
                           IAboutBinaryFile)
                     )
                  {
                     var _fieldSetting
                        =
                        indexManager
                              .GetDocumentField
                           (f
                              .Name);

                     // Fields without a document field setting are skipped entirely, so the name
                     // used below is the setting's Source.
                     if (_fieldSetting != null)
                     {
                        string
                        mappingName =
                           _fieldSetting ==
                           null
                                 ? f.Name
                                 : _fieldSetting
                                    .Source;
                        if
                           (!string
                                 .IsNullOrEmpty
                              (mappingName)
                           )
                        {
                           // If two fields map to the same source name, only the first is kept,
                           // and only its value can join the unique key string.
                           if
                              (!contactField
                                 .ContainsKey(
                                    mappingName)
                              )
                           {
                              contactField
                                 .Add(
                                    mappingName,
                                    f.Value);

                              // The type check is case-sensitive: "UniqueKey" matches but
                              // "uniquekey" does not. Values are joined with commas, so keys a@x
                              // and 42 give the query "a@x,42".
                              if
                                 (string
                                       .Compare("UniqueKey",
                                                _fieldSetting
                                                   .
                                                   Type,
                                                false) ==
                                  0)
                              {
                                 if (sb.Length >
                                       0)
                                 {
                                    sb.Append(',');
                                 }
                                 sb.Append(
                                    f
                                       .Value);
                              }
                           }
                        }
                     }
                  }
               }

         SetContactBase(
            indexManager,
            contactField,
            sb.ToString());

      }

      /// <summary>
      /// Chooses between pooling and direct requests. Pooling needs a writer setting of type POOL,
      /// in any case, and LimitPool above 1; with LimitPool of 1 or less, each contact goes
      /// straight to the service.
      /// </summary>
      private void SetContactBase(BlaynMailIndexManager indexManager,
                                  Dictionary<string, object> fields, string query)
      {
         if (indexManager.Settings.Writer != null && string.Compare(indexManager.Settings.Writer.Type, "POOL", true) == 0 && indexManager.Settings.Writer.LimitPool > 1)
         {
            var contact = new Dictionary<string, object>();
            // Pool rows are keyed by the mapping item's Text, the CSV column title, instead of its
            // Name; source fields with no mapping item are left out.
            foreach (var item in indexManager.Settings.MappingItems)
            {
               if (fields.ContainsKey(item.Name))
               {
                  contact.Add(item.Text, fields[item.Name]);
               }
            }
            m_poolContacts.Add(contact);
            // With LimitPool 50, the 50th pooled contact triggers an import and empties the pool;
            // the rest wait for the next limit or for Close.
            if (m_poolContacts.Count >= indexManager.Settings.Writer.LimitPool)
            {
               SetPoolContact();
            }
         }
         else
         {
            // An existing contact is looked up only outside create mode and only when the document
            // had unique key values; in create mode each contact is sent without an id.
            if (!CreateMode && query.Length > 0)
            {
               BlaynMailSearchContactListResponse response = indexManager.BlaynMailSession.SearchContactList(query, null, 0, 0, false);
               if (response != null && response.Count > 0)
               {
                  // Every contact the search returns gets the same fields, so a query matching
                  // several contacts sends the fields with each of their ids; entries without an
                  // id are skipped.
                  for (int i = 0; i < response.Count; i++)
                  {
                     BlaynMailContactEnrty enrty = response.GetEntry(i);
                     if (!string.IsNullOrEmpty(enrty.ContactId))
                     {
                        indexManager.BlaynMailSession.CreateContactDetail(fields, enrty.ContactId);
                     }
                  }
               }
               else
               {
                  indexManager.BlaynMailSession.CreateContactDetail(fields);
               }
            }
            else
            {
               indexManager.BlaynMailSession.CreateContactDetail(fields);
            }
         }
      }

      /// <summary>
      /// The field argument is not used; text alone is the search condition. Matching contacts are
      /// listed one per search, and their email addresses are written to a Shift_JIS CSV in the
      /// temp folder for DeleteContactImport. Their ids are then passed to DeleteContactTrash.
      /// </summary>
      public override void DeleteDocuments(string field, string text)
      {
         BlaynMailIndexManager indexManager = m_indexManager as BlaynMailIndexManager;

         // A null text selects all contacts (DeleteAll); otherwise the contacts the search finds by text.
         string condition = text; // 全削除の場合はnull、それ以外はブレインメールの検索SQL
         int max = 1; // 状態レスポンスのため1を指定する
         var sb = new StringBuilder();

         // ID群
         var ids = new List<string>();

         // The file name includes the user, so writers for different users use different files; an
         // existing file is overwritten.
         string importFilename = Path.Combine(Path.GetTempPath(), "BLAYNMAILdelete_" + (indexManager.Settings.User) + ".csv");

         using (var sw = new StreamWriter(importFilename, false, Encoding.GetEncoding("shift_jis")))
         {
            // The single column title, followed by one quoted address per line with CRLF endings.
            sw.Write("\"E-Mail\"" + "\r\n");

            int count = 0;
            int offset = 0;
            // The loop stops at the first page shorter than max. With max 1 and three matches,
            // searches run at offsets 0, 1, 2 and 3, and the last one returns nothing.
            do
            {
               // offset moves by the size of the previous page; on the first pass count is 0, so
               // the search starts at 0.
               offset += count;
               BlaynMailSearchContactListResponse response = indexManager.BlaynMailSession.SearchContactList(condition, null, offset, max, false);
               count = response.Count;

               for (int i = 0; i < count; i++)
               {
                  BlaynMailContactEnrty entry = response.GetEntry(i);
                  var email = entry.Get("c15");
                  sw.Write("\"");
                  sw.Write(email);
                  sw.Write("\"");
                  sw.Write("\r\n");
                  var contactId = entry.ContactId;
                  ids.Add(contactId);
               }

            } while (max == count);
         }

         // The import that deletes by address runs first, and the collected ids go to the trash
         // deletion afterwards.
         indexManager.BlaynMailSession.DeleteContactImport(importFilename);
         indexManager.BlaynMailSession.DeleteContactTrash(ids.ToArray());

      }

      /// <summary>
      /// プールからCSVを作成して追加（インポート）する
      /// </summary>
      private void InitializePoolContact()
      {
         // For any other index manager, the pool stays null.
         if (m_indexManager is BlaynMailIndexManager)
         {
            BlaynMailIndexManager indexManager = m_indexManager as BlaynMailIndexManager;
            if (indexManager.Settings.Writer != null && string.Compare(indexManager.Settings.Writer.Type, "POOL", true) == 0)
            {
               // CreateMode is read here, while the writer is being constructed.
               if (CreateMode)
               {
                  // 新規作成モード
                  string parameter = string.Format("access_token={0}&type=1", indexManager.BlaynMailSession.AccessToken);
                  // In create mode the pool is built from the CSV text returned by the
                  // /contact/import/usage export.
                  var result = indexManager.BlaynMailSession.Export("/contact/import/usage", parameter);
                  m_poolContacts = new CsvFormat(result, 0, ",");
               }
               else
               {
                  // 上書きモード

                  // 一意キー名称群
                  var uniquekeys = new List<string>();
                  // Collects the column titles of every UniqueKey field, using the same
                  // case-sensitive check as AddDocument.
                  foreach (DocumentField field in indexManager.IndexManagerSettings.FieldSettings.Fields)
                  {
                     if (string.Compare(field.Type, "UniqueKey", false) == 0)
                     {
                        BlaynMailFieldMappingItem mapping = indexManager.Settings.MappingItems.Find(m => (m.Name == field.Source));
                        uniquekeys.Add(mapping.Text);
                     }
                  }
                  string parameter = string.Format("access_token={0}", indexManager.BlaynMailSession.AccessToken);
                  var result = indexManager.BlaynMailSession.Export("/contact/list/export", parameter);
                  // In overwrite mode the pool starts from the current contact list export, and
                  // CsvFormat receives the unique key titles.
                  m_poolContacts = new CsvFormat(result, 0, ",", false, uniquekeys);
               }
            }
            else
            {
               // Writers without a POOL setting get an empty pool, so Close finds nothing to
               // import.
               m_poolContacts = new CsvFormat();
            }
         }
      }

      /// <summary>
      /// プール済みコンタクトを設定する
      /// </summary>
      private void SetPoolContact()
      {
         BlaynMailIndexManager indexManager = m_indexManager as BlaynMailIndexManager;
         // An empty pool makes no request, so Close sends nothing after every contact has already
         // been flushed.
         if (m_poolContacts.Count > 0)
         {
            indexManager.BlaynMailSession.Import("/contact/import/all", m_poolContacts.CSV);
            // Clear runs only after Import returns; if Import throws, the pooled rows stay.
            m_poolContacts.Clear();
         }
      }

      public override void DeleteAll()
      {
         BlaynMailIndexManager indexManager = m_indexManager as BlaynMailIndexManager;
         // A Delete setting of "List", in any case, removes contacts by id in pages of 100.
         // Otherwise, including when there is no writer setting, all contacts go through
         // DeleteDocuments with a null condition.
         if (indexManager.Settings.Writer != null && string.Compare(indexManager.Settings.Writer.Delete, "List", true) == 0)
         {
            DeleteContactList(indexManager, 100);
         }
         else
         {
            DeleteDocuments(null, null);
         }
      }

      public override void Close()
      {
         // Imports whatever is still pooled; contacts left in the pool below LimitPool are not
         // imported by this class without this call.
         SetPoolContact();
      }

      /// <summary>
      /// Collects every contact id page by page before deleting anything. With max 100 and 250
      /// contacts, pages of 100, 100 and 50 are read. With 200 contacts, a third, empty page ends
      /// the loop.
      /// </summary>
      private void DeleteContactList(BlaynMailIndexManager indexManager, int max)
      {
         int offset = 0;
         BlaynMailSearchContactListResponse response = null;
         var ids = new List<string>();
         do
         {
            response = indexManager.BlaynMailSession.SearchContactList(null, null, offset, max, false);
            for (int i = 0; i < response.Count; i++)
            {
               BlaynMailContactEnrty enrty = response.GetEntry(i);
               ids.Add(enrty.ContactId);
            }
            offset += response.Count;
         } while (max == response.Count);

         // The same ids go first to DeleteContactList and then to DeleteContactTrash.
         indexManager.BlaynMailSession.DeleteContactList(ids.ToArray());
         indexManager.BlaynMailSession.DeleteContactTrash(ids.ToArray());
      }
   }
}
