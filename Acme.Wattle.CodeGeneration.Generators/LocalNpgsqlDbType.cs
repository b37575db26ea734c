namespace Acme.Wattle.CodeGeneration.Generators
{
    /// <summary>
    /// Типы данных PostgreSQL, известные генератору. Названия членов совпадают с названиями NpgsqlDbType,
    /// так как в генерируемый код они пишутся как "NpgsqlDbType." + название.
    /// </summary>
    public enum LocalNpgsqlDbType
    {
        Bigint,
        Boolean,
        Smallint,
        Integer,
        Real,
        Numeric,
        Money,
        Text,
        Varchar,
        Char,
        Xml,
        Json,
        Jsonb,
        Uuid,
        Date,
        Timestamp,
        TimestampTz,
        Time,
        TimeTz,
        Bytea,
        InternalChar,
        Double
    }
}
