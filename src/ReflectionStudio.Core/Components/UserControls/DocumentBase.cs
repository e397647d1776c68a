/*
 * A WPF UserControl whose virtual SetUp has an empty body, so a page that does not override it
 * ignores all of its parameters.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace ReflectionStudio.Components.UserControls
{
    /// <summary>
    /// 报表页面的基类：宿主窗口建立页面后以参数调用SetUp
    /// </summary>
    public class DocumentBase : UserControl
    {
        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
        }
    }
}
