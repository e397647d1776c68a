/*
 * Wraps one NPOI HSSF workbook, and the calls must come in order because each one uses state set
 * by the one before. Open loads the workbook from a template file. CreateNewSheet picks a sheet
 * and fixes the output path beside the template. SetCellValue writes into that sheet, and Save
 * writes the whole in-memory workbook to the output path, leaving the template file unchanged.
 */
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace WPFExcelReport
{
    /// <summary>
    /// 报表的Excel工具：经NPOI读写.xls工作簿。路径中的反斜杠在各系统上都是目录分隔
    /// </summary>
    public class ExcelAgent
    {
        public string Company = "";
        public string strExcelFile = "";
        private string strFile = "";
        private string strNewFile = "";
        private HSSFWorkbook workbook;
        private ISheet sheet;

        public void Open(string strFile)
        {
            // The stream is closed as soon as HSSFWorkbook has read it, so the template file is
            // not held open afterwards.
            this.strFile = strFile.Replace('\\', Path.DirectorySeparatorChar);
            using (FileStream stream = File.OpenRead(this.strFile))
            {
                workbook = new HSSFWorkbook(stream);
            }
        }

        /// <summary>
        /// 新工作簿以模板页strTemplatefile填写，保存为模板旁的strSheet，模板本身不变
        /// </summary>
        public void CreateNewSheet(string strSheet, string strTemplatefile, string strMakeTime, string strTitle, string strRemark)
        {
            // GetSheet gives null for an unknown sheet name, and later SetCellValue calls would
            // then fail.
            sheet = workbook.GetSheet(strTemplatefile);
            // strSheet is resolved against the template's folder; for example, a template in
            // .../R/t.xls with strSheet "Out\\a.xls" gives .../R/Out/a.xls.
            strNewFile = Path.Combine(Path.GetDirectoryName(strFile), strSheet.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// 行列从1起，与Excel相同
        /// </summary>
        public void SetCellValue(int iRow, int iColumn, object value)
        {
            // An existing row is reused, so template cells elsewhere in that row stay as they
            // were.
            IRow row = sheet.GetRow(iRow - 1) ?? sheet.CreateRow(iRow - 1);
            ICell cell = row.CreateCell(iColumn - 1);
            // A decimal becomes a numeric cell; anything else is written as its text, so DBNull
            // gives an empty string and a null value throws.
            if (value is decimal)
                cell.SetCellValue((double)(decimal)value);
            else
                cell.SetCellValue(value.ToString());
        }

        public void Save(string strFileName)
        {
            // Creates any missing folders on the output path; File.Create overwrites an existing
            // file.
            Directory.CreateDirectory(Path.GetDirectoryName(strNewFile));
            using (FileStream stream = File.Create(strNewFile))
            {
                workbook.Write(stream);
            }
        }

        public void Close()
        {
            // After Close, Open must be called again before any other member is used.
            workbook.Close();
            workbook = null;
            sheet = null;
        }
    }
}
