/*
 * Code-behind for a WPF page that queries order position (ABPOS) rows by the criteria typed into
 * its text boxes and exports the loaded data to Excel. SetUp takes the Oracle connection and
 * service proxy from the parameter dictionary into a GAAUFData helper. Window_Loaded creates a
 * blank ABPOS row, which btnQuery_Click fills as the query criteria. The query merges two result
 * sets into the shared setUI dataset, then raises one UI message per ABPOS row. btnReport_Click
 * passes that same setUI to GAAUFReport, so SetUp and Window_Loaded must run before a query or a
 * report.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OracleClient;
using System.Xml.Schema;

using ReflectionStudio.Core.Database;
using ReflectionStudio.Core.Events;
using ReflectionStudio.Components.UserControls;

namespace WPFExcelReport
{
    /// <summary>
    /// 查订单ABPOS，品种待原料的情况（场景）
    /// </summary>
    public partial class GAAUF : DocumentBase
    {

        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;


        /// <summary>
        /// Kept from SetUp so btnReport_Click can hand the same parameters to the report and its
        /// data helper.
        /// </summary>
        Dictionary<string, object> dicParamater;

        private GAAUFData m_Data;
        private GAAUFData m_DataX;

        public DataSet setResult;

        /// <summary>
        /// Carries the query criteria. It is created by NewRow in Window_Loaded, is not added to
        /// the table here, and is reused on every query.
        /// </summary>
        private DataRow dwUIABPOS = null;//显示数据
        ///<summary>界面显示与功能数据集 </summary>
        public INTEXDataSet setUI
        {
            get
            {
                // Looked up on each access, so every caller works on the dataset instance declared
                // in the page resources; TryFindResource yields null if the key is missing.
                return (INTEXDataSet)this.TryFindResource("iNTEXDataSet");
            }
        }
        
        /// <summary>
        /// Only finishedcount is reset per query, so ThreadID values keep rising across queries.
        /// </summary>
        private int ThreadCount = 0;
        private int finishedcount = 0;
        private int totalrecord = 0;
        public OracleCommand orlReadCommand = new OracleCommand();
        public INTEXDataSet setWorker = new INTEXDataSet(); 

        public GAAUF()
            : base()
        {
            InitializeComponent();
            base.Name = "查品种待原料情况";//闲置页面显示提示信息 
        }


        public override void SetUp(Dictionary<string, object> dicParamater)
        {
            base.SetUp(dicParamater);
            InitializeComponent();
            this.dicParamater = dicParamater;
            // Missing keys throw KeyNotFoundException and wrong types throw InvalidCastException,
            // so the caller must supply both entries.
            OracleDB = (OracleConnection)dicParamater["OracleDB"];
            proxy = (IntexReptServBLClient)dicParamater["proxy"];
            m_Data = new GAAUFData();
            m_Data.OracleDB = OracleDB;
            m_Data.proxy = proxy;
        }

        #region  按钮操作
        /// <summary>
        /// 查询数据
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                finishedcount = 0;
                setUI.Clear();
                zoneQueryCond.IsExpanded = false;
                setUI.AcceptChanges();
                string KRS = txtKRS.Text.Trim();
                string LFD = txtLFD.Text.Trim();
                string POS = txtPOS.Text.Trim();

                dwUIABPOS["ABPERLKZ"] = " ";
                dwUIABPOS["ABPAUFKRS"] = KRS;
                dwUIABPOS["ABPAUFLFD"] = "";
                if (LFD.Trim().Length > 0)
                {
                    // Prepends zeros before cutting to six characters: "42" becomes "00000042",
                    // and keeping its last six characters gives "000042".
                    dwUIABPOS["ABPAUFLFD"] = m_Data.Right("000000" + LFD, 6);
                }
                dwUIABPOS["ABPAUFPOS"] = "";
                if (POS.Trim().Length > 0)
                {
                    // Same padding to three characters: "7" becomes "0007", then "007".
                    dwUIABPOS["ABPAUFPOS"] = m_Data.Right("000" + POS, 3);
                }

                dwUIABPOS["ABPZUGET"] = "0";
                dwUIABPOS["ABPART"] = txtArticle.Text.Trim();


                setResult = m_Data.GetABPOS(dwUIABPOS);
                setUI.Merge(setResult);
                setResult = m_Data.GetVWABPOS(dwUIABPOS);  //获取获取顾客订单抬头
                 
                setUI.Merge(setResult);


                // Marks the merged rows Unchanged so later edits can be told apart from loaded
                // data.
                setUI.AcceptChanges();



                // Counted after both merges and before any message is raised.
                totalrecord = setUI.ABPOS.Rows.Count;
                foreach (INTEXDataSet.ABPOSRow dwABPOSRow in setUI.ABPOS)
                {
                    // Each row gets its own helper and ThreadID; the m_Data field is left pointing
                    // at the last one created.
                    m_Data = new GAAUFData();
                    m_Data.OracleDB = OracleDB;
                    m_Data.proxy = proxy;
                    m_Data.ThreadID = ThreadCount++;
                    EventDispatcher.Instance.RaiseUIMessage(m_Data, dwABPOSRow);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so setUI may stay cleared or partly filled.
                Tracer.Error(ex.StackTrace, ex);
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Built from the ABPOS schema so btnQuery_Click can set criteria columns by name.
                dwUIABPOS = setUI.ABPOS.NewRow();
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// 报表
        /// </summary>
        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_DataX = new GAAUFData(dicParamater);
                m_DataX.OracleDB = OracleDB;
                m_DataX.proxy = proxy;
                GAAUFReport m_Report = new GAAUFReport(dicParamater);
                // The report reads whatever setUI currently holds, including nothing before the
                // first query.
                m_Report.dsSource = setUI;
                m_Report.exAgent = m_DataX.exAgent;
                m_Report.WriteExcelReport("EXCEL");
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

        }

        #endregion
        #region 查询单据某个环节的某业务操作状态对象


        public void ItemsControls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView dwview = null;
            try
            {
                ItemsControl itemControls = sender as ItemsControl;
                ICollectionView icoll = CollectionViewSource.GetDefaultView(itemControls.ItemsSource);
                // Takes the first newly selected item; dwview stays null when nothing was added or
                // the item is not a DataRowView.
                if (e.AddedItems.Count > 0)
                    dwview = e.AddedItems[0] as DataRowView;
                
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }



        #endregion

        


        
    }
}
