/*
 * Presents one contact as a searchable document in one of three forms: a list of fields added one
 * by one, a contact entry from a contact list search, or one CSV row paired with header mapping
 * items whose Hint gives each item's column. Only the first constructor creates m_fields. While
 * m_fields is non-null, Get and Fields read that list. Otherwise they translate between document
 * field names and source field names through the index manager, reading the entry when one was
 * given and the CSV row when not.
 */
using System.
   Collections.
   Generic;
using AboutPlugin;
using AboutIndexManager;
using AboutUtil;

namespace AboutBlaynMail
{
   public class BlaynMailDocument : SimpleDocument
   {
      protected BlaynMailIndexManager m_indexManager;
      protected List<IAboutField> m_fields;
      protected BlaynMailContactEnrty m_entry;
      /// <summary>
      /// One CSV row, read by position through the Hint of the items in m_header.
      /// </summary>
      protected string[] m_cvsFields;
      /// <summary>
      /// Header mapping items shared by every row of one response; each item's Hint is a column
      /// index into m_cvsFields.
      /// </summary>
      protected List<BlaynMailFieldMappingItem> m_header;

      public BlaynMailDocument(BlaynMailIndexManager
                                  indexManager)
         : base(
            indexManager)
      {
         m_indexManager =
            indexManager;
         // Only this constructor creates the list, which is what routes Get and Fields to it and
         // lets Add store fields.
         m_fields =
            new List<IAboutField>();
      }

      public
         BlaynMailDocument(BlaynMailIndexManager indexManager,
                           string[] fields,
                           List<BlaynMailFieldMappingItem> header) : base(indexManager)
      {
         m_indexManager = indexManager;
         m_cvsFields = fields;
         m_header = header;
      }

      public
         BlaynMailDocument(BlaynMailIndexManager indexManager,
                           BlaynMailContactEnrty
                              entry)
         : base(indexManager)
      {
         m_indexManager =
            indexManager;
         m_entry = entry;
      }

      #region

      /// <summary>
      /// Returns null whenever the field is absent. With a list, the first field whose name matches
      /// wins. Otherwise the name is mapped to its source name, where null or empty means unmapped,
      /// and is read from the entry or from the CSV column named by the matching header item's
      /// Hint. For example, a header item with Hint 3 returns m_cvsFields[3].
      /// </summary>
      public override
         string Get(string name)
      {
         if (m_fields !=
             null)
         {
            IAboutField field =
               m_fields.Find(
                  f => f.Name == name);
            return field ==
                   null
                      ? null
                      : field.Value;
         }
         else
         {
            string
            orgName =
               m_indexManager
                  .GetSourceFieldName
                  (name);
            if
               (string.IsNullOrEmpty(orgName))
            {
               return null;
            }
            else
            {
               if
                  (m_entry !=
                   null)
               {
                  object
                  value =
                     m_entry.Get(
                        orgName);
                  // Entry values are objects and are turned into strings here; a null value stays
                  // null.
                  return value ==
                         null
                            ? null
                            : value.ToString();

               }
               else
               {
                  var item = m_header
                        .Find(
                           f =>
                              f.Name ==
                              orgName);
                  return item ==
                         null
                            ? null
                            : m_cvsFields
                                 [
                                    item
                                       .
                                       Hint];
               }
            }
         }
      }

      public override
         List<IAboutField>
         Fields
         {
         get
         {
            if
               (m_fields !=
                null) return
                              m_fields;

            // Built fresh on each call, so changes made to the returned list are not kept by the
            // document.
            var returnFields =
               new List<IAboutField>();
            if (m_entry != null)
            {
               int count = m_entry.Count;
               for (int i = 0; i < count; i++)
               {
                  // Source keys with no document field name are left out of the list.
                  KeyValuePair<string, string> pair = m_entry.GetKeyValue(i);
                  var documentName = m_indexManager.GetDocumentFieldName(pair.Key);
                  if (documentName != null)
                  {
                     var field = new SimpleFiled(m_indexManager, documentName, pair.Value, DocumentField.FieldStore.YES, DocumentField.FieldIndex.YES, false);
                     returnFields.Add(field);
                  }
               }
            }
            else
            {
               // Hint is the CSV column of a header item. Empty cells are omitted from the field list.
               for (int i = 0; i < m_header.Count; i++)
               {
                  string contactName = m_header[i].Name;
                  if (contactName != null && !string.IsNullOrEmpty(contactName) && !string.IsNullOrEmpty(m_cvsFields[m_header[i].Hint]))
                  {
                     // Mapping runs the opposite way from Get, from source name to document field
                     // name; unmapped columns are dropped.
                     var documentName = m_indexManager.GetDocumentFieldName(contactName);
                     if (documentName != null)
                     {
                        var field = new SimpleFiled(m_indexManager, documentName, m_cvsFields[m_header[i].Hint], DocumentField.FieldStore.YES, DocumentField.FieldIndex.YES, false);
                        returnFields.Add(field);
                     }
                  }
               }
            }
            return
               returnFields;
         }
      }

      /// <summary>
      /// Returns exactly one field on every call, even when Get yields null, so a missing name
      /// gives a one-element list holding a null value.
      /// </summary>
      public override
         List<IAboutField>
         GetFields
            (string name)
      {
         List
         <IAboutField>
         fields =
            new
            List
            <IAboutField>();
         var
         field =
            new
            SimpleFiled
            (m_indexManager,
             name,
             Get(name),
             DocumentField.FieldStore
                .YES,
             DocumentField.FieldIndex
                .YES,
             false);
         fields.Add(field);
         return
            fields;
      }

      /// <summary>
      /// Fields whose Store is NO are dropped without notice, so only stored fields reach m_fields
      /// and later Get and Fields.
      /// </summary>
      public override void
         Add
            (IAboutField field)
      {
         if
            (field.Store ==
             DocumentField.FieldStore
                .NO)
         {
            return;
         }
         m_fields
            .Add
            (field);
         return;
      }

      /// <summary>
      /// No binary files are attached to these documents; each call returns a new empty list.
      /// </summary>
      public override
         List
         <IAboutBinaryFile>
         GetFiles()
      {
         var
         files =
            new
            List
            <IAboutBinaryFile>();

         return
            files;
      }

      #endregion
   }
}
