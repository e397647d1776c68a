/*
 * Loads order positions and their yarn allocation data from Oracle for the report and links each
 * position to its customer sales position. Every query method builds a parameterised OracleCommand
 * on the shared OracleDB connection, runs it through Connect2Proxy, renames the first result
 * table, hands quantity columns to DivideBy100 and re-decodes text columns before merging into a
 * fresh DataSet. BuildABPOS works on a private copy of one row, fills the sales-position fields
 * through the overridden GetVKPOS and writes the copy back to the original row at the end. Errors
 * are logged through Tracer and leave an empty or partly filled result rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ReflectionStudio.Core.Events;
using System.Data;
using System.Collections;
using System.Data.OracleClient;

namespace WPFExcelReport
{
    public class GAAUFData:BaseFunction 
    {
        
        /// <summary>
        /// Only read here, as the prefix of the ABPOS label that BuildABPOS puts on its log lines.
        /// </summary>
        public int ThreadCount=0;
        public GAAUFData() : base()
        {
        }

        public GAAUFData(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected, so the inherited OracleDB
        /// connection stays open until then unless closed elsewhere.
        /// </summary>
        ~GAAUFData()
        {
            if (OracleDB != null)
                OracleDB.Close();
        }

        /// <summary>
        /// Returns every WB or PR order position whose ABPERLKZ equals the caller row's value, one
        /// row per distinct combination with its GAAUF yarn lines; the caller row is only read.
        /// </summary>
        public DataSet GetABPOS(DataRow dwABPOS)
        {
            DataSet dsABPOS = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
          
            try
            {
               
                OracleCommand select = OracleDB.CreateCommand();
                // ABPRESMGE is selected as a constant 0, and HLTNUM comes from GSDAT through a
                // LEFT JOIN, so it is null when no matching article exists; ORDER BY 1,2,3 sorts
                // on the first three selected columns, the order keys.
                select.CommandText = "SELECT DISTINCT ABPAUFKRS,ABPAUFLFD,ABPAUFPOS,ABPART, ABPVAR, ABPFARBE,0 as ABPRESMGE,P.ABPERLKZ,P.ABPERLDAT,GAART,GAVAR,GAFARBE,GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7,GSAGARNNR AS HLTNUM FROM  ABPOS P JOIN GAAUF F " +
                                               "ON P.ABPAUFART IN ('WB','PR') AND F.GAAUFKRS=P.ABPAUFKRS AND F.GAAUFLFD=P.ABPAUFLFD AND F.GAAUFPOS=P.ABPAUFPOS LEFT JOIN GSDAT B ON " +
                                               "F.GAMANDANT = B.GSMANDANT AND F.GAART = B.GSART AND F.GAVAR = B.GSVAR "+
                                               " WHERE ABPMANDANT='00'  AND ABPERLKZ=:ABPERLKZ ORDER BY  1,2,3";

                select.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();           
                dsSource = Connect2Proxy(select);

                // With no result table the method returns the empty dsABPOS created above.
                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    // Renamed so the merged result carries a table called ABPOS, which GAAUFReport
                    // later reads by that name.
                    dtSource.TableName = "ABPOS";

                    Queue cols = new Queue();
                    cols.Enqueue("GAKG1");
                    cols.Enqueue("GAKG2");
                    cols.Enqueue("GAKG3");
                    cols.Enqueue("GAKG4");
                    cols.Enqueue("GAKG5");
                    cols.Enqueue("GAKG6");
                    cols.Enqueue("GAKG7");
                    // All seven GAKG quantity columns of each row go through the same DivideBy100
                    // step.
                    DivideBy100(dtSource, cols);

                    //编码转换
                    foreach (DataRow dwSource in dtSource.Rows)
                    {
                        // Each character up to U+00FF maps to exactly one byte under ISO-8859-1,
                        // so this rebuilds the raw bytes stored in the column and re-reads them as
                        // GB2312; two such characters holding one double-byte code become a single
                        // character again, while characters above U+00FF turn into '?'.
                        byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwSource["ABPFARBE"].ToString().Trim());
                        string new_s = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dwSource["ABPFARBE"] = new_s;
                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwSource["GAFARBE"].ToString().Trim());
                        new_s = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dwSource["GAFARBE"] = new_s;
                    }
                    // Merge copies the renamed table into the DataSet that is returned.
                    dsABPOS.Merge(dsSource);
                }
            }
            catch (Exception err)
            { 
                // The exception is swallowed after logging, so callers cannot tell a failed query
                // from an empty one.
                Tracer.Error(err.StackTrace, err); 
            }
            return dsABPOS;
        }

        /// <summary>
        /// Same result shape as GetABPOS but for VW positions: the order key, article and colour
        /// columns come from the position W reached through ABAUFM, while the GA columns come from
        /// the VW position's own GAAUF lines.
        /// </summary>
        public DataSet GetVWABPOS(DataRow dwABPOS)
        {
            DataSet dsABPOS = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;

            try
            {
               
                OracleCommand select = OracleDB.CreateCommand();
                // The VW position P links to ABAUFM on its key, and ABAUFM's ABAVKAUF columns then
                // point to position W; the WHERE clause filters on P's client and ABPERLKZ.
                select.CommandText = "SELECT DISTINCT P.ABPAUFART,W.ABPAUFKRS,W.ABPAUFLFD,W.ABPAUFPOS,W.ABPART,0 as ABPRESMGE,W.ABPVAR, W.ABPFARBE, GAART,GAVAR,GAFARBE,GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7  FROM  ABPOS P JOIN GAAUF F " +
                                               "ON P.ABPAUFART IN ('VW') AND F.GAAUFKRS=P.ABPAUFKRS AND F.GAAUFLFD=P.ABPAUFLFD AND F.GAAUFPOS=P.ABPAUFPOS RIGHT JOIN ABAUFM MU " +
                                               "ON P.ABPAUFKRS=MU.ABAAUFKRS AND P.ABPAUFLFD=MU.ABAAUFLFD AND P.ABPAUFPOS=MU.ABAAUFPOS RIGHT JOIN ABPOS W " +
                                               "ON W.ABPAUFKRS=MU.ABAVKAUFKRS AND W.ABPAUFLFD=MU.ABAVKAUFLFD AND W.ABPAUFPOS=MU.ABAVKAUFPOS " +
                                               " WHERE P.ABPMANDANT='00'  AND P.ABPERLKZ=:ABPERLKZ ORDER BY  1,2,3";

                select.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                dsSource = Connect2Proxy(select);

                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "ABPOS";

                    Queue cols = new Queue();
                    cols.Enqueue("GAKG1");
                    cols.Enqueue("GAKG2");
                    cols.Enqueue("GAKG3");
                    cols.Enqueue("GAKG4");
                    cols.Enqueue("GAKG5");
                    cols.Enqueue("GAKG6");
                    cols.Enqueue("GAKG7");
                    DivideBy100(dtSource, cols);

                    //编码转换
                    foreach (DataRow dwSource in dtSource.Rows)
                    {
                        byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwSource["ABPFARBE"].ToString().Trim());
                        string new_s = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dwSource["ABPFARBE"] = new_s;
                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwSource["GAFARBE"].ToString().Trim());
                        new_s = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dwSource["GAFARBE"] = new_s;
                    }
                    dsABPOS.Merge(dsSource);
                }
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsABPOS;
        }

        
        /// <summary>
        /// Calls the base lookup and, for each ABAUFM row of type K, copies the sales-position
        /// fields into the caller's row, so that row's table must have all eight target columns; if
        /// several K rows exist, the last one's values remain.
        /// </summary>
        public override DataSet GetVKPOS(DataRow dwABPOS)
        {
            //取出目前连接资料
            DataSet dsVKPOS = base.GetVKPOS(dwABPOS);

            string strABPAUFTYP = "";
            if (dsVKPOS.Tables.Contains("ABAUFM"))
            {
                foreach (DataRow dw in dsVKPOS.Tables["ABAUFM"].Rows)
                {
                    // Only rows whose trimmed ABAVKAUFTYP is exactly K are copied; other types are
                    // skipped.
                    strABPAUFTYP = dw["ABAVKAUFTYP"].ToString().Trim();
                    if (strABPAUFTYP == "K")
                    {
                        dwABPOS["VKPAUFKRS"] = dw["ABAVKAUFKRS"];
                        dwABPOS["VKPAUFLFD"] = dw["ABAVKAUFLFD"];
                        dwABPOS["VKPAUFPOS"] = dw["ABAVKAUFPOS"];
                        dwABPOS["KDKUNDNA"] = dw["KDKUNDNA"];
                        dwABPOS["ABARESQTY"] = dw["ABARESQTY"];
                        dwABPOS["VKPMENGE1"] = dw["VKPMENGE1"];
                        dwABPOS["STDBATCHNO"] = dw["STDBATCHNO"];
                        dwABPOS["VKPWUTERM"] = dw["VKPWUTERM"];

                        Tracer.Verbose(" 留位到客单", dwABPOS["VKPAUFKRS"].ToString() + "." + dwABPOS["VKPAUFLFD"].ToString() + "." + dwABPOS["VKPAUFPOS"].ToString());
                    }
                }
            }

            return dsVKPOS;
        }

        /// <summary>
        /// Lists the positions that ABAUFM ties to the given order position through ABAVKAUF keys,
        /// restricted to DI, PR and VW types, with the quantity and the supplier from each one's
        /// ABFOLGE steps.
        /// </summary>
        private DataSet GetYARNUSAGE(DataRow dwABPOS)
        {
            DataSet dsYARNUSAGE = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                OracleCommand select = OracleDB.CreateCommand();

                // YUORDER joins the three key parts with no separator, and the plain JOIN to
                // LIEFDAT drops rows whose ABFOLGE step has no matching supplier.
                select.CommandText = "SELECT DISTINCT P.ABPAUFKRS||P.ABPAUFLFD||P.ABPAUFPOS AS YUORDER,P.ABPAUFART AS YUORDERTYPE,"
                                           + "ABARESQTY AS MUQUANTITY,LSLIEFNA,LSNAME1 AS TPRODUCER "
                                         + " FROM ABAUFM M LEFT JOIN ABPOS P ON P.ABPAUFKRS=M.ABAVKAUFKRS AND P.ABPAUFLFD=M.ABAVKAUFLFD AND P.ABPAUFPOS=M.ABAVKAUFPOS"
                                         + " LEFT JOIN ABFOLGE F ON  P.ABPAUFKRS=ABFAUFKRS AND P.ABPAUFLFD= ABFAUFLFD AND P.ABPAUFPOS=F.ABFAUFPOS"             
                                         + " JOIN LIEFDAT L ON  F.ABFLIEFNR=L.LSLIEFNR AND F.ABFMANDANT =L.LSMANDANT "                     
                                         + " WHERE  M.ABAAPOS>'0001' AND P.ABPAUFART in('DI','PR','VW')   AND M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS";


                select.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                select.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                select.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                dsSource = Connect2Proxy(select);

                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    // The result table is named ABFOLGE, the same name GetABFOLGE gives its table.
                    dtSource.TableName = "ABFOLGE";

                    Queue cols = new Queue();
                    cols.Enqueue("MUQUANTITY");
                    DivideBy100(dtSource, cols);

                    //编码转换
                    foreach (DataRow dwSource in dtSource.Rows)
                    {
                        byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwSource["TPRODUCER"].ToString().Trim());
                        string new_s = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dwSource["TPRODUCER"] = new_s;
                    }
                    dsYARNUSAGE.Merge(dsSource);
                }
            }
            catch (Exception err)
            { Tracer.Error(err.StackTrace, err); }
            return dsYARNUSAGE;
        }

        /// <summary>
        /// Reads the GAAUF yarn lines of the given order position; only GAKG1 and GAKG5 are passed
        /// to DivideBy100, the other GAKG columns are returned unchanged.
        /// </summary>
        private DataSet GetMATYARNINFO(DataRow dwABPOS)
        {
            //取出缸染生产工单纱线资料
            DataSet dsMATYARNINFO = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                OracleCommand select = OracleDB.CreateCommand();

                select.CommandText = "SELECT GAART,GAVAR,GAFARBE,GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7"
                                         + " FROM ABPOS P LEFT JOIN GAAUF F ON P.ABPAUFKRS=F.GAAUFKRS AND P.ABPAUFLFD=F.GAAUFLFD AND P.ABPAUFPOS=F.GAAUFPOS"
                                         + " WHERE GAAUFKRS=:ABPAUFKRS AND  GAAUFLFD=:ABPAUFLFD AND GAAUFPOS=:ABPAUFPOS";

                
                select.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                select.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                select.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                dsSource = Connect2Proxy(select);

                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "GAAUF";

                    Queue cols = new Queue();
                    cols.Enqueue("GAKG1");
                    cols.Enqueue("GAKG5");
                    DivideBy100(dtSource, cols);

                    //编码转换
                    foreach (DataRow dwSource in dtSource.Rows)
                    {
                        byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwSource["GAFARBE"].ToString().Trim());
                        string new_s = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dwSource["GAFARBE"] = new_s;
                    }
                    dsMATYARNINFO.Merge(dsSource);
                }
            }
            catch (Exception err)
            { Tracer.Error(err.StackTrace, err); }
            return dsMATYARNINFO;
        }

        /// <summary>
        /// Returns the distinct suppliers of the given position's ABFOLGE steps, with LSNAME1
        /// re-decoded the same way as the colour columns above.
        /// </summary>
        private DataSet GetABFOLGE(DataRow dwABPOS)
        {
            DataSet dsABFOLGE = new DataSet();
            DataSet dsSource = new DataSet();
            DataTable dtSource = null;
            try
            {
                OracleCommand select = OracleDB.CreateCommand();

                select.CommandText = " SELECT DISTINCT LSLIEFNA,LSNAME1 FROM ABFOLGE F,LIEFDAT L  WHERE ABFMANDANT='00' "+
                                               " AND  ABFAUFKRS=:ABFAUFKRS AND ABFAUFLFD=:ABFAUFLFD AND ABFAUFPOS=:ABFAUFPOS "+
                                               " AND F.ABFLIEFNR=L.LSLIEFNR"; 
               
                select.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                select.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                select.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                dsSource = Connect2Proxy(select);

                if (dsSource.Tables.Count > 0)
                {
                    dtSource = dsSource.Tables[0];
                    dtSource.TableName = "ABFOLGE";

                    //编码转换
                    foreach (DataRow dwSource in dtSource.Rows)
                    {
                        byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwSource["LSNAME1"].ToString().Trim());
                        string new_s = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dwSource["LSNAME1"] = new_s;
                    }
                }
                // Merge sits outside the table check; merging an empty DataSet leaves dsABFOLGE
                // empty.
                dsABFOLGE.Merge(dsSource);
                
            }
            catch (Exception err)
            { Tracer.Error(err.StackTrace, err); }
            return dsABFOLGE;
        }


        /// <summary>
        /// Meant for one row per worker thread: the work is done on a detached copy so other
        /// threads never see a half-filled row, and the finally block copies the result back even
        /// when the lookup fails.
        /// </summary>
        public override void BuildABPOS(DataRow dwABPOS)
        {
            //每个线程使用一行单独的数据，线程完成后将结果拷贝回线程池中的数据
            DataRow dwNew = dwABPOS.Table.Clone().NewRow();
            dwNew.ItemArray = dwABPOS.ItemArray;
     
            // Label of thread count plus the three key parts, stored in the inherited ABPOS field
            // and used as prefix for every log line below.
            ABPOS = ThreadCount + ": " + dwNew["ABPAUFKRS"] + "." + dwNew["ABPAUFLFD"] + "."+dwNew["ABPAUFPOS"]; 
            try
            {
               
                string strAPA = "";
                // This calls the override above, which already writes the K-type fields, including
                // ABARESQTY, into dwNew before the loop below runs.
                DataSet dsSource = GetVKPOS(dwNew);
                
                if (dsSource.Tables.Contains("ABAUFM"))
                {
                    foreach (DataRow dwAPA in dsSource.Tables["ABAUFM"].Rows)
                    {
                        strAPA = dwAPA["ABAVKAUFTYP"].ToString().Trim();
                        if (strAPA == "K")
                        {
                            dwNew["VKPAUFKRS"] = dwAPA["ABAVKAUFKRS"];
                            dwNew["VKPAUFLFD"] = dwAPA["ABAVKAUFLFD"];
                            dwNew["VKPAUFPOS"] = dwAPA["ABAVKAUFPOS"];
                            dwNew["KDKUNDNA"] = dwAPA["KDKUNDNA"];
                            dwNew["VKPMENGE1"] = dwAPA["VKPMENGE1"];
                            dwNew["STDBATCHNO"] = dwAPA["STDBATCHNO"];
                            dwNew["VKPWUTERM"] = dwAPA["VKPWUTERM"];  
                            Tracer.Verbose(ABPOS + " 留位到客单", dwNew["VKPAUFKRS"].ToString() + "." + dwNew["VKPAUFLFD"].ToString() + "." + dwNew["VKPAUFPOS"].ToString());
                        }
                    }
                }
                
            }
            catch (Exception err) { Tracer.Error(ABPOS + err.StackTrace, err); }
            finally
            {
                Tracer.Verbose(ABPOS, "完成");
                try
                {
                    // Overwrites every column of the original row with the copy; a failure here is
                    // logged and the status event is then not raised.
                    dwABPOS.ItemArray = dwNew.ItemArray;
                    string strMsg = "查询进展:[" + ThreadID + "] 完成" + "<-FinishedJobs->/<-TotalJobs->";
                    EventDispatcher.Instance.RaiseStatus(strMsg, StatusEventType.Handled);
                }
                catch (Exception err) { Tracer.Error(ABPOS + err.StackTrace, err); }
            }

        }


    }
}
