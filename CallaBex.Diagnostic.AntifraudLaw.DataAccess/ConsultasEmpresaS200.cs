/*
 * Reads company lists and per-company diagnostic checks from a company database, and returns each
 * result as a detached DataTable. Every public method follows the same path. It opens a connection
 * from ConnectionFactory with the given SqlConnectionData and builds one SELECT as text. It then
 * wraps that text in a command and data adapter from CommandFactory, loads schema and rows into a
 * new DataSet, and returns the first table once the connection is disposed. No state is shared
 * between calls, so the methods can be called in any order. The checks take lisEmpresasFiltro, a
 * comma-separated list of company codes placed inside an IN (...) clause, and most return the
 * CodigoEmpresa and empresa of the companies that pass; several also add a '0'/'Todas' row when a
 * shared record exists.
 */
using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Data;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess
{
    /// <summary>
    /// Has no fields, and each method creates and disposes its own connection, command and adapter,
    /// so no call depends on an earlier one.
    /// </summary>
    public class ConsultasEmpresaS200
    {
        /// <summary>
        /// Returns the companies in territory codes 0, 1 or 5 that have an application row for GES
        /// or GFP, with the columns codigo, nombre, nif, territorio and IdEmpresa. Unlike the
        /// checks below, it takes no company list.
        /// </summary>
        public DataTable GetEmpresas(SqlConnectionData connectionData)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // lsysEmpresaAplicacion is left-joined, but the WHERE test on its CodigoAplicacion
                // drops companies with no matching row, because a missing row gives NULL and NULL
                // equals neither code. distinct then merges a company that has both a GES row and
                // a GFP row into one row.
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct empresas.codigoempresa as codigo,empresas.empresa as nombre,empresas.cifdni as nif,territorio,empresas.IdEmpresa from empresas inner join territorios_ on territorios_.codigoterritorio = empresas.codigoterritorio left join lsysEmpresaAplicacion on empresas.CodigoEmpresa = lsysEmpresaAplicacion.CodigoEmpresa where Territorios_.CodigoTerritorio IN (0,1,5) and (lsysEmpresaAplicacion.CodigoAplicacion = 'GES' or lsysEmpresaAplicacion.CodigoAplicacion = 'GFP')", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    // FillSchema runs first so the table is created with the source column types
                    // and key information, and Fill then loads the rows into that same table. If
                    // the connection is closed, the adapter opens it for the call and closes it
                    // again.
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            // The single SELECT yields one table, so index 0 is the result. The DataTable keeps
            // its rows after the using blocks dispose the connection, because a DataTable is
            // disconnected from its source.
            return ds.Tables[0];
        }

        /// <summary>
        /// Narrows lisEmpresasFiltro to the companies that have an lsysEmpresaAplicacion row whose
        /// CodigoApplication equals tipoEmpresa, and returns only the CodigoEmpresa column.
        /// </summary>
        public DataTable GetTipoEmpresas(SqlConnectionData connectionData, string lisEmpresasFiltro, string tipoEmpresa)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // tipoEmpresa goes inside a quoted literal. A null value becomes an empty literal,
                // and each single quote is doubled, so O'X is sent as 'O''X' and compared as O'X.
                // lisEmpresasFiltro is inserted verbatim between the parentheses, so it must
                // already be a comma-separated list of at least one code, such as 1,5,12.
                using (var dbCommand = CommandFactory.GetDbCommand("select CodigoEmpresa from lsysEmpresaAplicacion where CodigoAplicacion ='" + (tipoEmpresa ?? string.Empty).Replace("'", "''") + "' and CodigoEmpresa in(" + lisEmpresasFiltro + ")", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Picks the listed companies whose CUESTIONARIO/GEN item MonedaBase, for sysUsuario 0,
        /// holds anything other than EUR. A company with no MonedaBase row is not returned, because
        /// both the inner join and the item filter need a matching lsysini row.
        /// </summary>
        public DataTable GetEmpresasTestCurrency(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // Here lsysini.sysGrupo holds the company code, which is why it joins to
                // empresas.CodigoEmpresa. Every lsysini-based check in this class uses the same
                // link.
                using (var dbCommand = CommandFactory.GetDbCommand("select CodigoEmpresa,empresa from lsysini inner join empresas on lsysini.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ") and sysUsuario = 0 and sysFicheroIni = 'CUESTIONARIO' and sysSeccion = 'GEN' and sysitem = 'MonedaBase' and sysContenidoIni <> 'EUR'", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Has the same shape as the currency check but reads the item DecimalesMonedaBase,
        /// returning companies whose stored value is not the text '2'.
        /// </summary>
        public DataTable GetEmpresasTestDecimal(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // The list is matched against sysgrupo rather than CodigoEmpresa. The inner join
                // makes the two values equal on every returned row, so the set of companies is the
                // same either way.
                using (var dbCommand = CommandFactory.GetDbCommand("select CodigoEmpresa,empresa from lsysini inner join empresas on lsysini.sysGrupo = empresas.CodigoEmpresa where sysgrupo in(" + lisEmpresasFiltro + ") and sysUsuario = 0 and sysFicheroIni = 'CUESTIONARIO' and sysSeccion = 'GEN' and sysitem = 'DecimalesMonedaBase' and sysContenidoIni <> '2'", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }
        /// <summary>
        /// Returns the listed companies whose CUESTIONARIO/CON item Integridad, for sysUsuario 0,
        /// holds any value other than '-1'. Companies without that item are left out.
        /// </summary>
        public DataTable GetEmpresasTestRelationalIntegrity(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select CodigoEmpresa,empresa from lsysini inner join empresas on lsysini.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ") and sysUsuario = 0 and sysFicheroIni = 'CUESTIONARIO' and sysSeccion = 'CON' and sysItem = 'Integridad' and sysContenidoIni <> '-1'", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the listed companies that have at least one Clientes row with AgruparAlbaranes =
        /// -1. The outer IN only tests membership, so a company with many such customers still
        /// yields one row.
        /// </summary>
        public DataTable GetEmpresasTestGroupNotes(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select CodigoEmpresa,empresa from empresas where Codigoempresa in (select CodigoEmpresa from Clientes where CodigoEmpresa in(" + lisEmpresasFiltro + ") and AgruparAlbaranes = -1 group by CodigoEmpresa )", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the companies that have at least one ResumenCliente row whose fechafactura is
        /// earlier than its fechaoperacion. For example, a row with operation day 10 and invoice
        /// day 8 qualifies, while a row where both days are equal does not.
        /// </summary>
        public DataTable GetEmpresasTestUpdateDateInvoice(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select CodigoEmpresa,empresa from empresas where Codigoempresa in (select CodigoEmpresa from ResumenCliente where CodigoEmpresa in(" + lisEmpresasFiltro + ") and fechafactura < fechaoperacion group by CodigoEmpresa)", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the companies whose CUESTIONARIO/GES item GenerarFactura, for sysUsuario 0, is
        /// '0' and which also have an EntregasACuenta item equal to '-1'.
        /// </summary>
        public DataTable GetEmpresasTestDeliveriesAccountWithoutVAT(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // The innermost subquery is the only place lisEmpresasFiltro is applied, and it
                // matches EntregasACuenta for any user, file and section. The middle query keeps
                // only the groups that also have the GenerarFactura setting, and the outer query
                // turns the remaining codes into company names.
                using (var dbCommand = CommandFactory.GetDbCommand("select CodigoEmpresa,empresa from empresas where Codigoempresa in (select sysGrupo from lsysini where sysUsuario = 0 and sysFicheroIni = 'CUESTIONARIO' and sysSeccion = 'GES' and sysItem = 'GenerarFactura' and sysContenidoIni = '0' and sysgrupo in (select sysgrupo from lsysini where sysItem = 'EntregasACuenta' and sysContenidoIni = '-1' and sysgrupo in(" + lisEmpresasFiltro + ")))", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Lists the companies with GES or GPF questionnaire rows for sysUsuario 0 that either have
        /// no ControlAbonos item anywhere in lsysini or have that item set to '0'.
        /// </summary>
        public DataTable GetEmpresasTestCorrectiveInvoice(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // The two OR branches cover those two cases. The first keeps every questionnaire
                // row of a company whose code never appears next to a ControlAbonos item. The
                // second keeps only the ControlAbonos row, and only when its value is '0'. The
                // join gives one row per matching lsysini row, so distinct is what reduces the
                // result to one row per company. The list text is placed in both branches.
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct CodigoEmpresa,empresa from empresas inner join lsysini on lsysini.sysGrupo = empresas.Codigoempresa  where (sysgrupo in(" + lisEmpresasFiltro + ") and sysUsuario = 0 and sysFicheroIni  ='CUESTIONARIO' and (sysSeccion = 'GES' or sysSeccion = 'GPF')  and sysgrupo not in (  select sysgrupo from lsysini where sysItem ='ControlAbonos' ))  or  (sysgrupo in(" + lisEmpresasFiltro + ") and sysUsuario = 0 and sysFicheroIni  ='CUESTIONARIO' and (sysSeccion = 'GES' or  sysSeccion = 'GPF') and sysItem = 'ControlAbonos' and sysContenidoIni = '0')", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the companies whose GES or GPF questionnaire item SerieFR, for sysUsuario 0, is
        /// an empty string and which also have a ControlAbonos item equal to '-1' in the same file
        /// and sections. The second condition is checked through a nested subquery on the same
        /// group code.
        /// </summary>
        public DataTable GetEmpresasTestConfigCorrectiveInvoices(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select CodigoEmpresa,empresa from empresas where Codigoempresa in (select sysGrupo from lsysini where sysgrupo in(" + lisEmpresasFiltro + ") and sysUsuario = 0 and sysFicheroIni = 'CUESTIONARIO' and (sysSeccion = 'GES' or sysSeccion = 'GPF') and sysItem = 'SerieFR' and syscontenidoini = '' and sysGrupo in (select  sysgrupo from lsysini where sysUsuario = 0 and sysFicheroIni = 'CUESTIONARIO' and (sysSeccion = 'GES' or sysSeccion = 'GPF')  and sysItem = 'ControlAbonos' and sysContenidoIni = '-1'))", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// The first branch adds one '0'/'Todas' row when any lsysPantallas row with sysgrupo 0 or
        /// -1 and sysTipoModificacion 2 matches filtroSql. The second branch adds a row for each
        /// matching lsysPantallas row of each listed company, with no sysTipoModificacion test.
        /// </summary>
        public DataTable GetEmpresasTestCustomerData(SqlConnectionData connectionData, string lisEmpresasFiltro, string filtroSql)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // filtroSql is inserted twice, each time after "and" and without enclosing
                // parentheses. It must therefore be a single condition or come in already
                // parenthesised, because AND binds tighter than OR. The second branch has no
                // distinct, so a company with three matching rows appears three times.
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct '0' as CodigoEmpresa, 'Todas' as empresa from lsysPantallas where  (sysgrupo = 0 or sysgrupo = -1) and sysTipoModificacion = 2 and " + filtroSql + " union all select CodigoEmpresa,empresa from empresas inner join lsysPantallas on empresas.CodigoEmpresa = lsysPantallas.sysgrupo where sysgrupo in(" + lisEmpresasFiltro + ") and " + filtroSql, dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns one row per lsysPantallas sysid, named pantalla, and company. A '0'/'Todas' row
        /// is added for entries with sysgrupo 0 or -1 and sysTipoModificacion 2, and a row with
        /// code and name is added for each listed company whose own entries match filtroSql.
        /// </summary>
        public DataTable GetEmpresasTestSalesOffer(SqlConnectionData connectionData, string lisEmpresasFiltro, string filtroSql)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // Here filtroSql is wrapped in parentheses in both branches, so it may contain OR.
                // The outer group by on pantalla, CodigoEmpresa and empresa removes repeats from
                // the company branch, which has no distinct of its own. For example, two rows for
                // the same sysid in company 3 become one.
                using (var dbCommand = CommandFactory.GetDbCommand("select * from(select distinct lsysPantallas.sysid as pantalla, '0' as CodigoEmpresa, 'Todas' as empresa from lsysPantallas where  (sysgrupo = 0 or sysgrupo = -1) and sysTipoModificacion = 2 and (" + filtroSql + ")  union all select lsysPantallas.sysid as pantalla,CodigoEmpresa,empresa from empresas inner join lsyspantallas on empresas.CodigoEmpresa = lsyspantallas.sysgrupo where  (" + filtroSql + ") and lsyspantallas.sysgrupo in(" + lisEmpresasFiltro + ") )  as tmp group by pantalla,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Adds a '0'/'Todas' row when lsysScripts has an OfertaCliente entry with sysgrupo -1,
        /// followed by one row for each OfertaCliente entry of each listed company.
        /// </summary>
        public DataTable GetEmpresasTestCalcSalesOffers(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // Only the first branch is distinct, so it adds at most one row. The joined second
                // branch repeats a company once per matching lsysScripts row, and union all keeps
                // those repeats.
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct '0' as CodigoEmpresa,'Todas' as empresa from lsysScripts where  sysgrupo = -1 and sysid = 'OfertaCliente' Union all select CodigoEmpresa,empresa from lsysScripts inner join empresas on lsysScripts.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ") and sysid = 'OfertaCliente'", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Works like the sales offer check, but the sysid set is fixed in the query to the four
        /// GES_MdtPedidosVentas values, so no filter text is taken.
        /// </summary>
        public DataTable GetEmpresasTestSalesOrders(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // The same four sysid values appear in both branches and must be kept identical.
                // The group by over the derived table tmp gives one row per sysid and company.
                using (var dbCommand = CommandFactory.GetDbCommand("select * from(select distinct lsysPantallas.sysid as pantalla, '0' as CodigoEmpresa, 'Todas' as empresa from lsysPantallas where  (sysgrupo = 0 or sysgrupo = -1) and sysTipoModificacion = 2 and (sysid = 'GES_MdtPedidosVentas' or sysid = 'GES_MdtPedidosVentas_S1' or sysid  ='GES_MdtPedidosVentasLineas' or sysid = 'GES_MdtPedidosVentasLineas_S1')  union all select  lsysPantallas.sysid as pantalla,CodigoEmpresa,empresa from lsysPantallas inner join empresas on lsysPantallas.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ") and (sysid = 'GES_MdtPedidosVentas' or sysid = 'GES_MdtPedidosVentas_S1' or sysid  ='GES_MdtPedidosVentasLineas' or sysid = 'GES_MdtPedidosVentasLineas_S1'))  as tmp group by pantalla,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Follows the same two-branch script pattern as the offer check, keyed on sysid
        /// PedidoCliente; company rows repeat once per matching script row.
        /// </summary>
        public DataTable GetEmpresasTestCalcSalesOrders(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct '0' as CodigoEmpresa,'Todas' as empresa from lsysScripts where  sysgrupo = -1 and sysid = 'PedidoCliente' Union all select CodigoEmpresa,empresa from lsysScripts inner join empresas on lsysScripts.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ") and  sysid = 'PedidoCliente'", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Follows the grouped pattern of the sales order check, with a fixed set of four sysid
        /// values. The set is written out in both branches and must be kept identical.
        /// </summary>
        public DataTable GetEmpresasTestSalesDeliveryNotes(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select * from(select distinct lsysPantallas.sysid as pantalla, '0' as CodigoEmpresa, 'Todas' as empresa from lsysPantallas where  (sysgrupo = 0 or sysgrupo = -1)  and systipomodificacion = 2 and   (sysid = 'GES_MdtAlbaranesVentas' or sysid = 'Ges_MdtAlbaranesVentas_AC_S1' or sysid  ='GES_MdtAlbaranesVentasLineas' or sysid = 'GES_MdtAlbaranesVentasLineas_S1')  union all select  lsysPantallas.sysid as pantalla,CodigoEmpresa,empresa from lsysPantallas inner join empresas on lsysPantallas.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ") and  (sysid = 'GES_MdtAlbaranesVentas' or sysid = 'Ges_MdtAlbaranesVentas_AC_S1' or sysid  ='GES_MdtAlbaranesVentasLineas' or sysid = 'GES_MdtAlbaranesVentasLineas_S1'))  as tmp group by pantalla,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Follows the grouped pattern over the two GFP_MntNotasCargo sysid values, with shared
        /// entries taken from sysgrupo 0 or -1 and sysTipoModificacion 2.
        /// </summary>
        public DataTable GetEmpresasTestChargeNotes(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select * from(select distinct lsysPantallas.sysid as pantalla, '0' as CodigoEmpresa, 'Todas' as empresa from lsysPantallas where  (sysgrupo = 0 or sysgrupo = -1) and systipomodificacion = 2 and  (sysid = 'GFP_MntNotasCargo' or sysid = 'GFP_MntNotasCargoLineas')  union all select  lsysPantallas.sysid as pantalla,CodigoEmpresa,empresa from lsysPantallas inner join empresas on lsysPantallas.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ")  and  (sysid = 'GFP_MntNotasCargo' or sysid = 'GFP_MntNotasCargoLineas'))  as tmp group by pantalla,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Follows the two-branch script pattern keyed on sysid Albaranes.
        /// </summary>
        public DataTable GetEmpresasTestCalcSalesNotes(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // The literal 'Albaranes' is followed directly by Union. The closing quote already
                // ends the token, so the statement reads the same as with a space.
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct '0' as CodigoEmpresa,'Todas' as empresa from lsysScripts where sysgrupo = -1 and sysid = 'Albaranes'Union all select CodigoEmpresa,empresa from lsysScripts inner join empresas on lsysScripts.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ") and sysid = 'Albaranes'", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Builds a two-branch list driven by filtroSql, like the customer data check, without
        /// outer grouping. A company therefore repeats once per matching lsysPantallas row.
        /// </summary>
        public DataTable GetEmpresasTestSalesInvoice(SqlConnectionData connectionData, string lisEmpresasFiltro, string filtroSql)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // filtroSql is not parenthesised, and it runs straight into "Union all" with no
                // space, so the filter text has to end in something that closes a token, such as a
                // closing parenthesis or a quote.
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct '0' as CodigoEmpresa,'Todas' as empresa from lsysPantallas where  (sysgrupo = 0 or sysgrupo = -1) and sysTipoModificacion = 2  and " + filtroSql + "Union all select CodigoEmpresa,empresa from lsysPantallas inner join empresas on lsysPantallas.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ") and " + filtroSql, dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Follows the two-branch script pattern keyed on sysid Factura.
        /// </summary>
        public DataTable GetEmpresasTestCalcSalesInvoice(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct '0' as CodigoEmpresa,'Todas' as empresa from lsysScripts where  sysgrupo = -1  and sysid = 'Factura' Union all select CodigoEmpresa,empresa from lsysScripts inner join empresas on lsysScripts.sysGrupo = empresas.CodigoEmpresa where CodigoEmpresa in(" + lisEmpresasFiltro + ") and sysid = 'Factura'", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Reads lsysInformes instead of lsysPantallas and returns sysid as informe. The shared
        /// branch also accepts rows whose sysDeUsuario is not 0, in addition to rows with
        /// sysTipoModificacion 2.
        /// </summary>
        public DataTable GetEmpresasTestSalesInvoiceReports(SqlConnectionData connectionData, string lisEmpresasFiltro, string filtroSql)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // The company branch takes CodigoEmpresa from lsysInformes.sysgrupo rather than
                // from empresas, and the join makes the two equal. filtroSql is parenthesised in
                // both branches, and the outer group by removes repeats on informe, code and name.
                using (var dbCommand = CommandFactory.GetDbCommand("Select * from (select distinct lsysInformes.sysid as informe, '0' as codigoempresa, 'todas' as empresa from lsysInformes where (" + filtroSql + ")  and (sysgrupo = 0 or sysgrupo = -1) and (sysTipoModificacion = 2  or sysDeUsuario <>0)  union all  select  distinct lsysInformes.sysid as Informe, lsysInformes.sysgrupo as CodigoEmpresa,empresa from empresas inner join lsysInformes on empresas.CodigoEmpresa = lsysInformes.sysgrupo where lsysInformes.sysgrupo in(" + lisEmpresasFiltro + ") and (" + filtroSql + "))  as tmp group by Informe,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Builds a grouped list of the lsysPantallas entries whose sysAplicacion is PRJ. Shared
        /// entries with sysgrupo 0 or -1 and sysTipoModificacion 2 appear as '0'/'Todas', and
        /// listed companies appear by code and name.
        /// </summary>
        public DataTable GetEmpresasTestProjects(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("Select * from ( select distinct lsysPantallas.sysId as Pantalla, '0' as CodigoEmpresa, 'Todas' as empresa from lsysPantallas where (sysgrupo = 0 or sysgrupo = -1) and systipomodificacion = 2 and   sysAplicacion = 'PRJ'  union all select distinct lsysPantallas.sysId as Pantalla,  lsysPantallas.sysGrupo as CodigoEmpresa,empresas.Empresa from lsysPantallas inner join empresas on empresas.CodigoEmpresa = lsysPantallas.sysGrupo where  sysAplicacion = 'PRJ' and lsysPantallas.sysGrupo in (" + lisEmpresasFiltro + "))as tmp group by Pantalla,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Builds a grouped list of the lsysScripts entries with sysid PresupuestosProyectos or
        /// PROYECTOS, returned as Calculo. Shared rows come only from sysgrupo -1, whereas the
        /// lsysPantallas checks also accept 0.
        /// </summary>
        public DataTable GetEmpresasTestCalcProjects(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand(" Select * from (select distinct lsysscripts.sysId as Calculo, '0' as CodigoEmpresa, 'Todas' as empresa from lsysscripts  where  sysgrupo = -1 and (sysid = 'PresupuestosProyectos' or sysid = 'PROYECTOS') union all  select distinct lsysScripts.sysId as Calculo, lsysScripts.sysGrupo as CodigoEmpresa,Empresa from lsysScripts inner join empresas on empresas.CodigoEmpresa = lsysScripts.sysGrupo where  (sysid = 'PresupuestosProyectos' or sysid = 'PROYECTOS') and lsysScripts.sysGrupo in (" + lisEmpresasFiltro + ")) as tmp group by Calculo,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Builds a grouped lsysPantallas list chosen by filtroSql, with the same shape as the
        /// sales offer check. The filter is parenthesised in both branches.
        /// </summary>
        public DataTable GetEmpresasTestExpedients(SqlConnectionData connectionData, string lisEmpresasFiltro, string filtroSql)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("Select * from ( select distinct lsysPantallas.sysId as Pantalla, '0' as CodigoEmpresa, 'Todas' as empresa from lsysPantallas where (sysgrupo = 0 or sysgrupo = -1) and systipomodificacion = 2  and (" + filtroSql + " )  union all select distinct lsysPantallas.sysId as Pantalla, lsysPantallas.sysGrupo as CodigoEmpresa,empresas.Empresa from lsysPantallas inner join empresas on empresas.CodigoEmpresa = lsysPantallas.sysGrupo where (" + filtroSql + " ) and lsysPantallas.sysGrupo in (" + lisEmpresasFiltro + "))as tmp group by Pantalla,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Follows the script check pattern keyed on sysid Expedientes. The company branch tests
        /// membership with IN against lsysScripts instead of joining, so each listed company
        /// appears at most once however many scripts it has.
        /// </summary>
        public DataTable GetEmpresasTestCalcExpedients(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct '0' as CodigoEmpresa, 'Todas' as empresa from lsysScripts where sysgrupo = -1 and  sysid = 'Expedientes' union all select CodigoEmpresa,empresa from empresas where Codigoempresa in (Select sysgrupo from lsysScripts where  sysid = 'Expedientes'  and sysgrupo in (" + lisEmpresasFiltro + "))", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Has the same shape as the expedients check, with the caller's filter choosing the
        /// lsysPantallas entries; pantalla, code and name are grouped to remove repeats.
        /// </summary>
        public DataTable GetEmpresasTestSalesContract(SqlConnectionData connectionData, string lisEmpresasFiltro, string filtroSql)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("Select * from (select distinct lsysPantallas.sysId as Pantalla, '0' as CodigoEmpresa, 'Todas' as empresa from lsysPantallas  where (sysgrupo = 0 or sysgrupo = -1) and systipomodificacion = 2 and (" + filtroSql + ") union all select distinct lsysPantallas.sysId as Pantalla, lsysPantallas.sysGrupo as CodigoEmpresa,empresas.Empresa from lsysPantallas inner join empresas on empresas.CodigoEmpresa = lsysPantallas.sysGrupo where (" + filtroSql + " ) and lsysPantallas.sysGrupo in (" + lisEmpresasFiltro + "))as tmp group by Pantalla,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }


        /// <summary>
        /// Follows the script check pattern keyed on sysid Contratos, using the IN form so that
        /// each listed company appears once.
        /// </summary>
        public DataTable GetEmpresasTestCalcSalesContract(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct '0' as CodigoEmpresa, 'Todas' as empresa from lsysScripts where sysgrupo = -1 and (sysid = 'Contratos') union all select CodigoEmpresa,empresa from empresas where Codigoempresa in (Select sysgrupo from lsysScripts where (sysid = 'Contratos')  and sysgrupo in (" + lisEmpresasFiltro + "))", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Adds a shared row when a GFP_MntProvisiones entry exists with sysgrupo 0 or -1 and
        /// sysTipoModificacion 2, then the listed companies that have that entry at all. The
        /// company branch does not require sysTipoModificacion 2.
        /// </summary>
        public DataTable GetEmpresasTestProvisions(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct '0' as CodigoEmpresa, 'Todas' as empresa from lsysPantallas  where (sysgrupo = 0 or sysgrupo = -1) and systipomodificacion = 2 and  sysid = 'GFP_MntProvisiones'union all select CodigoEmpresa,empresa from empresas where Codigoempresa in (Select sysgrupo from lsysPantallas where sysid = 'GFP_MntProvisiones'  and sysgrupo in (" + lisEmpresasFiltro + "))", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Finds the scripts whose sysCalculoFuente text contains the
        /// "LogicControlGenerP.GenFunctions", "FACTURARALBARANES" fragment, with shared scripts at
        /// sysgrupo -1, and returns one row per sysid (as Calculo) and company.
        /// </summary>
        public DataTable GetEmpresasTestProcessInvoicingFunc(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // The C# \" escapes put literal double quotes into the LIKE pattern, and the %
                // wildcards let the fragment appear anywhere in the text. The fragment must match
                // exactly, including the single space after the comma.
                using (var dbCommand = CommandFactory.GetDbCommand("Select * from (select distinct lsysscripts.sysId as Calculo, '0' as CodigoEmpresa, 'Todas' as empresa from lsysscripts  where  sysgrupo = -1 and sysCalculoFuente like '%\"LogicControlGenerP.GenFunctions\", \"FACTURARALBARANES\"%' union all select distinct lsysscripts.sysId as Calculo,lsysscripts.sysGrupo as CodigoEmpresa,empresas.Empresa from lsysscripts inner join empresas on empresas.CodigoEmpresa = lsysscripts.sysGrupo where  sysCalculoFuente like '%\"LogicControlGenerP.GenFunctions\", \"FACTURARALBARANES\"%'and empresas.CodigoEmpresa in (" + lisEmpresasFiltro + "))as tmp group by Calculo,CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// For each listed company that has rows in IvaDatosFactura, counts the distinct
        /// codigotransaccion values as numero, ordered by company code. For example, codes 1, 1 and
        /// 4 for company 7 give numero 2. Companies with no rows are missing from the result rather
        /// than shown with 0.
        /// </summary>
        public DataTable GetEmpresasTestTypeTransacVatInvoiceData(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select IvaDatosFactura.CodigoEmpresa,empresa, count(distinct IvaDatosFactura.codigotransaccion) as numero from IvaDatosFactura inner join empresas on empresas.CodigoEmpresa = IvaDatosFactura.CodigoEmpresa where IvaDatosFactura.CodigoEmpresa in (" + lisEmpresasFiltro + ") group by IvaDatosFactura.CodigoEmpresa,empresa order by IvaDatosFactura.CodigoEmpresa ", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Counts distinct codigotransaccion values per listed company in IvaResumenCliente, the
        /// same way as the invoice data count, ordered by company code.
        /// </summary>
        public DataTable GetEmpresasTestTypeTransactVatCustomerSummary(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select IvaResumenCliente.CodigoEmpresa,empresa, count(distinct IvaResumenCliente.codigotransaccion) as numero from IvaResumenCliente  inner join empresas on empresas.CodigoEmpresa = IvaResumenCliente.CodigoEmpresa where IvaResumenCliente.CodigoEmpresa in (" + lisEmpresasFiltro + ") group by IvaResumenCliente.CodigoEmpresa,empresa order by IvaResumenCliente.CodigoEmpresa ", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the listed companies whose CUESTIONARIO/GES item DistintasTransFactura, for
        /// sysUsuario 0, equals '-1'.
        /// </summary>
        public DataTable GetEmpresasTestTransacItem(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select CodigoEmpresa,empresa from lsysIni inner join empresas on empresas.CodigoEmpresa = lsysIni.sysGrupo where lsysIni.sysGrupo in (" + lisEmpresasFiltro + ") and sysUsuario = 0 and sysFicheroIni = 'CUESTIONARIO' AND sysSeccion = 'GES' AND sysItem = 'DistintasTransFactura' and sysContenidoIni = '-1'", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Finds the companies with at least one invoice, identified by EjercicioFactura,
        /// SerieFactura and NumeroFactura, that has more than one IvaResumenCliente row with a
        /// non-null CodigoIva.
        /// </summary>
        public DataTable GetEmpresasTestMultiTypeVat(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // Rows are grouped per invoice first, and HAVING keeps invoices with two or more
                // rows. distinct then collapses the remaining invoices to one row per company.
                // count counts rows, not distinct codes, so two rows with the same CodigoIva also
                // pass.
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct IvaResumenCliente.CodigoEmpresa,empresa from IvaResumenCliente  inner join empresas on empresas.CodigoEmpresa = IvaResumenCliente.CodigoEmpresa  where IvaResumenCliente.CodigoEmpresa in (" + lisEmpresasFiltro + ") group by IvaResumenCliente.CodigoEmpresa,empresa,EjercicioFactura,SerieFactura,NumeroFactura having count(CodigoIva) > 1", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the listed companies with any ResumenCliente row whose importeretencion is above
        /// zero. The per-invoice group by followed by distinct reduces many invoices to one row per
        /// company.
        /// </summary>
        public DataTable GetEmpresasTestIRPF(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct resumencliente.CodigoEmpresa,empresa from resumencliente  inner join empresas on empresas.CodigoEmpresa = resumencliente.CodigoEmpresa  where resumencliente.CodigoEmpresa in (" + lisEmpresasFiltro + ") and importeretencion>0 group by resumencliente.CodigoEmpresa,empresa,EjercicioFactura,SerieFactura,NumeroFactura", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the listed companies with any IvaResumenCliente row whose cuotarecargo is above
        /// zero, one row per company.
        /// </summary>
        public DataTable GetEmpresasTestSurcharge(SqlConnectionData connectionData, string lisEmpresasFiltro)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct IvaResumenCliente.CodigoEmpresa,empresa from IvaResumenCliente  inner join empresas on empresas.CodigoEmpresa = IvaResumenCliente.CodigoEmpresa  where IvaResumenCliente.CodigoEmpresa in (" + lisEmpresasFiltro + ") and  cuotarecargo > 0 group by IvaResumenCliente.CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Runs a general check in which tabla names a table joined to empresas on its
        /// CodigoEmpresa column, so the table must have that column, and filtro supplies the extra
        /// condition.
        /// </summary>
        public DataTable GetEmpresasTestVarios(SqlConnectionData connectionData, string lisEmpresasFiltro, string filtro, string tabla)
        {
            var ds = new DataSet();
            using (var dbConnection = ConnectionFactory.GetDbConnection(connectionData))
            {
                // tabla is inserted five times as a bare identifier, and filtro follows "and"
                // without parentheses, so filtro must be a single condition or already
                // parenthesised. For example, tabla = Clientes and filtro = AgruparAlbaranes = -1
                // gives "where Clientes.CodigoEmpresa in (1,2) and AgruparAlbaranes = -1 group by
                // Clientes.CodigoEmpresa,empresa".
                using (var dbCommand = CommandFactory.GetDbCommand("select distinct " + tabla + ".CodigoEmpresa,empresa from " + tabla + " inner join empresas on empresas.CodigoEmpresa = " + tabla + ".CodigoEmpresa  where " + tabla + ".CodigoEmpresa in (" + lisEmpresasFiltro + ") and  " + filtro + " group by " + tabla + ".CodigoEmpresa,empresa", dbConnection))
                {
                    var dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }
            return ds.Tables[0];
        }
    }
}
