/*
 * Checks the schema model on its own, without the generators. It covers the XML round trip of the
 * Data schema file, how deep Clone copies go, and the element path given in read errors. It also
 * builds a model from attributed nested classes with SchemaModel.FromType, then compares its
 * storage, identity, revision and field settings and its XML round trip.
 */
using System;
using System.IO;
using System.Linq;
using Acme.Wattle.CodeGeneration.Common;
using Acme.Wattle.CodeGeneration.Generators;
using Acme.Wattle.CodeGeneration.Generators.Schem;
using Acme.Wattle.Primitives.ComplexIdentity;
using Xunit;

namespace Acme.Wattle.CodeGeneration.Tests;

public class SchemaModelTests
{
    /// <summary>
    /// This is the same file the generator tests run on, so changing it affects both test classes.
    /// </summary>
    private static readonly string SchemaText = File.ReadAllText(GeneratedSources.SchemaPath);

    [Fact]
    public void SchemaFileReadsAndWritesBackToTheSameText()
    {
        var xml = SchemaModel.FromXml(SchemaText).ToXml();

        // Only line endings are normalised, and one newline is added after the ToXml output. The
        // file must therefore match ToXml's indentation and attribute order and end with exactly
        // one newline.
        Assert.Equal(SchemaText.ReplaceLineEndings(), xml.ReplaceLineEndings() + Environment.NewLine);
        // A second round trip must give the same text, so reading and writing again changes
        // nothing.
        Assert.Equal(xml, SchemaModel.FromXml(xml).ToXml());
    }

    [Fact]
    public void CloneSharesNoListWithTheSource()
    {
        var source = SchemaModel.FromXml(SchemaText);
        var clone = source.Clone();

        // Changes the clone at each nesting level: a field's key list, the field list, the
        // collections, the identity partitions and the second group's mapper list. This assumes
        // the file has two groups and at least two fields in the first mapper.
        clone.Mappers[0].Mappers[0].Fields[0].AlternateKeys.Clear();
        clone.Mappers[0].Mappers[0].Fields.RemoveAt(1);
        clone.Mappers[0].Mappers[0].Collections.Clear();
        ((SchemaMapperIdentityFieldStoragePostgreSql)clone.Mappers[0].Mappers[0].IdentityField.Storage).Partitions.Level = Level.Three;
        clone.Mappers[1].Mappers.Clear();

        // The source must still serialise exactly as a fresh read does, so none of those lists or
        // storage objects can be shared with the clone.
        Assert.Equal(SchemaModel.FromXml(SchemaText).ToXml(), source.ToXml());
    }

    [Fact]
    public void MissingRequiredAttributeNamesTheElementPath()
    {
        // If this text is not found, Replace changes nothing, no exception is thrown, and the test
        // fails at Assert.Throws.
        var text = SchemaText.Replace("<Storage Name=\"Customers\" />", "<Storage />");

        var exception = Assert.Throws<InvalidOperationException>(() => SchemaModel.FromXml(text));

        Assert.Contains("'Name'", exception.Message);
        // The path is built from the element's ancestors, from the root down, with one slash
        // before each local name.
        Assert.Contains("/Model/Mappers/Mappers/Mapper/Storage", exception.Message);
    }
}

public class SchemaFromAttributesTests
{
    /// <summary>
    /// Uses %ObjectName% placeholders in the table and sequence names, plus explicit PostgreSQL,
    /// revision and available-field settings, so that each can be checked after building.
    /// </summary>
    [SchemaMappers(SchemaMapperStorage.PostgreSql, Namespace = "Shop")]
    public static class ShopSchema
    {
        [SchemaMapper(MapperId = "6f1c2a8e-0b3d-4c55-9a7e-1d2f3a4b5c60", Name = "order", Description = "Заказ.", DbTableName = "%ObjectName%s", DeleteMode = SchemaMapperDeleteMode.Hide)]
        [SchemaMapperPostgreSql(IsQuotedName = true)]
        [SchemaMapperIdentityField(DbSequenceName = "%ObjectName%_seq")]
        [SchemaMapperIdentityFieldPostgreSql(PartitionsLevel = Level.Two)]
        [SchemaMapperRevisionField(IsVersion = true, DbColumnName = "row_version")]
        [SchemaMapperAvailableField]
        [SchemaMapperAlternateKey("Number", "Номер заказа")]
        public class Order
        {
            [SchemaMapperField<string>(Description = "Номер.", DbSize = 20, Where = true)]
            [SchemaMapperFieldAlternateKey("Number", 0, false)]
            public string Number = "";

            [SchemaMapperField<string>(Description = "Сумма прописью.", DbColumnTypeName = "Text", DbColumnName = "total_text")]
            public string TotalText { get; set; } = "";
        }
    }

    /// <summary>
    /// The object-typed field is the reason this class is rejected, and the error must name that
    /// member.
    /// </summary>
    [SchemaMappers(SchemaMapperStorage.SqlServer)]
    public static class BadSchema
    {
        [SchemaMapper(Name = "blob")]
        public class Blob
        {
            [SchemaMapperField<object>]
            public object Value = new();
        }
    }

    [Fact]
    public void SchemaIsBuiltFromTheAttributedClass()
    {
        var model = SchemaModel.FromType(typeof(ShopSchema));

        var group = Assert.Single(model.Mappers);
        // The implements namespace is built from Namespace "Shop" with
        // ".Generated.PostgreSql.Implements" added.
        Assert.Equal("Shop.Generated.PostgreSql.Implements", group.CodeGeneration.MappersImplementsNamespaceName);
        var mapper = Assert.Single(group.Mappers);
        Assert.Equal(("order", SchemaMapperDeleteMode.Hide), (mapper.Name, mapper.DeleteMode));
        var storage = (SchemaMapperStoragePostgreSql)mapper.Storage;
        // The placeholder takes the mapper name, so "%ObjectName%s" with "order" gives "orders".
        Assert.Equal(("orders", true), (SchemaMapperBuilder.BuildDbTableName(mapper.Name, storage.Name), storage.IsQuotedName));
        var identity = (SchemaMapperIdentityFieldStoragePostgreSql)mapper.IdentityField.Storage;
        // With no column name set, the identity column is "Id". "%ObjectName%_seq" becomes
        // "order_seq", and the partition level comes from the PostgreSQL identity attribute.
        Assert.Equal(("Id", "order_seq", Level.Two), (SchemaMapperBuilder.BuildDbColumnName("Id", identity.Name), SchemaMapperBuilder.BuildDbSequenceName(mapper.Name, identity.SequenceName), identity.Partitions.Level));
        Assert.True(mapper.RevisionField.IsVersion);
        Assert.Equal("row_version", ((SchemaMapperRevisionFieldStoragePostgreSql)mapper.RevisionField.Storage).Name);
        Assert.Equal(typeof(bool), mapper.AvailableField.Type);

        var number = (SchemaMapperFieldStoragePostgreSql)mapper.Fields[0].Storage;
        // The column name falls back to the member name, and a string with DbSize 20 maps to
        // Varchar of size 20.
        Assert.Equal(("Number", LocalNpgsqlDbType.Varchar, 20), (SchemaMapperBuilder.BuildDbColumnName(mapper.Fields[0].Name, number.Name), number.Type, number.Size));
        Assert.True(mapper.Fields[0].Query.Where);
        Assert.Equal(("Number", 0, false), mapper.Fields[0].AlternateKeys.Select(k => (k.Name, k.Index, k.IgnoreDbSize)).Single());
        var total = (SchemaMapperFieldStoragePostgreSql)mapper.Fields[1].Storage;
        Assert.Equal(("total_text", LocalNpgsqlDbType.Text), (total.Name, total.Type));
        // A field whose attribute sets no Where gets no Query object at all, so code that reads
        // Query must handle null.
        Assert.Null(mapper.Fields[1].Query);
        Assert.Equal("Номер заказа", Assert.Single(mapper.AlternateKeys).Description);

        var xml = model.ToXml();
        // A model built from attributes must also survive the XML round trip unchanged.
        Assert.Equal(xml, SchemaModel.FromXml(xml).ToXml());
    }

    [Fact]
    public void TypeWithoutSchemaMappersAttributeIsRejected()
    {
        // The nested Order class has mapper attributes but no SchemaMappersAttribute, and the
        // error names the missing attribute.
        var exception = Assert.Throws<InvalidOperationException>(() => SchemaModel.FromType(typeof(ShopSchema.Order)));

        Assert.Contains(nameof(SchemaMappersAttribute), exception.Message);
    }

    [Fact]
    public void MemberOfAnUnsupportedTypeIsNamedInTheError()
    {
        var exception = Assert.Throws<InvalidOperationException>(() => SchemaModel.FromType(typeof(BadSchema)));

        Assert.Contains("'Value'", exception.Message);
    }
}
