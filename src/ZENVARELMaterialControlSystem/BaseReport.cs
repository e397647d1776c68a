/*
 * Holds a report's column order, its source DataSet and its ExcelAgent. FillInData writes a table
 * through the agent cell by cell, row by row, taking the columns in list order.
 */
using System.Collections.Generic;
using System.Data;

namespace WPFExcelReport
{
    /// <summary>
    /// Excel报表的基类：按columns的顺序把数据写入工作簿
    /// </summary>
    public class BaseReport
    {
        public List<string> columns = new List<string>();
        public DataSet dsSource;
        public ExcelAgent exAgent;

        public BaseReport()
        {
        }

        public BaseReport(Dictionary<string, object> dicParamater)
        {
        }

        /// <summary>
        /// 每行数据一行，从iStartRow行、iStartColumn列起（从1起）
        /// </summary>
        public void FillInData(List<string> columns, DataTable dtData, int iStartRow, int iStartColumn)
        {
            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                for (int j = 0; j < columns.Count; j++)
                {
                    // exAgent must already have a sheet chosen through CreateNewSheet. DBNull is
                    // written as empty text, and a column name missing from the table throws. For
                    // example, iStartRow 2 and iStartColumn 1 put data row 0, column 0 into Excel
                    // cell A2.
                    exAgent.SetCellValue(iStartRow + i, iStartColumn + j, dtData.Rows[i][columns[j]]);
                }
            }
        }
    }
}
