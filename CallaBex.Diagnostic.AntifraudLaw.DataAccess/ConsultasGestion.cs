using CallaBex.Diagnostic.AntifraudLaw.DataAccess.Factories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Common;
using System.Data;

namespace CallaBex.Diagnostic.AntifraudLaw.DataAccess
{    public class ConsultasGestion
    {
        /// <summary>
        /// Metodo para conocer si una columna esta en una tabla
        /// </summary>
        /// <param name="lcTabla">Tabla a consultar</param>
        /// <param name="lcCampo">Columna a consultar</param>
        public bool GetContainField(string lcTabla, string lcCampo, SqlConnectionData connectionDataEjercicio)
        {
            DataSet ds = new DataSet();
            // Utilizamos la clase estatica para creación de conexiones.
            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                // WHERE 1=0 returns no rows, so only the table's column layout is read, never its
                // data.
                string sqlSelectString = $"SELECT * FROM {lcTabla} WHERE 1=0";

                using (IDbCommand dbCommand = CommandFactory.GetDbCommand(sqlSelectString, dbConnection))
                {
                    IDbDataAdapter dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);

                    // FillSchema adds the table's columns to the DataSet even though the query
                    // returns no rows.
                    dataAdapter.FillSchema(ds, SchemaType.Source);

                    dataAdapter.Fill(ds);
                }

                // Columns.Contains ignores case, so a field name differing only in case still
                // counts as found.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Columns.Contains(lcCampo))
                {
                    return true;
                }
            }
            // Also reached when the table exists but lacks the column.
            return false;
        }        
        /// <summary>
        /// Metodo que devuelve el total de registros de las empresas indicadas.
        /// </summary>
        /// <param name="lcTabla">FCABECER</param>
        /// <param name="lcWhere">lcWhere de la consulta</param>
        /// <param name="connectionDataEjercicio">conexión</param>
        public int GetExistenFra(string lcTabla, string lcWhere, SqlConnectionData connectionDataEjercicio)
        {
            DataSet ds = new DataSet();
            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                // lcWhere is pasted in after IN, so the caller must pass the parenthesised list
                // itself, for example ('001','002'); the per-company counts are then added
                // together.
                String sqlSelectEmp = $"SELECT EMPRESA, COUNT(*) AS TotalRegistros FROM {lcTabla} WHERE EMPRESA IN {lcWhere} GROUP BY EMPRESA";
                using (IDbCommand dbCommand = CommandFactory.GetDbCommand(sqlSelectEmp, dbConnection))
                {
                    IDbDataAdapter dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);
                    dataAdapter.Fill(ds);

                    // COUNT(*) comes back as int, so Field<int> matches; with no matching rows the
                    // table is empty and Sum gives 0.
                    return ds.Tables[0].Columns.Contains("TotalRegistros") ? ds.Tables[0].AsEnumerable().Sum(x => x.Field<int>("TotalRegistros")) : 0;
                }
            }
        }

        /// <summary>
        /// Metodo que devuelve si hay o no registros las diferentes empresas que hay para saber si hay facturación electronica
        /// </summary>
        /// <param name="lcTabla">FCABECER</param>
        /// <param name="lcWhere">lcWhere de la consulta</param>
        /// <param name="connectionDataEjercicio">conexión</param>
        public bool GetElectronicFra(string lcTabla, string lcWhere, int numEmpresas, SqlConnectionData connectionDataEjercicio)
        {
            DataSet ds = new DataSet();
            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                // Obtenemos un comando para ejecutar la consulta
                String sqlSelectDocs = $"SELECT COUNT(*) FROM {lcTabla} WHERE EMPRESA IN {lcWhere}";
                using (IDbCommand dbCommand = CommandFactory.GetDbCommand(sqlSelectDocs, dbConnection))
                {
                    // Llenamos el DataSet desde la base de datos
                    CommandFactory.GetDbDataAdapter(dbCommand).Fill(ds);

                    // The count is read with ExecuteScalar; a value above zero means at least one
                    // record exists for the given companies.
                    object result = dbCommand.ExecuteScalar();

                    if (result != null && result != DBNull.Value && Convert.ToInt32(result) > 0)
                    {
                        return true;
                    }
                }

                return false; 
            }
        }

        /// <summary>
        /// Returns the trimmed company codes from MODCONFI whose m_nombre2 converts to true;
        /// Distinct means a company listed on several rows appears once.
        /// </summary>
        public List<string> GetValueIdFiscal(SqlConnectionData connectionDataEjercicio, string lcWhere)
        {
            DataSet ds = new DataSet();

            using (IDbConnection dbConnection = ConnectionFactory.GetDbConnection(connectionDataEjercicio))
            {
                string sqlSelectConfig = $"SELECT empresa, m_nombre2 FROM MODCONFI WHERE EMPRESA IN {lcWhere}";

                using (IDbCommand dbCommand = CommandFactory.GetDbCommand(sqlSelectConfig, dbConnection))
                {
                    IDbDataAdapter dataAdapter = CommandFactory.GetDbDataAdapter(dbCommand);

                    dataAdapter.FillSchema(ds, SchemaType.Source);
                    dataAdapter.Fill(ds);
                }
            }

            // Devuelve un List<string> 
            return ds.Tables[0].Rows.Cast<DataRow>().Where(row => Convert.ToBoolean(row["m_nombre2"])).Select(row => row["empresa"].ToString().Trim()).Distinct().ToList();
        }
    }
}
