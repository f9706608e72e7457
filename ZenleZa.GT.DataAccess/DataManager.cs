/*
 * Runs SQL against a connection taken from the configuration and returns a scalar, a DataSet or a
 * DataTable, or copies one binary field into a stream. Each query method opens the shared
 * connection and closes it in its finally block. Each query method passes any exception to the
 * exception manager's publishers and then rethrows it. CreateConnection must run before any query
 * method, or they throw. LoggedUser looks up the configured user through the private parameterized
 * ExecuteScalar.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZenleZa.GT.Errors;
using ZenleZa.GT.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.IO;

namespace ZenleZa.GT.DataAccess
{
    public class DataManager
    {
        /// <summary>
        /// Holds the publishers that receive each exception passed to Publish; the constructor
        /// fills it.
        /// </summary>
        private ExceptionManager excMan = new ExceptionManager();
        private CfgManager cfgMan = null;
        /// <summary>
        /// Set only by CreateConnection and shared by all query methods, which open it per call and
        /// close it afterwards, so it is not held open between calls.
        /// </summary>
        private SqlConnection cn = null;

        /// <summary>
        /// Requires a non-null configuration. The debug publisher is always registered, and the XML
        /// log publisher only when a log path is configured.
        /// </summary>
        public DataManager(ref CfgManager cfg)
        {
            if (cfg == null)
            {
                throw new ArgumentNullException("cfg", "Brak obsługi konfiguracji.");
            }

            this.cfgMan = cfg;

            excMan.Append(new DebugPublisher());

            // A null value here skips logging to a file.
            string logpath = this.cfgMan["/cfg/errorlog"];
            if (logpath != null)
            {
                excMan.Append(new XmlLogPublisher("ZenleZa.GT.DataAccess", logpath, false));
            }
        }


        /// <summary>
        /// Must be called before any query; a null connection from the configuration is reported
        /// here rather than later at query time.
        /// </summary>
        public void CreateConnection()
        {
            cn = this.cfgMan.GetConnection();
            if ( cn == null )
            {
                throw new Exception("Brak połączenia z bazą danych.");
            }   
        }


        /// <summary>
        /// Uruchamia polecenie SQL zwracające pojedynczy wynik.
        /// </summary>
        /// <returns>Pierwsza wartość zwracana przez zapytanie.</returns>
        public object ExecuteScalar(string sql)
        {
            // Passes an empty parameter array, so the SQL runs with no bound parameters.
            return ExecuteScalar(sql, new SqlParameter[0]);
        }


        /// <summary>
        /// Also used by LoggedUser to bind named parameters.
        /// </summary>
        private object ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            try
            {
                if (cn == null)
                {
                    throw new Exception("Brak połączenia z bazą danych.");
                }

                cn.Open();

                SqlCommand cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddRange(parameters);

                // Returns the first column of the first row, or null when the query yields no
                // rows.
                return cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                excMan.Publish(ex);
                throw ex;
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }



        /// <summary>
        /// Uruchamia zapytanie SQL zwracające rowset, wypełnia DataSet.
        /// </summary>
        /// <param name="sql">Zapytanie SQL.</param>
        /// <returns>DataSet.</returns>
        public DataSet FillDataSet(string sql)
        {
            // Takes no parameters, so any values must already be in the SQL text, for example
            // after escaping them with ValidParam.
            try
            {
                if (cn == null)
                {
                    throw new Exception("Brak połączenia z bazą danych.");
                }

                cn.Open();

                SqlCommand cmd = new SqlCommand(sql, cn);

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                DataSet result = new DataSet();

                // Adds one table to the DataSet for each result set the query returns.
                da.Fill(result);

                return result;
            }
            catch (Exception ex)
            {
                excMan.Publish(ex);
                throw ex;
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Uruchamia zapytanie SQL zwracające rowset, wypełnia DataTable.
        /// </summary>
        /// <param name="sql">Zapytanie SQL.</param>
        /// <param name="parameters">Parametry zapytania.</param>
        /// <returns>DataTable.</returns>
        public DataTable FillDataTable(string sql, params SqlParameter[] parameters)
        {
            try
            {
                if (cn == null)
                {
                    throw new Exception("Brak połączenia z bazą danych.");
                }

                cn.Open();

                SqlCommand cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddRange(parameters);

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                DataTable result = new DataTable();

                da.Fill(result);

                return result;
            }
            catch (Exception ex)
            {
                excMan.Publish(ex);
                throw ex;
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                }
            }
        }


        /// <summary>
        /// Uruchamia zapytanie SQL zwracające tabelę, zapisuje pierwsze pole jako BLOB do strumienia.
        /// </summary>
        /// <param name="sql">Zapytanie SQL.</param>
        public void GetBinaryData(string sql, ref Stream outStream)
        {
            // The field is copied in chunks of this many bytes.
            const Int32 bufSize = 100;

            SqlDataReader reader = null;
            BinaryWriter bw = null;

            try
            {
                if (cn == null)
                {
                    throw new Exception("Brak połączenia z bazą danych.");
                }

                if (outStream == null)
                {
                    throw new Exception("Nie można utworzyć pliku tymczasowego.");
                }
                
                cn.Open();

                SqlCommand cmd = new SqlCommand(sql, cn);

                byte[] buffer = new byte[bufSize];
                Int64 retval;
                Int64 startIndex = 0;

                // SequentialAccess streams the column instead of loading the whole row, so reads
                // must move forward through it.
                reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);

                // The query must return exactly one column.
                if (reader.FieldCount != 1)
                {
                    throw new Exception("Nieprawidłowe wywołanie.");
                }

                // An empty result is reported the same way as a NULL field.
                if (!reader.HasRows)
                {
                    throw new IndexOutOfRangeException("Pole jest puste (NULL).");
                }
    
                while (reader.Read())
                {
                    if (reader.IsDBNull(0))
                    {
                        throw new IndexOutOfRangeException("Pole jest puste (NULL).");
                    }

                    // A new writer is made for each row, so several rows append their bytes one
                    // after another to the same stream.
                    bw = new BinaryWriter(outStream);

                    startIndex = 0;

                    retval = reader.GetBytes(0, startIndex, buffer, 0, bufSize);

                    // A full chunk means more data may follow. A short read, including zero, ends
                    // the loop.
                    while (retval == bufSize)
                    {                                                
                        bw.Write(buffer);
                        bw.Flush();

                        startIndex += bufSize;

                        retval = reader.GetBytes(0, startIndex, buffer, 0, bufSize);
                    }

                    // Writes the final partial chunk. For a 250-byte field, reads return 100, 100
                    // and 50, and this line writes 50 bytes. For exactly 200 bytes, the third read
                    // returns 0 and nothing is added.
                    bw.Write(buffer, 0, (Int32)retval);
                    bw.Flush();
                }
            }
            catch (Exception ex)
            {
                excMan.Publish(ex);
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

                if (cn != null)
                {
                    cn.Close();
                }

                if (bw != null)
                {
                    bw.Close();
                }

                // The caller's stream is closed whether the copy succeeds or fails, so the caller
                // cannot keep using it after this call.
                if (outStream != null)
                {
                    outStream.Close();
                }
            }

        }


        /// <summary>
        /// Doubles each single quote so the value can be placed inside a quoted SQL literal; for
        /// example, O'Brien becomes O''Brien. A null argument makes Replace throw.
        /// </summary>
        public string ValidParam(string val)
        {
            return val.Replace("'", "''");
        }


        /// <summary>
        /// Builds the display name of the user whose surname and password match the configured
        /// credentials. If the first name is missing, Trim removes the leading space.
        /// </summary>
        public string LoggedUser
        {
            get
            {
                StringBuilder sql = new StringBuilder();


                // Matches on surname and password, and returns the first and last name joined by a
                // space; a missing name counts as empty.
                sql.Append("select coalesce(uz_Imie, '') +  ' ' + coalesce(uz_Nazwisko, '') from pd_Uzytkownik ");
                sql.Append("where uz_Nazwisko=@user and uz_Haslo=@password");

                // If no row matches, the scalar is null, so the cast gives null and the Trim call
                // throws.
                return ((string)ExecuteScalar(sql.ToString(),
                    new SqlParameter("@user", cfgMan.pdmUser),
                    new SqlParameter("@password", cfgMan.pdmPassword))).Trim();
            }
        }


    }
}
