/*
 * Defines the data contracts for the applications and settings responses. Every contract uses the
 * empty namespace, so elements are read and written unqualified. An Application can nest child
 * applications, display flags, resource containers, setting file names and aggregation names. The
 * list types only fix the element name used for each item.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace AboutRestResponse.Applications
{
    [DataContract(Namespace = "", Name = "applications")]
    public class Application
    {
        [DataMember]
        public string app_id;

        [DataMember]
        public string app_title;

        [DataMember]
        public string app_comment;

        [DataMember]
        public string image;

        [DataMember]
        public List<Application> applications;

        [DataMember]
        public long document_count;

        [DataMember]
        public LibraryDisplayedStatus library_displayed_status;

        [DataMember]
        public string query_option;

        [DataMember]
        public ResourceContainerList sources;

        [DataMember]
        public SettingList settings;

        [DataMember]
        public AggregationList aggregations;

        /// <summary>
        /// Data contract serializers create instances without running constructors. These empty
        /// collections are therefore guaranteed only for objects built in code; a deserialized
        /// response that lacks a member leaves it null.
        /// </summary>
        public Application()
        {
            applications = new List<Application>();
            library_displayed_status = new LibraryDisplayedStatus();
            sources = new ResourceContainerList();
            settings = new SettingList();
            aggregations = new AggregationList();
        }
    }

    /// <summary>
    /// Each entry is serialized as a file element, although the member holding the list is named
    /// settings.
    /// </summary>
    [CollectionDataContract(ItemName = "file", Namespace = "")]
    public class SettingList : List<string>
    {

    }

    [CollectionDataContract(ItemName = "name", Namespace = "")]
    public class AggregationList : List<string>
    {

    }

    [DataContract(Namespace = "")]
    public class LibraryDisplayedStatus
    {
        [DataMember]
        public bool is_expanded_node;

        [DataMember]
        public bool is_hidden_node;

        [DataMember]
        public bool is_hidden_child_nodes;
    }

    [CollectionDataContract(ItemName = "resource_container", Namespace = "")]
    public class ResourceContainerList : List<ResourceContainer>
    {
    }

    [DataContract(Namespace = "")]
    public class ResourceContainer
    {
        [DataMember]
        public string name;

        [DataMember]
        public string image;
    }

    /// <summary>
    /// Unlike SettingList, which holds bare names, each item here carries app_id, name and the
    /// setting value, under a settings root element.
    /// </summary>
    [CollectionDataContract(ItemName = "item", Name = "settings", Namespace = "")]
    public class Settings : List<SettingItem>
    {

    }

    [DataContract(Namespace = "")]
    public class SettingItem
    {
        [DataMember]
        public string app_id;

        [DataMember]
        public string name;

        [DataMember]
        public string setting;
    }
}
