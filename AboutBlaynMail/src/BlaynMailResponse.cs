/*
 * Wraps one page of contact search results as documents, built either from CSV text or from a
 * contact list response. For CSV text, the first row is the header. Each column title is matched
 * to a mapping item by its Text, the item's Hint is set to that column's index, and every later
 * row becomes a document sharing this header list. The query, order, page size and reverse flag
 * are kept so that setting StartIndex can run the search again at a new offset and replace
 * Documents with that page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using
System.Text;
using System.Xml.XPath;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using AboutPlugin;

namespace
AboutBlaynMail
{
   public class BlaynMailResponse : IAboutResponse
   {
      protected int m_startIndex;
      protected BlaynMailIndexManager m_indexManager;
      /// <summary>
      /// Order, page size and reverse flag are kept only to repeat the search when StartIndex
      /// changes.
      /// </summary>
      protected string m_order;
      protected int m_max;
      protected bool m_reverse;
      /// <summary>
      /// Header items for CSV responses; they are found in Settings.MappingItems and have their
      /// Hint set in place.
      /// </summary>
      protected List<BlaynMailFieldMappingItem> m_header;

      public BlaynMailResponse(BlaynMailIndexManager indexManager, string blaynResponse,
                               int numFound, string query,
                               int offset, string order, int max, bool reverse)
      {
         m_indexManager = indexManager;
         NumFound = numFound;

         QueryString = query;
         m_startIndex = offset;
         m_order = order;
         m_max = max;
         m_reverse = reverse;

         CreateDocumentsFromResponse(blaynResponse);
      }

      public
         BlaynMailResponse(BlaynMailIndexManager indexManager,
                           BlaynMailSearchContactListResponse
                              blaynResponse,
                           int numFound, string query, int offset, string order, int max, bool reverse)
      {
         m_indexManager = indexManager;
         NumFound = numFound;

         QueryString = query;
         m_startIndex = offset;
         m_order = order;
         m_max = max;
         m_reverse = reverse;

         CreateDocumentsFromResponse(blaynResponse);
      }

      private void CreateDocumentsFromResponse(String blaynResponse)
      {
         Documents = new List<IAboutDocument>();
         // A null response leaves an empty Documents list.
         if (blaynResponse == null) return;

         StringReader
         reader =
            new
            StringReader(blaynResponse);

         using
            (TextFieldParser parser = new
             TextFieldParser(reader))
         {
            // TextFieldParser handles quoted fields, so a quoted value that contains a comma stays
            // one field.
            parser.Delimiters = new string[] {","};
            parser
               .TextFieldType = FieldType.Delimited;

            string[] fields = parser.ReadFields
                                 ();
            // Empty text yields no header and no documents.
            if (fields ==
                null) return;

            List<String> csvHeader = fields.ToList
                                        ();

            m_header =
               new
               List<BlaynMailFieldMappingItem>();
            foreach (string
                     text in csvHeader)
            {
               // Columns whose title matches no mapping item's Text are skipped, so no document
               // can read them.
               BlaynMailFieldMappingItem
               mappingItem =
                  m_indexManager.Settings.MappingItems.Find
                     (f => f.Text == text);
               if
                  (mappingItem != null)
               {
                  // IndexOf returns the first match, so repeated titles all point at the first
                  // column. For example, header "A,B,A" gives A the Hint 0, and A is added to
                  // m_header twice.
                  mappingItem.Hint =
                     csvHeader.IndexOf(text);
                  m_header.Add(mappingItem);
               }
            }

            while
            ((fields = parser.ReadFields())
             !=
             null)
            {
               // Each row keeps its own array but shares m_header, so all rows read their columns
               // through the same Hint values.
               var doc =
                  new BlaynMailDocument
                     (m_indexManager, fields, m_header);
               Documents.Add(doc);
            }


            reader.Close();
            reader.Dispose();
         }
      }

      private void CreateDocumentsFromResponse(
         BlaynMailSearchContactListResponse blaynResponse)
      {
         // Replaces any earlier Documents, which is how a StartIndex change swaps in the new page.
         Documents = new List<IAboutDocument>();
         if (blaynResponse == null) return;

         for (int
              i = 0; i < blaynResponse.Count; i++)
         {
            BlaynMailContactEnrty
            entry = blaynResponse.GetEntry
                                    (i);
            var doc =
               new BlaynMailDocument
                  (m_indexManager, entry);
            Documents.Add(doc);
         }
      }

      #region IAboutResponse 群

      public virtual
         List<IAboutDocument>
         Documents { get; protected set; }

      public virtual int NumFound { get;
                                    protected set; }

      public int StartIndex
      {
         get { return
                  m_startIndex; }
         set
         {
            // The valid range is 0 to NumFound - 1. With NumFound 25, the value 24 is accepted and
            // 25 throws.
            if (value <
                0 || value >= NumFound)
            {
               throw
                  new
                  Exception
                     ("指定した開始位置が不正です。");
            }
            // Setting the current value again does nothing and makes no search.
            if (m_startIndex
                != value)
            {
               BlaynMailSearchContactListResponse
               response =
                  m_indexManager
                     .BlaynMailSession.SearchContactList
                     (QueryString,
                      m_order,
                      value,
                      m_max,
                      m_reverse);
               // m_startIndex changes only after the search returns; if the search throws, the old
               // index and documents stay.
               CreateDocumentsFromResponse
                  (response);
               m_startIndex = value;
            }
         }
      }

      /// <summary>
      /// Status and QTime are not assigned in this class, so they keep the int default of 0 unless
      /// a subclass sets them.
      /// </summary>
      public virtual int Status { get;
                                  protected set; }
      public virtual int QTime { get;
                                 protected set; }
      public virtual string QueryString { get;
                                          protected
                                             set; }

      #endregion
   }
}
