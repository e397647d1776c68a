/*
 * Builds a typed DataSet that holds one table, ABPOS, created in code with 21 text columns and
 * four decimal columns. Every row the table creates is an ABPOSRow. The ABPOS property finds the
 * table again by its name.
 */
using System;
using System.Data;

namespace ReflectionStudio.Core.Database
{
    /// <summary>
    /// INTEX数据集：ABPOS为生产订单行，一行一条纱线，不设主键
    /// </summary>
    public class INTEXDataSet : DataSet
    {
        public INTEXDataSet()
        {
            DataSetName = "INTEXDataSet";
            Tables.Add(new ABPOSDataTable());
        }

        public ABPOSDataTable ABPOS
        {
            // The cast only works because the constructor adds an ABPOSDataTable under exactly
            // this name; if the table's TableName changed, the lookup would give null.
            get { return (ABPOSDataTable)Tables["ABPOS"]; }
        }

        public class ABPOSDataTable : TypedTableBase<ABPOSRow>
        {
            public ABPOSDataTable()
            {
                TableName = "ABPOS";
                foreach (string strColumn in new string[] { "ABPERLKZ", "ABPZUGET", "KDKUNDNA", "VORDERDATE", "VKPAUFKRS", "VKPAUFLFD", "VKPAUFPOS",
                    "STDBATCHNO", "ABPART", "ABPVAR", "ABPFARBE", "YARNUSAGE", "HLTNUM", "GAART", "GAVAR", "GAFARBE", "ABPLIEFDAT", "REMARK",
                    "ABPAUFKRS", "ABPAUFLFD", "ABPAUFPOS" })
                {
                    // All columns accept DBNull. Merge matches columns by name, so a query result
                    // that uses these column names fills them.
                    Columns.Add(strColumn, typeof(string));
                }
                //数量与日期以数字返回
                foreach (string strColumn in new string[] { "VKPWUTERM", "GAKG1", "ABARESQTY", "VKPMENGE1" })
                {
                    // These are typed decimal so that quantities such as 1234.5 compare and sort
                    // as numbers rather than as text.
                    Columns.Add(strColumn, typeof(decimal));
                }
            }

            protected override Type GetRowType()
            {
                return typeof(ABPOSRow);
            }

            /// <summary>
            /// This makes NewRow and Rows.Add produce ABPOSRow objects, which is what lets callers
            /// enumerate the table as ABPOSRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ABPOSRow(builder);
            }
        }

        public class ABPOSRow : DataRow
        {
            internal ABPOSRow(DataRowBuilder builder)
                : base(builder)
            {
            }
        }
    }
}
