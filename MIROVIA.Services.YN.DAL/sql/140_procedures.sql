-- 140_procedures.sql: the stored procedure the code calls (CommonFunctionDALHelper.GetShippingMarksMnemonicCode:
-- Query<dynamic>("P_BD_GetRandMnemonicCode", CommandType.StoredProcedure), reads MnemonicCode of the first row).
-- Written as the stand-in's stored-procedure form (a PostgreSQL function returning its rows, which the
-- stand-in calls for an RPC of that name): a random six-letter code not yet used as a shipping mark number.
CREATE FUNCTION P_BD_GetRandMnemonicCode() RETURNS TABLE (MnemonicCode text) LANGUAGE sql VOLATILE AS $$
  SELECT c FROM (
    SELECT string_agg(chr(65 + floor(random() * 26)::int), '') AS c
    FROM generate_series(1, 6), generate_series(1, 20) AS attempt
    GROUP BY attempt
  ) codes
  WHERE NOT EXISTS (SELECT 1 FROM t_bd_shippingmarks s WHERE upper(s.fnumber) = codes.c)
  LIMIT 1
$$;
