/*
 * Builds a SchemaMapper description of a mapper from custom attributes placed on a CLR type and on
 * its public fields and properties. The intended call order is New, then SetSchema, then
 * Configure, then CreateSchema. SetSchema must come before Configure, because Configure reads the
 * PostgreSQL-specific attributes only when the stored storage is PostgreSql. Configure collects
 * the attributes into instance fields, and CreateSchema turns them into storage-specific schema
 * objects, filling every unset option with a default. The static Build* helpers substitute a
 * mapper or field name into a storage name that may contain a name template.
 */
namespace Acme.Wattle.CodeGeneration.Generators.Schem {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using Acme.Wattle.CodeGeneration.Common;
    using Acme.Wattle.Primitives.ComplexIdentity;

    /// <summary>
    /// Построитель схемы маппера по атрибутам класса.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class SchemaMapperBuilder {

        /// <summary>
        /// Возвращает имя таблицы: имя маппера подставляется в шаблон %ObjectName% имени хранилища.
        /// </summary>
        /// <param name="mapperName">Имя маппера.</param>
        /// <param name="storageName">Имя таблицы в хранилище (может содержать шаблон).</param>
        public static string BuildDbTableName(string mapperName, string storageName) {
            // The mapper name replaces every occurrence of the object-name template. If
            // storageName is exactly the template, the result is just the mapper name.
            return Build(SchemaMapperConstants.ObjectNameTemplate, mapperName, storageName);
        }

        /// <summary>
        /// Возвращает имя колонки: имя поля подставляется в шаблон %FieldName% имени хранилища.
        /// </summary>
        /// <param name="fieldName">Имя поля.</param>
        /// <param name="storageName">Имя колонки в хранилище (может содержать шаблон).</param>
        public static string BuildDbColumnName(string fieldName, string storageName) {
            // Same substitution as BuildDbTableName, but with the field-name template. This pairs
            // with CreateField and CreateSchema, which default unset column names to that
            // template.
            return Build(SchemaMapperConstants.FieldNameTemplate, fieldName, storageName);
        }

        /// <summary>
        /// Возвращает имя последовательности: имя маппера подставляется в шаблон %ObjectName%.
        /// </summary>
        /// <param name="mapperName">Имя маппера.</param>
        /// <param name="sequenceName">Имя последовательности (может содержать шаблон).</param>
        public static string BuildDbSequenceName(string mapperName, string sequenceName) {
            // Uses the same object-name template as table names, so a sequence name and a table
            // name written with the template both resolve to the same mapper name.
            return Build(SchemaMapperConstants.ObjectNameTemplate, mapperName, sequenceName);
        }

        /// <summary>
        /// Shared by the three Build* helpers. It only validates arguments and substitutes the
        /// template.
        /// </summary>
        private static string Build(string template, string name, string storageName) {
            // Both arguments are checked explicitly, so a null gives ArgumentNullException with
            // the parameter name rather than a failure inside string.Replace.
            if(name == null) {
                throw new ArgumentNullException(nameof(name));
            }
            if(storageName == null) {
                throw new ArgumentNullException(nameof(storageName));
            }
            // When storageName does not contain the template, it is returned unchanged, so a
            // fixed, explicit database name passes through as is.
            return storageName.Replace(template, name);
        }

        /// <summary>
        /// Соответствие типов CLR типам SQL Server.
        /// </summary>
        private static readonly Dictionary<Type, SqlDbType> SqlDbTypes = new Dictionary<Type, SqlDbType> {
            { typeof(long), SqlDbType.BigInt },
            { typeof(int), SqlDbType.Int },
            { typeof(short), SqlDbType.SmallInt },
            { typeof(byte), SqlDbType.TinyInt },
            { typeof(bool), SqlDbType.Bit },
            { typeof(string), SqlDbType.NVarChar },
            { typeof(char), SqlDbType.NChar },
            { typeof(decimal), SqlDbType.Decimal },
            { typeof(double), SqlDbType.Float },
            { typeof(float), SqlDbType.Real },
            { typeof(DateTime), SqlDbType.DateTime2 },
            { typeof(DateTimeOffset), SqlDbType.DateTimeOffset },
            { typeof(TimeSpan), SqlDbType.Time },
            { typeof(Guid), SqlDbType.UniqueIdentifier },
            { typeof(byte[]), SqlDbType.VarBinary }
        };

        /// <summary>
        /// Соответствие типов CLR типам PostgreSQL.
        /// </summary>
        private static readonly Dictionary<Type, LocalNpgsqlDbType> PostgreSqlDbTypes = new Dictionary<Type, LocalNpgsqlDbType> {
            { typeof(long), LocalNpgsqlDbType.Bigint },
            { typeof(int), LocalNpgsqlDbType.Integer },
            { typeof(short), LocalNpgsqlDbType.Smallint },
            { typeof(byte), LocalNpgsqlDbType.InternalChar },
            { typeof(bool), LocalNpgsqlDbType.Boolean },
            { typeof(string), LocalNpgsqlDbType.Varchar },
            { typeof(char), LocalNpgsqlDbType.Char },
            { typeof(decimal), LocalNpgsqlDbType.Numeric },
            { typeof(double), LocalNpgsqlDbType.Double },
            { typeof(float), LocalNpgsqlDbType.Real },
            { typeof(DateTime), LocalNpgsqlDbType.Timestamp },
            { typeof(DateTimeOffset), LocalNpgsqlDbType.TimestampTz },
            { typeof(TimeSpan), LocalNpgsqlDbType.Time },
            { typeof(Guid), LocalNpgsqlDbType.Uuid },
            { typeof(byte[]), LocalNpgsqlDbType.Bytea }
        };

        /// <summary>
        /// Хранилище, для которого считываются атрибуты.
        /// </summary>
        private SchemaMapperStorage m_storage;

        /// <summary>
        /// Тип, описывающий маппер.
        /// </summary>
        private Type m_type;

        /// <summary>
        /// Атрибут маппера.
        /// </summary>
        private SchemaMapperAttribute m_mapper;

        /// <summary>
        /// Атрибут маппера PostgreSQL.
        /// </summary>
        private SchemaMapperPostgreSqlAttribute m_mapperPostgreSql;

        /// <summary>
        /// Атрибут идентити.
        /// </summary>
        private SchemaMapperIdentityFieldAttribute m_identity;

        /// <summary>
        /// Атрибут идентити PostgreSQL.
        /// </summary>
        private SchemaMapperIdentityFieldPostgreSqlAttribute m_identityPostgreSql;

        /// <summary>
        /// Атрибут поля ревизии или null, если его нет.
        /// </summary>
        private SchemaMapperRevisionFieldAttribute m_revision;

        /// <summary>
        /// Атрибут поля ревизии PostgreSQL.
        /// </summary>
        private SchemaMapperRevisionFieldPostgreSqlAttribute m_revisionPostgreSql;

        /// <summary>
        /// Атрибут поля доступности или null, если его нет.
        /// </summary>
        private SchemaMapperAvailableFieldAttribute m_available;

        /// <summary>
        /// Атрибут поля доступности PostgreSQL.
        /// </summary>
        private SchemaMapperAvailableFieldPostgreSqlAttribute m_availablePostgreSql;

        /// <summary>
        /// Атрибуты альтернативных ключей.
        /// </summary>
        private IEnumerable<SchemaMapperAlternateKeyAttribute> m_alternateKeys;

        /// <summary>
        /// Атрибуты коллекций.
        /// </summary>
        private IEnumerable<SchemaMapperCollectionAttribute> m_collections;

        /// <summary>
        /// Атрибуты полей и свойств маппера.
        /// </summary>
        private readonly List<(MemberInfo Member, SchemaMapperFieldAttribute Field, SchemaMapperFieldPostgreSqlAttribute PostgreSql, IEnumerable<SchemaMapperFieldAlternateKeyAttribute> AlternateKeys, IEnumerable<SchemaMapperFieldCollectionAttribute> Collections)> m_fields =
            new List<(MemberInfo, SchemaMapperFieldAttribute, SchemaMapperFieldPostgreSqlAttribute, IEnumerable<SchemaMapperFieldAlternateKeyAttribute>, IEnumerable<SchemaMapperFieldCollectionAttribute>)>();

        /// <summary>
        /// Создает новый построитель.
        /// </summary>
        public static SchemaMapperBuilder New() {
            // Returns a builder with no storage and no attributes read. SetSchema and Configure
            // must be called before CreateSchema.
            return new SchemaMapperBuilder();
        }

        /// <summary>
        /// Задает хранилище, для которого считываются атрибуты.
        /// </summary>
        /// <param name="storage">Тип хранилища данных.</param>
        public SchemaMapperBuilder SetSchema(SchemaMapperStorage storage) {
            // Only Configure reads this value, through ReadPostgreSql, so changing it after
            // Configure has no effect on the attributes already read.
            m_storage = storage;
            return this;
        }

        /// <summary>
        /// Считывает атрибуты маппера, его полей и свойств.
        /// </summary>
        /// <param name="type">Тип, описывающий маппер.</param>
        public SchemaMapperBuilder Configure(Type type) {
            // m_type is kept because CreateSchema uses the type name as the default mapper name.
            m_type = type;
            // Stays null when the type has no SchemaMapperAttribute. CreateSchema reads
            // m_mapper.Configuration without a null check, so that attribute is required.
            m_mapper = type.GetCustomAttribute<SchemaMapperAttribute>();
            // ReadPostgreSql never returns null, so the PostgreSQL attribute fields can be
            // dereferenced in CreateSchema even for SQL Server or when the attribute is absent.
            m_mapperPostgreSql = ReadPostgreSql<SchemaMapperPostgreSqlAttribute>(type);
            // The identity attribute is optional. An empty instance stands in, so CreateSchema
            // always produces an identity field with default settings.
            m_identity = type.GetCustomAttribute<SchemaMapperIdentityFieldAttribute>() ?? new SchemaMapperIdentityFieldAttribute();
            m_identityPostgreSql = ReadPostgreSql<SchemaMapperIdentityFieldPostgreSqlAttribute>(type);
            // Revision and availability attributes are left null when absent. CreateSchema then
            // emits no RevisionField or AvailableField.
            m_revision = type.GetCustomAttribute<SchemaMapperRevisionFieldAttribute>();
            m_revisionPostgreSql = ReadPostgreSql<SchemaMapperRevisionFieldPostgreSqlAttribute>(type);
            m_available = type.GetCustomAttribute<SchemaMapperAvailableFieldAttribute>();
            m_availablePostgreSql = ReadPostgreSql<SchemaMapperAvailableFieldPostgreSqlAttribute>(type);
            // Type-level alternate keys and collections contribute only their Name and Description
            // to the schema.
            m_alternateKeys = type.GetCustomAttributes<SchemaMapperAlternateKeyAttribute>();
            m_collections = type.GetCustomAttributes<SchemaMapperCollectionAttribute>();
            // Public instance fields are enumerated before public instance properties, and the
            // schema's Fields list follows this order. Non-public and static members are never
            // considered.
            foreach(MemberInfo member in type.GetFields(BindingFlags.Public | BindingFlags.Instance).Concat<MemberInfo>(type.GetProperties(BindingFlags.Public | BindingFlags.Instance))) {
                var field = member.GetCustomAttribute<SchemaMapperFieldAttribute>();
                // Members without SchemaMapperFieldAttribute are skipped, even if they carry the
                // PostgreSQL, alternate-key or collection field attributes.
                if(field != null) {
                    // m_fields is appended to and never cleared, so calling Configure a second
                    // time adds that type's members to those already collected.
                    m_fields.Add((member, field, ReadPostgreSql<SchemaMapperFieldPostgreSqlAttribute>(member),
                        member.GetCustomAttributes<SchemaMapperFieldAlternateKeyAttribute>(), member.GetCustomAttributes<SchemaMapperFieldCollectionAttribute>()));
                }
            }
            // Returns the same builder so the calls can be chained.
            return this;
        }

        /// <summary>
        /// Создает схему маппера со свойствами указанного хранилища.
        /// </summary>
        /// <param name="storage">Тип хранилища данных.</param>
        public SchemaMapper CreateSchema(SchemaMapperStorage storage) {
            // This parameter alone chooses between the PostgreSQL and SQL Server storage classes.
            // If m_storage was not PostgreSql when Configure ran, the PostgreSQL attributes are
            // empty instances, and every PostgreSQL-specific option falls back to its default.
            bool isPostgreSql = storage == SchemaMapperStorage.PostgreSql;
            // Throws NullReferenceException if Configure was not called, or if the type lacks
            // SchemaMapperAttribute.
            var mapper = m_mapper.Configuration;
            var identity = m_identity.Configuration;
            // PartitionsInfo is created only when PartitionsLevel or PartitionsExpandInterface is
            // set. The missing one then defaults to Level.One or false.
            var identityPostgreSql = m_identityPostgreSql.Configuration;
            // An unset table name becomes the object-name template itself, so passing it to
            // BuildDbTableName yields exactly the mapper name.
            string tableName = Get(mapper.DbTableName, SchemaMapperConstants.ObjectNameTemplate);
            // An unset identity column name likewise becomes the field-name template, resolved
            // later through BuildDbColumnName.
            string identityColumnName = Get(identity.DbColumnName, SchemaMapperConstants.FieldNameTemplate);
            // Unset mapper options take the defaults shown: Guid.Empty as the id, the CLR type
            // name as the name, DeleteMode Disabled, and MaxPageSize 0. The identity column type
            // is fixed to a bigint type, and the identity Query is always built, unlike field
            // queries. The available field is always a bool named "Available" unless configured
            // otherwise.
            return new SchemaMapper {
                Id = Get(mapper.MapperId, Guid.Empty),
                Name = Get(mapper.Name, m_type.Name),
                Description = Get(mapper.Description, string.Empty),
                DeleteMode = Get(mapper.DeleteMode, SchemaMapperDeleteMode.Disabled),
                IsCached = Get(mapper.IsCached, false),
                UpdateCacheOnEnumerator = Get(mapper.UpdateCacheOnEnumerator, false),
                IsPrepared = Get(mapper.IsPrepared, false),
                IsOverrideTableName = Get(mapper.IsOverrideTableName, false),
                MaxPageSize = Get(mapper.MaxPageSize, 0),
                Storage = isPostgreSql
                    ? new SchemaMapperStoragePostgreSql {
                        Name = tableName,
                        IsQuotedName = Get(m_mapperPostgreSql.Configuration.IsQuotedName, false),
                        IsGenerateMapperTestsNewGet = Get(m_mapperPostgreSql.Configuration.IsGenerateMapperTestsNewGet, false),
                        IsGenerateMapperTestsBulkInsert = Get(m_mapperPostgreSql.Configuration.IsGenerateMapperTestsBulkInsert, false),
                        IsGenerateMapperTestsGetNextId = Get(m_mapperPostgreSql.Configuration.IsGenerateMapperTestsGetNextId, false)
                    }
                    : new SchemaMapperStorageSqlServer { Name = tableName },
                IdentityField = new SchemaMapperIdentityField {
                    Storage = isPostgreSql
                        ? new SchemaMapperIdentityFieldStoragePostgreSql {
                            Name = identityColumnName,
                            Type = LocalNpgsqlDbType.Bigint,
                            SequenceName = Get(identity.DbSequenceName, null),
                            IsQuotedName = Get(identityPostgreSql.IsQuotedName, false),
                            Partitions = identityPostgreSql.PartitionsLevel.HasValue || identityPostgreSql.PartitionsExpandInterface.HasValue
                                ? new SchemaMapperIdentityFieldStoragePostgreSql.PartitionsInfo {
                                    Level = Get(identityPostgreSql.PartitionsLevel, Level.One),
                                    PartitionsExpandInterface = Get(identityPostgreSql.PartitionsExpandInterface, false)
                                }
                                : null
                        }
                        : new SchemaMapperIdentityFieldStorageSqlServer { Name = identityColumnName, Type = SqlDbType.BigInt, SequenceName = Get(identity.DbSequenceName, null) },
                    Query = CreateQuery(identity.Id, identity.Order, identity.Where)
                },
                RevisionField = m_revision == null ? null : new SchemaMapperRevisionField {
                    IsVersion = Get(m_revision.Configuration.IsVersion, false),
                    Storage = isPostgreSql
                        ? new SchemaMapperRevisionFieldStoragePostgreSql {
                            Name = Get(m_revision.Configuration.DbColumnName, SchemaMapperConstants.FieldNameTemplate),
                            IsQuotedName = Get(m_revisionPostgreSql.Configuration.IsQuotedName, false)
                        }
                        : new SchemaMapperRevisionFieldStorageSqlServer { Name = Get(m_revision.Configuration.DbColumnName, SchemaMapperConstants.FieldNameTemplate) }
                },
                AvailableField = m_available == null ? null : new SchemaMapperAvailableField {
                    Name = Get(m_available.Configuration.Name, "Available"),
                    Description = "Признак доступности записи.",
                    Type = typeof(bool),
                    Storage = isPostgreSql
                        ? new SchemaMapperAvailableFieldStoragePostgreSql {
                            Name = Get(m_available.Configuration.DbColumnName, SchemaMapperConstants.FieldNameTemplate),
                            IsQuotedName = Get(m_availablePostgreSql.Configuration.IsQuotedName, false),
                            Type = LocalNpgsqlDbType.Boolean
                        }
                        : new SchemaMapperAvailableFieldStorageSqlServer { Name = Get(m_available.Configuration.DbColumnName, SchemaMapperConstants.FieldNameTemplate) }
                },
                Fields = m_fields.Select(f => CreateField(f.Member, f.Field.Configuration, f.PostgreSql.Configuration, f.AlternateKeys, f.Collections, isPostgreSql)).ToList(),
                AlternateKeys = m_alternateKeys.Select(a => new SchemaMapper.AlternateKey { Name = a.Name, Description = a.Description }).ToList(),
                Collections = m_collections.Select(c => new SchemaMapper.Collection { Name = c.Name, Description = c.Description }).ToList()
            };
        }

        /// <summary>
        /// Создает схему поля маппера.
        /// </summary>
        private static SchemaMapperField CreateField(MemberInfo member, SchemaMapperFieldAttribute.ConfigurationSettings field, SchemaMapperFieldPostgreSqlAttribute.ConfigurationSettings fieldPostgreSql,
            IEnumerable<SchemaMapperFieldAlternateKeyAttribute> alternateKeys, IEnumerable<SchemaMapperFieldCollectionAttribute> collections, bool isPostgreSql) {
            // A member in m_fields is either a PropertyInfo or a FieldInfo, because Configure
            // enumerates only those two kinds.
            Type type = member is PropertyInfo property ? property.PropertyType : ((FieldInfo)member).FieldType;
            // Nullable value types are unwrapped so that, for example, int? is looked up as int in
            // the type dictionaries. Whether the column is nullable comes from DbIsNull, not from
            // the CLR type.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // An unset column name becomes the field-name template, to be resolved later to the
            // field's name.
            string columnName = Get(field.DbColumnName, SchemaMapperConstants.FieldNameTemplate);
            // The optional DbSize is converted to a nullable int. Null means no size was given.
            int? size = field.DbSize.HasValue ? field.DbSize.Value : (int?)null;
            // Type is copied from the attribute as is, not taken from the member's CLR type.
            // IsNullableType stays null when the attribute leaves it unset.
            return new SchemaMapperField {
                Name = Get(field.Name, member.Name),
                Type = field.Type,
                IsNullableType = field.IsNullableType.HasValue ? field.IsNullableType.Value : (bool?)null,
                Description = Get(field.Description, string.Empty),
                Storage = isPostgreSql
                    ? new SchemaMapperFieldStoragePostgreSql {
                        Name = columnName,
                        IsNull = Get(field.DbIsNull, false),
                        Type = GetDbType(member, type, field.DbColumnTypeName, PostgreSqlDbTypes, CodeGeneratorHelpers.SupportedPostgreSqlDbTypes),
                        Size = size,
                        IsQuotedName = Get(fieldPostgreSql.IsQuotedName, false)
                    }
                    : new SchemaMapperFieldStorageSqlServer {
                        Name = columnName,
                        IsNull = Get(field.DbIsNull, false),
                        Type = GetDbType(member, type, field.DbColumnTypeName, SqlDbTypes, CodeGeneratorHelpers.SupportedSqlDbTypes),
                        Size = size
                    },
                Query = field.Id.HasValue || field.Order.HasValue || field.Where.HasValue ? CreateQuery(field.Id, field.Order, field.Where) : null,
                UseHide = Get(field.UseHide, false),
                UpdateKey = Get(field.UpdateKey, false),
                UpdateMode = Get(field.UpdateMode, SchemaMapperFieldUpdateMode.Normal),
                NotUseNew = Get(field.NotUseNew, false),
                AlternateKeys = alternateKeys.Select(a => new SchemaMapperField.AlternateKey { Name = a.Name, Index = a.Index, IgnoreDbSize = a.IgnoreDbSize }).ToList(),
                Collections = collections.Select(c => new SchemaMapperField.Collection { Name = c.Name, Index = c.Index, IgnoreDbSize = c.IgnoreDbSize }).ToList()
            };
        }

        /// <summary>
        /// Создает свойства поля для запросов.
        /// </summary>
        private static SchemaMapperFieldQuery CreateQuery(OptionalValue<Guid> id, OptionalValue<bool> order, OptionalValue<bool> where) {
            // Unset options default to Guid.Empty and false. Callers decide whether a query object
            // is created at all.
            return new SchemaMapperFieldQuery { Id = Get(id, Guid.Empty), Order = Get(order, false), Where = Get(where, false) };
        }

        /// <summary>
        /// Возвращает тип поля в БД: из названия типа колонки, если оно задано, иначе по типу CLR.
        /// </summary>
        private static TDbType GetDbType<TDbType>(MemberInfo member, Type type, OptionalValue<string> dbColumnTypeName, Dictionary<Type, TDbType> dbTypes, List<TDbType> supportedDbTypes)
            where TDbType : struct {
            // The initial value only satisfies definite assignment, since both TryParse and
            // TryGetValue assign dbType through out.
            TDbType dbType = default;
            // An explicit column type name is parsed case-insensitively and takes precedence over
            // the CLR type. Either result must also appear in the supported list. For example, an
            // int member on SQL Server maps to SqlDbType.Int, which is accepted only if
            // SupportedSqlDbTypes contains it.
            if((dbColumnTypeName.HasValue ? Enum.TryParse(dbColumnTypeName.Value, true, out dbType) : dbTypes.TryGetValue(type, out dbType)) && supportedDbTypes.Contains(dbType)) {
                return dbType;
            }
            // This is reached when the type name does not parse, when the CLR type is missing from
            // the dictionary (for example, a custom class without DbColumnTypeName), or when the
            // resolved type is not supported.
            throw new InvalidOperationException($"Для поля '{member.Name}' типа '{member.DeclaringType.AssemblyQualifiedName}' не определён поддерживаемый тип БД.");
        }

        /// <summary>
        /// Возвращает значение параметра или значение по умолчанию, если параметр не задан.
        /// </summary>
        private static T Get<T>(OptionalValue<T> option, T defaultValue) {
            // OptionalValue separates "not set" from a value equal to the default. For example, an
            // unset MaxPageSize yields 0, while an explicit value is kept.
            return option.HasValue ? option.Value : defaultValue;
        }

        /// <summary>
        /// Возвращает атрибут PostgreSQL, если он задан и схема строится для PostgreSQL, иначе атрибут без параметров.
        /// </summary>
        private TAttribute ReadPostgreSql<TAttribute>(MemberInfo member) where TAttribute : Attribute, new() {
            // Returns a parameterless instance both when the storage is not PostgreSql and when
            // the attribute is absent, so callers can always read its Configuration. The attribute
            // type needs a public parameterless constructor because of the new() constraint.
            return (m_storage == SchemaMapperStorage.PostgreSql ? member.GetCustomAttribute<TAttribute>() : null) ?? new TAttribute();
        }
    }
}
