using System.Windows.Controls;

namespace Labs.Filtering
{
    /// <summary>
    /// 页面列出数据的表格
    /// </summary>
    public class FilteringDataGrid : DataGrid
    {
    }
}
