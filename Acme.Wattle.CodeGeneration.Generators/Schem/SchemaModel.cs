/*
 * In-memory schema of the mappers to generate, with XML round-tripping and a reflection-based
 * builder. FromXml parses text, requires the version attribute to equal
 * XmlElementsSchemaModel.Constants.Version, and reads each child Mappers element through
 * SchemaMappers.FromXml. ToXml writes the same layout, so the two must change together. FromType
 * builds a model with a single SchemaMappers from a type's SchemaMappersAttribute, adding a
 * SchemaMapper for each public nested type that carries SchemaMapperAttribute. Clone copies the
 * list and clones each entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Acme.Wattle.CodeGeneration.Common;
using Acme.Wattle.Primitives;

namespace Acme.Wattle.CodeGeneration.Generators.Schem
{
    public sealed class SchemaModel: ICloneable
    {
        /// <summary>
        /// Public mutable fields. ToXml throws if Description or Mappers is null, whereas FromXml
        /// and FromType set both.
        /// </summary>
        public List<SchemaMappers> Mappers;
        public string Description;

        private SchemaModel(SchemaModel schema) : this()
        {
            // Uses a new list so the copy and the source do not share it; each entry is copied
            // with SchemaMappers.Clone.
            Mappers = new List<SchemaMappers>();
            foreach (SchemaMappers mapper in schema.Mappers)
            {
                Mappers.Add(mapper.Clone());
            }

            Description = schema.Description;
        }

        public SchemaModel()
        {
            Mappers = new List<SchemaMappers>();
        }

        /// <summary>
        /// Typed wrapper over the explicit ICloneable.Clone, which runs the copy constructor.
        /// </summary>
        public SchemaModel Clone()
        {
            return (SchemaModel)((ICloneable)this).Clone();
        }

        object ICloneable.Clone()
        {
            return new SchemaModel(this);
        }


        public string ToXml()
        {
            var xDocument = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            var xModelElement = new XElement(XmlElementsSchemaModel.Nodes.Model);
            xDocument.Add(xModelElement);

            xModelElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Version, XmlElementsSchemaModel.Constants.Version.ToString()));

            // Null fields throw before any text is produced, so no partial document is returned.
            if (Description == null)
            {
                throw new InvalidOperationException($"Не определено поле 'Description' объекта '{GetType().Name}'.");
            }

            xModelElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, Description));

            if (Mappers == null)
            {
                throw new InvalidOperationException($"Не определено поле 'Mappers' объекта '{GetType().Name}'.");
            }

            var xMappers = new XElement(XmlElementsSchemaModel.Nodes.Mappers);
            xModelElement.Add(xMappers);

            foreach (SchemaMappers mapper in Mappers)
            {
                // Each entry becomes a child with the same element name as its container, which is
                // the name FromXml filters children by.
                var xMapper = new XElement(XmlElementsSchemaModel.Nodes.Mappers);
                xMappers.Add(xMapper);
                mapper.ToXml(xMapper);
            }

            var text = new StringBuilder();
            using var stringWriter = new StringWriter(text);
            // Saving through a StringWriter makes the declaration state the writer's UTF-16
            // encoding rather than the utf-8 given to XDeclaration.
            xDocument.Save(stringWriter, SaveOptions.None);
            return text.ToString();
        }

        public static SchemaModel FromXml(string xmlText)
        {
            if (xmlText == null)
            {
                throw new ArgumentNullException(nameof(xmlText));
            }

            var xDocument = XDocument.Parse(xmlText);
            var xModelElement = xDocument.ReadElement(XmlElementsSchemaModel.Nodes.Model);
            // Version equality compares every component, so "1.0" and "1.0.0" count as different
            // versions and the second is rejected.
            var version = new Version(xModelElement.ReadAttribute(XmlElementsSchemaModel.Attributes.Version).Value);
            if (XmlElementsSchemaModel.Constants.Version != version)
            {
                throw new InvalidOperationException($"Версия '{version}' не поддерживаеться.");
            }

            var schemaModel = new SchemaModel();
            XElement xMappers = xModelElement.ReadElement(XmlElementsSchemaModel.Nodes.Mappers);
            schemaModel.Mappers = new List<SchemaMappers>();
            // Reads only direct children with that element name, in document order, and ignores
            // other children.
            foreach (XElement xMapper in xMappers.Elements().Where(e => e.Name == XmlElementsSchemaModel.Nodes.Mappers))
            {
                schemaModel.Mappers.Add(SchemaMappers.FromXml(xMapper));
            }

            schemaModel.Description = xModelElement.ReadAttribute(XmlElementsSchemaModel.Attributes.Description).Value;
            return schemaModel;
        }

        public static readonly string FieldNameRevision = "Revision";
        public static readonly string FieldNameIdentity = "Id";

        public static SchemaModel FromType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Inherit is false, so only an attribute declared on the type itself counts; an
            // attribute inherited from a base class makes FromType throw.
            if (!type.IsDefined(typeof(SchemaMappersAttribute), false))
            {
                throw new InvalidOperationException($"Для типа '{type.AssemblyQualifiedName}' не определён атрибут '{typeof(SchemaMappersAttribute).AssemblyQualifiedName}'.");
            }
                
            var attSchemaMappers = type.GetCustomAttribute<SchemaMappersAttribute>(false);
                
            // Each namespace template first has the namespace placeholder replaced with the
            // attribute's Namespace, then the storage placeholder replaced with the storage name.
            var schemaMappers = new SchemaMappers
            {
                Storage = attSchemaMappers.Storage,
                CodeGeneration = new SchemaMappersCodeGeneration
                {
                    MappersCommonNamespaceName = attSchemaMappers.MappersCommonNamespaceName.Replace(SchemaMappersAttribute.PlaceHolderNamespaceName, attSchemaMappers.Namespace).Replace(SchemaMappersAttribute.PlaceHolderStorage, attSchemaMappers.Storage.ToString()),
                    MappersIntefacesNamespaceName = attSchemaMappers.MappersIntefacesNamespaceName.Replace(SchemaMappersAttribute.PlaceHolderNamespaceName, attSchemaMappers.Namespace).Replace(SchemaMappersAttribute.PlaceHolderStorage, attSchemaMappers.Storage.ToString()),
                    MappersImplementsNamespaceName = attSchemaMappers.MappersImplementsNamespaceName.Replace(SchemaMappersAttribute.PlaceHolderNamespaceName, attSchemaMappers.Namespace).Replace(SchemaMappersAttribute.PlaceHolderStorage, attSchemaMappers.Storage.ToString()),
                    MappersTestsNamespaceName = attSchemaMappers.MappersTestsNamespaceName.Replace(SchemaMappersAttribute.PlaceHolderNamespaceName, attSchemaMappers.Namespace).Replace(SchemaMappersAttribute.PlaceHolderStorage, attSchemaMappers.Storage.ToString()),
                    UnitTestCategoryName = attSchemaMappers.UnitTestCategoryName,
                    UnitTestTimeout = attSchemaMappers.UnitTestTimeout
                }
            };

            // Description starts as empty rather than null, so ToXml can save a model whose type
            // has no DescriptionAttribute.
            var schemaModel = new SchemaModel
            {
                Description = string.Empty,
                Mappers = new List<SchemaMappers>(1) { schemaMappers }
            };
                
            if (type.IsDefined(typeof(DescriptionAttribute), false))
            {
                var descriptionAttribute = type.GetCustomAttribute<DescriptionAttribute>(false);
                schemaModel.Description = descriptionAttribute.Description;
            }

            // GetNestedTypes() without flags returns only public nested types, so non-public
            // nested classes are skipped even if they carry SchemaMapperAttribute.
            foreach (Type nestedType in type.GetNestedTypes())
            {
                if (nestedType.IsDefined(typeof(SchemaMapperAttribute)))
                {
                    // The storage is passed both to SetSchema and to CreateSchema, so both steps
                    // see the attribute's storage.
                    SchemaMapper schemaMapper = SchemaMapperBuilder.New()
                       .SetSchema(schemaMappers.Storage)
                       .Configure(nestedType)
                       .CreateSchema(schemaMappers.Storage);
                    schemaMappers.Mappers.Add(schemaMapper);
                }
            }

            return schemaModel;
        }
    }
}
