/*
 * Holds, as static read-only values, the names of the elements and attributes that the schema XML
 * uses, together with the schema format version. Callers can refer to these fields instead of
 * repeating string literals, so a name changes in one place. The nested classes only group the
 * values. They hold no mutable state and have no behaviour, so nothing depends on the order in
 * which members are used.
 */
using System;
using System.Xml.Serialization;
using Acme.Wattle.CodeGeneration.Common;
using Acme.Wattle.CodeGeneration.Generators.Schem;

namespace Acme.Wattle.CodeGeneration.Generators.Schem
{
    public static class XmlElementsSchemaModel
    {
        /// <summary>
        /// Groups schema-wide values that are not XML names.
        /// </summary>
        public static class Constants
        {
            /// <summary>
            /// Schema format version 1.0.0.0. The single static instance is shared by every caller,
            /// which is harmless because System.Version objects cannot be changed after
            /// construction.
            /// </summary>
            public static readonly Version Version = new Version(1, 0, 0, 0);
        }

        /// <summary>
        /// XML attributes used in schema.
        /// </summary>
        public static class Attributes
        {
            /// <summary>
            /// In this class each value is the same text as its field name, so the identifier shows
            /// what appears in the XML. The fields are static readonly rather than const, so they
            /// are not compile-time constants and cannot serve as switch case labels or attribute
            /// arguments.
            /// </summary>
            public static readonly String Version = "Version";
            public static readonly String Name = "Name";
            public static readonly String Index = "Index";
            public static readonly String IgnoreDbSize = "IgnoreDbSize";
            public static readonly String SequenceName = "SequenceName";
            public static readonly String IsQuotedName = "IsQuotedName";
            public static readonly String Type = "Type";
            public static readonly String IsNullableType = "IsNullableType";
            public static readonly String Storage = "Storage";
            public static readonly String IsNull = "IsNull";
            public static readonly String Size = "Size";
            public static readonly String Id = "Id";
            public static readonly String DeleteMode = "DeleteMode";
            public static readonly String Description = "Description";
            public static readonly String IsVersion = "IsVersion";
            public static readonly String IsCached = "IsCached";
            public static readonly String UpdateCacheOnEnumerator = "UpdateCacheOnEnumerator";
            public static readonly String IsPrepared = "IsPrepared";
            public static readonly String IsOverrideTableName = "IsOverrideTableName";
            public static readonly String UseHide = "UseHide";
            public static readonly String UpdateKey = "UpdateKey";
            public static readonly String UpdateMode = "UpdateMode";
            public static readonly String NotUseNew = "NotUseNew";
            public static readonly String IntefacesNamespaceName = "IntefacesNamespaceName";
            public static readonly String ImplementsNamespaceName = "ImplementsNamespaceName";
            public static readonly String CommonNamespaceName = "CommonNamespaceName";
            public static readonly String TestsNamespaceName = "TestsNamespaceName";
            public static readonly String MaxPageSize = "MaxPageSize";
            public static readonly String Where = "Where";
            public static readonly String Order = "Order";
            public static readonly string EvaluatedValue = "EvaluatedValue";
            public static readonly string UnitTestTimeout = "UnitTestTimeout";
            public static readonly string UnitTestCategory = "UnitTestCategory";
            public static readonly String IsGenerateMapperTestsNewGet = "IsGenerateMapperTestsNewGet";
            public static readonly String IsGenerateMapperTestsGetNextId = "IsGenerateMapperTestsGetNextId";
            public static readonly String IsGenerateMapperTestsBulkInsert = "IsGenerateMapperTestsBulkInsert";
            public static readonly String Level = "Level";
            public static readonly String PartitionsExpandInterface = "PartitionsExpandInterface";
        }

        /// <summary>
        /// Xml nodes used in schema.
        /// </summary>
        public static class Nodes
        {
            /// <summary>
            /// XML element names are case-sensitive, so a document must spell each node exactly as
            /// the value stored here, which is what gets compared, not the field name.
            /// </summary>
            public static readonly String Model = "Model";
            public static readonly String Mappers = "Mappers";
            public static readonly String Mapper = "Mapper";
            public static readonly String Available = "Available";
            public static readonly String Identity = "Identity";
            public static readonly String Revision = "Revision";
            /// <summary>
            /// Attributes.Storage holds the same text. XML keeps element names and attribute names
            /// separate, so one string can name both an element and an attribute without conflict.
            /// </summary>
            public static readonly String Storage = "Storage";
            public static readonly String AlternateKeys = "AlternateKeys";
            public static readonly String AlternateKey = "AlternateKey";
            public static readonly String Fields = "Fields";
            public static readonly String Field = "Field";
            public static readonly String CodeGeneration = "CodeGeneration";
            public static readonly string Query = "Query";
            public static readonly string Partitions = "Partitions";
            public static readonly string Collections = "Collections";
            public static readonly string Collection = "Collectiony";
        }
    }
}
