/*
 * Defines the data contracts for index search and aggregation responses, all in the empty
 * namespace. A SearchResult carries the matching documents, the metadata of the query that
 * produced them, and values for requesting the next page. Each IndexDocument holds its fields as
 * name/value pairs. Constructors pre-create nested collections, so objects built in code never
 * start with those members null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AboutRestResponse.Indexes
{
    [DataContract(Name = "aggregation_result", Namespace = "")]
    public class AggregationResult
    {
        [DataMember]
        public string app_id;

        [DataMember]
        public string type;

        [DataMember]
        public Indexes indexes;

        public AggregationResult()
        {
            indexes = new Indexes();
        }
    }


    [DataContract(Namespace = "")]
    public class IndexField
    {
        [DataMember]
        public string name;

        [DataMember]
        public string value;
    }

    /// <summary>
    /// Serialized as a fields element with one item per name/value pair; being a list, it can hold
    /// the same field name more than once.
    /// </summary>
    [CollectionDataContract(ItemName = "item", Name = "fields", Namespace = "")]
    public class IndexFields : List<IndexField>
    {
    }

    [DataContract(Namespace = "")]
    public class IndexDocument
    {
        [DataMember]
        public string id;

        [DataMember]
        public string alert_icon;

        [DataMember]
        public IndexFields fields;

        public IndexDocument()
        {
            fields = new IndexFields();
        }
    }

    /// <summary>
    /// Each document is one item element under an indexes root, shared by search and aggregation
    /// results.
    /// </summary>
    [CollectionDataContract(ItemName = "item", Name = "indexes", Namespace = "")]
    public class Indexes : List<IndexDocument>
    {
    }

    [DataContract(Namespace = "")]
    public class SearchMetadata
    {
        [DataMember]
        public string app_id;

        [DataMember]
        public string document_source;

        [DataMember]
        public string text;

        [DataMember]
        public string sort;

        [DataMember]
        public bool reverse;

        [DataMember]
        public string query_string;

        [DataMember]
        public int start_index;

        [DataMember]
        public int page;

        [DataMember]
        public string url;

        [DataMember]
        public FieldList fields;

        public SearchMetadata()
        {
            fields = new FieldList();
        }
    }

    [CollectionDataContract(ItemName = "name", Namespace = "")]
    public class FieldList : List<string>
    {
    }


    [DataContract(Name = "result", Namespace = "")]
    public class SearchResult : IDisposable
    {
        [DataMember]
        public int searched_total_count;

        [DataMember]
        public Indexes indexes;

        [DataMember]
        public SearchMetadata search_metadata;

        [DataMember]
        public bool next_result;

        [DataMember]
        public int next_start_index;

        [DataMember]
        public int next_page;

        [DataMember]
        public string next_url;

        public SearchResult()
        {
            indexes = new Indexes();
            search_metadata = new SearchMetadata();
        }

        /// <summary>
        /// Only empties the document list; search_metadata and the paging values are kept, and
        /// nothing unmanaged is released.
        /// </summary>
        public void Dispose()
        {
            indexes.Clear();
        }
    }
}
