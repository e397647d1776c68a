/*
 * SetUp runs before the window exists and before the title handler is subscribed, so status
 * messages raised during SetUp never reach the title. After that, each status message replaces the
 * window title through the window's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Windows;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    /// <summary>
    /// 程序入口：建立页面GAAUF，交给它数据库与报表参数，在窗口中显示；窗口标题显示状态消息
    /// </summary>
    public class App
    {
        /// <summary>
        /// A WPF window and application must run on a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            //数据库连接：第一个参数，否则为本地的intex.db
            string strConnection = args.Length > 0 ? args[0] : "Data Source=intex.db";
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = new OracleConnection();
            dicParamater["proxy"] = new IntexReptServBLClient(strConnection);
            dicParamater["Company"] = "ZENVAREL";
            dicParamater["ExcelFile"] = "ZENVAREL\\ZENVARELPlanningReport.xls";

            GAAUF document = new GAAUF();
            document.SetUp(dicParamater);
            Window window = new Window();
            // The title shows the page's Name until the first status message replaces it.
            window.Title = document.Name;
            window.Content = document;
            EventDispatcher.Instance.OnStatusChange += delegate(string strMessage, StatusEventType type)
            {
                // BeginInvoke queues the change onto the UI thread, because status events can come
                // from background jobs.
                window.Dispatcher.BeginInvoke(new Action(delegate { window.Title = strMessage; }));
            };
            // Run blocks until the window is closed.
            new Application().Run(window);
        }
    }
}
