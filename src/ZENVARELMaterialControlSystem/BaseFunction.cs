/*
 * Base class for report data classes. Callers assign OracleDB and proxy; OracleDB only creates
 * commands, and Connect2Proxy sends them to the report service, which returns a DataSet. The
 * static constructor subscribes once to EventDispatcher, so every queued UI message calls
 * BuildABPOS on its sender with the data as a DataRow. GetVKPOS shows the usual clean-up of a
 * result: quantities stored a hundredfold are divided by 100, and customer names are re-decoded
 * from ISO-8859-1 bytes to gb2312.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Text;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    /// <summary>
    /// 报表数据类的基类：经报表服务查询INTEX，取订单的留位与客单
    /// </summary>
    public abstract class BaseFunction
    {
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        public ExcelAgent exAgent;
        public int ThreadID = 0;
        /// <summary>当前处理的订单，用于跟踪信息</summary>
        public string ABPOS = "";

        /// <summary>
        /// A static constructor runs once per process, so the handler is subscribed only once
        /// however many instances are created.
        /// </summary>
        static BaseFunction()
        {
            //INTEX的中文以ISO-8859-1读出，转回gb2312
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            //页面的UI消息：逐行在后台取客单
            EventDispatcher.Instance.OnUIMessage += delegate(object sender, object data)
            {
                ((BaseFunction)sender).BuildABPOS((DataRow)data);
            };
        }

        public BaseFunction()
        {
        }

        /// <summary>
        /// The dictionary is not read here. Neither constructor sets OracleDB or proxy, so they
        /// must be assigned before any query.
        /// </summary>
        public BaseFunction(Dictionary<string, object> DicGlobalPara)
        {
            exAgent = new ExcelAgent();
        }

        public DataSet Connect2Proxy(OracleCommand select)
        {
            return proxy.QueryData(select);
        }

        /// <summary>
        /// INTEX的数量以100倍保存
        /// </summary>
        public void DivideBy100(DataTable dtSource, Queue cols)
        {
            // Each listed column must exist in the table, or the indexer throws. DBNull values are
            // left as they are. For example, a stored 123450 becomes 1234.5. Calling this twice on
            // the same table divides twice.
            foreach (string strColumn in cols)
            {
                foreach (DataRow dwSource in dtSource.Rows)
                {
                    if (dwSource[strColumn] != DBNull.Value)
                        dwSource[strColumn] = Convert.ToDecimal(dwSource[strColumn]) / 100;
                }
            }
        }

        /// <summary>
        /// 订单的留位（ABAUFM），留位到客单时带客单的客户、数量、批号与交期
        /// </summary>
        public virtual DataSet GetVKPOS(DataRow dwABPOS)
        {
            // This DataSet is returned even when the query fails, so the caller gets an empty
            // DataSet with no tables instead of an exception.
            DataSet dsVKPOS = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                OracleCommand select = OracleDB.CreateCommand();
                // The LEFT JOINs keep reservations that have no matching customer order or
                // customer; for those rows the VKPOS and KDSTAMM columns come back NULL.
                select.CommandText = "SELECT ABAVKAUFTYP,ABAVKAUFKRS,ABAVKAUFLFD,ABAVKAUFPOS,ABARESQTY,KDKUNDNA,VKPMENGE1,STDBATCHNO,VKPWUTERM FROM ABAUFM M"
                                         + " LEFT JOIN VKPOS V ON V.VKPAUFKRS=M.ABAVKAUFKRS AND V.VKPAUFLFD=M.ABAVKAUFLFD AND V.VKPAUFPOS=M.ABAVKAUFPOS"
                                         + " LEFT JOIN KDSTAMM K ON K.KDKUNDNR=V.VKPKUNDNR"
                                         + " WHERE M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS";
                // Parameter names are given without the colon that the command text uses.
                select.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                select.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                select.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                dsSource = Connect2Proxy(select);

                // A result without tables leaves dsVKPOS empty.
                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    // The table is renamed so that Merge creates a table named ABAUFM in dsVKPOS.
                    dtSource.TableName = "ABAUFM";

                    Queue cols = new Queue();
                    cols.Enqueue("ABARESQTY");
                    cols.Enqueue("VKPMENGE1");
                    DivideBy100(dtSource, cols);

                    //编码转换
                    foreach (DataRow dwSource in dtSource.Rows)
                    {
                        // Every character up to U+00FF maps back to one original byte, which
                        // restores the gb2312 text. A NULL name from the left join turns into ""
                        // through ToString, so the row ends up with an empty string rather than
                        // DBNull.
                        byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwSource["KDKUNDNA"].ToString().Trim());
                        dwSource["KDKUNDNA"] = Encoding.GetEncoding("gb2312").GetString(bytes);
                    }
                    dsVKPOS.Merge(dsSource);
                }
            }
            catch (Exception err)
            {
                // The stack trace is passed as the location text, so the trace line shows the
                // message followed by the stack, and the method still returns.
                Tracer.Error(err.StackTrace, err);
            }
            return dsVKPOS;
        }

        /// <summary>
        /// 在后台补齐一行订单的资料
        /// </summary>
        public abstract void BuildABPOS(DataRow dwABPOS);

        public string Right(string strValue, int iLength)
        {
            // Returns the last iLength characters, so Right("000001", 3) gives "001". It throws
            // ArgumentOutOfRangeException when the string is shorter than iLength.
            return strValue.Substring(strValue.Length - iLength);
        }
    }
}
