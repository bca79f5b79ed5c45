-- Part of the Oracle-server stand-in: what orafce lacks and the project's SQL needs, as Oracle does it.
-- Loaded by db/setup.sh after CREATE EXTENSION orafce. Sessions use search_path = oracle, pg_catalog, public.

-- Format elements as Oracle reads them: any letter case for numeric elements ('dd-Mm-yyyy'), RRRR/RR as the year.
CREATE FUNCTION oracle.ora_fmt(text) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS
$$ SELECT regexp_replace(regexp_replace(regexp_replace(regexp_replace(regexp_replace(regexp_replace(
          $1, 'rrrr', 'YYYY', 'gi'), 'rr', 'YY', 'gi'), 'yyyy', 'YYYY', 'gi'), 'mm', 'MM', 'gi'), 'dd', 'DD', 'gi'), 'hh24', 'HH24', 'gi') $$;

-- TO_DATE: when the format's MM meets a month name ('01-Apr-2024', 'dd-MM-yyyy') Oracle reads it as MON.
CREATE OR REPLACE FUNCTION oracle.to_date(text, text) RETURNS oracle.date LANGUAGE sql IMMUTABLE STRICT AS
$$ SELECT pg_catalog.to_timestamp($1, CASE WHEN $1 ~ '[A-Za-z]{3}' AND $2 ~* 'mm' AND $2 !~* 'mon'
                                           THEN regexp_replace(oracle.ora_fmt($2), 'MM', 'Mon') ELSE oracle.ora_fmt($2) END)::oracle.date $$;

CREATE FUNCTION oracle.to_char(timestamp, text) RETURNS text LANGUAGE sql STABLE STRICT AS 'SELECT pg_catalog.to_char($1, oracle.ora_fmt($2))';

-- TRIM of a date keeps the date (Oracle goes through text and back when compared with a date).
CREATE FUNCTION pg_catalog.btrim(timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1';

-- Text compared with a number converts the text to a number (ORA-01722 when it is not one).
CREATE FUNCTION oracle.text_eq_numeric(text, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::numeric = $2';
CREATE OPERATOR oracle.= (LEFTARG = text, RIGHTARG = numeric, FUNCTION = oracle.text_eq_numeric);

-- || treats NULL as an empty string, whatever the operand's type.
CREATE FUNCTION oracle.nullsafe_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT pg_catalog.concat($1, $2)';
CREATE OPERATOR oracle.|| (LEFTARG = text, RIGHTARG = text, FUNCTION = oracle.nullsafe_concat);
CREATE FUNCTION oracle.nullsafe_concat(text, anynonarray) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT pg_catalog.concat($1, $2)';
CREATE FUNCTION oracle.nullsafe_concat(anynonarray, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT pg_catalog.concat($1, $2)';
CREATE OPERATOR oracle.|| (LEFTARG = text, RIGHTARG = anynonarray, FUNCTION = oracle.nullsafe_concat);
CREATE OPERATOR oracle.|| (LEFTARG = anynonarray, RIGHTARG = text, FUNCTION = oracle.nullsafe_concat);

-- TO_CHAR of a string gives the string ('' is NULL).
CREATE FUNCTION oracle.to_char(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT NULLIF($1, '''')';

-- Plain stand-ins for routines that live in the customer's Oracle database, not in this code:
-- they accept the call and answer success ("allowed").
CREATE FUNCTION public.pro_bat_depmrgn_breakup(numeric, text, text, timestamp, text) RETURNS numeric LANGUAGE sql AS 'SELECT 0::numeric';
CREATE SCHEMA pkg_sepg_rmsupload;
CREATE FUNCTION pkg_sepg_rmsupload.sp_upd_picklockqty(numeric, text, text, text) RETURNS void LANGUAGE sql AS '';
CREATE FUNCTION public.usersegmentrights(numeric, text, text, text, text) RETURNS text LANGUAGE sql AS 'SELECT ''Y''::text';
CREATE FUNCTION public.productcontrol(numeric, text, text, text) RETURNS text LANGUAGE sql AS 'SELECT ''Y''::text';
CREATE FUNCTION public.exchangecontrol(text, numeric, text) RETURNS text LANGUAGE sql AS 'SELECT ''Y''::text';

-- CLOB and the DBMS_LOB calls the project's blocks make (orafce has no DBMS_LOB).
CREATE DOMAIN public.clob AS text;
CREATE SCHEMA dbms_lob;
CREATE PROCEDURE dbms_lob.createtemporary(INOUT lob_loc clob, cache boolean, dur integer DEFAULT 10) LANGUAGE plpgsql AS
$$ BEGIN lob_loc := ''; END $$;
CREATE PROCEDURE dbms_lob.append(INOUT dest_lob clob, src_lob text) LANGUAGE plpgsql AS
$$ BEGIN dest_lob := pg_catalog.concat(dest_lob, src_lob); END $$;
