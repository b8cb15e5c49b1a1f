using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Helper
{
    /// <summary>
    /// Opens the connection named in Web.config and runs stored procedures with their values in order.
    /// </summary>
    public class SqlHelper
    {
        public static SqlConnection OpenConnection(string keyName)
        {
            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings[keyName].ConnectionString);
            connection.Open();
            return connection;
        }

        public static DataSet ExecuteDataset(SqlConnection connection, SqlTransaction transaction, string spName, params object[] parameterValues)
        {
            // Values go as @p0, @p1, ... of an EXEC text, since SqlClient renames unnamed parameters.
            SqlCommand command = new SqlCommand("EXEC " + spName, connection, transaction);
            for (int i = 0; i < parameterValues.Length; i++)
            {
                command.CommandText += (i == 0 ? " @p" : ", @p") + i;
                command.Parameters.AddWithValue("@p" + i, parameterValues[i] ?? DBNull.Value);
            }

            DataSet dataSet = new DataSet();
            new SqlDataAdapter(command).Fill(dataSet);
            return dataSet;
        }

        public static void CloseConnection(SqlConnection connection)
        {
            if (connection != null && connection.State != ConnectionState.Closed)
                connection.Close();
        }
    }
}
