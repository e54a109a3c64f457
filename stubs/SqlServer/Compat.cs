// A stand-in for SQL Server that forwards to PostgreSQL: the PostgreSQL functions and operators that
// the translated T-SQL calls (created in the fresh database before the schema runs).
namespace SqlServerStandIn;

static class Compat
{
    public static string[] Statements => [.. Fixed, .. Mixed()];

    /// <summary>T-SQL converts a string compared with a number or a datetime to that type ('' is 0 or
    /// 1900-01-01), on either side. Literals ('5', '2024-01-01') keep PostgreSQL's own resolution (an
    /// unknown literal takes the other side's type); the translator types blank ones as text.
    /// LIKE on a number compares its text.</summary>
    static IEnumerable<string> Mixed()
    {
        var ops = new[] { ("=", "eq"), ("<>", "ne"), ("<", "lt"), ("<=", "le"), (">", "gt"), (">=", "ge") };
        foreach (var t in new[] { "smallint", "integer", "bigint", "numeric", "double precision", "timestamp" })
            foreach (var (op, name) in ops)
            {
                // The text side is always converted to numeric, whatever t is, so '1.5' = 1
                // compares 1.5 with 1 and gives false here, whereas SQL Server converts the string
                // to int and fails with a conversion error.
                var (conv, fn) = (t == "timestamp" ? "tsql_dt" : "tsql_num", $"tsql_{name}_{t.Replace(' ', '_')}");
                yield return $"CREATE FUNCTION {fn}_l(a text, b {t}) RETURNS boolean LANGUAGE sql STABLE AS $$ SELECT {conv}(a) {op} b $$";
                yield return $"CREATE OPERATOR {op} (LEFTARG = text, RIGHTARG = {t}, FUNCTION = {fn}_l)";
                yield return $"CREATE FUNCTION {fn}_r(a {t}, b text) RETURNS boolean LANGUAGE sql STABLE AS $$ SELECT a {op} {conv}(b) $$";
                yield return $"CREATE OPERATOR {op} (LEFTARG = {t}, RIGHTARG = text, FUNCTION = {fn}_r)";
            }
        foreach (var t in new[] { "integer", "bigint", "numeric" })
        {
            yield return $"CREATE FUNCTION tsql_ilike_{t}(a {t}, b text) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT a::text ILIKE b $$";
            yield return $"CREATE OPERATOR ~~* (LEFTARG = {t}, RIGHTARG = text, FUNCTION = tsql_ilike_{t})";
            yield return $"CREATE FUNCTION tsql_notilike_{t}(a {t}, b text) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT a::text NOT ILIKE b $$";
            yield return $"CREATE OPERATOR !~~* (LEFTARG = {t}, RIGHTARG = text, FUNCTION = tsql_notilike_{t})";
        }
    }

    /// <summary>
    /// Some functions here differ from SQL Server: scope_identity() returns lastval(), the
    /// session's last value from any sequence (one drawn by a trigger included), where
    /// SCOPE_IDENTITY keeps to the current scope; tsql_rowcount() always returns NULL; datalength
    /// counts UTF-8 bytes, so N'abc' gives 3, where SQL Server gives 6; isnumeric gives 0 for '$',
    /// '-' and '.', which ISNUMERIC counts as 1; try_cast_to('', NULL::integer) is NULL, where
    /// TRY_CAST('' AS int) gives 0; and a float converted to text shows its full value, where SQL
    /// Server's default style keeps six digits.
    /// </summary>
    static readonly string[] Fixed =
    [
        // '+' on strings concatenates, as in T-SQL; numbers keep PostgreSQL's own '+'
        "CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat)",
        // datetime + n adds days
        "CREATE FUNCTION tsql_add_days(d timestamp, n integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT d + n * interval '1 day' $$",
        "CREATE FUNCTION tsql_sub_days(d timestamp, n integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT d - n * interval '1 day' $$",
        "CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = tsql_add_days)",
        "CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = tsql_sub_days)",

        "CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT statement_timestamp()::timestamp(3) $$",
        "CREATE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT (statement_timestamp() AT TIME ZONE 'UTC')::timestamp(3) $$",
        // SCOPE_IDENTITY(): the last identity value this session generated (null before any)
        """
        CREATE FUNCTION scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$
        BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$
        """,
        """
        CREATE FUNCTION ident_current(t text) RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$
        DECLARE c text; v numeric;
        BEGIN
          SELECT attname INTO c FROM pg_attribute WHERE attrelid = lower(t)::regclass AND attidentity <> '' LIMIT 1;
          IF c IS NULL THEN RETURN NULL; END IF;
          EXECUTE format('SELECT last_value FROM %s', pg_get_serial_sequence(lower(t), c)) INTO v;
          RETURN v;
        END $$
        """,
        // SET IDENTITY_INSERT t OFF: the identity of t continues after its highest value
        """
        CREATE PROCEDURE tsql_reseed_identity(t text) LANGUAGE plpgsql AS $$
        DECLARE c text; s text; m numeric;
        BEGIN
          SELECT attname INTO c FROM pg_attribute WHERE attrelid = lower(t)::regclass AND attidentity <> '' LIMIT 1;
          IF c IS NULL THEN RETURN; END IF;
          s := pg_get_serial_sequence(lower(t), c);
          EXECUTE format('SELECT max(%I) FROM %s', c, lower(t)) INTO m;
          IF m IS NOT NULL THEN
            EXECUTE format('SELECT setval(%L, greatest(%s, (SELECT last_value FROM %s)))', s, m, s);
          END IF;
        END $$
        """,
        "CREATE FUNCTION tsql_rowcount() RETURNS integer LANGUAGE sql AS $$ SELECT NULL::integer $$",

        // tsql_dt(x): T-SQL's implicit conversion of a value to datetime (strings, dates, day numbers)
        "CREATE FUNCTION tsql_dt(x timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT x $$",
        "CREATE FUNCTION tsql_dt(x timestamptz) RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT x::timestamp $$",
        "CREATE FUNCTION tsql_dt(x date) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT x::timestamp $$",
        "CREATE FUNCTION tsql_dt(x text) RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT CASE WHEN btrim(x) = '' THEN timestamp '1900-01-01' ELSE x::timestamp END $$",
        "CREATE FUNCTION tsql_num(x text) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN btrim(x) = '' THEN 0 ELSE x::numeric END $$",
        "CREATE FUNCTION tsql_dt(x integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT timestamp '1900-01-01' + x * interval '1 day' $$",
        "CREATE FUNCTION tsql_dt(x numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT timestamp '1900-01-01' + x * interval '1 day' $$",

        """
        CREATE FUNCTION datediff(u text, a timestamp, b timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
        SELECT CASE
          WHEN u IN ('year','yy','yyyy') THEN (extract(year FROM b) - extract(year FROM a))::integer
          WHEN u IN ('quarter','qq','q') THEN ((extract(year FROM b) - extract(year FROM a)) * 4 + extract(quarter FROM b) - extract(quarter FROM a))::integer
          WHEN u IN ('month','mm','m') THEN ((extract(year FROM b) - extract(year FROM a)) * 12 + extract(month FROM b) - extract(month FROM a))::integer
          WHEN u IN ('week','wk','ww') THEN (((b::date - extract(dow FROM b)::integer) - (a::date - extract(dow FROM a)::integer)) / 7)::integer
          WHEN u IN ('hour','hh') THEN (extract(epoch FROM date_trunc('hour', b) - date_trunc('hour', a)) / 3600)::integer
          WHEN u IN ('minute','mi','n') THEN (extract(epoch FROM date_trunc('minute', b) - date_trunc('minute', a)) / 60)::integer
          WHEN u IN ('second','ss','s') THEN extract(epoch FROM date_trunc('second', b) - date_trunc('second', a))::integer
          WHEN u IN ('millisecond','ms') THEN (extract(epoch FROM b - a) * 1000)::integer
          ELSE (b::date - a::date) END $$
        """,
        """
        CREATE FUNCTION dateadd(u text, n numeric, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
        SELECT CASE
          WHEN u IN ('year','yy','yyyy') THEN d + make_interval(years => trunc(n)::integer)
          WHEN u IN ('quarter','qq','q') THEN d + make_interval(months => 3 * trunc(n)::integer)
          WHEN u IN ('month','mm','m') THEN d + make_interval(months => trunc(n)::integer)
          WHEN u IN ('week','wk','ww') THEN d + make_interval(days => 7 * trunc(n)::integer)
          WHEN u IN ('hour','hh') THEN d + make_interval(hours => trunc(n)::integer)
          WHEN u IN ('minute','mi','n') THEN d + make_interval(mins => trunc(n)::integer)
          WHEN u IN ('second','ss','s') THEN d + make_interval(secs => trunc(n))
          WHEN u IN ('millisecond','ms') THEN d + make_interval(secs => trunc(n) / 1000)
          ELSE d + make_interval(days => trunc(n)::integer) END $$
        """,
        """
        CREATE FUNCTION tsql_datepart(u text, d timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
        SELECT CASE
          WHEN u IN ('year','yy','yyyy') THEN extract(year FROM d)
          WHEN u IN ('quarter','qq','q') THEN extract(quarter FROM d)
          WHEN u IN ('month','mm','m') THEN extract(month FROM d)
          WHEN u IN ('dayofyear','dy','y') THEN extract(doy FROM d)
          WHEN u IN ('week','wk','ww') THEN (extract(doy FROM d) + extract(dow FROM date_trunc('year', d)) - 1) / 7 + 1
          WHEN u IN ('weekday','dw') THEN extract(dow FROM d) + 1
          WHEN u IN ('hour','hh') THEN extract(hour FROM d)
          WHEN u IN ('minute','mi','n') THEN extract(minute FROM d)
          WHEN u IN ('second','ss','s') THEN floor(extract(second FROM d))
          WHEN u IN ('millisecond','ms') THEN floor(extract(milliseconds FROM d)) - floor(extract(second FROM d)) * 1000
          ELSE extract(day FROM d) END::integer $$
        """,
        """
        CREATE FUNCTION tsql_datename(u text, d timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS $$
        SELECT CASE WHEN u IN ('weekday','dw') THEN to_char(d, 'FMDay')
                    WHEN u IN ('month','mm','m') THEN to_char(d, 'FMMonth')
                    ELSE tsql_datepart(u, d)::text END $$
        """,
        // FORMAT(d, f[, culture]): .NET's custom date format specifiers (and the standard one-letter
        // formats) in the en-US culture, whatever culture is asked for
        """
        CREATE FUNCTION tsql_format(x timestamp, f text, c text DEFAULT 'en-US') RETURNS text LANGUAGE plpgsql IMMUTABLE AS $$
        DECLARE r text := ''; i integer := 1; ch text; n integer; q integer;
        BEGIN
          IF x IS NULL OR f IS NULL THEN RETURN NULL; END IF;
          f := CASE f WHEN 'd' THEN 'M/d/yyyy' WHEN 'D' THEN 'dddd, MMMM d, yyyy' WHEN 'f' THEN 'dddd, MMMM d, yyyy h:mm tt'
            WHEN 'F' THEN 'dddd, MMMM d, yyyy h:mm:ss tt' WHEN 'g' THEN 'M/d/yyyy h:mm tt' WHEN 'G' THEN 'M/d/yyyy h:mm:ss tt'
            WHEN 'm' THEN 'MMMM d' WHEN 'M' THEN 'MMMM d' WHEN 'y' THEN 'MMMM yyyy' WHEN 'Y' THEN 'MMMM yyyy'
            WHEN 's' THEN 'yyyy-MM-dd"T"HH:mm:ss' WHEN 'u' THEN 'yyyy-MM-dd HH:mm:ss"Z"' WHEN 'o' THEN 'yyyy-MM-dd"T"HH:mm:ss.fffffff'
            WHEN 't' THEN 'h:mm tt' WHEN 'T' THEN 'h:mm:ss tt' ELSE f END;
          WHILE i <= length(f) LOOP
            ch := substr(f, i, 1);
            IF ch IN ('''', '"') THEN
              q := strpos(substr(f, i + 1), ch);
              IF q = 0 THEN q := length(f) - i + 1; END IF;
              r := r || substr(f, i + 1, q - 1); i := i + q + 1; CONTINUE;
            ELSIF ch = '\' THEN r := r || substr(f, i + 1, 1); i := i + 2; CONTINUE;
            ELSIF ch = '%' THEN i := i + 1; CONTINUE;
            END IF;
            n := 1;
            WHILE substr(f, i + n, 1) = ch LOOP n := n + 1; END LOOP;
            r := r || CASE ch
              WHEN 'd' THEN to_char(x, CASE n WHEN 1 THEN 'FMDD' WHEN 2 THEN 'DD' WHEN 3 THEN 'Dy' ELSE 'FMDay' END)
              WHEN 'M' THEN to_char(x, CASE n WHEN 1 THEN 'FMMM' WHEN 2 THEN 'MM' WHEN 3 THEN 'Mon' ELSE 'FMMonth' END)
              WHEN 'y' THEN CASE n WHEN 1 THEN to_char(x, 'FMYY') WHEN 2 THEN to_char(x, 'YY') ELSE lpad(to_char(x, 'FMYYYY'), greatest(n, 4), '0') END
              WHEN 'h' THEN to_char(x, CASE n WHEN 1 THEN 'FMHH12' ELSE 'HH12' END)
              WHEN 'H' THEN to_char(x, CASE n WHEN 1 THEN 'FMHH24' ELSE 'HH24' END)
              WHEN 'm' THEN to_char(x, CASE n WHEN 1 THEN 'FMMI' ELSE 'MI' END)
              WHEN 's' THEN to_char(x, CASE n WHEN 1 THEN 'FMSS' ELSE 'SS' END)
              WHEN 'f' THEN rpad(left(to_char(x, 'US'), n), n, '0')
              WHEN 'F' THEN rtrim(left(to_char(x, 'US'), n), '0')
              WHEN 't' THEN left(to_char(x, 'AM'), n)
              WHEN 'g' THEN 'A.D.'
              WHEN 'z' THEN CASE n WHEN 1 THEN '+0' WHEN 2 THEN '+00' ELSE '+00:00' END
              WHEN 'K' THEN ''
              ELSE repeat(ch, n) END;
            i := i + n;
          END LOOP;
          RETURN r;
        END $$
        """,
        "CREATE FUNCTION eomonth(d timestamp) RETURNS date LANGUAGE sql IMMUTABLE AS $$ SELECT (date_trunc('month', d) + interval '1 month - 1 day')::date $$",

        // convert_style(x, style): CONVERT(varchar, x, style) and CAST(x AS varchar)
        "CREATE FUNCTION convert_style(x anyelement, s integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT x::text $$",
        "CREATE FUNCTION convert_style(x text, s integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT x $$",
        "CREATE FUNCTION convert_style(x smallint, s integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT x::text $$",
        "CREATE FUNCTION convert_style(x boolean, s integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN x THEN '1' ELSE '0' END $$",
        """
        CREATE FUNCTION convert_style(x timestamp, s integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$
        SELECT CASE
          WHEN s IN (20, 120) THEN to_char(x, 'YYYY-MM-DD HH24:MI:SS')
          WHEN s IN (21, 25, 121) THEN to_char(x, 'YYYY-MM-DD HH24:MI:SS.MS')
          WHEN s IN (23) THEN to_char(x, 'YYYY-MM-DD')
          WHEN s IN (126, 127) THEN to_char(x, 'YYYY-MM-DD"T"HH24:MI:SS.MS')
          WHEN s IN (101) THEN to_char(x, 'MM/DD/YYYY')
          WHEN s IN (102) THEN to_char(x, 'YYYY.MM.DD')
          WHEN s IN (103) THEN to_char(x, 'DD/MM/YYYY')
          WHEN s IN (104) THEN to_char(x, 'DD.MM.YYYY')
          WHEN s IN (105) THEN to_char(x, 'DD-MM-YYYY')
          WHEN s IN (110) THEN to_char(x, 'MM-DD-YYYY')
          WHEN s IN (111) THEN to_char(x, 'YYYY/MM/DD')
          WHEN s IN (112) THEN to_char(x, 'YYYYMMDD')
          WHEN s IN (8, 24, 108) THEN to_char(x, 'HH24:MI:SS')
          WHEN s IN (114) THEN to_char(x, 'HH24:MI:SS:MS')
          ELSE to_char(x, 'Mon') || ' ' || lpad(extract(day FROM x)::text, 2) || ' ' || to_char(x, 'YYYY') || ' '
               || lpad(to_char(x, 'FMHH12'), 2) || ':' || to_char(x, 'MI') || to_char(x, 'AM') END $$
        """,
        "CREATE FUNCTION convert_style(x date, s integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN s IN (0, 20, 120, 23, 21, 121) THEN to_char(x, 'YYYY-MM-DD') ELSE convert_style(x::timestamp, s) END $$",
        "CREATE FUNCTION convert_style(x timestamptz, s integer) RETURNS text LANGUAGE sql STABLE AS $$ SELECT convert_style(x::timestamp, s) $$",
        // TRY_CAST(x AS t): try_cast_to(x::text, NULL::t)
        """
        CREATE FUNCTION try_cast_to(v text, d anyelement) RETURNS anyelement LANGUAGE plpgsql IMMUTABLE AS $$
        DECLARE r ALIAS FOR $0;
        BEGIN r := v; RETURN r; EXCEPTION WHEN others THEN RETURN NULL; END $$
        """,

        // master..spt_values, the numbers 0..2047 (type 'P')
        "CREATE VIEW spt_values AS SELECT NULL::text AS name, n AS number, t.type, 0 AS low, 0 AS high, 0 AS status FROM generate_series(0, 2047) n, (VALUES ('P'), ('p')) t(type)",

        // tsql_as(v, x): the text v converted to x's type, T-SQL style ('' is 0 or 1900-01-01)
        """
        CREATE FUNCTION tsql_as(v text, t anyelement) RETURNS anyelement LANGUAGE plpgsql IMMUTABLE AS $$
        DECLARE r ALIAS FOR $0;
        BEGIN
          IF v IS NULL THEN RETURN NULL; END IF;
          BEGIN r := v; RETURN r;
          EXCEPTION WHEN others THEN
            IF btrim(v) <> '' THEN RAISE; END IF;
            BEGIN r := '0'; RETURN r; EXCEPTION WHEN others THEN r := '1900-01-01'; RETURN r; END;
          END;
        END $$
        """,
        "CREATE FUNCTION tsql_as(v text, t text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT v $$",

        // string functions
        "CREATE FUNCTION len(x text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim(x)) $$",
        "CREATE FUNCTION len(x anyelement) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim(x::text)) $$",
        "CREATE FUNCTION datalength(x text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT octet_length(x) $$",
        "CREATE FUNCTION charindex(f text, s text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT strpos(lower(s), lower(f)) $$",
        """
        CREATE FUNCTION charindex(f text, s text, st integer) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
        SELECT CASE WHEN st <= 1 THEN strpos(lower(s), lower(f))
                    WHEN strpos(lower(substr(s, st)), lower(f)) = 0 THEN 0
                    ELSE strpos(lower(substr(s, st)), lower(f)) + st - 1 END $$
        """,
        """
        CREATE FUNCTION patindex(p text, s text) RETURNS integer LANGUAGE plpgsql IMMUTABLE AS $$
        DECLARE re text := ''; i integer := 1; c text; lead boolean := false; trail boolean := false;
        BEGIN
          IF p IS NULL OR s IS NULL THEN RETURN NULL; END IF;
          IF left(p, 1) = '%' THEN lead := true; p := substr(p, 2); END IF;
          IF right(p, 1) = '%' THEN trail := true; p := left(p, length(p) - 1); END IF;
          WHILE i <= length(p) LOOP
            c := substr(p, i, 1);
            IF c = '%' THEN re := re || '.*';
            ELSIF c = '_' THEN re := re || '.';
            ELSIF c = '[' AND strpos(substr(p, i), ']') > 0 THEN
              re := re || substr(p, i, strpos(substr(p, i), ']')); i := i + strpos(substr(p, i), ']') - 1;
            ELSIF c ~ '[.^$*+?(){}|\\\[\]]' THEN re := re || '\' || c;
            ELSE re := re || c; END IF;
            i := i + 1;
          END LOOP;
          IF NOT lead THEN re := '^' || re; END IF;
          IF NOT trail THEN re := re || '$'; END IF;
          RETURN regexp_instr(s, re, 1, 1, 0, 'i');
        END $$
        """,
        """
        CREATE FUNCTION stuff(s text, st integer, n integer, r text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
        SELECT CASE WHEN s IS NULL OR st < 1 OR st > length(s) OR n < 0 THEN NULL
                    ELSE left(s, st - 1) || coalesce(r, '') || substr(s, st + n) END $$
        """,
        "CREATE FUNCTION space(n integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT repeat(' ', n) $$",
        "CREATE FUNCTION replicate(s text, n integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT repeat(s, n) $$",
        "CREATE FUNCTION isnumeric(x text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN x ~ '^\\s*[-+]?([0-9]+\\.?[0-9]*|\\.[0-9]+)([eE][-+]?[0-9]+)?\\s*$' THEN 1 ELSE 0 END $$",
        "CREATE FUNCTION isnumeric(x numeric) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN x IS NULL THEN 0 ELSE 1 END $$",
        "CREATE FUNCTION tsql_log(x double precision, b double precision) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT ln(x) / ln(b) $$",

        // ROUND(float, n) and ROUND(x, n, 1) (truncate)
        "CREATE FUNCTION round(x double precision, n integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT round(x::numeric, n)::double precision $$",
        "CREATE FUNCTION round(x numeric, n integer, f integer) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN f = 0 THEN round(x, n) ELSE trunc(x, n) END $$",
        "CREATE FUNCTION round(x double precision, n integer, f integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT round(x::numeric, n, f)::double precision $$",
    ];
}
