/*
 * Plain data holders that describe a joined search: a log index plus master indexes, each with its
 * searched field names, and for each master an optional join keyword and the fields that link it
 * to another source. A fixed MqlQuery, when set, replaces query translation.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization ;
using AboutPlugin ;

namespace AboutIndexManager
{
    public class ComplexIndexManagerSettings
    {
        public bool IsOutputStopWatch;
        public ComplexSetting ComplexSetting;
        public BaseQueryType BaseQueryType;
        public String MqlQuery;
    }

    public class ComplexSetting
    {
        public RelationIndex LogIndex;
        public List<RelationIndex> Indexes;
    }

    public class RelationIndex
    {
        public String Name;
        public RelationIndex.MappingDataSource MappingDataSourceSetting;
        public String DefaultField;
        public Int32 Rows;
        public String Path;
        public PluginModule Module ;
        public List<SearchedField> SearchedFields;
        public String JoinTerm;

        /// <summary>
        /// Yields the join condition Name.Field = owning index Name.OwnField.
        /// </summary>
        public class MappingDataSource
        {
            public String Name;
            public String Field;
            public String OwnField;
        }
    }

    public class SearchedField
    {
        public String Name;
    }
}
