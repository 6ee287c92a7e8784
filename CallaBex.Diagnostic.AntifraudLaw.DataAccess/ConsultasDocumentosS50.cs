/*
 * Checks sales documents in C_ALBVEN in a fiscal-year database, alone or joined with ASIENTOS,
 * IVAREPER and CONFTPV. Each public method opens its own connection, fills a new DataSet and
 * either returns the table or reduces the rows to a boolean in memory. GetCorrrelacionFra carries
 * most of the logic: it keeps one row per invoice date and number, splits a two-character series
 * prefix for the companies in serFact, and sorts the rows. For each company and series it calls
 * VerificarFacturas, which gathers that group's numbers and tests their sequence with
 * VerificarListaCorrelativa. The lcWhere and lcTabla arguments are pasted into the SQL, so lcWhere
 * must be a parenthesised list.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess
{
    public class ConsultasDocumentosS50
    {
        #region Public methods

        /// <summary>
        /// Returns invoices created on or after fechaInstalacion7790 whose document and accounting
        /// entry both have an empty VALIDCHECK, grouped so each company, invoice and entry appears
        /// once.
        /// </summary>
        public DataTable GetValidCheckEmpty(SqlConnectionData connectionDataEjercicio, DateTime fechaInstalacion7790, string lcWhere = "")
        {
            DataSet dataSet = new DataSet();
            DataTable resultDataTable = new DataTable();

            // Create columns
            resultDataTable.Columns.Add("EMPRESA", typeof(string));
            resultDataTable.Columns.Add("REGISTRO", typeof(int));

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                // With asi.VALIDCHECK = '' in the WHERE clause, documents lacking a matching
                // ASIENTOS row carry NULL there and drop out, so only invoices with an entry are
                // returned.
                string query = $@"SELECT doc.EMPRESA, doc.FACTURA, doc.ASI, asi.VALIDCHECK
                                    FROM C_ALBVEN as doc 
                                    LEFT JOIN ASIENTOS as asi ON doc.ASI = asi.ASI and doc.empresa = asi.empresa
                                    WHERE doc.EMPRESA IN {lcWhere} AND doc.FACTURA <> '' AND doc.VALIDCHECK = '' AND doc.ASI <> '' AND asi.VALIDCHECK = ''
                                    AND doc.CREATED >= @fechaInstalacion
                                    GROUP BY doc.EMPRESA, doc.FACTURA, doc.ASI, asi.VALIDCHECK";

                using (IDbCommand selectCommand = CommandFactory.GetDbCommand(query, dbConnection))
                {
                    // The date is bound as a parameter, so the server compares it with doc.CREATED
                    // as a date value.
                    IDbDataParameter fechaParameter = selectCommand.CreateParameter();
                    fechaParameter.ParameterName = "@fechaInstalacion";
                    fechaParameter.Value = fechaInstalacion7790;
                    selectCommand.Parameters.Add(fechaParameter);

                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
                }

                // The logged text shows the @fechaInstalacion placeholder rather than the date,
                // followed by the row count.
                CallaBex.Diagnostic.AntifraudLaw.LogWriterHelper.LogWriterHelper.WriteDebugLine($"GetValidCheckEmpty Documentos: Query -> {query} / Results found: {dataSet.Tables[0].Rows.Count}");

            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// True when any invoice number of the listed companies contains one of # % &amp; ' + ¿ ?,
        /// for example A#12; with no documents the result is false.
        /// </summary>
        public bool GetSeriesDocumentosFra(SqlConnectionData connectionDataEjercicio, string ejerc, string lcWhere)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT EMPRESA, FACTURA
                                    FROM C_ALBVEN 
                                    WHERE EMPRESA IN {lcWhere}", dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
            {
                var igual = dataSet.Tables[0].AsEnumerable().Where(x => CheckInvalidCharacters(x.Field<string>("FACTURA"))).ToList();
                if (igual.Count > 0) return true;
            }

            return false;
        }

        public bool GetCorrrelacionFra(SqlConnectionData connectionDataEjercicio, string ejerc, List<string> serFact, string lcWhere)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                // SERIE starts as an empty placeholder column so the loop below can write a series
                // into it; invoices lacking a number or a date are excluded.
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT EMPRESA, '' as SERIE, FECHA_FAC, FACTURA  
                                    FROM C_ALBVEN 
                                    WHERE EMPRESA IN {lcWhere} AND FACTURA != '' AND FECHA_FAC != ''
                                    ORDER BY EMPRESA ASC, FECHA_FAC ASC, FACTURA ASC", dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            // The grouping key is the invoice date and number, and First keeps the row that came
            // earliest in the query's ordering.
            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
            {
                // Siempre pueden haber varias facturas con el mismo número y distinto registro, por este motivo hacemos este recorrido para recoger solo la primera que se añadió
                DataTable dtFacturas = dataSet.Tables[0].AsEnumerable().GroupBy(row => new { FechaFactura = row.Field<DateTime?>("FECHA_FAC"), NumFactura = row.Field<string>("FACTURA") }).Select(group => group.First()).CopyToDataTable();

                // For companies in serFact the first two characters become the series and the rest
                // the number, so A1000123 becomes SERIE A1 and FACTURA 000123. Other companies
                // keep an empty series, and a number shorter than two characters makes Substring
                // throw.
                foreach (DataRow item in dtFacturas.Rows)
                {
                    if (serFact.Contains(item["EMPRESA"].ToString()))
                    {
                        item["SERIE"] = item["FACTURA"].ToString().Substring(0, 2);
                        item["FACTURA"] = item["FACTURA"].ToString().Substring(2);
                    }
                }

                // This sort groups each company and series together, ordered by date and then by
                // number as text; ToTable copies that order into a new table.
                dtFacturas.DefaultView.Sort = "EMPRESA, SERIE, FECHA_FAC, FACTURA";
                DataTable dtOrdenado = dtFacturas.DefaultView.ToTable();

                // VerificarFacturas runs on the first row of each company and series group, and
                // the rest of the group is skipped. Example: rows E1/"", E1/"", E2/A1, E2/B1 check
                // E1 with the empty series, then E2/A1, then E2/B1.
                string empresa = "";
                string serie = "";
                foreach (DataRow item in dtOrdenado.Rows)
                {
                    if (empresa == "")
                    {
                        empresa = item["EMPRESA"].ToString();
                        serie = item["SERIE"].ToString();
                    }
                    else if (empresa != item["EMPRESA"].ToString())
                    {
                        if (!VerificarFacturas(dtOrdenado, item)) return false;
                        empresa = item["EMPRESA"].ToString();
                        serie = item["SERIE"].ToString();
                    }
                    else
                    {
                        if (serie == item["SERIE"].ToString())
                        {
                            continue;
                        }
                        else
                        {
                            serie = item["SERIE"].ToString();
                        }
                    }

                    // Any group that fails ends the method with false.
                    if (!VerificarFacturas(dtOrdenado, item)) return false;
                }
            }

            // With no invoices, or with every group in sequence, the result is true.
            return true;
        }

        /// <summary>
        /// Matches any one of the listed characters anywhere in the text; a null value makes
        /// Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        private bool CheckInvalidCharacters(string parameter)
        {
            bool bCheck = false;

            string pattern = @"[#%&'+¿?]";
            if (Regex.IsMatch(parameter, pattern))
            {
                bCheck = true;
            }

            return bCheck;
        }

        /// <summary>
        /// Walks adjacent pairs in list order, and lists of zero or one entry pass. When both
        /// entries are all digits, the later one must be exactly one more, so 0005, 0006, 0008
        /// fails at 0008; values beyond int.MaxValue make Convert.ToInt32 throw.
        /// </summary>
        private bool VerificarListaCorrelativa(List<string> listaFacturas)
        {
            for (int i = 1; i < listaFacturas.Count; i++)
            {
                if (listaFacturas[i].Trim().All(char.IsNumber) && listaFacturas[i - 1].Trim().All(char.IsNumber))
                {
                    int numActual = Convert.ToInt32(listaFacturas[i]);
                    int numAnterior = Convert.ToInt32(listaFacturas[i - 1]);

                    // Verificar si la diferencia entre la factura actual y la anterior es igual a uno
                    if (numActual != numAnterior + 1)
                    {
                        return false;
                    }
                }
                else
                {
                    // If either entry has a non-digit, the pair must only rise strictly under
                    // culture-sensitive string.Compare, so A9 followed by A10 fails because A10
                    // compares lower, and an equal pair fails too.
                    string actual = listaFacturas[i];
                    string anterior = listaFacturas[i - 1];

                    int comparacionActual = string.Compare(actual, anterior);

                    // Verificar si la factura actual es mayor que la anterior
                    if (comparacionActual <= 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gathers the numbers of the row's company and series in dtOrdenado's order, by date and
        /// then number, so the sequence test follows invoice dates; each call scans the whole
        /// table.
        /// </summary>
        private bool VerificarFacturas(DataTable dtOrdenado, DataRow item)
        {
            List<string> listaFacturas = dtOrdenado.AsEnumerable().Where(x => x.Field<string>("EMPRESA") == item["EMPRESA"].ToString() && x.Field<string>("SERIE") == item["SERIE"].ToString()).Select(x => x.Field<string>("FACTURA")).ToList();

            // Verificar si la lista es correlativa
            if (VerificarListaCorrelativa(listaFacturas)) return true;

            return false;
        }

        /// <summary>
        /// The INNER JOIN reads only invoices that have a matching ASIENTOS row, and the query
        /// leaves out documents whose user is IMPORTADO-FPLUS.
        /// </summary>
        public bool GetFacturasAsientos(SqlConnectionData connectionDataEjercicio, string ejerc, string lcWhere)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT doc.EMPRESA, doc.FACTURA, doc.ASI, doc.FECHA_FAC, asi.CREATED
                                    FROM C_ALBVEN as doc 
                                    INNER JOIN ASIENTOS as asi ON doc.ASI = asi.ASI and doc.empresa = asi.empresa 
                                    WHERE doc.EMPRESA IN {lcWhere} and doc.FACTURA <> '' and doc.ASI <> '' AND doc.USUARIO <> 'IMPORTADO-FPLUS'
                                    ORDER BY doc.EMPRESA", dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            // Usamos Any() en lugar de la consulta pesada, logica : En caso de que en alguna fila la fecha del campo FECHA_FAC y la del campo CREATED del asiento sean distintas devolvemos falso como resultado de la query
            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].AsEnumerable().Where(x => x.Field<string>("ASI") != "" && x.Field<string>("FACTURA") != "" && x.Field<DateTime?>("FECHA_FAC").Value.Date != x.Field<DateTime?>("CREATED").Value.Date).ToList().Any())
            {
                // Only calendar days are compared, so different times on the same day still pass;
                // a NULL FECHA_FAC or CREATED makes .Value throw.
                return false;
            }


            return true;
        }

        /// <summary>
        /// Because of the INNER JOIN, invoices with no IVAREPER entry of the same number and
        /// company are never checked.
        /// </summary>
        public bool GetFacturasIvaReper(SqlConnectionData connectionDataEjercicio, string ejerc, string lcWhere)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT doc.EMPRESA, doc.FACTURA, doc.FECHA_FAC, iva.FECHAOPER
                                    FROM C_ALBVEN as doc 
                                    INNER JOIN IVAREPER as iva ON doc.FACTURA = iva.NUMFRA and doc.empresa = iva.empresa 
                                    WHERE doc.EMPRESA IN {lcWhere}  
                                    ORDER BY doc.EMPRESA", dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            // Usamos Any() en lugar de la consulta pesada, logica : En caso de que en alguna fila la fecha del campo FECHAOPER sea posterior a la del campo FECHA_FAC devolvemos falso como resultado de la query
            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].AsEnumerable().Where(x => x.Field<DateTime?>("FECHAOPER").Value.Date > x.Field<DateTime?>("FECHA_FAC").Value.Date).ToList().Any())
            {
                // Times of day are ignored because only .Date is compared; a NULL date makes
                // .Value throw.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts the rows of the table named by lcTabla for each listed company, in columns
        /// concurrences and empresa; companies without rows do not appear.
        /// </summary>
        public DataTable GetEntregasCuenta(SqlConnectionData connectionDataEjercicio, string ejerc, string lcTabla, string lcWhere)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT COUNT(*) as concurrences, empresa
                                    FROM {lcTabla} 
                                    WHERE EMPRESA IN {lcWhere}
                                    GROUP BY EMPRESA", dbConnection))
                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// True when the company has a TIPO_DOC 1 document whose LETRA equals one of its SERIEFACT
        /// values in CONFTPV; the join can repeat rows, but only whether any row comes back
        /// matters.
        /// </summary>
        public bool GetSerieFraTpv(SqlConnectionData connectionDataComunes, string empresa)
        {
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataComunes))
            {
                using (IDbCommand selectCommand = CommandFactory.GetDbCommand($@"SELECT tpv.EMPRESA, tpv.TIPO_DOC, tpv.LETRA, conf.SERIEFACT
                                    FROM C_ALBVEN as tpv
                                    INNER JOIN CONFTPV as conf ON tpv.EMPRESA = conf.EMPRESA  
                                    WHERE tpv.TIPO_DOC = 1 
                                        AND tpv.EMPRESA = @empresa
                                        AND EXISTS(
                                            SELECT 1
                                            FROM CONFTPV AS conf2
                                            WHERE tpv.LETRA = conf2.SERIEFACT 
                                                AND tpv.EMPRESA = conf2.EMPRESA)", dbConnection))
                {
                    IDbDataParameter empresaParameter = selectCommand.CreateParameter();
                    empresaParameter.ParameterName = "@empresa";
                    empresaParameter.Value = empresa + " ";
                    selectCommand.Parameters.Add(empresaParameter);

                    CommandFactory.GetDbDataAdapter(selectCommand).Fill(dataSet);
                }
            }

            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0) { return true; }

            return false;
        }
        #endregion
    }
}
