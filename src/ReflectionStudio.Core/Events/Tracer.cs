/*
 * Writes error and verbose messages as single Trace lines that every registered trace listener
 * receives; Error puts the exception message before the location text.
 */
using System;
using System.Diagnostics;

namespace ReflectionStudio.Core.Events
{
    /// <summary>
    /// 跟踪信息，写入System.Diagnostics.Trace
    /// </summary>
    public static class Tracer
    {
        public static void Error(string strWhere, Exception err)
        {
            Trace.WriteLine("Error: " + err.Message + Environment.NewLine + strWhere);
        }

        public static void Verbose(string strWhere, string strMessage)
        {
            Trace.WriteLine(strWhere + " " + strMessage);
        }
    }
}
