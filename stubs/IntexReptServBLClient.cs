// Stand-in for the INTEX report service client: runs the command text with its :NAME parameters on a
// SQLite database (the connection string is a setting of the program's start) and returns a DataSet as
// the service does: columns named as the SELECT names them, text as string, numbers as decimal.
// An empty database gets the tables of intex.sql at first use.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using Microsoft.Data.Sqlite;

namespace WPFExcelReport
{
    public class IntexReptServBLClient
    {
        private string strConnection;

        public IntexReptServBLClient(string strConnection)
        {
            this.strConnection = strConnection;
        }

        public DataSet QueryData(OracleCommand command)
        {
            DataSet dsResult = new DataSet();
            using (SqliteConnection db = new SqliteConnection(strConnection))
            {
                db.Open();
                SqliteCommand select = db.CreateCommand();
                select.CommandText = "SELECT COUNT(*) FROM sqlite_master";
                if ((long)select.ExecuteScalar() == 0)
                {
                    using (StreamReader schema = new StreamReader(typeof(IntexReptServBLClient).Assembly.GetManifestResourceStream("intex.sql")))
                    {
                        select.CommandText = schema.ReadToEnd();
                    }
                    select.ExecuteNonQuery();
                }

                select.CommandText = command.CommandText;
                foreach (OracleParameter parameter in command.Parameters)
                {
                    select.Parameters.AddWithValue(":" + parameter.ParameterName, parameter.Value ?? DBNull.Value);
                }
                using (SqliteDataReader reader = select.ExecuteReader())
                {
                    DataTable dtResult = dsResult.Tables.Add("Table");
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        dtResult.Columns.Add(reader.GetName(i), IsText(reader, i, rows) ? typeof(string) : typeof(decimal));
                    }
                    foreach (object[] values in rows)
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            if (values[i] != DBNull.Value && dtResult.Columns[i].DataType == typeof(decimal))
                                values[i] = Convert.ToDecimal(values[i]);
                        }
                        dtResult.Rows.Add(values);
                    }
                }
            }
            return dsResult;
        }

        /// <summary>
        /// 按声明的列类型（CHAR/NUMBER）；表达式没有声明类型（读完后报BLOB），按第一个非空值，没有值时为数字
        /// </summary>
        private static bool IsText(SqliteDataReader reader, int i, List<object[]> rows)
        {
            string strType = reader.GetDataTypeName(i);
            if (strType != "BLOB")
                return strType.Contains("CHAR");
            foreach (object[] values in rows)
            {
                if (values[i] != DBNull.Value)
                    return values[i] is string;
            }
            return false;
        }
    }
}
