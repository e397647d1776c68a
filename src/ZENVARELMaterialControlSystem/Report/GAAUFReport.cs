/*
 * Writes the planning report to Excel: the constructor fixes which columns appear and in what
 * order, and WriteExcelReport opens the workbook, adds a sheet from the GAAUF template, fills it
 * from the ABPOS table and saves. Company and ExcelFile must be in the parameter dictionary, since
 * its indexer throws on a missing key.
 */
using System;
using System.Collections.Generic;

namespace WPFExcelReport
{
    public class GAAUFReport : BaseReport
    {
        private string strCompany = "";
        private string strExcelFile = "";

        public GAAUFReport()
            : base()
        {
        }

        public GAAUFReport(Dictionary<string, object> dicParamater)
            : base(dicParamater)
        {
            // The order of these names is the left-to-right column order FillInData writes.
            columns.Add("KDKUNDNA");
            columns.Add("VORDERDATE");
            columns.Add("VKPAUFKRS");
            columns.Add("VKPAUFLFD");
            columns.Add("VKPAUFPOS");
            columns.Add("VKPWUTERM");
            columns.Add("ABPART");
            columns.Add("ABPVAR");
            columns.Add("ABPFARBE");
            columns.Add("YARNUSAGE");
            columns.Add("HLTNUM");
            columns.Add("GAART");
            columns.Add("GAVAR");
            columns.Add("GAFARBE");
            columns.Add("GAKG1");
            columns.Add("ABPLIEFDAT");
            columns.Add("REMARK");
            columns.Add("ABPAUFKRS");
            columns.Add("ABPAUFLFD");
            columns.Add("ABPAUFPOS");
            strCompany = dicParamater["Company"].ToString().Trim();
            strExcelFile = dicParamater["ExcelFile"].ToString().Trim();
        }
        public void WriteExcelReport(string fileType)
        {
            string strSheet = "";
            string strMakeTime = "";
            string strTemplatefile = "GAAUF";
            // The ExcelFile value read in the constructor is replaced here by a fixed workbook
            // path.
            strExcelFile = "ZENVAREL\\ZENVARELPlanningReport.xls";
            string strFile = "C:\\intex.w\\Report\\" + strExcelFile;
            exAgent.Open(strFile);
            exAgent.Company = strCompany;
            exAgent.strExcelFile = strExcelFile;
            // Month and day are not zero-padded, so the sheet name's length varies with the date.
            string strFileDate = System.DateTime.Now.Year.ToString() + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Day.ToString();
            strSheet = @"Planning\待纱\WY" + strFileDate + ".xls";
            strMakeTime = System.DateTime.Now.ToShortTimeString().Replace(":", "");

            exAgent.CreateNewSheet(strSheet, strTemplatefile, strMakeTime, "", "");

            // dsSource must already hold a table named ABPOS, the name GAAUFData gives its query
            // results.
            FillInData(columns, dsSource.Tables["ABPOS"], 2, 1);   //Data,跳过几行空格,插入数据,标题行   
            if (exAgent != null)
            {
                exAgent.Save("");
                exAgent.Close();
            }
        }
    }
}
