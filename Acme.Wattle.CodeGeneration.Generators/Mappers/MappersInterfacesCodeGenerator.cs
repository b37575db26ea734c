using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Acme.Wattle.CodeGeneration.Common;
using Acme.Wattle.CodeGeneration.Generators.Schem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Acme.Wattle.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор описаний классов мапперов.
    /// </summary>
    public class MappersInterfacesCodeGenerator: IMappersCodeGenerator
    {
        /// <summary>
        /// Output buffer for all private helpers. They return nothing and append in place, so the
        /// order in which DoGenerate calls them is exactly the order of the text in the generated
        /// file. It is kept as an instance field rather than passed as a parameter, which is why
        /// every Generate* and Write* helper is an instance method while GetAlternateKeys,
        /// GetCollections and GetUpdateKeySchemaMapperField can be static.
        /// </summary>
        private StringBuilder m_text;

        /// <summary>
        /// Генерация вспомогательного кода по заданной схеме.
        /// </summary>
        /// <param name="context">Контекст для добавления исходных текстов генерируемых классов.</param>
        /// <param name="fileName">Имя файла который будет содержать сгенерированные описания классов.</param>
        /// <param name="schemaModel">Схема моделей.</param>
        public void Generate(
            SourceProductionContext context,
            string fileName,
            SchemaModel schemaModel)
        {
            // Only the first mapper set of the schema is turned into source. The whole output goes
            // into one file under the given name.
            var text = DoGenerate(schemaModel.Mappers[0]);

            // The text is added as UTF-8 because the generated comments and descriptions contain
            // non-ASCII text.
            context.AddSource(fileName, SourceText.From(text, Encoding.UTF8));
        }

        private string DoGenerate(SchemaMappers schemaMappers)
        {
            // Generate reads Mappers[0] before calling this method, so an empty mapper list fails
            // there on the index. Only a null entry in that list reaches this check.
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            // The builder is shared by all the helper methods and is valid only during one
            // DoGenerate call. Running two generations at once on the same instance would
            // interleave their output.
            m_text = new StringBuilder();

            // The header is a plain block comment. The generator's own runtime type name is
            // written into it through GetType, so a derived class would put its own name there
            // instead.
            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Интерфейсы мапперов.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Генератор - " + this.GetType().FullName);
            m_text.AppendLine("*");
            m_text.AppendLine("*/");
            m_text.AppendLine();
            // The generated file turns on nullable annotations itself, because the record types
            // use "?" reference types. CS8618 is suppressed since record members are filled by
            // "required" initializers or by deserialization rather than by constructors.
            m_text.AppendLine("#nullable enable");
            m_text.AppendLine("#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider adding the 'required' modifier or declaring as nullable.");
            m_text.AppendLine();

            // The PostgreSQL mappers namespace is imported only if at least one mapper expands its
            // interface with partitions. Otherwise that using would name a namespace that is never
            // needed.
            var generatePartitions = false;


            // This first pass over all mappers only sets the flag that controls the imports.
            // Nothing is written to the builder during the scan.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                var schemaMapperIdentityFieldStoragePostgreSql = schemaMapper.IdentityField.Storage as SchemaMapperIdentityFieldStoragePostgreSql;

                // The first matching mapper is enough, so the scan stops there. Non-PostgreSQL
                // storage casts to null and is treated as "no partitions".
                if (schemaMapperIdentityFieldStoragePostgreSql?.Partitions?.PartitionsExpandInterface == true)
                {
                    generatePartitions = true;
                    break;
                }
            }


            // The imports are written once before the namespace opens, so the list is the same for
            // every mapper in the file. Only the PostgreSql entry depends on the scan above; every
            // other namespace is listed whatever the schema contains.
            m_text.Append(new UsingBuilder()
                .Add("System")
                .Add("System.Collections.Generic")
                .Add("System.Diagnostics.CodeAnalysis")
                .Add("System.Threading")
                .Add("System.Threading.Tasks")
                .Add("MessagePack")
                .Add("MessagePack.Formatters")
                .Add("Acme.Wattle.Mappers.Interfaces")
                .Add("Acme.Wattle.Mappers")
                .Add("Acme.Wattle.Mappers.Primitives")
                .Add("Acme.Wattle.DomainObjects.Interfaces")
                .Add("Acme.Wattle.Mappers.PostgreSql", generatePartitions)
                .Add("System.Runtime.Serialization")
                .Add("System.Runtime.CompilerServices")
                .Release());

            m_text.AppendLine("");
            // Warning 1591 is suppressed for the public members that get no doc comment, such as
            // the display-name dictionary and GetDisplayName.
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine("");
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            // The namespace name is taken from the settings and written unchanged, with no check
            // on its content.
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersIntefacesNamespaceName);
            m_text.AppendLine("{");

            // The records and the constants must sit in the same namespace as the interfaces,
            // because the attributes and signatures refer to them by simple name.
            GenerateMappersDtos(schemaMappers);
            // The constants are written after the records, yet the record attributes refer to
            // WellknownMappersAsText by name. This works because C# resolves such references
            // regardless of where in the file the declarations appear.
            GenerateMappersConstants(schemaMappers);

            // One interface per mapper, in schema order. Each call validates that mapper's update
            // key, identity storage, alternate keys and collections. The first mapper that fails
            // aborts generation of the whole file, and nothing is added to the output context.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                GenerateMapperInterface(schemaMapper);
            }

            m_text.AppendLine("}");

            // All sections are now in the builder. Converting to a string before clearing the
            // field lets the text outlive the builder reference.
            var result = m_text.ToString();

            // The builder is released after use, so any helper called outside DoGenerate would hit
            // a null builder.
            m_text = null;

            return result;
        }

        /// <summary>
        /// Only DateTime and DateTime? get a dedicated MessagePack formatter attribute. For any
        /// other type this returns null, and the caller then emits no attribute.
        /// </summary>
        private string GetMessagePackFormatter(Type type)
        {
            // The match is exact Type equality. A different date type such as DateTimeOffset does
            // not match, so a field of that type gets no formatter attribute.
            if (type == typeof(DateTime))
            {
                return ("[MessagePackFormatter(typeof(MessagePackFormatterForDateTime))]");
            }

            if (type == typeof(DateTime?))
            {
                return ("[MessagePackFormatter(typeof(MessagePackFormatterForDateTimeNullable))]");
            }

            return (null);
        }

        /// <summary>
        /// GenerateMappersDtos uses this to decide the select record's base types and to find the
        /// field that backs IMapperDtoUpdateKey. GenerateMapperInterface applies the same two rules
        /// in its own loop instead of calling this method, so any change to the rules has to be
        /// made in both places for the record and the interface to agree.
        /// </summary>
        private static SchemaMapperField GetUpdateKeySchemaMapperField(SchemaMapper schemaMapper)
        {
            // Returns null when no field is marked as the update key. At most one field may be
            // marked, and it must be typed byte[].
            SchemaMapperField fieldOfUpdKey = null;

            foreach (var field in schemaMapper.Fields)
            {
                // Fields are scanned in schema order. The duplicate message therefore names the
                // earlier marked field as the one already defined, next to the mapper's
                // description and Id.
                if (field.UpdateKey)
                {
                    if (fieldOfUpdKey != null)
                    {
                        throw new InvalidOperationException($"Для маппера '{schemaMapper.Description}' [{schemaMapper.Id}] уже определено поле для хранения данных ключа обновления ('{fieldOfUpdKey.Description}' [{fieldOfUpdKey.Name}]).");
                    }

                    fieldOfUpdKey = field;

                    // The type check runs after the field is recorded, so the duplicate check
                    // above catches a second update-key field even when the first one had the
                    // wrong type.
                    if (fieldOfUpdKey.Type != typeof(byte[]))
                    {
                        // The message gives the assembly-qualified name of the declared type
                        // beside that of byte[], so the mismatch can be read directly from the
                        // exception text.
                        throw new InvalidOperationException($"Для маппера '{schemaMapper.Description}' [{schemaMapper.Id}] определено поле для хранения данных ключа обновления ('{fieldOfUpdKey.Description}' [{fieldOfUpdKey.Name}]) с недопустимым типом '{fieldOfUpdKey.Type.AssemblyQualifiedName}'. Ожидается тип '{typeof(byte[]).AssemblyQualifiedName}'.");
                    }
                }
            }

            // A null result means the mapper has no update key. In that case the select record
            // implements neither IMapperDtoUpdateKey nor its explicit UpdateKey member.
            return (fieldOfUpdKey);
        }


        /// <summary>
        /// Writes up to four record classes per mapper, in four passes over all mappers. The passes
        /// emit, in order: create records, select records, update records for mappers with a
        /// revision field, and delete records for the DeleteReal and DeleteLogic modes. Because the
        /// output is grouped by kind rather than by mapper, every create record comes before any
        /// select record. Each record carries an attribute that identifies its mapper through the
        /// WellknownMappersAsText constant.
        /// </summary>
        private void GenerateMappersDtos(SchemaMappers schemaMappers)
        {
            foreach (var mapper in schemaMappers.Mappers)
            {
                m_text.AppendLine("    /// <summary>");
                m_text.AppendLine("    /// Класс данных состояния нового доменного объекта.");
                m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", mapper.Description));
                m_text.AppendLine("    /// </summary>");
                m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
                // The attribute argument refers to a constant rather than a string literal. Both
                // names come from GetPublicFieldName applied to the same mapper name, so the
                // attribute and the constant always agree.
                m_text.AppendLine("    [MapperDtoCreate(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(mapper.Name) + ")]");
                // The class is sealed and partial, so hand-written members can be added in another
                // file but the class cannot be inherited. Its name comes from
                // GetMapperNewDtoTypeName, the same helper the interface uses for the New and
                // BulkInsert signatures, which keeps the record and those methods in step.
                m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(mapper.Name) + " : IMapperDto");
                m_text.AppendLine("    {");
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Идентити.");
                m_text.AppendLine("        /// </summary>");
                // Identity is a required auto-property and all other members are required public
                // fields. An object initializer that omits any of them will not compile, so every
                // create record must supply an identity.
                m_text.AppendLine("        public required long " + SchemaModel.FieldNameIdentity + " { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                m_text.AppendLine("");

                // Mappers in Hide mode must declare an availability field, which becomes a
                // required member of the create record. If it is missing, generation stops with an
                // exception.
                if (mapper.DeleteMode == SchemaMapperDeleteMode.Hide)
                {
                    if (mapper.AvailableField == null)
                    {
                        throw new InvalidOperationException($"Для маппера '{mapper.Description}' [{mapper.Id}] не определено поле для сокрытия записей.");
                    }

                    m_text.AppendLine("        /// <summary>");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", mapper.AvailableField.Description));
                    m_text.AppendLine("        /// </summary>");
                    // The availability field is generated with no nullability override, unlike
                    // ordinary fields, which pass their own IsNullableType.
                    m_text.AppendLine("        public required " + CodeGeneratorHelpers.GetTypeName(mapper.AvailableField.Type, null) + " " + CodeGeneratorHelpers.GetPublicFieldName(mapper.AvailableField.Name) + ";");
                    m_text.AppendLine("");
                }

                foreach (var field in mapper.Fields)
                {
                    // Fields flagged NotUseNew are left out of the create record, so they cannot
                    // be supplied on insert.
                    if (field.NotUseNew == false)
                    {
                        m_text.AppendLine("        /// <summary>");
                        m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", field.Description));
                        m_text.AppendLine("        /// </summary>");
                        // Ordinary fields pass IsNullableType to GetTypeName, so the schema
                        // decides whether a nullable marker is written. No DataMember attribute is
                        // emitted because the create record is not declared as a data contract.
                        m_text.AppendLine("        public required " + CodeGeneratorHelpers.GetTypeName(field.Type, field.IsNullableType) + " " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");
                        m_text.AppendLine("");
                    }
                }

                m_text.AppendLine("    }");
                m_text.AppendLine("");
            }

            // Second pass: the select record. It is the only record marked [DataContract] with
            // ordered [DataMember] attributes, so it is the only one whose member order affects
            // the serialized layout.
            foreach (var mapper in schemaMappers.Mappers)
            {
                m_text.AppendLine("    /// <summary>");
                m_text.AppendLine("    /// Класс актуальных данных состояния доменного объекта в БД.");
                m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", mapper.Description));
                m_text.AppendLine("    /// </summary>");
                m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
                m_text.AppendLine("    [MapperDtoSelect(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(mapper.Name) + ")]");
                m_text.AppendLine("    [DataContract]");

                // This validates the update-key field and throws if a mapper declares two such
                // fields or one that is not a byte array, so a bad schema fails during generation.
                var updateKeySchemaMapperField = GetUpdateKeySchemaMapperField(mapper);

                // The select record implements the version interface whenever any revision field
                // exists, even if it is not a version. The update-key interface is added only when
                // exactly one byte-array update-key field was found.
                var baseType = (mapper.RevisionField != null ? "IMapperDtoVersion" : "IMapperDto") + (updateKeySchemaMapperField != null ? ", IMapperDtoUpdateKey" : string.Empty);

                // Example: a mapper with a revision field and a byte[] update-key field gets ":
                // IMapperDtoVersion, IMapperDtoUpdateKey". A mapper with neither gets only ":
                // IMapperDto".
                m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(mapper.Name) + " : " + baseType);
                m_text.AppendLine("    {");

                if (updateKeySchemaMapperField != null)
                {
                    m_text.AppendLine("        /// <summary>");
                    m_text.AppendLine("        /// Ключ котроля обновления.");
                    m_text.AppendLine("        /// </summary>");
                    // The update key is exposed through an explicit interface member that reads
                    // the generated public field. The generated field therefore must keep the name
                    // derived from the schema field.
                    m_text.AppendLine("        byte[]? IMapperDtoUpdateKey.UpdateKey { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => " + CodeGeneratorHelpers.GetPublicFieldName(updateKeySchemaMapperField.Name) + "; }");
                    m_text.AppendLine("");
                }

                // DataMember order numbers are assigned in a fixed sequence: identity is always 1,
                // the revision takes 2 when present, then the availability field, then each field
                // in schema order. Example: with a revision and an availability field, the
                // availability field gets 3 and the first ordinary field gets 4. Reordering or
                // inserting fields in the schema shifts every later number, which changes the
                // serialized layout.
                var currentMsgPackOrder = 2;
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Идентити.");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        [DataMember(Order = 1)]");
                m_text.AppendLine("        public long " + SchemaModel.FieldNameIdentity + " { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                m_text.AppendLine("");

                if (mapper.RevisionField != null)
                {
                    m_text.AppendLine("        /// <summary>");
                    m_text.AppendLine("        /// Номер ревизии данных.");
                    m_text.AppendLine("        /// </summary>");
                    m_text.AppendLine("        [DataMember(Order = 2)]");
                    m_text.AppendLine("        public long " + SchemaModel.FieldNameRevision + " { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                    m_text.AppendLine("");
                    // Numbering continues after the revision slot. Without a revision the next
                    // member reuses 2, because nothing occupied it.
                    currentMsgPackOrder = 3;
                }


                // The select record includes the availability field whenever one is declared,
                // whatever the delete mode. The create record adds it only in Hide mode.
                if (mapper.AvailableField != null)
                {
                    m_text.AppendLine("        /// <summary>");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", mapper.AvailableField.Description));
                    m_text.AppendLine("        /// </summary>");
                    // The order number is formatted with the invariant culture, so the generated
                    // text does not depend on the culture of the machine that runs the generator.
                    m_text.AppendLine("        [DataMember(Order = " + currentMsgPackOrder.ToString(CultureInfo.InvariantCulture) + ")]");

                    // The availability field goes through the same formatter lookup as ordinary
                    // fields, so a DateTime availability field also gets the DateTime formatter
                    // attribute.
                    var mpFormatter = GetMessagePackFormatter(mapper.AvailableField.Type);

                    if (mpFormatter != null)
                    {
                        m_text.AppendLine("        " + mpFormatter);
                    }

                    m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(mapper.AvailableField.Type, null) + " " + CodeGeneratorHelpers.GetPublicFieldName(mapper.AvailableField.Name) + ";");
                    m_text.AppendLine("");
                    // The counter is incremented only after the member is written, so the next
                    // member continues the sequence without a gap.
                    currentMsgPackOrder++;
                }

                // Unlike the create record, the select record writes every schema field, including
                // those flagged NotUseNew. It can therefore hold values that cannot be supplied on
                // insert.
                foreach (var field in mapper.Fields)
                {
                    m_text.AppendLine("        /// <summary>");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", field.Description));
                    m_text.AppendLine("        /// </summary>");
                    // Example: a mapper with no revision field, no availability field and two
                    // ordinary fields, the first typed DateTime, gives orders 2 and 3. The first
                    // field also gets the MessagePackFormatterForDateTime attribute, placed
                    // between DataMember and its declaration.
                    m_text.AppendLine("        [DataMember(Order = " + currentMsgPackOrder.ToString(CultureInfo.InvariantCulture) + ")]");

                    var mpFormatter = GetMessagePackFormatter(field.Type);

                    if (mpFormatter != null)
                    {
                        m_text.AppendLine("        " + mpFormatter);
                    }

                    m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(field.Type, field.IsNullableType) + " " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");
                    m_text.AppendLine("");
                    currentMsgPackOrder++;
                }

                m_text.AppendLine("    }");
                m_text.AppendLine("");
            }

            // An update record is generated only for mappers with a revision field. The Update
            // methods of the interface are guarded by the same condition.
            foreach (var mapper in schemaMappers.Mappers)
            {
                if (mapper.RevisionField != null)
                {
                    m_text.AppendLine("    /// <summary>");
                    m_text.AppendLine("    /// Класс данных состояния изменённого доменного объекта.");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", mapper.Description));
                    m_text.AppendLine("    /// </summary>");
                    m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
                    m_text.AppendLine("    [MapperDtoUpdate(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(mapper.Name) + ")]");

                    // A version-style revision makes the update record carry the revision number
                    // and wrap the changeable fields in MapperChangedStateDtoField. A plain
                    // revision keeps them as bare values.
                    if (mapper.RevisionField.IsVersion)
                    {
                        // The update record's interface depends only on IsVersion. A plain
                        // revision still produces an update record and Update methods, but that
                        // record implements IMapperDto and has no revision member.
                        m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperChangedDtoTypeName(mapper.Name) + " : IMapperDtoVersion");
                    }
                    else
                    {
                        m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperChangedDtoTypeName(mapper.Name) + " : IMapperDto");
                    }

                    m_text.AppendLine("    {");
                    m_text.AppendLine("        /// <summary>");
                    m_text.AppendLine("        /// Идентити.");
                    m_text.AppendLine("        /// </summary>");
                    m_text.AppendLine("        public required long " + SchemaModel.FieldNameIdentity + " { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                    m_text.AppendLine("");

                    if (mapper.RevisionField.IsVersion)
                    {
                        m_text.AppendLine("        /// <summary>");
                        m_text.AppendLine("        /// Номер ревизии данных.");
                        m_text.AppendLine("        /// </summary>");
                        // The revision is a required member here, so an object initializer for a
                        // versioned update record will not compile unless it sets the revision.
                        m_text.AppendLine("        public required long " + SchemaModel.FieldNameRevision + " { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                        m_text.AppendLine("");
                    }

                    if (mapper.DeleteMode == SchemaMapperDeleteMode.Hide)
                    {
                        m_text.AppendLine("        /// <summary>");
                        // Hide mode is required here to have an availability field, as checked
                        // when the create record was built. That check runs earlier for the same
                        // mapper, so the field is never null at this point.
                        m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", mapper.AvailableField.Description));
                        m_text.AppendLine("        /// </summary>");

                        // On a versioned mapper the availability field is always wrapped in
                        // MapperChangedStateDtoField. It is not one of mapper.Fields, so no update
                        // mode is consulted for it.
                        if (mapper.RevisionField.IsVersion)
                        {
                            m_text.AppendLine("        public required MapperChangedStateDtoField<" + CodeGeneratorHelpers.GetTypeName(mapper.AvailableField.Type, null) + "> " + CodeGeneratorHelpers.GetPublicFieldName(mapper.AvailableField.Name) + ";");
                        }
                        else
                        {
                            m_text.AppendLine("        public required " + CodeGeneratorHelpers.GetTypeName(mapper.AvailableField.Type, null) + " " + CodeGeneratorHelpers.GetPublicFieldName(mapper.AvailableField.Name) + ";");
                        }

                        m_text.AppendLine("");
                    }

                    // Every schema field appears in the update record. The NotUseNew and UseHide
                    // flags, which filter the create and delete records, are not checked here.
                    foreach (var field in mapper.Fields)
                    {
                        m_text.AppendLine("        /// <summary>");
                        m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", field.Description));
                        m_text.AppendLine("        /// </summary>");

                        // Fields updated always or on hide are plain required values even for
                        // versioned mappers. Only the other update modes are wrapped in the
                        // change-state type.
                        if (field.UpdateMode == SchemaMapperFieldUpdateMode.UpdateHide || field.UpdateMode == SchemaMapperFieldUpdateMode.UpdateAlways)
                        {
                            m_text.AppendLine("        public required " + CodeGeneratorHelpers.GetTypeName(field.Type, field.IsNullableType) + " " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");
                        }
                        else
                        {
                            // Example: on a versioned mapper, a field whose update mode is neither
                            // UpdateHide nor UpdateAlways becomes "public required
                            // MapperChangedStateDtoField<T> Name;". On a non-versioned mapper the
                            // same field stays "public required T Name;", exactly like the other
                            // two modes.
                            if (mapper.RevisionField.IsVersion)
                            {
                                m_text.AppendLine("        public required MapperChangedStateDtoField<" + CodeGeneratorHelpers.GetTypeName(field.Type, field.IsNullableType) + "> " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");
                            }
                            else
                            {
                                m_text.AppendLine("        public required " + CodeGeneratorHelpers.GetTypeName(field.Type, field.IsNullableType) + " " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");
                            }
                        }

                        m_text.AppendLine("");
                    }

                    m_text.AppendLine("    }");
                    m_text.AppendLine("");
                }
            }

            // A delete record is generated only for real and logical deletion. Hide mode gets
            // none, and the interface then has neither Delete nor Hide methods.
            foreach (var mapper in schemaMappers.Mappers)
            {
                if (mapper.DeleteMode == SchemaMapperDeleteMode.DeleteReal || mapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic)
                {
                    m_text.AppendLine("    /// <summary>");
                    m_text.AppendLine("    /// Класс данных состояния удалённого доменного объекта.");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", mapper.Description));
                    m_text.AppendLine("    /// </summary>");
                    m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
                    m_text.AppendLine("    [MapperDtoDelete(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(mapper.Name) + ")]");

                    // Unlike the update pass, this pass also runs for mappers without a revision
                    // field. The null-conditional comparison treats a missing revision as
                    // non-versioned, and the record then implements IMapperDto.
                    if (mapper.RevisionField?.IsVersion == true)
                    {
                        m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(mapper.Name) + " : IMapperDtoVersion");
                    }
                    else
                    {
                        m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(mapper.Name) + " : IMapperDto");
                    }

                    m_text.AppendLine("    {");
                    m_text.AppendLine("        /// <summary>");
                    m_text.AppendLine("        /// Идентити.");
                    m_text.AppendLine("        /// </summary>");
                    m_text.AppendLine("        public required long " + SchemaModel.FieldNameIdentity + " { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                    m_text.AppendLine("");

                    if (mapper.RevisionField?.IsVersion == true)
                    {
                        m_text.AppendLine("        /// <summary>");
                        m_text.AppendLine("        /// Номер ревизии данных.");
                        m_text.AppendLine("        /// </summary>");
                        m_text.AppendLine("        public required long " + SchemaModel.FieldNameRevision + " { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                        m_text.AppendLine("");
                    }

                    foreach (var field in mapper.Fields)
                    {
                        // Only fields flagged UseHide are carried in the delete record, next to
                        // the identity and, for versioned mappers, the revision.
                        if (field.UseHide)
                        {
                            m_text.AppendLine("        /// <summary>");
                            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", field.Description));
                            m_text.AppendLine("        /// </summary>");

                            m_text.AppendLine("        public required " + CodeGeneratorHelpers.GetTypeName(field.Type, field.IsNullableType) + " " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");

                            m_text.AppendLine("");
                        }
                    }

                    m_text.AppendLine("    }");
                    m_text.AppendLine("");
                }
            }
        }


        /// <summary>
        /// Writes two static classes. WellknownMappersAsText holds one string constant per mapper
        /// with its Id. WellknownMappers parses those constants into Guid fields and keeps a
        /// Guid-to-description dictionary. Attribute arguments must be compile-time constants and a
        /// Guid cannot be one, so the records and interfaces refer to the string form, and the Guid
        /// form is built from it at run time.
        /// </summary>
        private void GenerateMappersConstants(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    /// <summary>");
            m_text.AppendLine("    /// Идентификаторы мапперов в тектовом виде.");
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    public static class WellknownMappersAsText");
            m_text.AppendLine("    {");

            foreach (var mapper in schemaMappers.Mappers)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", mapper.Description));
                m_text.AppendLine("        /// </summary>");
                // The mapper Id is written verbatim into a string constant. The other generated
                // classes build a Guid from it, so it must be text that Guid accepts, or the
                // static initializer will throw at run time.
                m_text.AppendLine($"        public const string {CodeGeneratorHelpers.GetPublicFieldName(mapper.Name)} = \"{mapper.Id}\";");
                m_text.AppendLine("");
            }

            m_text.AppendLine("    }");
            m_text.AppendLine("");

            m_text.AppendLine("    /// <summary>");
            m_text.AppendLine("    /// Идентификаторы мапперов.");
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    public static class WellknownMappers");
            m_text.AppendLine("    {");
            m_text.AppendLine("        // ReSharper disable once MemberCanBePrivate.Global");
            m_text.AppendLine("        public static readonly Dictionary<Guid, string> DisplayNames;");
            m_text.AppendLine("");
            // The static constructor fills the dictionary before any member of WellknownMappers is
            // first used, so GetDisplayName always sees the complete table.
            m_text.AppendLine("        static WellknownMappers()");
            m_text.AppendLine("        {");
            // The dictionary is filled with a collection initializer, so two mappers with the same
            // Id make the generated static constructor throw on a duplicate key.
            m_text.AppendLine("            DisplayNames = new Dictionary<Guid, string>");
            m_text.AppendLine("            {");

            foreach (var mapper in schemaMappers.Mappers)
            {
                // Descriptions are written through GetStringLiteral to form a string literal,
                // while the Id in the constant above is placed between quotes unchanged.
                m_text.AppendLine("                {new Guid(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(mapper.Name) + "), " + CodeGeneratorHelpers.GetStringLiteral(mapper.Description) + "},");
            }

            m_text.AppendLine("            };");
            m_text.AppendLine("        }");
            m_text.AppendLine("");

            foreach (var mapper in schemaMappers.Mappers)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", mapper.Description));
                m_text.AppendLine("        /// </summary>");
                // Each Guid field parses its string constant. A malformed Id therefore fails in
                // the type initializer on the first use of WellknownMappers, and after that every
                // member of the class throws, not only the bad one.
                m_text.AppendLine("        public static readonly Guid " + CodeGeneratorHelpers.GetPublicFieldName(mapper.Name) + " = new Guid(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(mapper.Name) + ");");
                m_text.AppendLine("");
            }

            // Unknown identifiers fall back to the Guid text instead of failing.
            m_text.AppendLine("        public static string GetDisplayName(Guid id)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            if (DisplayNames.TryGetValue(id, out var result))");
            m_text.AppendLine("            {");
            m_text.AppendLine("                return (result);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            m_text.AppendLine("            return (id.ToString());");
            m_text.AppendLine("        }");
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Получение упорядоченных альтернативных ключей для заданного маппера.
        /// </summary>
        /// <param name="schemaMapper">Схема маппера для которого высисляются упорядоченные альтернативные ключи.</param>
        /// <returns>Возвращает упорядоченные альтернативные ключи для заданного маппера.</returns>
        public static Dictionary<string, (SchemaMapper.AlternateKey, List<(SchemaMapperField.AlternateKey, SchemaMapperField)>)> GetAlternateKeys(SchemaMapper schemaMapper)
        {
            // Validates a mapper's alternate keys and groups its fields by key. The first pass
            // checks the key entries declared on each field. The second pass builds, for every key
            // declared on the mapper, the list of fields that refer to it, sorted by position. The
            // result is keyed by key name, and GenerateMapperInterface iterates it to emit the
            // ExistsBy and GetBy methods and their async forms.
            var result = new Dictionary<string, (SchemaMapper.AlternateKey, List<(SchemaMapperField.AlternateKey, SchemaMapperField)>)>();

            foreach (var mapperField in schemaMapper.Fields)
            {
                // These sets are created fresh for each field, so they check duplicates only
                // within a single field. Two different fields may use the same position in one
                // key.
                var namesOfAlternativeKeys = new HashSet<string>();
                var indexesOfAlternativeKeys = new HashSet<int>();

                foreach (var fieldAlternateKey in mapperField.AlternateKeys)
                {
                    // ReSharper disable AccessToModifiedClosure
                    if (namesOfAlternativeKeys.Contains(fieldAlternateKey.Name))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Альтернативный ключ поля '{fieldAlternateKey.Name}' дублирован.");
                    }
                    else
                    {
                        namesOfAlternativeKeys.Add(fieldAlternateKey.Name);
                    }

                    // Positions are compared across all of this field's entries, whatever key they
                    // belong to. Example: one field with key A at position 0 and key B at position
                    // 0 throws here, even though the keys differ.
                    if (indexesOfAlternativeKeys.Contains(fieldAlternateKey.Index))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Индекс поля в альтернативном ключе {fieldAlternateKey.Name}' дублирован.");
                    }
                    else
                    {
                        indexesOfAlternativeKeys.Add(fieldAlternateKey.Index);
                    }

                    // Every key a field refers to must be declared on the mapper. The opposite
                    // case, a declared key that no field uses, is caught later by the empty-list
                    // check.
                    if (schemaMapper.AlternateKeys.Exists(ak => ak.Name == fieldAlternateKey.Name) == false)
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Альтернативный ключ поля '{fieldAlternateKey.Name}' не найден у маппера.");
                    }
                }
            }

            foreach (var alternateKey in schemaMapper.AlternateKeys)
            {
                // Duplicate mapper-level keys are detected through the result dictionary: a name
                // that is already present means the mapper declared that key twice.
                if (result.ContainsKey(alternateKey.Name))
                {
                    throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Альтернативный ключ маппера '{alternateKey.Description}' [{alternateKey.Name}] дублирован.");
                }

                var orderedFields = new List<(SchemaMapperField.AlternateKey, SchemaMapperField)>();

                foreach (var mapperField in schemaMapper.Fields)
                {
                    // SingleOrDefault cannot find two matches here, because the loop above has
                    // already rejected repeated key names on one field.
                    var fieldAlternateKey = mapperField.AlternateKeys.SingleOrDefault(ak => ak.Name == alternateKey.Name);

                    if (fieldAlternateKey != null)
                    {
                        orderedFields.Add((fieldAlternateKey, mapperField));
                    }
                }

                // A declared key with no fields would give lookup methods that take only the
                // session, so it is rejected instead.
                if (orderedFields.Count == 0)
                {
                    throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Альтернативный ключ маппера '{alternateKey.Description}' [{alternateKey.Name}] не содержит полей.");
                }

                // Fields are sorted by their declared position, so the generated method parameters
                // follow that order and not the schema field order. Example: positions 2, 0 and 1
                // on fields A, B and C give parameters B, C, A.
                orderedFields = orderedFields.OrderBy(f => f.Item1.Index).ToList();

                // OrderBy is a stable sort. Two fields that share a position in this key therefore
                // stay in schema order, and the generated parameters follow that order.
                result.Add(alternateKey.Name, (alternateKey, orderedFields));
            }

            return (result);
        }

        /// <summary>
        /// Получение упорядоченных коллекций для заданного маппера.
        /// </summary>
        /// <param name="schemaMapper">Схема маппера для которого высисляются упорядоченные коллекции.</param>
        /// <returns>Возвращает упорядоченные коллекции для заданного маппера.</returns>
        public static Dictionary<string, (SchemaMapper.Collection, List<(SchemaMapperField.Collection, SchemaMapperField)>)> GetCollections(SchemaMapper schemaMapper)
        {
            // Applies the same validation and grouping as GetAlternateKeys to collections.
            // Repeated names or positions on one field are rejected, and each field's collection
            // must be declared on the mapper. A collection declared twice on the mapper, or one
            // with no fields, throws. The fields of each collection are sorted by position, and
            // GenerateMapperInterface uses the result for the GetEnumeratorAs and GetCountBy
            // methods and their async forms.
            var result = new Dictionary<string, (SchemaMapper.Collection, List<(SchemaMapperField.Collection, SchemaMapperField)>)>();

            foreach (var mapperField in schemaMapper.Fields)
            {
                // As with alternate keys, these sets are created fresh for each field. Two
                // different fields may therefore take the same position in one collection, and the
                // stable sort then keeps them in schema order.
                var namesOfCollections = new HashSet<string>();
                var indexesOfCollections = new HashSet<int>();

                foreach (var fieldCollection in mapperField.Collections)
                {
                    // ReSharper disable AccessToModifiedClosure
                    if (namesOfCollections.Contains(fieldCollection.Name))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Коллекция поля '{fieldCollection.Name}' дублирована.");
                    }
                    else
                    {
                        namesOfCollections.Add(fieldCollection.Name);
                    }

                    if (indexesOfCollections.Contains(fieldCollection.Index))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Индекс поля в коллекции {fieldCollection.Name}' дублирован.");
                    }
                    else
                    {
                        indexesOfCollections.Add(fieldCollection.Index);
                    }

                    if (schemaMapper.Collections.Exists(ak => ak.Name == fieldCollection.Name) == false)
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Коллекция поля '{fieldCollection.Name}' не найдена у маппера.");
                    }
                }
            }

            foreach (var collection in schemaMapper.Collections)
            {
                if (result.ContainsKey(collection.Name))
                {
                    throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Коллекция маппера '{collection.Description}' [{collection.Name}] дублирована.");
                }

                var orderedFields = new List<(SchemaMapperField.Collection, SchemaMapperField)>();

                foreach (var mapperField in schemaMapper.Fields)
                {
                    var fieldCollection = mapperField.Collections.SingleOrDefault(ak => ak.Name == collection.Name);

                    if (fieldCollection != null)
                    {
                        orderedFields.Add((fieldCollection, mapperField));
                    }
                }

                if (orderedFields.Count == 0)
                {
                    throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Коллекция маппера '{collection.Description}' [{collection.Name}] не содержит полей.");
                }

                // The parameters of the collection methods follow this order. Example: positions 1
                // and 0 on fields X and Y give generated methods whose parameters take Y first,
                // then X.
                orderedFields = orderedFields.OrderBy(f => f.Item1.Index).ToList();

                result.Add(collection.Name, (collection, orderedFields));
            }

            return (result);
        }

        // ReSharper disable once FunctionComplexityOverflow
        private void GenerateMapperInterface(SchemaMapper schemaMapper)
        {
            // Writes one mapper's partial interface. The body has a fixed order: table name,
            // identity allocation, existence checks, lookups, update, insert, delete or hide,
            // enumerators, paging and counts. Within each group the identity or filter form comes
            // first, followed by one member per alternate key or collection. The update key,
            // identity storage, keys and collections are all validated before the first member is
            // written.
            m_text.AppendLine("    /// <summary>");
            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    [MapperInterface(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"UnusedMember.Global\")]");
            m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");

            // This cast is done before the update-key loop because the base-type list needs it. It
            // is used again below when the sequence name is chosen.
            var schemaMapperIdentityFieldStoragePostgreSql = schemaMapper.IdentityField.Storage as SchemaMapperIdentityFieldStoragePostgreSql;

            var fieldOfUpdateKeyFound = false;

            // This repeats the update-key rules for the interface: at most one field, typed
            // byte[]. The flag decides both the IMapperUpdateKey base and whether Get/GetAsync by
            // identity are emitted with the "new" modifier.
            foreach (var field in schemaMapper.Fields)
            {
                if (field.UpdateKey)
                {
                    if (fieldOfUpdateKeyFound)
                    {
                        throw new InvalidOperationException($"Для маппера '{schemaMapper.Description}' [{schemaMapper.Id}] уже определено поле для хранения данных ключа обновления ('{field.Description}' [{field.Name}]).");
                    }

                    fieldOfUpdateKeyFound = true;

                    if (field.Type != typeof(byte[]))
                    {
                        throw new InvalidOperationException($"Для маппера '{schemaMapper.Description}' [{schemaMapper.Id}] определено поле для хранения данных ключа обновления ('{field.Description}' [{field.Name}]) с недопустимым типом '{field.Type.AssemblyQualifiedName}'. Ожидается тип '{typeof(byte[]).AssemblyQualifiedName}'.");
                    }
                }
            }


            // Every mapper interface derives from IMapper and IAbstractMapper. IMapperUpdateKey is
            // added only with an update-key field. IPartitionsMapper is added only for PostgreSQL
            // storage with partitions set to expand the interface.
            var baseType = "IMapper, IAbstractMapper" + (fieldOfUpdateKeyFound ? ", IMapperUpdateKey" : string.Empty) + (schemaMapperIdentityFieldStoragePostgreSql?.Partitions?.PartitionsExpandInterface == true ? ", IPartitionsMapper" : string.Empty);

            // Example: a PostgreSQL mapper whose partitions expand the interface and which has an
            // update-key field gets ": IMapper, IAbstractMapper, IMapperUpdateKey,
            // IPartitionsMapper".
            m_text.AppendLine("    public partial interface " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + " : " + baseType);
            m_text.AppendLine("    {");

            string sequenceName = null;

            // The identity storage must be SQL Server or PostgreSQL. Any other storage type stops
            // generation, with its type name as the message.
            var schemaMapperIdentityFieldStorageSqlServer = schemaMapper.IdentityField.Storage as SchemaMapperIdentityFieldStorageSqlServer;

            if (schemaMapperIdentityFieldStorageSqlServer != null)
            {
                if (schemaMapperIdentityFieldStorageSqlServer.SequenceName != null)
                {
                    // BuildDbSequenceName combines the mapper name with the storage's sequence
                    // setting. The result appears only in the doc text of the generated GetNextId
                    // methods; its presence alone decides which identity members are written.
                    sequenceName = SchemaMapperBuilder.BuildDbSequenceName(schemaMapper.Name, schemaMapperIdentityFieldStorageSqlServer.SequenceName);
                }
            }
            else if (schemaMapperIdentityFieldStoragePostgreSql != null)
            {
                if (schemaMapperIdentityFieldStoragePostgreSql.SequenceName != null)
                {
                    sequenceName = SchemaMapperBuilder.BuildDbSequenceName(schemaMapper.Name, schemaMapperIdentityFieldStoragePostgreSql.SequenceName);
                }
            }
            else
            {
                // Reaching here means the storage is neither of the two known types. If Storage
                // itself were null, both casts would give null too, and GetType would then throw a
                // NullReferenceException instead of this exception.
                throw new InvalidOperationException(schemaMapper.IdentityField.Storage.GetType().AssemblyQualifiedName);
            }

            // Keys and collections are validated before any member is written. An invalid schema
            // then throws before the interface body grows further.
            var alternateKeys = GetAlternateKeys(schemaMapper);

            var collections = GetCollections(schemaMapper);

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Имя таблицы БД.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        string TableName { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; }");
            m_text.AppendLine();

            // With a sequence, identity allocation methods are generated. Without one, only
            // GetMaxId is emitted, and it returns null on an empty table.
            if (sequenceName != null)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Получение следующего значения идентити из последовательности \"" + sequenceName + "\".");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <returns>Возвращает следующего значение идентити.</returns>");
                m_text.AppendLine("        long GetNextId(IMappersSession session);");
                m_text.AppendLine("");

                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Получение следующих значений идентити из последовательности \"" + sequenceName + "\".");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"count\">Количество следующийх значений идентити из последовательности.</param>");
                m_text.AppendLine("        /// <param name=\"cancellationToken\">Кокен отмены.</param>");
                m_text.AppendLine("        /// <returns>Возвращает коллекцию следующих значений идентити.</returns>");
                m_text.AppendLine("        IList<long> GetNextIds(IMappersSession session, int count, CancellationToken cancellationToken);");
                m_text.AppendLine("");
            }

            // The async single-id method is written in its own block under the same condition, so
            // it follows GetNextIds. Neither GetNextIds nor GetMaxId has an async form.
            if (sequenceName != null)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Получение следующего значения идентити из последовательности \"" + sequenceName + "\".");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");
                m_text.AppendLine("        /// <returns>Возвращает следующего значение идентити.</returns>");
                m_text.AppendLine("        ValueTask<long> GetNextIdAsync(IMappersSession session, CancellationToken cancellationToken = default);");
                m_text.AppendLine("");
            }

            if (sequenceName == null)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Получение максимального значение существующего идентити.");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <returns>Возвращает максимальное значение идентити или <see langword=\"null\" /> если нет ни одной записи.</returns>");
                m_text.AppendLine("        long? GetMaxId(IMappersSession session);");
                m_text.AppendLine("");
            }

            // Each tuple gives, in order, the parameter type, the parameter name and its doc text.
            // WriteExists writes them after the session parameter.
            WriteExists(schemaMapper, "Exists", "Проверка существования записи с указаным идентити.", new[]
            {
                ("long", "id", "Идентити записи."),
            });

            // The alternate-key overloads follow the identity form. The tuple list is rebuilt
            // separately for the Exists, ExistsAsync, Get and GetAsync groups from the same sorted
            // fields, so all four groups get identical parameters.
            foreach (var pair in alternateKeys)
            {
                var alternateKey = pair.Value.Item1;

                var alternateFields = new List<(string, string, string)>();

                foreach (var fieldItem in pair.Value.Item2)
                {
                    // Parameter names are "arg" plus the public field name, so they cannot collide
                    // with the fixed session and id parameters.
                    alternateFields.Add((CodeGeneratorHelpers.GetTypeName(fieldItem.Item2.Type, fieldItem.Item2.IsNullableType), "arg" + CodeGeneratorHelpers.AsPublicFieldName(fieldItem.Item2.Name), fieldItem.Item2.Description));
                }

                // Example: a key named Code gives ExistsByCode here and ExistsByCodeAsync in the
                // async pass, both described with the key's Description.
                WriteExists(schemaMapper, "ExistsBy" + alternateKey.Name, "Проверка существования записи по альтернативному ключу '" + alternateKey.Description + "'.", alternateFields.ToArray());
            }


            WriteExistsAsync(schemaMapper, "ExistsAsync", "Проверка существования записи с указаным идентити.", new[]
            {
                ("long", "id", "Идентити записи."),
            });

            foreach (var pair in alternateKeys)
            {
                var alternateKey = pair.Value.Item1;

                var alternateFields = new List<(string, string, string)>();

                foreach (var fieldItem in pair.Value.Item2)
                {
                    alternateFields.Add((CodeGeneratorHelpers.GetTypeName(fieldItem.Item2.Type, fieldItem.Item2.IsNullableType), "arg" + CodeGeneratorHelpers.AsPublicFieldName(fieldItem.Item2.Name), fieldItem.Item2.Description));
                }

                WriteExistsAsync(schemaMapper, "ExistsBy" + alternateKey.Name + "Async", "Проверка существования записи по альтернативному ключу '" + alternateKey.Description + "'.", alternateFields.ToArray());
            }

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Проверка существования записис с указаным идентити.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"id\">Идентити записи.</param>");
            m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует возвращает <see langword=\"false\" />.</returns>");
            // The Raw variants take only the identity. Unlike Exists and Get, their doc text never
            // carries the hidden-record note, whatever the delete mode.
            m_text.AppendLine("        bool ExistsRaw(IMappersSession session, long id);");
            m_text.AppendLine("");

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Проверка существования записис с указаным идентити.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"id\">Идентити записи.</param>");
            m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует возвращает <see langword=\"false\" />.</returns>");
            m_text.AppendLine("        ValueTask<bool> ExistsRawAsync(IMappersSession session, long id, CancellationToken cancellationToken = default);");
            m_text.AppendLine("");

            // Revision checks are emitted only for version-style revisions. A plain revision field
            // produces no ExistsRevision methods.
            if (schemaMapper.RevisionField?.IsVersion == true)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Проверка существования записис с указаным идентити и указаной версией данных.");

                // Here and in every other note of this interface, logical delete and Hide modes
                // both count as having hidden records. DeleteReal gets the plain wording.
                if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
                {
                    m_text.AppendLine("        /// ВАЖНО : Проверка не учитывает скрытые записи.");
                }

                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"id\">Идентити записи.</param>");
                m_text.AppendLine("        /// <param name=\"revision\">Ожидаемая версия данных записи.</param>");

                if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
                {
                    m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует или скрыта возвращает <see langword=\"false\" />.</returns>");
                }
                else
                {
                    m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует возвращает <see langword=\"false\" />.</returns>");
                }

                m_text.AppendLine("        bool ExistsRevision(IMappersSession session, long id, long revision);");
                m_text.AppendLine("");
            }

            if (schemaMapper.RevisionField?.IsVersion == true)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Проверка существования записис с указаным идентити и указаной версией данных.");

                if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
                {
                    m_text.AppendLine("        /// ВАЖНО : Проверка не учитывает скрытые записи.");
                }

                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"id\">Идентити записи.</param>");
                m_text.AppendLine("        /// <param name=\"revision\">Ожидаемая версия данных записи.</param>");
                m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");

                if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
                {
                    m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует или скрыта возвращает <see langword=\"false\" />.</returns>");
                }
                else
                {
                    m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует возвращает <see langword=\"false\" />.</returns>");
                }

                m_text.AppendLine("        ValueTask<bool> ExistsRevisionAsync(IMappersSession session, long id, long revision, CancellationToken cancellationToken = default);");
                m_text.AppendLine("");
            }


            WriteGet(schemaMapper, "Get", "Получить запись с указаным идентити.", new[]
            {
                ("long", "id", "Идентити записи."),
            }, fieldOfUpdateKeyFound);

            foreach (var pair in alternateKeys)
            {
                var alternateKey = pair.Value.Item1;

                var alternateFields = new List<(string, string, string)>();

                foreach (var fieldItem in pair.Value.Item2)
                {
                    alternateFields.Add((CodeGeneratorHelpers.GetTypeName(fieldItem.Item2.Type, fieldItem.Item2.IsNullableType), "arg" + CodeGeneratorHelpers.AsPublicFieldName(fieldItem.Item2.Name), fieldItem.Item2.Description));
                }

                // Alternate-key lookups never use "new". Only the identity lookup may hide an
                // inherited member, and only when the update-key interface is added.
                WriteGet(schemaMapper, "GetBy" + alternateKey.Name, "Получить запись записи по альтернативному ключу '" + alternateKey.Description + "'.", alternateFields.ToArray(), false);
            }

            WriteGetAsync(schemaMapper, "GetAsync", "Получить запись с указаным идентити.", new[]
            {
                ("long", "id", "Идентити записи."),
            }, fieldOfUpdateKeyFound);

            foreach (var pair in alternateKeys)
            {
                var alternateKey = pair.Value.Item1;

                var alternateFields = new List<(string, string, string)>();

                foreach (var fieldItem in pair.Value.Item2)
                {
                    alternateFields.Add((CodeGeneratorHelpers.GetTypeName(fieldItem.Item2.Type, fieldItem.Item2.IsNullableType), "arg" + CodeGeneratorHelpers.AsPublicFieldName(fieldItem.Item2.Name), fieldItem.Item2.Description));
                }

                WriteGetAsync(schemaMapper, "GetBy" + alternateKey.Name + "Async", "Получить запись по альтернативному ключу '" + alternateKey.Description + "'.", alternateFields.ToArray(), false);
            }

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Получить запись с указаным идентити.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"id\">Идентити записи.</param>");
            m_text.AppendLine("        /// <returns>Возвращает значение если запись существует иначе если запись не существует возвращает <see langword=\"null\" />.</returns>");
            m_text.AppendLine("        " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "? GetRaw(IMappersSession session, long id);");
            m_text.AppendLine("");

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Получить запись с указаным идентити.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"id\">Идентити записи.</param>");
            m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine("        /// <returns>Возвращает значение если запись существует иначе если запись не существует возвращает <see langword=\"null\" />.</returns>");
            m_text.AppendLine("        ValueTask<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "?> GetRawAsync(IMappersSession session, long id, CancellationToken cancellationToken = default);");
            m_text.AppendLine("");

            if (schemaMapper.RevisionField != null)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Обновить запись.");
                if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
                {
                    m_text.AppendLine("        /// ВАЖНО : Обновление не учитывает скрытые записи.");
                }
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"data\">Измененная запись.</param>");
                m_text.AppendLine("        /// <returns>Возвращает актуальное состояние записи.</returns>");
                // The synchronous Update returns the concrete select record type and takes the
                // update record built in the third record pass.
                m_text.AppendLine("        " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " Update(IMappersSession session, " + CodeGeneratorHelpers.GetMapperChangedDtoTypeName(schemaMapper.Name) + " data);");
                m_text.AppendLine("");
            }

            if (schemaMapper.RevisionField != null)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Обновить запись.");
                if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
                {
                    m_text.AppendLine("        /// ВАЖНО : Обновление не учитывает скрытые записи.");
                }
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"data\">Измененная запись.</param>");
                m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");
                m_text.AppendLine("        /// <returns>Возвращает актуальное состояние записи.</returns>");
                // UpdateAsync declares ValueTask<IMapperDto>, so async callers get the base
                // interface type rather than the select record returned by the synchronous Update.
                m_text.AppendLine("        ValueTask<IMapperDto> UpdateAsync(IMappersSession session, " + CodeGeneratorHelpers.GetMapperChangedDtoTypeName(schemaMapper.Name) + " data, CancellationToken cancellationToken = default);");
                m_text.AppendLine("");
            }

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Массовое создание записей.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"data\">Записи.</param>");
            // BulkInsert and New are always emitted, whatever the delete mode or revision. Both
            // take the create record built in the first record pass.
            m_text.AppendLine("        void BulkInsert(IMappersSession session, IEnumerable<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "> data);");
            m_text.AppendLine("");

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Массовое создание записей.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"data\">Записи.</param>");
            m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine("        ValueTask BulkInsertAsync(IMappersSession session, IEnumerable<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "> data, CancellationToken cancellationToken = default);");
            m_text.AppendLine("");

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Создать запись.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"data\">Новая запись.</param>");
            m_text.AppendLine("        /// <returns>Возвращает актуальное состояние записи.</returns>");
            m_text.AppendLine("        " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " New(IMappersSession session, " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " data);");
            m_text.AppendLine("");

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Создать запись.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"data\">Новая запись.</param>");
            m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine("        /// <returns>Возвращает актуальное состояние записи.</returns>");
            // Like UpdateAsync, NewAsync declares ValueTask<IMapperDto>, while the synchronous New
            // returns the concrete select record.
            m_text.AppendLine("        ValueTask<IMapperDto> NewAsync(IMappersSession session, " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " data, CancellationToken cancellationToken = default);");
            m_text.AppendLine("");

            // Real deletion maps to the Delete methods and logical deletion to the Hide methods.
            // Both take the delete record, which is built only for these two modes.
            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteReal)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Удаление записи.");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"data\">Данные достаточные для удаления записи.</param>");
                m_text.AppendLine("        void Delete(IMappersSession session, " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " data);");
                m_text.AppendLine("");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteReal)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Удаление записи.");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"data\">Данные достаточные для удаления записи.</param>");
                m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");
                m_text.AppendLine("        ValueTask DeleteAsync(IMappersSession session, " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " data, CancellationToken cancellationToken = default);");
                m_text.AppendLine("");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Сокрытие записи.");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"data\">Данные достаточные для сокрытия записи.</param>");
                m_text.AppendLine("        void Hide(IMappersSession session, " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " data);");
                m_text.AppendLine("");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic)
            {
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Сокрытие записи.");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine("        /// <param name=\"data\">Данные достаточные для сокрытия записи.</param>");
                m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");
                m_text.AppendLine("        ValueTask HideAsync(IMappersSession session, " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " data, CancellationToken cancellationToken = default);");
                m_text.AppendLine("");
            }

            // The unfiltered enumerator is always emitted with "new", and its filter parameter
            // defaults to null, which selects every record.
            WriteGetEnumerator(schemaMapper, "GetEnumerator", "Получить итератор всех записей выбранных с учётом фильтра.", new[]
            {
                ("IMapperSelectFilter?", "selectFilter", "Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.", "null"),
            }, true);

            // Each collection yields one enumerator whose parameters are its sorted fields.
            // Example: a collection named Active gives GetEnumeratorAsActive,
            // GetEnumeratorAsActiveAsync, GetCountByActive and GetCountByActiveAsync.
            foreach (var pair in collections)
            {
                var collection = pair.Value.Item1;

                var collectionFields = new List<(string, string, string, string)>();

                foreach (var fieldItem in pair.Value.Item2)
                {
                    // Collection parameters get no default value, so the fourth tuple item is null
                    // and the parameter is written as required.
                    collectionFields.Add((CodeGeneratorHelpers.GetTypeName(fieldItem.Item2.Type, fieldItem.Item2.IsNullableType), "arg" + CodeGeneratorHelpers.AsPublicFieldName(fieldItem.Item2.Name), fieldItem.Item2.Description, null));
                }

                WriteGetEnumerator(schemaMapper, "GetEnumeratorAs" + collection.Name, "Получить итератор всех записей коллекции '" + collection.Description + "'.", collectionFields.ToArray(), false);
            }

            // WriteGetEnumeratorAsync has no useNew parameter, so the async enumerators are never
            // written with "new".
            WriteGetEnumeratorAsync(schemaMapper, "GetEnumeratorAsync", "Получить итератор всех записей выбранных с учётом фильтра.", new[]
            {
                ("IMapperSelectFilter?", "selectFilter", "Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.", "null"),
            });

            foreach (var pair in collections)
            {
                var collection = pair.Value.Item1;

                var collectionFields = new List<(string, string, string, string)>();

                foreach (var fieldItem in pair.Value.Item2)
                {
                    collectionFields.Add((CodeGeneratorHelpers.GetTypeName(fieldItem.Item2.Type, fieldItem.Item2.IsNullableType), "arg" + CodeGeneratorHelpers.AsPublicFieldName(fieldItem.Item2.Name), fieldItem.Item2.Description, null));
                }

                WriteGetEnumeratorAsync(schemaMapper, "GetEnumeratorAs" + collection.Name + "Async", "Получить итератор всех записей коллекции '" + collection.Description + "'.", collectionFields.ToArray());
            }

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Получить итератор всех записей выбранных с учётом фильтра.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");
            m_text.AppendLine("        /// <returns>Возвращает итератор всех выбраных записей.</returns>");
            m_text.AppendLine("        IEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> GetEnumeratorRaw(IMappersSession session, IMapperSelectFilter? selectFilter = null);");
            m_text.AppendLine("");

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Получить итератор записей выбранных с учётом фильтра для заданной страницы указанного размера.");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"pageIndex\">Индекс выбираемой страницы. Первая страница имеет индекс 1.</param>");
            // The doc text states the page limits from the schema's MaxPageSize. Example: a value
            // of 500 yields "Максимальный размер страницы 500". Page indexes start at 1.
            m_text.AppendLine("        /// <param name=\"pageSize\">Размер страницы. Минимальный размер страницы 1. Максимальный размер страницы " + schemaMapper.MaxPageSize.ToString(CultureInfo.InvariantCulture) + ".</param>");
            m_text.AppendLine("        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает итератор всех выбраных записей.</returns>");
            }

            // The page methods have no async form and no per-collection form. Only the filter
            // narrows what they return.
            m_text.AppendLine("        IEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> GetEnumeratorPage(IMappersSession session, int pageIndex, int pageSize, IMapperSelectFilter? selectFilter = null);");
            m_text.AppendLine("");

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Получить итератор идентити записей выбранных с учётом фильтра для заданной страницы указанного размера.");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"pageIndex\">Индекс выбираемой страницы. Первая страница имеет индекс 1.</param>");
            m_text.AppendLine("        /// <param name=\"pageSize\">Размер страницы. Минимальный размер страницы 1. Максимальный размер страницы " + schemaMapper.MaxPageSize.ToString(CultureInfo.InvariantCulture) + ".</param>");
            m_text.AppendLine("        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает итератор всех выбраных идентити записей кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает итератор всех выбраных идентити записей.</returns>");
            }

            m_text.AppendLine("        IEnumerable<long> GetEnumeratorIdentitiesPage(IMappersSession session, int pageIndex, int pageSize, IMapperSelectFilter? selectFilter = null);");
            m_text.AppendLine("");


            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Получить количество записей удовлетворяющих фильтру выборки.");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает количество записей удовлетворяющих фильтру выборки кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает количество записей удовлетворяющих фильтру выборки.</returns>");
            }

            m_text.AppendLine("        long GetCount(IMappersSession session, IMapperSelectFilter? selectFilter = null);");

            // Collection counts are interleaved: the synchronous GetCountBy methods come right
            // after GetCount, and the async ones after GetCountAsync. They use three-item tuples
            // because count parameters never have default values.
            foreach (var pair in collections)
            {
                var collection = pair.Value.Item1;

                var collectionFields = new List<(string, string, string)>();

                foreach (var fieldItem in pair.Value.Item2)
                {
                    collectionFields.Add((CodeGeneratorHelpers.GetTypeName(fieldItem.Item2.Type, fieldItem.Item2.IsNullableType), "arg" + CodeGeneratorHelpers.AsPublicFieldName(fieldItem.Item2.Name), fieldItem.Item2.Description));
                }

                WriteGetCount(schemaMapper, "GetCountBy" + collection.Name, "Получить количество записей коллекции '" + collection.Description + "'.", collectionFields.ToArray());
            }

            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Получить количество записей удовлетворяющих фильтру выборки.");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine("        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");
            m_text.AppendLine("        /// <param name=\"cancellationToken\">Кокен отмены.</param>");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает количество записей удовлетворяющих фильтру выборки кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает количество записей удовлетворяющих фильтру выборки.</returns>");
            }

            m_text.AppendLine("        ValueTask<long> GetCountAsync(IMappersSession session, IMapperSelectFilter? selectFilter = null, CancellationToken cancellationToken = default);");

            foreach (var pair in collections)
            {
                var collection = pair.Value.Item1;

                var collectionFields = new List<(string, string, string)>();

                foreach (var fieldItem in pair.Value.Item2)
                {
                    collectionFields.Add((CodeGeneratorHelpers.GetTypeName(fieldItem.Item2.Type, fieldItem.Item2.IsNullableType), "arg" + CodeGeneratorHelpers.AsPublicFieldName(fieldItem.Item2.Name), fieldItem.Item2.Description));
                }

                WriteGetCountAsync(schemaMapper, "GetCountBy" + collection.Name + "Async", "Получить количество записей коллекции '" + collection.Description + "'.", collectionFields.ToArray());
            }

            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }
        /// <summary>
        /// Writes a synchronous existence check. Its parameters follow the session, each one
        /// preceded by a comma. Logical-delete and Hide modes add a note that hidden records are
        /// not counted.
        /// </summary>
        private void WriteExists(SchemaMapper schemaMapper, string methodName, string methodDescription, (string, string, string)[] methodParameters)
        {
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// " + methodDescription);

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Проверка не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");

            foreach (var parameter in methodParameters)
            {
                m_text.AppendLine("        /// <param name=\"" + parameter.Item2 + "\">" + parameter.Item3 + "</param>");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует.</returns>");
            }

            // Example: the tuple ("long", "id", ...) gives ", long id", so the line reads "bool
            // Exists(IMappersSession session, long id);". An empty array would leave only the
            // session parameter.
            var strParameters = "";
            foreach (var parameter in methodParameters)
            {
                strParameters += ", " + parameter.Item1 + " " + parameter.Item2;
            }

            m_text.AppendLine("        bool " + methodName + "(IMappersSession session" + strParameters + ");");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Async existence check with the same hidden-record rules as WriteExists, plus a trailing
        /// cancellation token and a ValueTask&lt;bool&gt; result. With no key parameters the
        /// signature would be (IMappersSession session, CancellationToken cancellationToken =
        /// default).
        /// </summary>
        private void WriteExistsAsync(SchemaMapper schemaMapper, string methodName, string methodDescription, (string, string, string)[] methodParameters)
        {
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// " + methodDescription + ".");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Проверка не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");
            foreach (var parameter in methodParameters)
            {
                m_text.AppendLine("        /// <param name=\"" + parameter.Item2 + "\">" + parameter.Item3 + "</param>");
            }
            m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует.</returns>");
            }

            // In async signatures each parameter is followed by a comma, because the cancellation
            // token always comes last.
            var strParameters = "";
            foreach (var parameter in methodParameters)
            {
                strParameters += parameter.Item1 + " " + parameter.Item2 + ", ";
            }
            m_text.AppendLine("        ValueTask<bool> " + methodName + "(IMappersSession session, " + strParameters + "CancellationToken cancellationToken = default);");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Writes an async lookup. With useNew the signature is prefixed with "new" to hide the
        /// inherited member of the same name.
        /// </summary>
        private void WriteGetAsync(SchemaMapper schemaMapper, string methodName, string methodDescription, (string, string, string)[] methodParameters, bool useNew = false)
        {
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// " + methodDescription);

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Получение не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            // In this helper the session parameter is named mappersSession, both in its doc tag
            // and in the signature. The Exists and enumerator helpers name it session.
            m_text.AppendLine("        /// <param name=\"mappersSession\">Сессия БД.</param>");

            foreach (var parameter in methodParameters)
            {
                m_text.AppendLine("        /// <param name=\"" + parameter.Item2 + "\">" + parameter.Item3 + "</param>");
            }

            m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует.</returns>");
            }

            // Example: one key field of type string named argCode gives "string argCode, ", which
            // goes between the session and the cancellation token. The declared result is
            // ValueTask<IMapperDto?>, not the concrete select record that the synchronous Get
            // returns.
            var strParameters = "";
            foreach (var parameter in methodParameters)
            {
                strParameters += parameter.Item1 + " " + parameter.Item2 + ", ";
            }

            // With useNew false this leaves a leading empty string and an extra space, which the
            // compiler ignores.
            m_text.AppendLine("        " + (useNew ? "new" : "") + " ValueTask<IMapperDto?> " + methodName + "(IMappersSession mappersSession, " + strParameters + "CancellationToken cancellationToken = default);");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Writes an async enumerator. A parameter with a non-null fourth item gets that text as
        /// its default value, and the cancellation token is appended last.
        /// </summary>
        private void WriteGetEnumeratorAsync(SchemaMapper schemaMapper, string methodName, string methodDescription, (string, string, string, string)[] methodParameters)
        {
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// " + methodDescription);

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");

            foreach (var parameter in methodParameters)
            {
                m_text.AppendLine("        /// <param name=\"" + parameter.Item2 + "\">" + parameter.Item3 + "</param>");
            }

            m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает итератор всех выбраных записей.</returns>");
            }

            // C# requires optional parameters to come after required ones. The callers therefore
            // pass either a list in which every item has a default (the filter) or one in which
            // none has (collection fields). Example: the filter tuple becomes ",
            // IMapperSelectFilter? selectFilter = null", followed by the cancellation token.
            var strParameters = "";
            foreach (var parameter in methodParameters)
            {
                if (parameter.Item4 != null)
                {
                    strParameters += ", " + parameter.Item1 + " " + parameter.Item2 + " = " + parameter.Item4;
                }
                else
                {
                    strParameters += ", " + parameter.Item1 + " " + parameter.Item2;
                }
            }

            m_text.AppendLine("        IAsyncEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> " + methodName + "(IMappersSession session" + strParameters + ", CancellationToken cancellationToken = default);");
            m_text.AppendLine("");
        }

        /// <summary>
        /// This is the synchronous counterpart. Default values come from the fourth tuple item, and
        /// "new" is written only when useNew is set.
        /// </summary>
        private void WriteGetEnumerator(SchemaMapper schemaMapper, string methodName, string methodDescription, (string, string, string, string)[] methodParameters, bool useNew = false)
        {
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// " + methodDescription);

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"session\">Сессия БД.</param>");

            foreach (var parameter in methodParameters)
            {
                m_text.AppendLine("        /// <param name=\"" + parameter.Item2 + "\">" + parameter.Item3 + "</param>");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает итератор всех выбраных записей.</returns>");
            }

            var strParameters = "";
            foreach (var parameter in methodParameters)
            {
                if (parameter.Item4 != null)
                {
                    strParameters += ", " + parameter.Item1 + " " + parameter.Item2 + " = " + parameter.Item4;
                }
                else
                {
                    strParameters += ", " + parameter.Item1 + " " + parameter.Item2;
                }
            }

            // Example: with useNew set and the filter tuple, the line reads "new IEnumerable<T>
            // GetEnumerator(IMappersSession session, IMapperSelectFilter? selectFilter = null);",
            // where T is the select record name.
            m_text.AppendLine("        " + (useNew ? "new" : "") + " IEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> " + methodName + "(IMappersSession session" + strParameters + ");");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Writes a synchronous lookup that returns the select record, or null when nothing is
        /// found.
        /// </summary>
        private void WriteGet(SchemaMapper schemaMapper, string methodName, string methodDescription, (string, string, string)[] methodParameters, bool useNew = false)
        {
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// " + methodDescription);

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Получение не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            // As in WriteGetAsync, the session parameter is named mappersSession here, and the doc
            // tag uses the same name.
            m_text.AppendLine("        /// <param name=\"mappersSession\">Сессия БД.</param>");

            foreach (var parameter in methodParameters)
            {
                m_text.AppendLine("        /// <param name=\"" + parameter.Item2 + "\">" + parameter.Item3 + "</param>");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                m_text.AppendLine("        /// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует.</returns>");
            }

            var strParameters = "";
            foreach (var parameter in methodParameters)
            {
                strParameters += ", " + parameter.Item1 + " " + parameter.Item2;
            }

            // Example: for the identity lookup with useNew set, the line is "new T?
            // Get(IMappersSession mappersSession, long id);", where T is the select record name.
            // An alternate-key lookup has no "new", only the extra leading space.
            m_text.AppendLine("        " + (useNew ? "new" : "") + " " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "? " + methodName + "(IMappersSession mappersSession" + strParameters + ");");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Writes a per-collection count. The session parameter is named mappersSession, matching
        /// the parameter name in its doc comment.
        /// </summary>
        private void WriteGetCount(SchemaMapper schemaMapper, string methodName, string methodDescription, (string, string, string)[] methodParameters)
        {
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// " + methodDescription);

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Получение не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"mappersSession\">Сессия БД.</param>");

            foreach (var parameter in methodParameters)
            {
                m_text.AppendLine("        /// <param name=\"" + parameter.Item2 + "\">" + parameter.Item3 + "</param>");
            }

            // The returns text is fixed and has no hidden-record variant, although the summary
            // above still gets the note for logical delete and Hide modes.
            m_text.AppendLine("        /// <returns>Возвращает количество записей коллекции.</returns>");

            var strParameters = "";
            foreach (var parameter in methodParameters)
            {
                strParameters += ", " + parameter.Item1 + " " + parameter.Item2;
            }

            m_text.AppendLine("        long " + methodName + "(IMappersSession mappersSession" + strParameters + ");");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Async counterpart of WriteGetCount. It keeps the mappersSession name and the
        /// hidden-record note, follows each parameter with a comma so that the cancellation token
        /// can come last, and declares a ValueTask&lt;long&gt; result.
        /// </summary>
        private void WriteGetCountAsync(SchemaMapper schemaMapper, string methodName, string methodDescription, (string, string, string)[] methodParameters)
        {
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// " + methodDescription);

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.DeleteLogic || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Hide)
            {
                m_text.AppendLine("        /// ВАЖНО : Получение не учитывает скрытые записи.");
            }

            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        /// <param name=\"mappersSession\">Сессия БД.</param>");

            foreach (var parameter in methodParameters)
            {
                m_text.AppendLine("        /// <param name=\"" + parameter.Item2 + "\">" + parameter.Item3 + "</param>");
            }

            m_text.AppendLine("        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine("        /// <returns>Возвращает количество записей коллекции.</returns>");

            var strParameters = "";
            foreach (var parameter in methodParameters)
            {
                strParameters += parameter.Item1 + " " + parameter.Item2 + ", ";
            }

            m_text.AppendLine("        ValueTask<long> " + methodName + "(IMappersSession mappersSession, " + strParameters + "CancellationToken cancellationToken = default);");
            m_text.AppendLine("");
        }
    }
}
