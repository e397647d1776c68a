/*
 * Tests GAAUFData and GAAUFReport against a new database file in the temp folder, seeded with raw
 * SQL through Exec. The first test merges GetABPOS and GetVWABPOS into an INTEXDataSet, queues one
 * BuildABPOS job per row through EventDispatcher, and waits for status messages before checking
 * the customer-order fields. The second drops tables and checks that the errors are traced and the
 * job still reports. The third writes a report from a copied template and compares its cells with
 * the data. EventDispatcher is a static singleton, so its job counters carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using ReflectionStudio.Core.Database;
using ReflectionStudio.Core.Events;
using WPFExcelReport;
using Xunit;

namespace WPFExcelReport.Tests
{
    /// <summary>
    /// 查询与报表，按页面GAAUF的做法调用；INTEX的中文为gb2312以ISO-8859-1读出的文字
    /// </summary>
    public class GAAUFTests
    {
        /// <summary>
        /// These are stored into the database as they are; the code under test must turn them into
        /// the texts asserted further down.
        /// </summary>
        private const string RED = "\u00BA\u00EC\u00C9\u00AB";          //红色
        private const string CUSTOMER = "\u00BF\u00CD\u00BB\u00A7\u00BC\u00D7"; //客户甲
        private OracleConnection OracleDB = new OracleConnection();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own database file.
        /// </summary>
        private IntexReptServBLClient proxy = new IntexReptServBLClient("Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));

        private void Exec(string strSQL)
        {
            // Statements go through the same query path as the code under test; the returned
            // DataSet is discarded.
            OracleCommand command = new OracleCommand();
            command.CommandText = strSQL;
            proxy.QueryData(command);
        }

        private DataRow NewQueryRow(INTEXDataSet setUI)
        {
            DataRow dwUIABPOS = setUI.ABPOS.NewRow();
            // These are filter values for the queries. The row is only created, never added to
            // ABPOS, so it does not appear among the merged results.
            dwUIABPOS["ABPERLKZ"] = " ";
            dwUIABPOS["ABPAUFKRS"] = "";
            dwUIABPOS["ABPAUFLFD"] = "";
            dwUIABPOS["ABPAUFPOS"] = "";
            return dwUIABPOS;
        }

        /// <summary>
        /// 收集状态消息，直到count个工作完成
        /// </summary>
        private List<string> RunJobs(INTEXDataSet setUI, int count)
        {
            // The list is locked because status events arrive from pool threads.
            List<string> messages = new List<string>();
            Action<string, StatusEventType> OnStatus = delegate(string strMessage, StatusEventType type)
            {
                lock (messages) { messages.Add(strMessage); }
            };
            // The dispatcher is static, so this handler receives every status message raised while
            // it is subscribed, not only messages from these jobs.
            EventDispatcher.Instance.OnStatusChange += OnStatus;
            int ThreadCount = 0;
            foreach (INTEXDataSet.ABPOSRow dwABPOSRow in setUI.ABPOS)
            {
                // Each row gets its own GAAUFData as the sender; the static handler calls
                // BuildABPOS on it with that row.
                GAAUFData m_Data = new GAAUFData();
                m_Data.OracleDB = OracleDB;
                m_Data.proxy = proxy;
                m_Data.ThreadID = ThreadCount++;
                EventDispatcher.Instance.RaiseUIMessage(m_Data, dwABPOSRow);
            }
            // SpinUntil gives false after 20 seconds, which fails the test. It counts messages,
            // not jobs, so it expects at least count status messages.
            Assert.True(SpinWait.SpinUntil(delegate { lock (messages) { return messages.Count >= count; } }, 20000));
            // Unsubscribing stops this list from collecting messages raised by later tests.
            EventDispatcher.Instance.OnStatusChange -= OnStatus;
            return messages;
        }

        [Fact]
        public void QueryListsOpenOrdersAndFillsCustomerOrder()
        {
            // Five order rows. The third has a non-blank flag and a number in its last column, and
            // the assertions below show that its yarn Y4 is left out. Order 20 is the VW order.
            Exec("INSERT INTO ABPOS VALUES ('00','WB','10','000001','001','ART1','001','" + RED + "',' ',0),"
                + "('00','PR','10','000002','001','ART2','001','BL',' ',0),('00','WB','10','000003','001','ART3','001','BL','J',20261101),"
                + "('00','VW','20','000001','001','ART9','001','',' ',0),('00','PR','30','000001','001','ART4','002','GR',' ',0)");
            Exec("INSERT INTO GAAUF (GAMANDANT,GAAUFKRS,GAAUFLFD,GAAUFPOS,GAART,GAVAR,GAFARBE,GAKG1,GAKG5) VALUES "
                + "('00','10','000001','001','Y1','001','" + RED + "',123450,100),('00','10','000001','001','Y2','001','WH',20000,NULL),"
                + "('00','10','000002','001','Y3','001','WH',5000,NULL),('00','10','000003','001','Y4','001','WH',5000,NULL),"
                + "('00','20','000001','001','Y5','001','WH',7000,NULL)");
            Exec("INSERT INTO GSDAT VALUES ('00','Y1','001','NM40')");
            //10.000002.001 留位到另一订单和客单；VW订单20留位到订单30
            Exec("INSERT INTO ABAUFM VALUES ('10','000002','001','A','30','000001','001',1000),('10','000002','001','K','KD','000100','001',50000),"
                + "('20','000001','001','A','30','000001','001',7000)");
            Exec("INSERT INTO VKPOS VALUES ('KD','000100','001','C1',100000,20261231,'B1')");
            Exec("INSERT INTO KDSTAMM VALUES ('C1','" + CUSTOMER + "')");

            INTEXDataSet setUI = new INTEXDataSet();
            GAAUFData m_Data = new GAAUFData();
            m_Data.OracleDB = OracleDB;
            m_Data.proxy = proxy;
            DataRow dwUIABPOS = NewQueryRow(setUI);
            setUI.Merge(m_Data.GetABPOS(dwUIABPOS));
            setUI.Merge(m_Data.GetVWABPOS(dwUIABPOS));
            setUI.AcceptChanges();

            // Expects the yarns Y1, Y2, Y3 and Y5, each once, sorted by GAART. Y4, the yarn of the
            // third order row, is absent.
            Assert.Equal(new string[] { "Y1", "Y2", "Y3", "Y5" }, Array.ConvertAll(setUI.ABPOS.Select("", "GAART"), dw => dw["GAART"].ToString()));
            DataRow dwY1 = setUI.ABPOS.Select("GAART='Y1'")[0];
            // The stored 123450 is divided by 100.
            Assert.Equal(1234.5m, dwY1["GAKG1"]);
            // Both colour columns come back as the decoded text, not as the stored Latin-1 form.
            Assert.Equal("红色", dwY1["ABPFARBE"]);
            Assert.Equal("红色", dwY1["GAFARBE"]);
            // HLTNUM comes from the GSDAT row for article Y1, variant 001.
            Assert.Equal("NM40", dwY1["HLTNUM"]);
            DataRow dwY5 = setUI.ABPOS.Select("GAART='Y5'")[0];
            // Y5 belongs to order 20, but its row carries order 30 and that order's article ART4,
            // the order that ABAUFM reserves it to.
            Assert.Equal("30", dwY5["ABPAUFKRS"]);
            Assert.Equal("ART4", dwY5["ABPART"]);

            // Four rows give four jobs, and the wait is for four status messages.
            List<string> messages = RunJobs(setUI, 4);
            DataRow dwY3 = setUI.ABPOS.Select("GAART='Y3'")[0];
            // These fields are filled by the background jobs from the 'K' reservation of order
            // 10.000002.
            Assert.Equal("KD.000100.001", dwY3["VKPAUFKRS"] + "." + dwY3["VKPAUFLFD"] + "." + dwY3["VKPAUFPOS"]);
            // The customer name is re-decoded in the same way as the colour.
            Assert.Equal("客户甲", dwY3["KDKUNDNA"]);
            // The delivery value comes back as a decimal number, not as text.
            Assert.Equal(20261231m, dwY3["VKPWUTERM"]);
            // VKPMENGE1 is stored as 100000 and divided by 100.
            Assert.Equal(1000m, dwY3["VKPMENGE1"]);
            // Y1's order has no reservation, so its customer-order fields stay DBNull.
            Assert.Equal(DBNull.Value, dwY1["VKPAUFKRS"]);
            // Takes the text after the last "完成" and expects "finished/total" with both parts
            // equal, for example "4/4", once the fourth awaited message has arrived.
            string[] counts = messages[3].Substring(messages[3].LastIndexOf("完成") + 2).Split('/');
            Assert.Equal(counts[1], counts[0]);
        }

        [Fact]
        public void FailedQueryIsTracedAndJobStillFinishes()
        {
            // Dropping both tables makes GetABPOS and the background job each hit a query error.
            Exec("DROP TABLE GSDAT; DROP TABLE ABAUFM");
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            // Tracer writes through Trace, so this listener captures the error text. It is removed
            // in finally so that it does not outlive the test.
            Trace.Listeners.Add(listener);
            try
            {
                INTEXDataSet setUI = new INTEXDataSet();
                GAAUFData m_Data = new GAAUFData();
                m_Data.OracleDB = OracleDB;
                m_Data.proxy = proxy;
                DataSet setResult = m_Data.GetABPOS(NewQueryRow(setUI));
                // A failed query gives an empty DataSet, not an exception.
                Assert.Empty(setResult.Tables);
                Assert.Contains("no such table: GSDAT", trace.ToString());

                // The row is added to ABPOS so that RunJobs queues exactly one job for it.
                DataRow dwABPOS = setUI.ABPOS.NewRow();
                dwABPOS["ABPAUFKRS"] = "10";
                setUI.ABPOS.Rows.Add(dwABPOS);
                List<string> messages = RunJobs(setUI, 1);
                Assert.Contains("no such table: ABAUFM", trace.ToString());
                // Even after the traced error, the job still raises its completion message.
                Assert.StartsWith("查询进展:[0] 完成", messages[0]);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void ReportWritesRowsUnderTemplateHeading()
        {
            // This is a Windows-style absolute path; on other systems it is a relative folder
            // named "C:" under the working directory.
            string strTemplate = "C:/intex.w/Report/ZENVAREL/ZENVARELPlanningReport.xls";
            Directory.CreateDirectory(Path.GetDirectoryName(strTemplate));
            File.Copy("Report/ZENVAREL/ZENVARELPlanningReport.xls", strTemplate, true);
            // The bytes are kept so the last assertion can show that writing the report leaves the
            // template unchanged.
            byte[] template = File.ReadAllBytes(strTemplate);
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = OracleDB;
            dicParamater["proxy"] = proxy;
            dicParamater["Company"] = "ZENVAREL";
            dicParamater["ExcelFile"] = "ZENVAREL\\ZENVARELPlanningReport.xls";

            INTEXDataSet setUI = new INTEXDataSet();
            // Each row sets only a few columns; the cells left unset are DBNull and must show as
            // empty text in the sheet.
            setUI.ABPOS.Rows.Add(setUI.ABPOS.NewRow());
            setUI.ABPOS.Rows.Add(setUI.ABPOS.NewRow());
            setUI.ABPOS.Rows[0]["KDKUNDNA"] = "客户甲";
            setUI.ABPOS.Rows[0]["GAKG1"] = 1234.5m;
            setUI.ABPOS.Rows[0]["VKPWUTERM"] = 20261231m;
            setUI.ABPOS.Rows[0]["ABPAUFLFD"] = "000001";
            setUI.ABPOS.Rows[1]["ABPART"] = "ART2";
            setUI.ABPOS.Rows[1]["ABPAUFLFD"] = "000002";
            // The report uses the ExcelAgent created by GAAUFData's dictionary constructor.
            GAAUFData m_DataX = new GAAUFData(dicParamater);
            GAAUFReport m_Report = new GAAUFReport(dicParamater);
            m_Report.dsSource = setUI;
            m_Report.exAgent = m_DataX.exAgent;
            m_Report.WriteExcelReport("EXCEL");

            DateTime now = DateTime.Now;
            // Month and day are not zero-padded, so month 1 and day 5 give a name ending in
            // "15.xls".
            string strFile = "C:/intex.w/Report/ZENVAREL/Planning/待纱/WY" + now.Year + now.Month + now.Day + ".xls";
            ISheet sheet;
            using (FileStream stream = File.OpenRead(strFile))
            {
                sheet = new HSSFWorkbook(stream).GetSheet("GAAUF");
            }
            // LastRowNum is zero-based: a heading row plus two data rows gives 2.
            Assert.Equal(2, sheet.LastRowNum);
            for (int j = 0; j < m_Report.columns.Count; j++)
            {
                // Row 0 holds the column names as headings, in the order of the columns list.
                Assert.Equal(m_Report.columns[j], sheet.GetRow(0).GetCell(j).StringCellValue);
                for (int i = 0; i < 2; i++)
                {
                    // Data start on the second sheet row. Each cell's text must equal the DataRow
                    // value's text, so DBNull shows as an empty cell.
                    Assert.Equal(setUI.ABPOS.Rows[i][m_Report.columns[j]].ToString(), sheet.GetRow(i + 1).GetCell(j).ToString());
                }
            }
            // The customer name lands in the first column, so KDKUNDNA is the report's first
            // column.
            Assert.Equal("客户甲", sheet.GetRow(1).GetCell(0).StringCellValue);
            // The template must be byte-for-byte the same as before the report was written.
            Assert.Equal(template, File.ReadAllBytes(strTemplate));
        }
    }
}
