/*
 * Generates fragments of C# source text for a code generator: reader calls that pull typed values
 * out of SQL Server and PostgreSQL data readers, identifier and type-name strings, string, enum
 * and number literals, indents and doc comment lines. The two reader paths work the same way: a
 * public method checks its arguments, a private per-database method picks the getter for the
 * column type and reports the CLR type that getter returns, and the public method adds a cast,
 * spelled by GetTypeName, only when that type differs from the wanted one. GetTypeNameString and
 * GetTypeFromString map the same keyword spellings in opposite directions, and ReadType uses the
 * latter to read a type from an XML attribute. Quoted PostgreSQL identifiers in plain text are
 * wrapped in a random marker held in a static readonly field, which, with the two supported-type
 * lists, is the only shared state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using Acme.Wattle.Primitives;

#pragma warning disable IDE0079 // Remove unnecessary suppression
#pragma warning disable CS1591

namespace Acme.Wattle.CodeGeneration.Generators
{
    /// <summary>
    /// All members are static and hold no state of their own beyond the static readonly fields.
    /// Most methods throw ArgumentNullException for a null text argument but do not check for an
    /// empty one. The methods that index the first character therefore throw
    /// IndexOutOfRangeException on an empty string.
    /// </summary>
    public static class CodeGeneratorHelpers
    {
        /// <summary>
        /// Lists the 28 SqlDbType values for which DoGetValueFromSqlDataReader has a branch. Each
        /// listed value maps to a reader getter there, and any other value ends in the
        /// InvalidOperationException at the end of that method. An entry added here needs a
        /// matching branch there, or generation for that type fails.
        /// </summary>
        public readonly static List<SqlDbType> SupportedSqlDbTypes = new List<SqlDbType>(28){
                                                     SqlDbType.BigInt,
                                                     SqlDbType.Binary,
                                                     SqlDbType.Bit,
                                                     SqlDbType.Char,
                                                     SqlDbType.DateTime,
                                                     SqlDbType.Decimal,
                                                     SqlDbType.Float,
                                                     SqlDbType.Image,
                                                     SqlDbType.Int,
                                                     SqlDbType.Money,
                                                     SqlDbType.NChar,
                                                     SqlDbType.NText,
                                                     SqlDbType.NVarChar,
                                                     SqlDbType.Real,
                                                     SqlDbType.UniqueIdentifier,
                                                     SqlDbType.SmallDateTime,
                                                     SqlDbType.SmallInt,
                                                     SqlDbType.SmallMoney,
                                                     SqlDbType.Text,
                                                     SqlDbType.Timestamp,
                                                     SqlDbType.TinyInt,
                                                     SqlDbType.VarBinary,
                                                     SqlDbType.VarChar,
                                                     SqlDbType.Xml,
                                                     SqlDbType.Date,
                                                     SqlDbType.Time,
                                                     SqlDbType.DateTime2,
                                                     SqlDbType.DateTimeOffset
                };

        /// <summary>
        /// Lists the 22 LocalNpgsqlDbType values for which DoGetValueFromNpgsqlDataReader has a
        /// branch. It is the same set as the branches there, so the two must be changed together.
        /// </summary>
        public readonly static List<LocalNpgsqlDbType> SupportedPostgreSqlDbTypes = new List<LocalNpgsqlDbType>(22){
                                                     LocalNpgsqlDbType.Bigint,
                                                     LocalNpgsqlDbType.Boolean,
                                                     LocalNpgsqlDbType.Smallint,
                                                     LocalNpgsqlDbType.Integer,
                                                     LocalNpgsqlDbType.Real,
                                                     LocalNpgsqlDbType.Numeric,
                                                     LocalNpgsqlDbType.Money,
                                                     LocalNpgsqlDbType.Text,
                                                     LocalNpgsqlDbType.Varchar,
                                                     LocalNpgsqlDbType.Char,
                                                     LocalNpgsqlDbType.Xml,
                                                     LocalNpgsqlDbType.Json,
                                                     LocalNpgsqlDbType.Jsonb,
                                                     LocalNpgsqlDbType.Uuid,
                                                     LocalNpgsqlDbType.Date,
                                                     LocalNpgsqlDbType.Timestamp,
                                                     LocalNpgsqlDbType.TimestampTz,
                                                     LocalNpgsqlDbType.Time,
                                                     LocalNpgsqlDbType.TimeTz,
                                                     LocalNpgsqlDbType.Bytea,
                                                     LocalNpgsqlDbType.InternalChar,
                                                     LocalNpgsqlDbType.Double
                };

        /// <summary>
        /// Marker text placed around the identifiers that GetPostgreSqlTableName and
        /// GetPostgreSqlColumnName treat as quoted. It consists of an underscore, the 32
        /// hexadecimal digits of a new Guid in the N format (no hyphens or braces), and another
        /// underscore, so it holds only letters, digits and underscores. It is created once when
        /// the class is initialized and differs on every run, so it must always be read from this
        /// field and never written out as a fixed string.
        /// </summary>
        public readonly static string PostgreSqlDelimitedIdentifierPreGeneration = $"_{Guid.NewGuid():N}_";

        /// <summary>
        /// Holds two double-quote characters. Inside a C# verbatim string, such as those produced
        /// by GetStringLiteral, this pair stands for a single quote character.
        /// </summary>
        public readonly static string PostgreSqlDelimitedIdentifierSqlCode = "\"\"";

        /// <summary>
        /// Builds a C# expression that reads column indexCode from the reader expression readerCode
        /// as a value of valueType. For example, ("reader", Integer, "i", typeof(int)) gives
        /// reader.GetInt32(i). valueType must not be null, because the checks below read its
        /// properties.
        /// </summary>
        public static string GetValueFromNpgsqlDataReader(
            string readerCode,
            LocalNpgsqlDbType type,
            string indexCode,
            Type valueType
            )
        {
            // Both code fragments are pasted into the result as they are, so only null is
            // rejected. An empty readerCode would give text such as .GetInt32(i).
            if (readerCode == null)
            {
                throw new ArgumentNullException(nameof(readerCode));
            }
            if (indexCode == null)
            {
                throw new ArgumentNullException(nameof(indexCode));
            }

            // The private method returns only the call part, such as GetInt32(i), and reports in
            // readerReturnType the CLR type that call returns. Here that call is prefixed with the
            // reader expression.
            var result = $"{readerCode}.{DoGetValueFromNpgsqlDataReader(type, indexCode, valueType, out var readerReturnType)}";

            // No cast is needed when the wanted type is exactly the getter's type, for example
            // Integer read into int.
            if (valueType == readerReturnType)
            {
                return result;
            }

            // A Nullable<T> whose T matches the getter's type also gets no cast. For example,
            // Bigint read into long? stays reader.GetInt64(i), which converts implicitly to long?
            // in the generated code. The expression itself does not test for a NULL column value.
            if (IsNullableType(valueType))
            {
                if (Nullable.GetUnderlyingType(valueType) == readerReturnType)
                {
                    return result;
                }
            }

            // Any other combination is wrapped in an explicit cast. Integer read into long gives
            // (long)(reader.GetInt32(i)), and Bytea, which reads as object, read into byte[] gives
            // (byte[])(reader.GetValue(i)). Passing null as the flag makes GetTypeName return the
            // keyword form, such as long? for Nullable<long>; types outside its table get their
            // bare type name.
            return $"({GetTypeName(valueType, null)})({result})";
        }

        /// <summary>
        /// Works the same as the PostgreSQL version but picks the getter through
        /// DoGetValueFromSqlDataReader. For example, SqlDbType.Real read into double gives
        /// (double)(reader.GetFloat(i)), while Real read into float or float? needs no cast.
        /// </summary>
        public static string GetValueFromSqlDataReader(
            string readerCode,
            SqlDbType type,
            string indexCode,
            Type valueType
            )
        {
            if (readerCode == null)
            {
                throw new ArgumentNullException(nameof(readerCode));
            }
            if (indexCode == null)
            {
                throw new ArgumentNullException(nameof(indexCode));
            }

            // The getter text comes from the SQL Server table, for example GetSqlBinary(i).Value
            // for VarBinary, which the caller then prefixes with the reader expression.
            var result = $"{readerCode}.{DoGetValueFromSqlDataReader(type, indexCode, valueType, out var readerReturnType)}";

            if (valueType == readerReturnType)
            {
                return result;
            }

            if (IsNullableType(valueType))
            {
                if (Nullable.GetUnderlyingType(valueType) == readerReturnType)
                {
                    return result;
                }
            }

            // For a type outside GetTypeName's table, the cast uses the bare type name. For
            // example, TinyInt read into an enum named Status gives (Status)(reader.GetByte(i)).
            return $"({GetTypeName(valueType, null)})({result})";
        }

        /// <summary>
        /// Returns true only for a closed Nullable&lt;T&gt; such as int?. Reference types such as
        /// string or byte[] give false, because nullable annotations do not change the runtime
        /// type. A null argument throws NullReferenceException.
        /// </summary>
        static bool IsNullableType(Type valueType)
        {
            return valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// Picks the reader method for a PostgreSQL column type and returns only its call text,
        /// such as GetInt64(i). valueType receives the CLR type that call returns, so the caller
        /// can decide whether to cast. expectedType matters only for Char and InternalChar, where
        /// it chooses between reading a string, a byte or a single character; every other branch
        /// ignores it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static string DoGetValueFromNpgsqlDataReader(
            LocalNpgsqlDbType type,
            string indexCode,
            Type expectedType,
            out Type valueType
            )
        {
            if (type == LocalNpgsqlDbType.Bigint)
            {
                valueType = typeof(long);
                return "GetInt64(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.Boolean)
            {
                valueType = typeof(bool);
                return "GetBoolean(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.Smallint)
            {
                valueType = typeof(short);
                return "GetInt16(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.Integer)
            {
                valueType = typeof(int);
                return "GetInt32(" + indexCode + ")";
            }
            // Real is read with GetDouble and reported as double, the same as Double. A float
            // target therefore gets a (float)(...) cast from the caller.
            if (type == LocalNpgsqlDbType.Real)
            {
                valueType = typeof(double);
                return "GetDouble(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.Double)
            {
                valueType = typeof(double);
                return "GetDouble(" + indexCode + ")";
            }
            // Numeric and Money both read through GetDecimal as decimal.
            if (type == LocalNpgsqlDbType.Numeric)
            {
                valueType = typeof(decimal);
                return "GetDecimal(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.Money)
            {
                valueType = typeof(decimal);
                return "GetDecimal(" + indexCode + ")";
            }
            // Text and Varchar both read as string. Xml, Json and Jsonb below are read the same
            // way, as plain text.
            if (type == LocalNpgsqlDbType.Text)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.Varchar)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            // For a string target the whole value is read. For any other target, char and char?
            // included, the call reads the string and takes its first character, as in
            // GetString(i)[0]. That index throws IndexOutOfRangeException at run time if the
            // column holds an empty string. For char? no cast follows, because the underlying type
            // is char.
            if (type == LocalNpgsqlDbType.Char)
            {
                if (expectedType == typeof(string))
                {
                    valueType = typeof(string);
                    return "GetString(" + indexCode + ")";
                }

                valueType = typeof(char);
                return "GetString(" + indexCode + ")[0]";
            }
            if (type == LocalNpgsqlDbType.Xml)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.Json)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.Jsonb)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            // Uuid maps to Guid through GetGuid, so a Guid or Guid? target needs no cast.
            if (type == LocalNpgsqlDbType.Uuid)
            {
                valueType = typeof(Guid);
                return "GetGuid(" + indexCode + ")";
            }
            // Date and Timestamp both give DateTime through GetDateTime. Neither carries an
            // offset.
            if (type == LocalNpgsqlDbType.Date)
            {
                valueType = typeof(DateTime);
                return "GetDateTime(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.Timestamp)
            {
                valueType = typeof(DateTime);
                return "GetDateTime(" + indexCode + ")";
            }
            // Timestamp with time zone is read through the generic GetFieldValue<DateTimeOffset>
            // and reported as DateTimeOffset. TimeTz below emits the same call.
            if (type == LocalNpgsqlDbType.TimestampTz)
            {
                valueType = typeof(DateTimeOffset);
                return "GetFieldValue<DateTimeOffset>(" + indexCode + ")";
            }
            // Time maps to TimeSpan through GetTimeSpan.
            if (type == LocalNpgsqlDbType.Time)
            {
                valueType = typeof(TimeSpan);
                return "GetTimeSpan(" + indexCode + ")";
            }
            if (type == LocalNpgsqlDbType.TimeTz)
            {
                valueType = typeof(DateTimeOffset);
                return "GetFieldValue<DateTimeOffset>(" + indexCode + ")";
            }
            // Bytea is reported as object, so the caller adds a cast unless the target is object
            // itself. For example, a byte[] target gives (byte[])(reader.GetValue(i)).
            if (type == LocalNpgsqlDbType.Bytea)
            {
                valueType = typeof(object);
                return "GetValue(" + indexCode + ")";
            }
            // InternalChar supports three targets. A string target reads the whole value. A byte
            // or byte? target uses GetByte, and byte? then needs no cast because its underlying
            // type matches. Any other target takes the first character of the string, as the Char
            // branch does.
            if (type == LocalNpgsqlDbType.InternalChar)
            {
                if (expectedType == typeof(string))
                {
                    valueType = typeof(string);
                    return "GetString(" + indexCode + ")";
                }
                if (expectedType == typeof(byte) || (IsNullableType(expectedType) && Nullable.GetUnderlyingType(expectedType) == typeof(byte)))
                {
                    valueType = typeof(byte);
                    return "GetByte(" + indexCode + ")";
                }

                valueType = typeof(char);
                return "GetString(" + indexCode + ")[0]";
            }

            // Reached for every value without a branch above, that is, every value not in
            // SupportedPostgreSqlDbTypes. The message says the type, named in the text, is not
            // supported.
            throw new InvalidOperationException($"Тип '{type}' не поддерживается.");
        }

        /// <summary>
        /// Follows the same contract as the PostgreSQL version, for SQL Server types. Its branches
        /// cover exactly the values in SupportedSqlDbTypes, and expectedType matters only for Char.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static string DoGetValueFromSqlDataReader(
            SqlDbType type,
            string indexCode,
            Type expectedType,
            out Type valueType
            )
        {
            if (type == SqlDbType.BigInt)
            {
                valueType = typeof(long);
                return "GetInt64(" + indexCode + ")";
            }
            // Binary, Image and VarBinary read through GetSqlBinary(i).Value to give byte[].
            // GetSqlBinary, like GetSqlChars and GetSqlBytes below, is defined on SqlDataReader,
            // so the generated reader expression must be of that type.
            if (type == SqlDbType.Binary)
            {
                valueType = typeof(byte[]);
                return "GetSqlBinary(" + indexCode + ").Value";
            }
            if (type == SqlDbType.Bit)
            {
                valueType = typeof(bool);
                return "GetBoolean(" + indexCode + ")";
            }
            // A string target reads the whole value. Any other target takes the first element of
            // the char array from GetSqlChars(i).Value. That index throws IndexOutOfRangeException
            // at run time when the column value is empty.
            if (type == SqlDbType.Char)
            {
                if (expectedType == typeof(string))
                {
                    valueType = typeof(string);
                    return "GetString(" + indexCode + ")";
                }

                valueType = typeof(char);
                return "GetSqlChars(" + indexCode + ").Value[0]";
            }
            if (type == SqlDbType.DateTime)
            {
                valueType = typeof(DateTime);
                return "GetDateTime(" + indexCode + ")";
            }
            if (type == SqlDbType.Decimal)
            {
                valueType = typeof(decimal);
                return "GetDecimal(" + indexCode + ")";
            }
            // SQL Server float is eight bytes and maps to double through GetDouble. Real, further
            // down, is four bytes and maps to float through GetFloat.
            if (type == SqlDbType.Float)
            {
                valueType = typeof(double);
                return "GetDouble(" + indexCode + ")";
            }
            if (type == SqlDbType.Image)
            {
                valueType = typeof(byte[]);
                return "GetSqlBinary(" + indexCode + ").Value";
            }
            if (type == SqlDbType.Int)
            {
                valueType = typeof(int);
                return "GetInt32(" + indexCode + ")";
            }
            // Money and SmallMoney, like Decimal, read through GetDecimal as decimal.
            if (type == SqlDbType.Money)
            {
                valueType = typeof(decimal);
                return "GetDecimal(" + indexCode + ")";
            }
            // Unlike Char, NChar always reads as a whole string and ignores expectedType. A char
            // target therefore gets a (char)(...) cast wrapped around a string.
            if (type == SqlDbType.NChar)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            if (type == SqlDbType.NText)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            if (type == SqlDbType.NVarChar)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            if (type == SqlDbType.Real)
            {
                valueType = typeof(float);
                return "GetFloat(" + indexCode + ")";
            }
            if (type == SqlDbType.UniqueIdentifier)
            {
                valueType = typeof(Guid);
                return "GetGuid(" + indexCode + ")";
            }
            // SmallDateTime, Date, DateTime and DateTime2 all read through GetDateTime as
            // DateTime.
            if (type == SqlDbType.SmallDateTime)
            {
                valueType = typeof(DateTime);
                return "GetDateTime(" + indexCode + ")";
            }
            if (type == SqlDbType.SmallInt)
            {
                valueType = typeof(short);
                return "GetInt16(" + indexCode + ")";
            }
            if (type == SqlDbType.SmallMoney)
            {
                valueType = typeof(decimal);
                return "GetDecimal(" + indexCode + ")";
            }
            if (type == SqlDbType.Text)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            // Timestamp values read through GetSqlBytes(i).Value rather than GetSqlBinary. They
            // are still reported as byte[], so a byte[] target needs no cast.
            if (type == SqlDbType.Timestamp)
            {
                valueType = typeof(byte[]);
                return "GetSqlBytes(" + indexCode + ").Value";
            }
            // TinyInt is an unsigned single byte and maps to byte through GetByte.
            if (type == SqlDbType.TinyInt)
            {
                valueType = typeof(byte);
                return "GetByte(" + indexCode + ")";
            }
            if (type == SqlDbType.VarBinary)
            {
                valueType = typeof(byte[]);
                return "GetSqlBinary(" + indexCode + ").Value";
            }
            if (type == SqlDbType.VarChar)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            if (type == SqlDbType.Xml)
            {
                valueType = typeof(string);
                return "GetString(" + indexCode + ")";
            }
            if (type == SqlDbType.Date)
            {
                valueType = typeof(DateTime);
                return "GetDateTime(" + indexCode + ")";
            }
            // Time maps to TimeSpan. DateTimeOffset below has its own getter and needs no generic
            // call.
            if (type == SqlDbType.Time)
            {
                valueType = typeof(TimeSpan);
                return "GetTimeSpan(" + indexCode + ")";
            }
            if (type == SqlDbType.DateTime2)
            {
                valueType = typeof(DateTime);
                return "GetDateTime(" + indexCode + ")";
            }
            if (type == SqlDbType.DateTimeOffset)
            {
                valueType = typeof(DateTimeOffset);
                return "GetDateTimeOffset(" + indexCode + ")";
            }

            // Reached for every value not in SupportedSqlDbTypes. The message says the named type
            // is not supported.
            throw new InvalidOperationException($"Тип '{type}' не поддерживается.");
        }

        /// <summary>
        /// Builds an indent from startIdnetText followed by four spaces per level, with eight
        /// spaces used when the start text is null. For example, level 2 with no start text gives 8
        /// + 2 × 4 = 16 spaces. Level 0 or any negative level adds nothing. An empty start text
        /// gives exactly level × 4 spaces.
        /// </summary>
        public static string GetCodeLineIndent(
            int level,
            string startIdnetText = null
            )
        {
            const string defaultStartIdnetText = "        ";
            const string idnetText = "    ";

            // The ?? operator replaces only null, so an explicitly empty start text stays empty.
            var result = startIdnetText ?? defaultStartIdnetText;

            for (var i = 0; i < level; i++)
            {
                result += idnetText;
            }

            return result;
        }

        /// <summary>
        /// asLocal selects the enum name used as the prefix. The member name always comes from
        /// EnumToString. For example, Bigint gives NpgsqlDbType.Bigint, or LocalNpgsqlDbType.Bigint
        /// when asLocal is true. The non-local form compiles only if NpgsqlDbType has a member with
        /// the same name.
        /// </summary>
        public static string GetNpgsqlDbTypeTypeLiteral(
            LocalNpgsqlDbType type,
            bool asLocal = false
            )
        {
            if (asLocal)
            {
                return "LocalNpgsqlDbType." + type.EnumToString();
            }
            else
            {
                return "NpgsqlDbType." + type.EnumToString();
            }
        }

        /// <summary>
        /// Equivalent to GetNpgsqlDbTypeTypeLiteral with asLocal false, so it returns the same text
        /// as AsLiteral(LocalNpgsqlDbType).
        /// </summary>
        public static string ToLiteral(this LocalNpgsqlDbType type)
        {
            return GetNpgsqlDbTypeTypeLiteral(type);
        }

        /// <summary>
        /// For example, OrderId gives m_orderId.
        /// </summary>
        public static string AsPrivateFieldName(this string text)
        {
            return GetPrivateFieldName(text);
        }

        /// <summary>
        /// For example, orderId gives OrderId.
        /// </summary>
        public static string AsPublicFieldName(this string text)
        {
            return GetPublicFieldName(text);
        }

        /// <summary>
        /// Produces a verbatim string literal. For example, a"b gives @"a""b".
        /// </summary>
        public static string AsLiteral(this string text)
        {
            return GetStringLiteral(text);
        }

        /// <summary>
        /// Builds the same NpgsqlDbType.X text as ToLiteral, but directly rather than through
        /// GetNpgsqlDbTypeTypeLiteral.
        /// </summary>
        public static string AsLiteral(this LocalNpgsqlDbType type)
        {
            return $"NpgsqlDbType.{type.EnumToString()}";
        }

        /// <summary>
        /// nameof(SqlDbType) yields the short name, so the generated code needs System.Data in
        /// scope. For example, NVarChar gives SqlDbType.NVarChar.
        /// </summary>
        public static string AsLiteral(this SqlDbType type)
        {
            return $"{nameof(SqlDbType)}.{type.EnumToString()}";
        }

        /// <summary>
        /// Returns the declared member name for an enum value through reflection, preferring
        /// members that are not obsolete. Plain ToString can return any one of several names that
        /// share a value. This method picks the first non-obsolete match in the order reflection
        /// lists the fields.
        /// </summary>
        public static string EnumToString(this Enum value)
        {
            // GetFields with no binding flags returns public fields. For an enum, these are its
            // members plus the special instance field that stores the value.
            var fields = value.GetType().GetFields();
            foreach (var field in fields)
            {
                // The IsSpecialName test skips that value field, whose GetValue(null) would fail
                // because it is an instance field. Obsolete members are skipped, so when an
                // obsolete alias and a current member share a value, the current name is returned.
                // CompareTo is safe here, because every field value has the same enum type as
                // value.
                if (!field.IsSpecialName &&
                    !field.IsDefined(typeof(ObsoleteAttribute), false) &&
                    ((Enum)field.GetValue(null)).CompareTo(value) == 0)
                {
                    return field.Name;
                }
            }

            // A value with no matching non-obsolete member falls back to ToString. This covers a
            // number with no member, a combination of flags, or a value whose only names are
            // obsolete. The result is then text such as 5 or A, B, which may not compile as a
            // member access.
            return value.ToString();
        }

        /// <summary>
        /// Gives the same text as AsLiteral(SqlDbType). For example, SqlDbType.Int gives
        /// SqlDbType.Int.
        /// </summary>
        public static string GetSqlDbTypeLiteral(
            SqlDbType type
            )
        {
            return $"{nameof(SqlDbType)}.{type.EnumToString()}";
        }

        /// <summary>
        /// Возвращает название схемы:таблице в формате PostgreSql.
        /// </summary>
        /// <param name="tableName">Полное имя таблице ([&lt;имя схемы&gt;]:&lt;имя таблице&gt;).</param>
        /// <param name="isQuotedName">Флаг в кавычках ли указано имя.</param>
        /// <returns></returns>
        public static string GetPostgreSqlTableName(
            string tableName,
            bool isQuotedName,
            bool asCodeLiteral = false)
        {
            // The result has three forms: raw text, a verbatim code literal, or text wrapped in
            // the marker. isQuotedName and asCodeLiteral choose among them.
            if (tableName == null)
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            // Unquoted names pass through unchanged. When asCodeLiteral is set they become a
            // verbatim literal, so public.orders gives public.orders or @"public.orders".
            if (!isQuotedName)
            {
                if (asCodeLiteral)
                {
                    return @$"@""{tableName}""";
                }
                else
                {
                    return tableName;
                }
            }

            // A quoted name requested as a code literal gets doubled quotes on both sides inside a
            // verbatim literal. Orders gives @"""Orders""", whose compiled value is "Orders" with
            // the double quotes that delimit a PostgreSQL identifier.
            if (asCodeLiteral)
            {
                return @$"@""""""{tableName}""""""";
            }

            // A quoted name requested as plain text is wrapped in the marker instead of quote
            // characters. Orders becomes the marker, Orders and the marker again, with no quote
            // characters in the result.
            return @$"{PostgreSqlDelimitedIdentifierPreGeneration}{tableName}{PostgreSqlDelimitedIdentifierPreGeneration}";
        }

        /// <summary>
        /// Возвращает название схемы:таблице в формате T-SQL.
        /// </summary>
        /// <param name="tableName">Полное имя таблице ([&lt;имя схемы&gt;]:&lt;имя таблице&gt;).</param>
        /// <param name="asCodeLiteral">Требуется ли литерал в стиле кода.</param>
        /// <returns></returns>
        public static string GetDbTableName(
            string tableName,
            bool asCodeLiteral = false)
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            // Wraps the whole name in one pair of square brackets. Orders gives @"[Orders]" as a
            // code literal, or [Orders] otherwise.
            if (asCodeLiteral)
            {
                return @$"@""[{tableName}]""";
            }

            return @$"[{tableName}]";
        }

        /// <summary>
        /// Возвращает название поля данных в формате PostgreSql.
        /// </summary>
        /// <param name="columnName">Имя поля.</param>
        /// <returns></returns>
        public static string GetPostgreSqlColumnName(
            string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            // Column names are always treated as quoted, so the result is always the marker, the
            // name and the marker. This method has no unquoted or code-literal form.
            return @$"{PostgreSqlDelimitedIdentifierPreGeneration}{columnName}{PostgreSqlDelimitedIdentifierPreGeneration}";
        }

        /// <summary>
        /// Возвращает название поля данных в формате T-SQL.
        /// </summary>
        /// <param name="columnName">Имя поля.</param>
        /// <returns></returns>
        public static string GetDbColumnName(
            string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            // For example, OrderId gives [OrderId].
            return @$"[{columnName}]";
        }

        /// <summary>
        /// Возвращает название приватного поля из текста.
        /// </summary>
        /// <param name="text">Текст, из которого формируется название поля.</param>
        /// <returns></returns>
        public static string GetPrivateFieldName(
            string text
            )
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Lowercases only the first character, using the current culture's rules, and prefixes
            // m_. OrderId gives m_orderId, URL gives m_uRL and X gives m_x. An empty string passes
            // the null check and then throws IndexOutOfRangeException at text[0].
            return "m_" + char.ToLower(text[0]) + text.Substring(1, text.Length - 1);
        }

        /// <summary>
        /// Возвращает название публичного поля из текста.
        /// </summary>
        /// <param name="text">Текст, из которого формируется название поля.</param>
        /// <returns></returns>
        public static string GetPublicFieldName(
            string text
            )
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Uppercases only the first character. orderId gives OrderId, and text that already
            // starts with a capital is unchanged. An empty string throws IndexOutOfRangeException.
            return char.ToUpper(text[0]) + text.Substring(1, text.Length - 1);
        }

        /// <summary>
        /// Turns a CLR type into its C# spelling for generated source. isNullableType has three
        /// states. For value types and their Nullable&lt;T&gt; forms, nullability is already part
        /// of the type, so any non-null flag, false included, throws NotSupportedException. For
        /// string and byte[], true appends ? and null or false leaves it off. Other types ignore
        /// the flag and return Type.Name, which has no namespace and keeps arity marks such as
        /// List`1.
        /// </summary>
        public static string GetTypeName(Type type, bool? isNullableType)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (typeof(byte) == type)
            {
                // Every value-type branch below repeats this check. The message says the
                // IsNullableType field attribute does not apply to the type, which it names by its
                // assembly-qualified name.
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                // nameof(Byte).ToLower() yields byte. The nameof-and-ToLower form used in some
                // branches and the plain literals used in others produce the same keyword
                // spellings.
                return nameof(Byte).ToLower();
            }

            if (typeof(Byte?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(Byte).ToLower() + "?";
            }

            if (typeof(sbyte) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(SByte).ToLower();
            }

            if (typeof(SByte?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(SByte).ToLower() + "?";
            }

            if (typeof(short) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "short";
            }

            if (typeof(Int16?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "short?";
            }

            if (typeof(ushort) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "ushort";
            }

            if (typeof(UInt16?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "ushort?";
            }

            if (typeof(int) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "int";
            }

            if (typeof(Int32?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "int?";
            }

            if (typeof(uint) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "uint";
            }

            if (typeof(UInt32?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "uint?";
            }

            if (typeof(long) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "long";
            }

            if (typeof(Int64?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "long?";
            }

            if (typeof(ulong) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "ulong";
            }

            if (typeof(UInt64?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "ulong?";
            }

            if (typeof(float) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "float";
            }

            if (typeof(Single?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "float?";
            }

            if (typeof(double) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(Double).ToLower();
            }

            if (typeof(Double?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(Double).ToLower() + "?";
            }

            if (typeof(decimal) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(Decimal).ToLower();
            }

            if (typeof(Decimal?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(Decimal).ToLower() + "?";
            }

            if (typeof(char) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(Char).ToLower();
            }

            if (typeof(Char?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(Char).ToLower() + "?";
            }

            if (typeof(bool) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "bool";
            }

            if (typeof(Boolean?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return "bool?";
            }

            if (typeof(String) == type)
            {
                // String is the only type besides byte[] whose result the flag changes. true gives
                // string?, and false or null gives string.
                return nameof(String).ToLower() + (isNullableType == true ? "?" : "");
            }

            if (typeof(byte[]) == type)
            {
                // For byte[], true gives byte[]? and null or false gives byte[].
                return nameof(Byte).ToLower() + "[]" + (isNullableType == true ? "?" : "");
            }

            if (typeof(TimeSpan) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                // TimeSpan, DateTime, DateTimeOffset and Guid have no C# keyword, so their short
                // CLR names are used. The generated code therefore needs System in scope.
                return nameof(TimeSpan);
            }

            if (typeof(TimeSpan?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(TimeSpan) + "?";
            }

            if (typeof(DateTime) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(DateTime);
            }

            if (typeof(DateTime?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(DateTime) + "?";
            }

            if (typeof(DateTimeOffset) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(DateTimeOffset);
            }

            if (typeof(DateTimeOffset?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(DateTimeOffset) + "?";
            }

            if (typeof(Guid) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(Guid);
            }

            if (typeof(Guid?) == type)
            {
                if (isNullableType != null)
                {
                    throw new NotSupportedException($"Отрибут поля 'IsNullableType' не применимо к типу '{type.AssemblyQualifiedName}'.");
                }

                return nameof(Guid) + "?";
            }

            // A Nullable<T> outside the table reaches this line as well and gets the name
            // Nullable`1.
            return type.Name;
        }

        /// <summary>
        /// Invariant culture keeps the digits and the minus sign valid C# under any current
        /// culture. For example, -42 gives -42.
        /// </summary>
        public static string AsLiteral(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string AsLiteral(this bool value)
        {
            // bool.ToString gives True and False, which are not C# literals, so the lowercase
            // forms are spelled out.
            return GetLiteral(value);
        }

        public static string GetLiteral(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Produces a C# verbatim string literal. Double quotes are doubled, and every other
        /// character, line breaks included, is copied as it is, because verbatim literals need no
        /// other escapes. For example, He said "hi" gives @"He said ""hi""", and an empty string
        /// gives @"".
        /// </summary>
        public static string GetStringLiteral(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            var result = new StringBuilder();
            result.Append("@\"");
            foreach (var @char in text)
            {
                result.Append(@char);
                // Appending the quote a second time right after the first turns each single quote
                // character into the doubled pair.
                if (@char == '\"')
                {
                    result.Append(@char);
                }
            }
            result.Append('\"');

            return result.ToString();
        }

        /// <summary>
        /// Writes each line of text as prefix, then ///, a space and the line, followed by
        /// Environment.NewLine. With a prefix of four spaces, the text a and b on two lines gives
        /// two lines: four spaces, ///, a space and a; then four spaces, ///, a space and b. A null
        /// prefix is turned into empty text by the interpolation. Empty text gives an empty result.
        /// </summary>
        public static string GetDocCommentBody(
            string prefix,
            string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            var result = new StringBuilder();
            using (var reader = new StringReader(text))
            {
                // StringReader.ReadLine accepts \r\n, \n and \r as line breaks and returns null
                // after the last line, which ends the loop. A trailing line break therefore does
                // not add an empty comment line.
                for (; ; )
                {
                    var line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    result.AppendLine($"{prefix}/// {line}");
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Возвращает название типа мэппера.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns></returns>
        public static string GetMapperIntefaceTypeName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Uppercases only the first character, using the current culture, and keeps the rest.
            // For example, order gives IMapperOrder. An empty name throws
            // IndexOutOfRangeException. The naming methods below repeat this same capitalization
            // as GetClassName, so a change to the rule must be made in each of them.
            var capitalizedName = char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
            return $"IMapper{capitalizedName}";
        }

        /// <summary>
        /// Возвращает название типа мэппера.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns></returns>
        public static string GetMapperImplementTypeName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // For example, order gives MapperOrder.
            var capitalizedName = char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
            return $"Mapper{capitalizedName}";
        }

        /// <summary>
        /// Возвращает название типа построителя запросов для мэппера.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns></returns>
        public static string GetQueryBuilderMethodName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // For example, order gives QueryForOrder.
            var capitalizedName = char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
            return $"QueryFor{capitalizedName}";
        }

        /// <summary>
        /// Возвращает название типа автотестов мэппера.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns></returns>
        public static string GetMapperTestTypeName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // For example, order gives AutoTestsMapperOrder.
            var capitalizedName = char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
            return $"AutoTestsMapper{capitalizedName}";
        }

        public static string GetClassName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The capitalization shared by all the naming methods, with no prefix or suffix. For
            // example, order gives Order.
            return char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
        }

        /// <summary>
        /// Возвращает название типа читателя массовой вставки данных для мэппера.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns></returns>
        public static string GetMapperBulkInsertDataReaderTypeName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // For example, order gives BulkInsertDataReaderOrder.
            var capitalizedName = char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
            return $"BulkInsertDataReader{capitalizedName}";
        }

        /// <summary>
        /// Возвращает название типа объекта с объявленными и считанными значениями для нового объекта.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns></returns>
        public static string GetMapperNewDtoTypeName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // For example, order gives OrderDtoNew. The next three methods add DtoActual,
            // DtoChanged and DtoDeleted after the same capitalized name.
            var capitalizedName = char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
            return capitalizedName + "DtoNew";
        }

        /// <summary>
        /// Возвращает название типа объекта с объявленными и считанными значениями для существующего объекта.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns></returns>
        public static string GetMapperActualDtoTypeName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // For example, order gives OrderDtoActual.
            var capitalizedName = char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
            return capitalizedName + "DtoActual";
        }

        /// <summary>
        /// Возвращает название типа объекта с объявленными и считанными значениями для изменённого объекта.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns></returns>
        public static string GetMapperChangedDtoTypeName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // For example, order gives OrderDtoChanged.
            var capitalizedName = char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
            return capitalizedName + "DtoChanged";
        }

        /// <summary>
        /// Возвращает название типа объекта с объявленными и считанными значениями для удалённого объекта.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns></returns>
        public static string GetMapperDeletedDtoTypeName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // For example, order gives OrderDtoDeleted.
            var capitalizedName = char.ToUpper(name[0]) + name.Substring(1, name.Length - 1);
            return capitalizedName + "DtoDeleted";
        }

        /// <summary>
        /// Uses the same keyword table as GetTypeName but without the nullability flag, so string
        /// and byte[] never get ?, and nothing throws apart from the null check. Each listed type
        /// gives a name that GetTypeFromString maps back to the same type, so the two tables must
        /// change together.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetTypeNameString(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (typeof(byte) == type)
            {
                return "byte";
            }

            if (typeof(Byte?) == type)
            {
                return "byte?";
            }

            if (typeof(sbyte) == type)
            {
                return "sbyte";
            }

            if (typeof(SByte?) == type)
            {
                return "sbyte?";
            }

            if (typeof(short) == type)
            {
                return "short";
            }

            if (typeof(Int16?) == type)
            {
                return "short?";
            }

            if (typeof(ushort) == type)
            {
                return "ushort";
            }

            if (typeof(UInt16?) == type)
            {
                return "ushort?";
            }

            if (typeof(int) == type)
            {
                return "int";
            }

            if (typeof(Int32?) == type)
            {
                return "int?";
            }

            if (typeof(uint) == type)
            {
                return "uint";
            }

            if (typeof(UInt32?) == type)
            {
                return "uint?";
            }

            if (typeof(long) == type)
            {
                return "long";
            }

            if (typeof(Int64?) == type)
            {
                return "long?";
            }

            if (typeof(ulong) == type)
            {
                return "ulong";
            }

            if (typeof(UInt64?) == type)
            {
                return "ulong?";
            }

            if (typeof(float) == type)
            {
                return "float";
            }

            if (typeof(Single?) == type)
            {
                return "float?";
            }

            if (typeof(double) == type)
            {
                return "double";
            }

            if (typeof(Double?) == type)
            {
                return "double?";
            }

            if (typeof(decimal) == type)
            {
                return "decimal";
            }

            if (typeof(Decimal?) == type)
            {
                return "decimal?";
            }

            if (typeof(char) == type)
            {
                return "char";
            }

            if (typeof(Char?) == type)
            {
                return "char?";
            }

            if (typeof(bool) == type)
            {
                return "bool";
            }

            if (typeof(Boolean?) == type)
            {
                return "bool?";
            }

            if (typeof(String) == type)
            {
                return "string";
            }

            if (typeof(byte[]) == type)
            {
                return "byte[]";
            }

            if (typeof(TimeSpan) == type)
            {
                return "TimeSpan";
            }

            if (typeof(TimeSpan?) == type)
            {
                return "TimeSpan?";
            }

            if (typeof(DateTime) == type)
            {
                return "DateTime";
            }

            if (typeof(DateTime?) == type)
            {
                return "DateTime?";
            }

            if (typeof(DateTimeOffset) == type)
            {
                return "DateTimeOffset";
            }

            if (typeof(DateTimeOffset?) == type)
            {
                return "DateTimeOffset?";
            }

            if (typeof(Guid) == type)
            {
                return "Guid";
            }

            if (typeof(Guid?) == type)
            {
                return "Guid?";
            }

            // Any other type gives its bare Name without a namespace. The round trip through
            // GetTypeFromString is therefore assured only for the listed types.
            return type.Name;
        }

        /// <summary>
        /// Parses the spellings written by GetTypeNameString, with exact, case-sensitive matching.
        /// Int32 or int followed by a space do not match the table and go on to Type.GetType.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Type GetTypeFromString(
            string typeName)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException(nameof(typeName));
            }
            if (typeName == "byte")
            {
                return typeof(byte);
            }
            if (typeName == "byte?")
            {
                return typeof(Byte?);
            }
            if (typeName == "sbyte")
            {
                return typeof(sbyte);
            }
            if (typeName == "sbyte?")
            {
                return typeof(SByte?);
            }
            if (typeName == "short")
            {
                return typeof(short);
            }
            if (typeName == "short?")
            {
                return typeof(Int16?);
            }
            if (typeName == "ushort")
            {
                return typeof(ushort);
            }
            if (typeName == "ushort?")
            {
                return typeof(UInt16?);
            }
            if (typeName == "int")
            {
                return typeof(int);
            }
            if (typeName == "int?")
            {
                return typeof(Int32?);
            }
            if (typeName == "uint")
            {
                return typeof(uint);
            }
            if (typeName == "uint?")
            {
                return typeof(UInt32?);
            }
            if (typeName == "long")
            {
                return typeof(long);
            }
            if (typeName == "long?")
            {
                return typeof(Int64?);
            }
            if (typeName == "ulong")
            {
                return typeof(ulong);
            }
            if (typeName == "ulong?")
            {
                return typeof(UInt64?);
            }
            if (typeName == "float")
            {
                return typeof(float);
            }
            if (typeName == "float?")
            {
                return typeof(Single?);
            }
            if (typeName == "double")
            {
                return typeof(double);
            }
            if (typeName == "double?")
            {
                return typeof(Double?);
            }
            if (typeName == "decimal")
            {
                return typeof(decimal);
            }
            if (typeName == "decimal?")
            {
                return typeof(Decimal?);
            }
            if (typeName == "char")
            {
                return typeof(char);
            }
            if (typeName == "char?")
            {
                return typeof(Char?);
            }
            if (typeName == "bool")
            {
                return typeof(bool);
            }
            if (typeName == "bool?")
            {
                return typeof(Boolean?);
            }
            if (typeName == "string")
            {
                return typeof(String);
            }
            if (typeName == "byte[]")
            {
                return typeof(byte[]);
            }
            if (typeName == "TimeSpan")
            {
                return typeof(TimeSpan);
            }
            if (typeName == "TimeSpan?")
            {
                return typeof(TimeSpan?);
            }
            if (typeName == "DateTime")
            {
                return typeof(DateTime);
            }
            if (typeName == "DateTime?")
            {
                return typeof(DateTime?);
            }
            if (typeName == "DateTimeOffset")
            {
                return typeof(DateTimeOffset);
            }
            if (typeName == "DateTimeOffset?")
            {
                return typeof(DateTimeOffset?);
            }
            if (typeName == "Guid")
            {
                return typeof(Guid);
            }
            if (typeName == "Guid?")
            {
                return typeof(Guid?);
            }

            // Names outside the table go to Type.GetType, which resolves names that include their
            // namespace, such as System.Int64. It returns null when no type is found.
            return Type.GetType(typeName);
        }

        /// <summary>
        /// Reads a type from an XML attribute's value through GetTypeFromString and turns a null
        /// result into an InvalidOperationException, so callers never receive null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Type ReadType(
            this XAttribute attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }

            var type = GetTypeFromString(attribute.Value);
            if (type != null)
            {
                return type;
            }

            // The message says that the value of the named attribute on the element is not valid.
            // It cites the value, the attribute name and the element path produced by
            // XmlReadHelpers.GetPath.
            throw new InvalidOperationException($"Значение '{attribute.Value}' атрибута '{attribute.Name}' элемента '{XmlReadHelpers.GetPath(attribute.Parent)}' не корректно.");
        }
    }
}

#pragma warning restore CS1591
