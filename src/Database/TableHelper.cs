/*
 * Writes a DataTable, or every table of a DataSet, into a new Excel workbook through Excel COM
 * automation and saves it as an .xls file, returning the path it used. The shorter public
 * overloads fill in defaults and pass into the two full versions. Each full version cleans up the
 * path, writes header and data cells, saves a copy, and then ends the Excel instance. It records
 * the time just before starting Excel and again in its finally block. KillProcess uses that time
 * window together with the application's window handle to pick out the one process to terminate.
 */
using System;
using Excel;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;

namespace System.Database.Extend
{
    /// <summary>
    /// Static helpers only; no state is kept between calls, so each export starts and ends its own
    /// Excel instance.
    /// </summary>
    public class TableHelper
    {
        /// <summary>
        /// DataTable导出到Excel文件
        /// </summary>
        /// <param name="dtblSource">数据源（内存表DataTable）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <param name="strSheetName">Excel活动表名</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataTableToExcel(DataTable dtblSource, string strFullPathAndExcelFileName, string strSheetName, bool isAddColComment)
        {
            // Only the table is checked for null; a null or empty path or sheet name is replaced
            // by defaults below.
            if (dtblSource == null)
            {
                throw new System.Exception("DataTable数据源dtblSource不能为空！");
            }

            if (string.IsNullOrEmpty(strFullPathAndExcelFileName))
            {
                // The name is built from the current time as year_month_day_hour_minute followed
                // by seven digits of fractional seconds, with no seconds field, and placed in the
                // process's current directory.
                strFullPathAndExcelFileName = Path.Combine(Directory.GetCurrentDirectory(), DateTime.Now.ToString("yyyy_MM_dd_HH_mm_fffffff") + ".xls");
            }

            // The check is case-sensitive and looks only at the ending, so report.XLS becomes
            // report.XLS.xls and data.xlsx becomes data.xlsx.xls.
            if (!strFullPathAndExcelFileName.EndsWith(".xls"))
            {
                strFullPathAndExcelFileName += ".xls";
            }

            DateTime dtNow = DateTime.Now;  //将此刻的时间先记录下来，用于后面删除Excel进程时进行时间对比用！
            // Excel is started after dtNow is taken, so its process start time falls inside the
            // window that KillProcess checks.
            Excel.Application xlsObj = new Excel.Application();
            try
            {
                xlsObj.Visible = false;
                Excel.Workbook xlsBook = xlsObj.Workbooks.Add(true);
                Excel.Worksheet xlsSheet = (Excel.Worksheet)xlsBook.ActiveSheet;
                // The whole sheet gets Excel's text format "@" before any value is written, so
                // cells are already text-formatted when the values arrive.
                xlsSheet.Cells.NumberFormatLocal = "@";
                if (string.IsNullOrEmpty(strSheetName))
                {
                    // An explicit sheet name wins; otherwise the table's own name is used, and an
                    // unnamed table falls back to Sheet1.
                    xlsSheet.Name = string.IsNullOrEmpty(dtblSource.TableName) ? "Sheet1" : dtblSource.TableName;
                }
                else
                {
                    xlsSheet.Name = strSheetName;
                }

                //写第一行的字段名
                for (int i = 0; i < dtblSource.Columns.Count; i++)
                {
                    // Excel cells are 1-based, so column i of the table goes to column i+1 of
                    // header row 1.
                    xlsSheet.Cells[1, i + 1] = dtblSource.Columns[i].ColumnName;
                    if (isAddColComment)
                    {
                        // The comment text is the column's Caption, which for a DataColumn returns
                        // ColumnName when no caption was set.
                        xlsSheet.get_Range(xlsSheet.Cells[1, i + 1], xlsSheet.Cells[1, i + 1]).AddComment(dtblSource.Columns[i].Caption);
                    }
                }

                //写后面行的值
                for (int i = 0; i < dtblSource.Rows.Count; i++)
                {
                    for (int j = 0; j < dtblSource.Columns.Count; j++)
                    {
                        // Data rows start at sheet row 2, below the header; for example Rows[0][0]
                        // lands in cell (2,1) and Rows[3][2] in cell (5,3). Each cell is a
                        // separate COM assignment.
                        xlsSheet.Cells[i + 2, j + 1] = dtblSource.Rows[i][j];
                    }
                }

                // SaveCopyAs writes the workbook to the target path without giving the workbook
                // that file name. The workbook is not closed here; its process is terminated in
                // the finally block instead.
                xlsBook.SaveCopyAs(strFullPathAndExcelFileName);
            }
            finally
            {
                DateTime dtAfter = DateTime.Now;

                // This runs whether saving succeeded or threw, so the Excel process started by
                // this call is killed either way. Hwnd is the handle of Excel's main window and is
                // used to find that process's id.
                KillExcelProcess(dtNow, dtAfter, xlsObj.Hwnd);
            }

            return strFullPathAndExcelFileName;
        }

        /// <summary>
        /// DataTable导出到Excel文件
        /// </summary>
        /// <param name="dtblSource">数据源（内存表DataTable）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataTableToExcel(DataTable dtblSource, string strFullPathAndExcelFileName)
        {
            // Uses the default sheet name and adds no header comments.
            return DataTableToExcel(dtblSource, strFullPathAndExcelFileName, "",false);
        }

        /// <summary>
        /// DataTable导出到Excel文件
        /// </summary>
        /// <param name="dtblSource">数据源（内存表DataTable）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataTableToExcel(DataTable dtblSource, string strFullPathAndExcelFileName, bool isAddColComment)
        {
            // Keeps the default sheet name but lets the caller choose whether headers get
            // comments.
            return DataTableToExcel(dtblSource, strFullPathAndExcelFileName, "", isAddColComment);
        }

        /// <summary>
        /// DataTable导出到Excel文件
        /// </summary>
        /// <param name="dtblSource">数据源（内存表DataTable）</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataTableToExcel(DataTable dtblSource)
        {
            // Everything is defaulted: a time-based file name in the current directory, the
            // default sheet name, and no comments.
            return DataTableToExcel(dtblSource, "", "", false);
        }

        /// <summary>
        /// DataSet导出到Excel文件
        /// </summary>
        /// <param name="dstSource">数据源（DataSet）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataSetToExcel(DataSet dstSource, string strFullPathAndExcelFileName, bool isAddColComment)
        {
            if (dstSource == null)
            {
                throw new System.Exception("DataTable数据源dtblSource不能为空！");
            }

            if (string.IsNullOrEmpty(strFullPathAndExcelFileName))
            {
                strFullPathAndExcelFileName = Path.Combine(Directory.GetCurrentDirectory(), DateTime.Now.ToString("yyyy_MM_dd_HH_mm_fffffff") + ".xls");
            }

            if (!strFullPathAndExcelFileName.EndsWith(".xls"))
            {
                strFullPathAndExcelFileName += ".xls";
            }

            DateTime dtNow = DateTime.Now;  //将此刻的时间先记录下来，用于后面删除Excel进程时进行时间对比用！
            Excel.Application xlsObj = new Excel.Application();
            try
            {
                xlsObj.Visible = false;
                Excel.Workbook xlsBook = xlsObj.Workbooks.Add(true);
                // Each table is written into whichever sheet is active, then a new sheet is added
                // after it, which Excel makes active for the next table. With two tables, the
                // first goes into the initial active sheet, the second into the added sheet, and a
                // third, empty sheet is added at the end.
                for (int tableIndex = 0; tableIndex < dstSource.Tables.Count; tableIndex++)
                {
                    DataTable tableTmp = dstSource.Tables[tableIndex];
                    Excel.Worksheet xlsSheet = (Excel.Worksheet)xlsBook.ActiveSheet;
                    xlsSheet.Cells.NumberFormatLocal = "@";
                    // Unnamed tables are named by their zero-based index, so the first is Sheet0,
                    // unlike the Sheet1 default used for a single DataTable.
                    xlsSheet.Name = string.IsNullOrEmpty(tableTmp.TableName) ? ("Sheet" + tableIndex.ToString()) : tableTmp.TableName;
                    //写第一行的字段名
                    for (int i = 0; i < tableTmp.Columns.Count; i++)
                    {
                        xlsSheet.Cells[1, i + 1] = tableTmp.Columns[i].ColumnName;
                        if (isAddColComment)
                        {
                            xlsSheet.get_Range(xlsSheet.Cells[1, i + 1], xlsSheet.Cells[1, i + 1]).AddComment(tableTmp.Columns[i].Caption);
                        }
                    }

                    //写后面行的值
                    for (int i = 0; i < tableTmp.Rows.Count; i++)
                    {
                        for (int j = 0; j < tableTmp.Columns.Count; j++)
                        {
                            xlsSheet.Cells[i + 2, j + 1] = tableTmp.Rows[i][j];
                        }
                    }

                    // The arguments are Before (omitted), After (the sheet just filled), Count 1
                    // and a plain worksheet type.
                    xlsBook.Worksheets.Add(System.Reflection.Missing.Value, xlsSheet, 1, Excel.XlSheetType.xlWorksheet);
                }

                // After the loop the active sheet is the empty one added for the last table, so it
                // is deleted before saving. With zero tables the loop is skipped and the delete
                // targets the workbook's initial active sheet.
                Excel.Worksheet xlsSheetTmp = (Excel.Worksheet)xlsBook.ActiveSheet;
                xlsSheetTmp.Delete();
                xlsBook.SaveCopyAs(strFullPathAndExcelFileName);
            }
            finally
            {
                DateTime dtAfter = DateTime.Now;

                // Same cleanup as in DataTableToExcel: the Excel process is ended whether or not
                // the export throws.
                KillExcelProcess(dtNow, dtAfter, xlsObj.Hwnd);
            }

            return strFullPathAndExcelFileName;
        }


        /// <summary>
        /// DataSet导出到Excel文件
        /// </summary>
        /// <param name="dstSource">数据源（DataSet）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataSetToExcel(DataSet dstSource, string strFullPathAndExcelFileName)
        {
            // Exports without header comments.
            return DataSetToExcel(dstSource, strFullPathAndExcelFileName, false);
        }

        /// <summary>
        /// DataSet导出到Excel文件
        /// </summary>
        /// <param name="dstSource">数据源（DataSet）</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataSetToExcel(DataSet dstSource)
        {
            // Saves under a time-based name in the current directory.
            return DataSetToExcel(dstSource, "");
        }

        #region KillProcess:终止某个任务进程
        /// <summary>
        /// GetProcessesByName matches the process name without the .exe extension.
        /// </summary>
        internal static void KillExcelProcess(DateTime beforeTime, DateTime afterTime, int intHwnd)
        {
            KillProcess("Excel", beforeTime, afterTime, intHwnd);
        }
        /// <summary>
        /// Word counterpart of KillExcelProcess, using the WINWORD process name.
        /// </summary>
        internal static void KillWordProcess(DateTime beforeTime, DateTime afterTime, int intHwnd)
        {
            KillProcess("WINWORD", beforeTime, afterTime, intHwnd);
        }
        /// <summary>
        /// A process is killed only if all three checks hold: it has the given name, it started
        /// strictly after beforeTime and before afterTime, and it owns the window intHwnd. Other
        /// instances of the same program are therefore left running.
        /// </summary>
        internal static void KillProcess(string strProcessName, DateTime beforeTime, DateTime afterTime, int intHwnd)
        {
            Process[] myproc = Process.GetProcessesByName(strProcessName);
            int intProcessId = 0;   //只终止主窗口为intHwnd的进程，即本次启动的那一个；没有窗口（intHwnd为0）则没有要终止的进程
            if (intHwnd != 0)
            {
                // GetWindowThreadProcessId fills in the id of the process that created the window.
                GetWindowThreadProcessId(new IntPtr(intHwnd), out intProcessId);
            }

            //得到所有打开的进程
            foreach (Process thisproc in myproc)
            {
                DateTime tmpTime = thisproc.StartTime;
                if (tmpTime > beforeTime && tmpTime < afterTime && thisproc.Id == intProcessId)
                {
                    thisproc.Kill();
                }
            }
        }

        /// <summary>
        /// Win32 call from user32.dll; its return value, the thread id, is ignored here.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
        #endregion
    }
}
