-- Part of the SQL Server stand-in: the T-SQL compatibility layer it installs in each PostgreSQL database it serves:
-- schema dbo for user objects, schema sys with T-SQL functions and catalog views read from the PostgreSQL catalog.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE SCHEMA IF NOT EXISTS information_schema_tsql;
CREATE EXTENSION IF NOT EXISTS citext SCHEMA public;
CREATE SEQUENCE IF NOT EXISTS sys.tsql_ids START 2000000000;
-- T-SQL procedures, run by the stand-in's interpreter
CREATE TABLE IF NOT EXISTS sys.tsql_procs (object_id int PRIMARY KEY DEFAULT nextval('sys.tsql_ids'), name citext NOT NULL UNIQUE, definition text NOT NULL,
  created timestamp NOT NULL DEFAULT now(), modified timestamp NOT NULL DEFAULT now());
-- the T-SQL text of views, functions and triggers as created, for OBJECT_DEFINITION
CREATE TABLE IF NOT EXISTS sys.tsql_modules (name citext PRIMARY KEY, definition text NOT NULL);
DO $$ DECLARE v record; BEGIN
  FOR v IN SELECT n.nspname, c.relname FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind = 'v' AND n.nspname IN ('sys', 'information_schema_tsql') LOOP
    EXECUTE format('DROP VIEW IF EXISTS %I.%I CASCADE', v.nspname, v.relname);
  END LOOP; END $$;
DO $$ DECLARE t text; BEGIN
  -- strings compare with numbers and dates as in T-SQL: the string side converts
  DROP CAST IF EXISTS (citext AS smallint); DROP CAST IF EXISTS (citext AS integer); DROP CAST IF EXISTS (citext AS date);
  FOREACH t IN ARRAY ARRAY['bigint', 'numeric', 'double precision', 'timestamp', 'uuid'] LOOP
    IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = 'citext'::regtype AND casttarget = t::regtype) THEN
      EXECUTE format('CREATE CAST (citext AS %s) WITH INOUT AS IMPLICIT', t);
    END IF;
  END LOOP;
END $$;
UPDATE pg_cast SET castcontext = 'i' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype;
DO $$ BEGIN
  IF to_regtype('public.tinyint') IS NULL THEN CREATE DOMAIN public.tinyint AS smallint CHECK (VALUE BETWEEN 0 AND 255); END IF;
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
    CREATE OPERATOR sys.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
  END IF;
END $$;

CREATE OR REPLACE FUNCTION sys.getdate() RETURNS timestamp(3) LANGUAGE sql VOLATILE AS 'SELECT clock_timestamp()::timestamp(3)';
CREATE OR REPLACE FUNCTION sys.sysdatetime() RETURNS timestamp LANGUAGE sql VOLATILE AS 'SELECT clock_timestamp()::timestamp';
CREATE OR REPLACE FUNCTION sys.getutcdate() RETURNS timestamp(3) LANGUAGE sql VOLATILE AS $$SELECT (clock_timestamp() AT TIME ZONE 'UTC')::timestamp(3)$$;
CREATE OR REPLACE FUNCTION sys.len(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';
CREATE OR REPLACE FUNCTION sys.datalength(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT 2 * length($1)';
CREATE OR REPLACE FUNCTION sys.datalength(bytea) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT length($1)';
CREATE OR REPLACE FUNCTION sys.charindex(text, text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT strpos(lower($2), lower($1))';
CREATE OR REPLACE FUNCTION sys.charindex(text, text, int) RETURNS int LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN strpos(lower(substr($2, greatest($3, 1))), lower($1)) = 0 THEN 0 ELSE strpos(lower(substr($2, greatest($3, 1))), lower($1)) + greatest($3, 1) - 1 END';
CREATE OR REPLACE FUNCTION sys.day(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(day FROM $1)::int';
CREATE OR REPLACE FUNCTION sys.month(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(month FROM $1)::int';
CREATE OR REPLACE FUNCTION sys.year(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(year FROM $1)::int';
CREATE OR REPLACE FUNCTION sys.replicate(text, int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT repeat($1, $2)';
CREATE OR REPLACE FUNCTION sys.space(int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT repeat('' '', $1)';
CREATE OR REPLACE FUNCTION sys.isnumeric(text) RETURNS int LANGUAGE sql IMMUTABLE AS $$SELECT CASE WHEN $1 ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' THEN 1 ELSE 0 END$$;
CREATE OR REPLACE FUNCTION sys.scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END$$;
CREATE OR REPLACE FUNCTION sys.db_name() RETURNS citext LANGUAGE sql STABLE AS 'SELECT current_database()::citext';
CREATE OR REPLACE FUNCTION sys.db_id() RETURNS int LANGUAGE sql STABLE AS 'SELECT oid::int FROM pg_database WHERE datname = current_database()';
CREATE OR REPLACE FUNCTION sys.db_id(text) RETURNS int LANGUAGE sql STABLE AS 'SELECT oid::int FROM pg_database WHERE datname = lower($1)';
CREATE OR REPLACE FUNCTION sys.quotename(text, text DEFAULT '[') RETURNS citext LANGUAGE sql IMMUTABLE AS
  $$SELECT (CASE WHEN $2 = '"' THEN '"' || replace($1, '"', '""') || '"' WHEN $2 = '''' THEN '''' || replace($1, '''', '''''') || '''' ELSE '[' || replace($1, ']', ']]') || ']' END)::citext$$;
-- database options (recovery model, collation) kept as ';key=value' in the database's comment
CREATE OR REPLACE FUNCTION sys.database_option(text, text) RETURNS citext LANGUAGE sql STABLE AS
  $$SELECT substring(coalesce(shobj_description(d.oid, 'pg_database'), '') from ';' || $2 || '=([^;]*)')::citext FROM pg_database d WHERE d.datname = lower($1)$$;
CREATE OR REPLACE FUNCTION sys.set_database_option(text, text, text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE old text; BEGIN
  SELECT coalesce(shobj_description(d.oid, 'pg_database'), '') INTO old FROM pg_database d WHERE d.datname = lower($1);
  IF NOT FOUND THEN RAISE EXCEPTION 'Database % does not exist', $1 USING HINT = '911'; END IF;
  EXECUTE format('COMMENT ON DATABASE %I IS %L', lower($1), regexp_replace(old, ';' || $2 || '=[^;]*', '') || ';' || $2 || '=' || $3);
END $$;
CREATE OR REPLACE FUNCTION sys.databasepropertyex(text, text) RETURNS citext LANGUAGE sql STABLE AS $$
  SELECT CASE lower($2) WHEN 'collation' THEN coalesce(sys.database_option($1, 'collate'), 'Latin1_General_CI_AS')
    WHEN 'recovery' THEN coalesce(sys.database_option($1, 'recovery'), 'SIMPLE') WHEN 'status' THEN 'ONLINE' WHEN 'updateability' THEN 'READ_WRITE'
    WHEN 'useraccess' THEN 'MULTI_USER' END::citext FROM pg_database WHERE datname = lower($1)$$;
CREATE OR REPLACE FUNCTION sys.suser_sname() RETURNS citext LANGUAGE sql STABLE AS 'SELECT current_user::citext';
CREATE OR REPLACE FUNCTION sys.user_name() RETURNS citext LANGUAGE sql STABLE AS 'SELECT current_user::citext';
CREATE OR REPLACE FUNCTION sys.host_name() RETURNS citext LANGUAGE sql STABLE AS $$SELECT 'localhost'::citext$$;
CREATE OR REPLACE FUNCTION sys.serverproperty(text) RETURNS citext LANGUAGE sql STABLE AS $$
  SELECT (CASE lower($1) WHEN 'productversion' THEN '11.0.2100.60' WHEN 'productlevel' THEN 'RTM' WHEN 'edition' THEN 'Developer Edition (64-bit)'
    WHEN 'engineedition' THEN '3' WHEN 'servername' THEN 'STANDIN' WHEN 'machinename' THEN 'STANDIN' WHEN 'collation' THEN 'Latin1_General_CI_AS'
    WHEN 'instancedefaultbackuppath' THEN coalesce(current_setting('sqlserver_standin.backup_path', true), '/var/tmp/sqlserver-standin-backup') END)::citext$$;
CREATE OR REPLACE FUNCTION sys.interval_of(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower($1) WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter' WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month'
    WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day' WHEN 'dy' THEN 'doy' WHEN 'y' THEN 'doy' WHEN 'dayofyear' THEN 'doy' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week'
    WHEN 'dw' THEN 'dow' WHEN 'weekday' THEN 'dow' WHEN 'hh' THEN 'hour' WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute' WHEN 'ss' THEN 'second' WHEN 's' THEN 'second'
    WHEN 'ms' THEN 'millisecond' ELSE lower($1) END$$;
CREATE OR REPLACE FUNCTION sys.dateadd(text, numeric, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT $3 + CASE sys.interval_of($1) WHEN 'quarter' THEN ($2 * 3) || ' month' WHEN 'doy' THEN $2 || ' day' WHEN 'dow' THEN $2 || ' day'
    WHEN 'week' THEN ($2 * 7) || ' day' ELSE $2 || ' ' || sys.interval_of($1) END::interval$$;
CREATE OR REPLACE FUNCTION sys.datepart(text, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE sys.interval_of($1) WHEN 'dow' THEN extract(dow FROM $2)::int + 1 WHEN 'second' THEN floor(extract(second FROM $2))::int
    WHEN 'millisecond' THEN (extract(milliseconds FROM $2)::int % 1000) ELSE date_part(sys.interval_of($1), $2)::int END$$;
CREATE OR REPLACE FUNCTION sys.datename(text, timestamp) RETURNS citext LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE sys.interval_of($1) WHEN 'month' THEN trim(to_char($2, 'Month')) WHEN 'dow' THEN trim(to_char($2, 'Day')) ELSE sys.datepart($1, $2)::text END::citext$$;
CREATE OR REPLACE FUNCTION sys.datediff(text, timestamp, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT (CASE sys.interval_of($1)
    WHEN 'year' THEN date_part('year', $3) - date_part('year', $2)
    WHEN 'quarter' THEN (date_part('year', $3) - date_part('year', $2)) * 4 + date_part('quarter', $3) - date_part('quarter', $2)
    WHEN 'month' THEN (date_part('year', $3) - date_part('year', $2)) * 12 + date_part('month', $3) - date_part('month', $2)
    WHEN 'week' THEN ((date_trunc('day', $3)::date - extract(dow FROM $3)::int) - (date_trunc('day', $2)::date - extract(dow FROM $2)::int)) / 7
    WHEN 'hour' THEN extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600
    WHEN 'minute' THEN extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60
    WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2))
    WHEN 'millisecond' THEN extract(epoch FROM date_trunc('milliseconds', $3) - date_trunc('milliseconds', $2)) * 1000
    ELSE $3::date - $2::date END)::int$$;
CREATE OR REPLACE FUNCTION sys.convert_style(timestamp, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT to_char($1, CASE $2 WHEN 101 THEN 'MM/DD/YYYY' WHEN 103 THEN 'DD/MM/YYYY' WHEN 104 THEN 'DD.MM.YYYY' WHEN 105 THEN 'DD-MM-YYYY' WHEN 108 THEN 'HH24:MI:SS'
    WHEN 112 THEN 'YYYYMMDD' WHEN 23 THEN 'YYYY-MM-DD' WHEN 120 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 20 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 126 THEN 'YYYY-MM-DD"T"HH24:MI:SS.MS'
    ELSE 'YYYY-MM-DD HH24:MI:SS.MS' END)$$;
CREATE OR REPLACE FUNCTION sys.convert_style(anyelement, int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';

-- T-SQL names of PostgreSQL types
CREATE OR REPLACE FUNCTION sys.type_id(oid) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT CASE format_type(t.oid, NULL) WHEN 'integer' THEN 56 WHEN 'bigint' THEN 127 WHEN 'smallint' THEN 52 WHEN 'tinyint' THEN 48 WHEN 'boolean' THEN 104
    WHEN 'numeric' THEN 106 WHEN 'double precision' THEN 62 WHEN 'real' THEN 59 WHEN 'timestamp without time zone' THEN 61 WHEN 'date' THEN 40
    WHEN 'time without time zone' THEN 41 WHEN 'timestamp with time zone' THEN 43 WHEN 'character varying' THEN 231 WHEN 'citext' THEN 231 WHEN 'text' THEN 231
    WHEN 'character' THEN 239 WHEN 'bytea' THEN 165 WHEN 'uuid' THEN 36 WHEN 'xml' THEN 241 END
  FROM pg_type t WHERE t.oid = $1$$;
CREATE OR REPLACE FUNCTION sys.type_name(int) RETURNS citext LANGUAGE sql IMMUTABLE AS $$
  SELECT (CASE $1 WHEN 56 THEN 'int' WHEN 127 THEN 'bigint' WHEN 52 THEN 'smallint' WHEN 48 THEN 'tinyint' WHEN 104 THEN 'bit' WHEN 106 THEN 'decimal' WHEN 62 THEN 'float'
    WHEN 59 THEN 'real' WHEN 61 THEN 'datetime' WHEN 40 THEN 'date' WHEN 41 THEN 'time' WHEN 43 THEN 'datetimeoffset' WHEN 231 THEN 'nvarchar' WHEN 239 THEN 'nchar'
    WHEN 165 THEN 'varbinary' WHEN 36 THEN 'uniqueidentifier' WHEN 241 THEN 'xml' END)::citext$$;

CREATE OR REPLACE VIEW sys.schemas AS SELECT nspname::citext AS name, oid::int AS schema_id, nspowner::int AS principal_id FROM pg_namespace;
CREATE OR REPLACE FUNCTION sys.user_schema(oid) RETURNS boolean LANGUAGE sql STABLE AS
  $$SELECT nspname NOT IN ('pg_catalog', 'information_schema', 'sys', 'information_schema_tsql', 'pg_toast') AND nspname NOT LIKE 'pg\_%' FROM pg_namespace WHERE oid = $1$$;

CREATE OR REPLACE FUNCTION sys.nm(oid, text, name) RETURNS citext LANGUAGE sql STABLE AS $$SELECT coalesce(substring(obj_description($1, $2) from '^tsql:(.*)$'), $3::text)::citext$$;
CREATE OR REPLACE FUNCTION sys.colnm(oid, int, name) RETURNS citext LANGUAGE sql STABLE AS $$SELECT coalesce(substring(col_description($1, $2) from '^tsql:(.*)$'), $3::text)::citext$$;
-- keeps the letter case a T-SQL script gave to names (PostgreSQL folds them) as comments 'tsql:Name'
CREATE OR REPLACE FUNCTION sys.remember_names(text[]) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r record; BEGIN
  FOR r IN SELECT c.oid, c.relkind, n.nspname, c.relname, x.orig FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace JOIN unnest($1) AS x(orig) ON lower(x.orig) = c.relname
           WHERE c.relkind IN ('r', 'v', 'p', 'i') AND sys.user_schema(c.relnamespace) AND x.orig <> c.relname AND obj_description(c.oid, 'pg_class') IS NULL LOOP
    EXECUTE format('COMMENT ON %s %I.%I IS %L', CASE r.relkind WHEN 'v' THEN 'VIEW' WHEN 'i' THEN 'INDEX' ELSE 'TABLE' END, r.nspname, r.relname, 'tsql:' || r.orig);
  END LOOP;
  FOR r IN SELECT n.nspname, c.relname, a.attname, x.orig FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace
           JOIN unnest($1) AS x(orig) ON lower(x.orig) = a.attname
           WHERE c.relkind IN ('r', 'v', 'p') AND a.attnum > 0 AND sys.user_schema(c.relnamespace) AND x.orig <> a.attname AND col_description(c.oid, a.attnum) IS NULL
             AND c.relname IN (SELECT lower(y) FROM unnest($1) AS y) LOOP
    EXECUTE format('COMMENT ON COLUMN %I.%I.%I IS %L', r.nspname, r.relname, r.attname, 'tsql:' || r.orig);
  END LOOP;
  FOR r IN SELECT k.conname, n.nspname, c.relname, x.orig FROM pg_constraint k JOIN pg_class c ON c.oid = k.conrelid JOIN pg_namespace n ON n.oid = c.relnamespace
           JOIN unnest($1) AS x(orig) ON lower(x.orig) = k.conname WHERE x.orig <> k.conname AND obj_description(k.oid, 'pg_constraint') IS NULL AND sys.user_schema(c.relnamespace) LOOP
    EXECUTE format('COMMENT ON CONSTRAINT %I ON %I.%I IS %L', r.conname, r.nspname, r.relname, 'tsql:' || r.orig);
  END LOOP;
  FOR r IN SELECT p.oid::regprocedure AS sig, p.prokind, x.orig FROM pg_proc p JOIN unnest($1) AS x(orig) ON lower(x.orig) = p.proname
           WHERE x.orig <> p.proname AND obj_description(p.oid, 'pg_proc') IS NULL AND sys.user_schema(p.pronamespace) LOOP
    EXECUTE format('COMMENT ON %s %s IS %L', CASE r.prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END, r.sig, 'tsql:' || r.orig);
  END LOOP;
  FOR r IN SELECT t.oid::regtype AS ty, x.orig FROM pg_type t JOIN unnest($1) AS x(orig) ON lower(x.orig) = t.typname
           WHERE t.typtype = 'd' AND x.orig <> t.typname AND obj_description(t.oid, 'pg_type') IS NULL AND sys.user_schema(t.typnamespace) LOOP
    EXECUTE format('COMMENT ON DOMAIN %s IS %L', r.ty, 'tsql:' || r.orig);
  END LOOP;
END $$;
-- a PostgreSQL expression (default, check, filter) in T-SQL form: no casts, no sys. prefix, true/false as (1)/(0)
CREATE OR REPLACE FUNCTION sys.tsql_expr(text) RETURNS citext LANGUAGE sql IMMUTABLE AS $$
  SELECT regexp_replace(regexp_replace(regexp_replace(regexp_replace($1,
    '::(double precision|timestamp(\(\d+\))? without time zone|character varying(\(\d+\))?|"?[a-z_][a-z0-9_.]*"?(\(\d+(,\d+)?\))?)', '', 'g'),
    '\msys\.', '', 'g'), '\mtrue\M', '(1)', 'g'), '\mfalse\M', '(0)', 'g')::citext$$;

CREATE OR REPLACE VIEW sys.objects AS
SELECT sys.nm(c.oid, 'pg_class', c.relname) AS name, c.oid::int AS object_id, NULL::int AS principal_id, c.relnamespace::int AS schema_id, 0 AS parent_object_id,
  (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::citext AS type, (CASE c.relkind WHEN 'v' THEN 'VIEW' ELSE 'USER_TABLE' END)::citext AS type_desc,
  false AS is_ms_shipped, false AS is_published, false AS is_schema_published
FROM pg_class c WHERE c.relkind IN ('r', 'v', 'p') AND sys.user_schema(c.relnamespace)
UNION ALL
SELECT sys.nm(p.oid, 'pg_proc', p.proname), p.oid::int, NULL, p.pronamespace::int, 0,
  (CASE WHEN p.prokind = 'p' THEN 'P' WHEN p.proretset OR 't' = ANY(coalesce(p.proargmodes::text[], '{}')) THEN (CASE WHEN p.prolang = 14 THEN 'IF' ELSE 'TF' END) ELSE 'FN' END)::citext,
  (CASE WHEN p.prokind = 'p' THEN 'SQL_STORED_PROCEDURE' WHEN p.proretset THEN (CASE WHEN p.prolang = 14 THEN 'SQL_INLINE_TABLE_VALUED_FUNCTION' ELSE 'SQL_TABLE_VALUED_FUNCTION' END) ELSE 'SQL_SCALAR_FUNCTION' END)::citext, false, false, false
FROM pg_proc p WHERE p.prokind IN ('f', 'p') AND p.prorettype <> 'trigger'::regtype AND sys.user_schema(p.pronamespace)
  AND NOT EXISTS (SELECT 1 FROM pg_depend d WHERE d.classid = 'pg_proc'::regclass AND d.objid = p.oid AND d.deptype = 'e')
UNION ALL
SELECT sys.nm(k.oid, 'pg_constraint', k.conname), k.oid::int, NULL, k.connamespace::int, k.conrelid::int,
  (CASE k.contype WHEN 'p' THEN 'PK' WHEN 'u' THEN 'UQ' WHEN 'f' THEN 'F' ELSE 'C' END)::citext,
  (CASE k.contype WHEN 'p' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'u' THEN 'UNIQUE_CONSTRAINT' WHEN 'f' THEN 'FOREIGN_KEY_CONSTRAINT' ELSE 'CHECK_CONSTRAINT' END)::citext, false, false, false
FROM pg_constraint k WHERE k.contype IN ('p', 'u', 'f', 'c') AND k.conrelid <> 0 AND sys.user_schema(k.connamespace)
UNION ALL
SELECT tp.name, tp.object_id, NULL, to_regnamespace('dbo')::int, 0, 'P'::citext, 'SQL_STORED_PROCEDURE'::citext, false, false, false FROM sys.tsql_procs tp
UNION ALL
SELECT tg.tgname::citext, tg.oid::int, NULL, c.relnamespace::int, tg.tgrelid::int, 'TR'::citext, 'SQL_TRIGGER'::citext, false, false, false
FROM pg_trigger tg JOIN pg_class c ON c.oid = tg.tgrelid WHERE NOT tg.tgisinternal AND sys.user_schema(c.relnamespace) AND tg.tgname NOT LIKE '%$%'
UNION ALL
SELECT ('DF_' || sys.nm(c.oid, 'pg_class', c.relname) || '_' || sys.colnm(c.oid, a.attnum, a.attname))::citext, d.oid::int, NULL, c.relnamespace::int, c.oid::int, 'D'::citext, 'DEFAULT_CONSTRAINT'::citext, false, false, false
FROM pg_attrdef d JOIN pg_class c ON c.oid = d.adrelid JOIN pg_attribute a ON a.attrelid = d.adrelid AND a.attnum = d.adnum
WHERE sys.user_schema(c.relnamespace) AND a.attgenerated = '';

CREATE OR REPLACE VIEW sys.all_objects AS SELECT * FROM sys.objects;
CREATE OR REPLACE VIEW sys.tables AS SELECT name, object_id, principal_id, schema_id, parent_object_id, type, type_desc, is_ms_shipped FROM sys.objects WHERE type = 'U';
CREATE OR REPLACE VIEW sys.views AS SELECT name, object_id, principal_id, schema_id, parent_object_id, type, type_desc, is_ms_shipped FROM sys.objects WHERE type = 'V';
CREATE OR REPLACE VIEW sys.procedures AS SELECT name, object_id, principal_id, schema_id, parent_object_id, type, type_desc, is_ms_shipped FROM sys.objects WHERE type = 'P';
CREATE OR REPLACE VIEW sys.sysobjects AS
  SELECT name, object_id AS id, rtrim(type)::citext AS xtype, schema_id AS uid, parent_object_id AS parent_obj, type, 0 AS category FROM sys.objects;

CREATE OR REPLACE VIEW sys.types AS
SELECT sys.type_name(sys.type_id(t.oid)) AS name, sys.type_id(t.oid)::tinyint AS system_type_id, sys.type_id(t.oid) AS user_type_id, t.typnamespace::int AS schema_id,
  t.typlen::smallint AS max_length, 0::tinyint AS precision, 0::tinyint AS scale, false AS is_nullable, false AS is_user_defined, false AS is_table_type
FROM pg_type t WHERE sys.type_id(t.oid) IS NOT NULL AND t.typname NOT IN ('text', 'varchar')
UNION ALL
SELECT sys.nm(t.oid, 'pg_type', t.typname), sys.type_id(t.typbasetype)::tinyint, t.oid::int, t.typnamespace::int, t.typlen::smallint,
  (CASE WHEN t.typbasetype = 'numeric'::regtype AND t.typtypmod > 4 THEN (t.typtypmod - 4) >> 16 ELSE 0 END)::tinyint,
  (CASE WHEN t.typbasetype = 'numeric'::regtype AND t.typtypmod > 4 THEN (t.typtypmod - 4) & 65535 ELSE 0 END)::tinyint, NOT t.typnotnull, true, false
FROM pg_type t WHERE t.typtype = 'd' AND sys.user_schema(t.typnamespace) AND t.oid <> to_regtype('tinyint');

-- table types are not kept: the view is there for the LEFT JOINs that tell them from alias types
CREATE OR REPLACE VIEW sys.table_types AS SELECT name, system_type_id, user_type_id, schema_id, is_user_defined, user_type_id AS type_table_object_id FROM sys.types WHERE false;

CREATE OR REPLACE VIEW sys.columns AS
SELECT a.attrelid::int AS object_id, sys.colnm(a.attrelid, a.attnum, a.attname) AS name, a.attnum::int AS column_id,
  sys.type_id(coalesce(nullif(ty.typbasetype, 0), a.atttypid))::tinyint AS system_type_id,
  (CASE WHEN ty.typtype = 'd' AND sys.user_schema(ty.typnamespace) THEN ty.oid::int ELSE sys.type_id(a.atttypid) END) AS user_type_id,
  (CASE WHEN a.attlen > 0 THEN a.attlen WHEN a.atttypmod > 4 AND a.atttypid IN ('varchar'::regtype, 'bpchar'::regtype) THEN 2 * (a.atttypmod - 4) ELSE -1 END)::smallint AS max_length,
  (CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod > 4 THEN ((a.atttypmod - 4) >> 16) ELSE 0 END)::tinyint AS precision,
  (CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod > 4 THEN ((a.atttypmod - 4) & 65535) ELSE 0 END)::tinyint AS scale,
  NOT (a.attnotnull OR ty.typnotnull) AS is_nullable, a.attidentity <> '' AS is_identity, a.attgenerated <> '' AS is_computed,
  coalesce((SELECT d.oid::int FROM pg_attrdef d WHERE d.adrelid = a.attrelid AND d.adnum = a.attnum), 0) AS default_object_id,
  (CASE WHEN sys.type_id(a.atttypid) IN (231, 239) THEN 'Latin1_General_CI_AS' END)::citext AS collation_name
FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_type ty ON ty.oid = a.atttypid
WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relkind IN ('r', 'v', 'p') AND sys.user_schema(c.relnamespace);

CREATE OR REPLACE VIEW sys.indexes AS
SELECT i.indrelid::int AS object_id, sys.nm(ic.oid, 'pg_class', ic.relname) AS name, i.indexrelid::int AS index_id,
  (CASE WHEN i.indisprimary THEN 1 ELSE 2 END)::tinyint AS type, (CASE WHEN i.indisprimary THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END)::citext AS type_desc,
  i.indisunique AS is_unique, i.indisprimary AS is_primary_key, coalesce(k.contype = 'u', false) AS is_unique_constraint,
  i.indpred IS NOT NULL AS has_filter, sys.tsql_expr(regexp_replace(pg_get_expr(i.indpred, i.indrelid), '^([^(].*|.*[^)])$', '(\1)')) AS filter_definition, false AS is_disabled, false AS ignore_dup_key
FROM pg_index i JOIN pg_class ic ON ic.oid = i.indexrelid JOIN pg_class tc ON tc.oid = i.indrelid
LEFT JOIN pg_constraint k ON k.conindid = i.indexrelid AND k.contype IN ('p', 'u')
WHERE sys.user_schema(tc.relnamespace);

CREATE OR REPLACE VIEW sys.index_columns AS
SELECT i.indrelid::int AS object_id, i.indexrelid::int AS index_id, x.ord::int AS index_column_id, x.attnum::int AS column_id,
  (CASE WHEN x.ord <= i.indnkeyatts THEN x.ord ELSE 0 END)::tinyint AS key_ordinal, 0::tinyint AS partition_ordinal,
  (x.ord <= i.indnkeyatts AND (i.indoption[x.ord - 1] & 1) = 1) AS is_descending_key, x.ord > i.indnkeyatts AS is_included_column
FROM pg_index i JOIN pg_class tc ON tc.oid = i.indrelid CROSS JOIN LATERAL unnest(i.indkey::int2[]) WITH ORDINALITY AS x(attnum, ord)
WHERE sys.user_schema(tc.relnamespace);

CREATE OR REPLACE VIEW sys.key_constraints AS
SELECT name, object_id, schema_id, parent_object_id, type, type_desc, (SELECT k.conindid::int FROM pg_constraint k WHERE k.oid = o.object_id) AS unique_index_id, false AS is_system_named
FROM sys.objects o WHERE type IN ('PK', 'UQ');

CREATE OR REPLACE VIEW sys.default_constraints AS
SELECT ('DF_' || sys.nm(c.oid, 'pg_class', c.relname) || '_' || sys.colnm(c.oid, a.attnum, a.attname))::citext AS name, d.oid::int AS object_id, c.relnamespace::int AS schema_id, c.oid::int AS parent_object_id,
  d.adnum::int AS parent_column_id, 'D'::citext AS type, 'DEFAULT_CONSTRAINT'::citext AS type_desc, sys.tsql_expr('(' || pg_get_expr(d.adbin, d.adrelid) || ')') AS definition, false AS is_system_named
FROM pg_attrdef d JOIN pg_class c ON c.oid = d.adrelid JOIN pg_attribute a ON a.attrelid = d.adrelid AND a.attnum = d.adnum
WHERE sys.user_schema(c.relnamespace) AND a.attgenerated = '';

CREATE OR REPLACE VIEW sys.check_constraints AS
SELECT sys.nm(k.oid, 'pg_constraint', k.conname) AS name, k.oid::int AS object_id, k.connamespace::int AS schema_id, k.conrelid::int AS parent_object_id,
  (CASE WHEN array_length(k.conkey, 1) = 1 THEN k.conkey[1] ELSE 0 END)::int AS parent_column_id, 'C'::citext AS type, 'CHECK_CONSTRAINT'::citext AS type_desc,
  sys.tsql_expr(regexp_replace(pg_get_constraintdef(k.oid), '^CHECK ', '')) AS definition, false AS is_disabled, false AS is_not_trusted
FROM pg_constraint k WHERE k.contype = 'c' AND k.conrelid <> 0 AND sys.user_schema(k.connamespace);

CREATE OR REPLACE VIEW sys.foreign_keys AS
SELECT name, object_id, schema_id, parent_object_id, type, type_desc, (SELECT k.confrelid::int FROM pg_constraint k WHERE k.oid = o.object_id) AS referenced_object_id
FROM sys.objects o WHERE type = 'F';
CREATE OR REPLACE VIEW sys.foreign_key_columns AS
SELECT k.oid::int AS constraint_object_id, x.ord::int AS constraint_column_id, k.conrelid::int AS parent_object_id, x.attnum::int AS parent_column_id,
  k.confrelid::int AS referenced_object_id, k.confkey[x.ord]::int AS referenced_column_id
FROM pg_constraint k CROSS JOIN LATERAL unnest(k.conkey) WITH ORDINALITY AS x(attnum, ord) WHERE k.contype = 'f' AND sys.user_schema(k.connamespace);

CREATE OR REPLACE VIEW sys.sql_modules AS
SELECT p.oid::int AS object_id, pg_get_functiondef(p.oid)::citext AS definition, false AS uses_ansi_nulls, true AS uses_quoted_identifier
FROM pg_proc p WHERE p.prokind IN ('f', 'p') AND sys.user_schema(p.pronamespace) AND NOT EXISTS (SELECT 1 FROM pg_depend d WHERE d.classid = 'pg_proc'::regclass AND d.objid = p.oid AND d.deptype = 'e')
UNION ALL
SELECT c.oid::int, ('CREATE VIEW ' || c.relname || ' AS ' || pg_get_viewdef(c.oid))::citext, false, true FROM pg_class c WHERE c.relkind = 'v' AND sys.user_schema(c.relnamespace)
UNION ALL
SELECT tp.object_id, tp.definition::citext, true, true FROM sys.tsql_procs tp
UNION ALL
SELECT tg.oid::int, pg_get_triggerdef(tg.oid)::citext, false, true FROM pg_trigger tg JOIN pg_class c ON c.oid = tg.tgrelid WHERE NOT tg.tgisinternal AND sys.user_schema(c.relnamespace);

CREATE OR REPLACE VIEW sys.sql_expression_dependencies AS
SELECT DISTINCT r.ev_class::int AS referencing_id, 0 AS referencing_minor_id, 1::tinyint AS referencing_class, d.refobjid::int AS referenced_id,
  sys.nm(c.oid, 'pg_class', c.relname) AS referenced_entity_name, n.nspname::citext AS referenced_schema_name, NULL::citext AS referenced_database_name
FROM pg_rewrite r JOIN pg_depend d ON d.classid = 'pg_rewrite'::regclass AND d.objid = r.oid AND d.refclassid = 'pg_class'::regclass AND d.refobjid <> r.ev_class
JOIN pg_class c ON c.oid = d.refobjid JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE sys.user_schema(c.relnamespace)
UNION
SELECT DISTINCT d.objid::int, 0, 1::tinyint, d.refobjid::int, sys.nm(p.oid, 'pg_proc', p.proname), n.nspname::citext, NULL::citext
FROM pg_depend d JOIN pg_proc p ON p.oid = d.refobjid JOIN pg_namespace n ON n.oid = p.pronamespace
WHERE d.classid = 'pg_proc'::regclass AND d.refclassid = 'pg_proc'::regclass AND d.deptype = 'n' AND sys.user_schema(p.pronamespace)
UNION
SELECT DISTINCT d.objid::int, 0, 1::tinyint, d.refobjid::int, sys.nm(c.oid, 'pg_class', c.relname), n.nspname::citext, NULL::citext
FROM pg_depend d JOIN pg_class c ON c.oid = d.refobjid JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE d.classid = 'pg_proc'::regclass AND d.refclassid = 'pg_class'::regclass AND d.deptype = 'n' AND c.relkind IN ('r', 'v', 'p') AND sys.user_schema(c.relnamespace);

CREATE OR REPLACE FUNCTION sys.object_definition(int) RETURNS citext LANGUAGE sql STABLE AS $$
  SELECT coalesce((SELECT m.definition FROM sys.tsql_modules m JOIN sys.objects o ON o.name = m.name WHERE o.object_id = $1 LIMIT 1),
    (SELECT definition FROM sys.sql_modules WHERE object_id = $1 LIMIT 1))::citext$$;

CREATE OR REPLACE VIEW sys.databases AS
SELECT datname::citext AS name, oid::int AS database_id, sys.databasepropertyex(datname, 'collation') AS collation_name,
  (CASE sys.databasepropertyex(datname, 'recovery') WHEN 'FULL' THEN 1 WHEN 'BULK_LOGGED' THEN 2 ELSE 3 END)::tinyint AS recovery_model, sys.databasepropertyex(datname, 'recovery') AS recovery_model_desc,
  0::tinyint AS state, 'ONLINE'::citext AS state_desc, 110::tinyint AS compatibility_level FROM pg_database WHERE NOT datistemplate;

-- the data files and fixed drives of a database (the free-space check before a backend update): the PostgreSQL data directory as drive C
CREATE OR REPLACE VIEW sys.database_files AS SELECT 1 AS file_id, 0::tinyint AS type, 'ROWS'::citext AS type_desc, current_database()::citext AS name,
  ('C:\pgdata\' || current_database() || '.mdf')::citext AS physical_name, (pg_database_size(current_database()) / 8192)::int AS size;
CREATE OR REPLACE FUNCTION sys.xp_fixeddrives() RETURNS TABLE (drive citext, "MB Free" int) LANGUAGE plpgsql AS $$
BEGIN
  CREATE TEMP TABLE IF NOT EXISTS __df (line text); TRUNCATE __df;
  EXECUTE format('COPY __df FROM PROGRAM %L', 'df -Pm ' || quote_ident(current_setting('data_directory')) || ' | tail -1');
  RETURN QUERY SELECT 'C'::citext, (regexp_split_to_array(line, '\s+'))[4]::int FROM __df;
END $$;

CREATE OR REPLACE FUNCTION sys.object_id(text, text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT coalesce((SELECT o.object_id FROM sys.objects o
    WHERE o.name = regexp_replace(regexp_replace($1, '[\[\]"]', '', 'g'), '^.*\.', '')::citext AND ($2 IS NULL OR rtrim(o.type) = upper(rtrim($2)))
    ORDER BY o.type LIMIT 1),
    (SELECT c.oid::int FROM pg_class c WHERE c.relnamespace = pg_my_temp_schema() AND c.relname = lower(regexp_replace(regexp_replace($1, '[\[\]"]', '', 'g'), '^.*\.', ''))))$$;
CREATE OR REPLACE FUNCTION sys.object_name(int) RETURNS citext LANGUAGE sql STABLE AS 'SELECT name FROM sys.objects WHERE object_id = $1 LIMIT 1';
CREATE OR REPLACE FUNCTION sys.object_name(bigint) RETURNS citext LANGUAGE sql STABLE AS 'SELECT name FROM sys.objects WHERE object_id = $1 LIMIT 1';
CREATE OR REPLACE FUNCTION sys.schema_name(int DEFAULT NULL) RETURNS citext LANGUAGE sql STABLE AS $$SELECT coalesce((SELECT nspname::citext FROM pg_namespace WHERE oid = $1), 'dbo')$$;
CREATE OR REPLACE FUNCTION sys.objectproperty(int, text) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT (CASE lower($2) WHEN 'istrigger' THEN rtrim(type) = 'TR' WHEN 'isusertable' THEN rtrim(type) = 'U' WHEN 'istable' THEN rtrim(type) = 'U'
    WHEN 'isview' THEN rtrim(type) = 'V' WHEN 'isprocedure' THEN rtrim(type) = 'P' WHEN 'isscalarfunction' THEN rtrim(type) = 'FN'
    WHEN 'istablefunction' THEN rtrim(type) IN ('TF', 'IF') WHEN 'isprimarykey' THEN rtrim(type) = 'PK' WHEN 'isforeignkey' THEN rtrim(type) = 'F'
    WHEN 'isdefaultcnst' THEN rtrim(type) = 'D' WHEN 'ischeckcnst' THEN rtrim(type) = 'C' WHEN 'isconstraint' THEN rtrim(type) IN ('PK', 'UQ', 'F', 'C', 'D')
    WHEN 'ismsshipped' THEN is_ms_shipped ELSE false END)::int FROM sys.objects WHERE object_id = $1 LIMIT 1$$;
CREATE OR REPLACE FUNCTION sys.col_length(text, text) RETURNS int LANGUAGE sql STABLE AS
  'SELECT max_length::int FROM sys.columns WHERE object_id = sys.object_id($1) AND name = $2::citext';

CREATE OR REPLACE VIEW information_schema_tsql.tables AS
SELECT current_database()::citext AS table_catalog, n.nspname::citext AS table_schema, sys.nm(c.oid, 'pg_class', c.relname) AS table_name,
  (CASE c.relkind WHEN 'v' THEN 'VIEW' ELSE 'BASE TABLE' END)::citext AS table_type
FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind IN ('r', 'v', 'p') AND sys.user_schema(c.relnamespace);
CREATE OR REPLACE VIEW information_schema_tsql.columns AS
SELECT current_database()::citext AS table_catalog, n.nspname::citext AS table_schema, sys.nm(c.oid, 'pg_class', c.relname) AS table_name, col.name AS column_name, col.column_id AS ordinal_position,
  pg_get_expr(d.adbin, d.adrelid)::citext AS column_default, (CASE WHEN col.is_nullable THEN 'YES' ELSE 'NO' END)::citext AS is_nullable,
  coalesce(ut.typname::citext, sys.type_name(col.system_type_id)) AS data_type,
  (CASE WHEN col.system_type_id IN (231, 239) THEN (CASE WHEN col.max_length = -1 THEN -1 ELSE col.max_length / 2 END)
        WHEN col.system_type_id = 165 THEN col.max_length END)::int AS character_maximum_length,
  (CASE WHEN col.system_type_id IN (106, 108) THEN col.precision END)::tinyint AS numeric_precision,
  (CASE WHEN col.system_type_id IN (106, 108) THEN col.scale END)::int AS numeric_scale
FROM sys.columns col JOIN pg_class c ON c.oid = col.object_id JOIN pg_namespace n ON n.oid = c.relnamespace
LEFT JOIN pg_attrdef d ON d.adrelid = c.oid AND d.adnum = col.column_id
LEFT JOIN pg_type ut ON ut.oid = col.user_type_id AND ut.typtype = 'd';
CREATE OR REPLACE VIEW information_schema_tsql.routines AS
SELECT current_database()::citext AS specific_catalog, n.nspname::citext AS specific_schema, sys.nm(p.oid, 'pg_proc', p.proname) AS specific_name, sys.nm(p.oid, 'pg_proc', p.proname) AS routine_name,
  (CASE p.prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END)::citext AS routine_type
FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE sys.user_schema(p.pronamespace);

-- after SET IDENTITY_INSERT t OFF: identity sequences continue after the highest value inserted
CREATE OR REPLACE FUNCTION sys.identity_resync(text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r record; BEGIN
  FOR r IN SELECT a.attname FROM pg_attribute a WHERE a.attrelid = to_regclass($1) AND a.attidentity <> '' LOOP
    EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), coalesce((SELECT max(%I) FROM %s), 0) + 1, false)', $1, r.attname, r.attname, $1);
  END LOOP; END $$;

-- IDENT_SEED / IDENT_INCR of a table's identity column, from its sequence
CREATE OR REPLACE FUNCTION sys.ident_seq(text) RETURNS oid LANGUAGE sql STABLE AS $$
  SELECT pg_get_serial_sequence(format('%I.%I', n.nspname, c.relname), a.attname)::regclass::oid FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid
  JOIN pg_namespace n ON n.oid = c.relnamespace WHERE a.attrelid = sys.object_id($1) AND a.attidentity <> '' LIMIT 1$$;
CREATE OR REPLACE FUNCTION sys.ident_seed(text) RETURNS numeric LANGUAGE sql STABLE AS 'SELECT seqstart::numeric FROM pg_sequence WHERE seqrelid = sys.ident_seq($1)';
CREATE OR REPLACE FUNCTION sys.ident_incr(text) RETURNS numeric LANGUAGE sql STABLE AS 'SELECT seqincrement::numeric FROM pg_sequence WHERE seqrelid = sys.ident_seq($1)';
CREATE OR REPLACE FUNCTION sys.standin_version() RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT @VERSION@';
