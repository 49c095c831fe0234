// Stand-in for the Kactus application server's service: one instance a session, data in SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KPeParesBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KPeParesWCF
{
    public class Servicio : IKPeParesWCF
    {
        private SqliteConnection conexion;
        private object usuario;

        public Servicio(SqliteConnection conexion)
        {
            this.conexion = conexion;
        }

        public static object[] Consultar(SqliteConnection conexion, string sql, object[] parametros)
        {
            lock (conexion)
            {
                using (SqliteCommand comando = conexion.CreateCommand())
                {
                    comando.CommandText = sql;
                    for (int i = 0; i < parametros.Length; i++)
                        comando.Parameters.AddWithValue("?" + (i + 1), parametros[i] ?? DBNull.Value);
                    List<object> filas = new List<object>();
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        do
                        {
                            while (lector.Read())
                            {
                                object[] fila = new object[lector.FieldCount];
                                for (int j = 0; j < fila.Length; j++)
                                    fila[j] = lector.IsDBNull(j) ? null : lector.GetValue(j);
                                filas.Add(fila);
                            }
                        }
                        while (lector.NextResult());
                    }
                    return filas.ToArray();
                }
            }
        }

        private object[] Consultar(string sql, params object[] parametros)
        {
            Sesion();
            return Consultar(conexion, sql, parametros);
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        private static object[] Valores(object parametros)
        {
            return parametros as object[] ?? new[] { parametros };
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] filas = Consultar(conexion, "SELECT CODIGO, NOMBRE FROM USUARIOS WHERE CODIGO = ?1 AND CLAVE = ?2", new[] { pDataIN[0], pDataIN[1] });
            if (filas.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            pDataOUT = (object[])filas[0];
            usuario = pDataOUT[0];
            pStError = "";
            return 0;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Consultar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count >= 0)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            ErrorCount = 0;
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Consultar("INSERT OR REPLACE INTO " + ProviderName + " VALUES (" + string.Join(", ", fila.Select((v, i) => "?" + (i + 1))) + ")", fila);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                    ErrorCount++;
                    if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                        break;
                }
            }
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string condicion = Data[0] as string;
            return ((object[])Consultar("SELECT COUNT(*) FROM " + ProviderName + (string.IsNullOrEmpty(condicion) ? "" : " WHERE " + condicion), Data.Skip(1).ToArray())[0])[0];
        }

        public object AS_GetProviderNames()
        {
            // The contract gives this operation no known type object[]: the names go as one string, comma-separated.
            return string.Join(",", Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Consultar("SELECT name FROM pragma_table_info(?1) ORDER BY cid", ProviderName).Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object columna = ((object[])AS_GetParams(ProviderName, ref OwnerData))[0];
            return Consultar("SELECT * FROM " + ProviderName + " WHERE " + columna + " = ?1", Valores(Row)[0]).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Valores(Params));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(pDataIN[0] as string))
                return 0;
            pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
            return pDataOUT.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("INSERT INTO SALIDAS VALUES (?1, ?2, ?3)", usuario, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => Consultar("SELECT RUTA || ' ' || ?2 FROM PROGRAMAS WHERE CODIGO = ?1", p, pStParams).Select(f => ((object[])f)[0]).FirstOrDefault() ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Consultar("INSERT INTO RMT VALUES (?1, ?2, ?3)", usuario, string.Join("|", pDataIN), DateTime.Now);
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Consultar("UPDATE USUARIOS SET EMPRESA = ?1 WHERE CODIGO = ?2", pDataIN[0], usuario);
        }
    }
}
