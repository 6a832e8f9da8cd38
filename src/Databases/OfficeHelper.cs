/*
 * Exposes the same Excel export operations under a second class name, passing each call straight
 * to TableHelper with defaults filled in. File naming, sheet layout and Excel process cleanup
 * therefore all follow TableHelper.
 */
using Excel;
using System.Data;

namespace System.Database.Extend
{
    /// <summary>
    /// Holds no state; every method is a one-line forward.
    /// </summary>
    public class OfficeHelper
    {
        /// <summary>
        /// DataTable导出到Excel文件
        /// </summary>
        /// <param name="dtblSource">数据源（内存表DataTable）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <param name="strSheetName">Excel活动表名</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataTableToExcel(DataTable dtblSource, string strFullPathAndExcelFileName, string strSheetName)
        {
            // Unlike TableHelper's three-argument overload, the third argument here is a sheet
            // name, and header comments are always off.
            return TableHelper.DataTableToExcel(dtblSource, strFullPathAndExcelFileName, strSheetName,false);
        }

        /// <summary>
        /// DataTable导出到Excel文件
        /// </summary>
        /// <param name="dtblSource">数据源（内存表DataTable）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataTableToExcel(DataTable dtblSource, string strFullPathAndExcelFileName)
        {
            // Default sheet name and no header comments.
            return TableHelper.DataTableToExcel(dtblSource, strFullPathAndExcelFileName,"",false);
        }

        /// <summary>
        /// DataTable导出到Excel文件
        /// </summary>
        /// <param name="dtblSource">数据源（内存表DataTable）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataTableToExcel(DataTable dtblSource, string strFullPathAndExcelFileName, bool isAddColComment)
        {
            // The caller decides on header comments; the sheet name falls back to the table name
            // or Sheet1.
            return TableHelper.DataTableToExcel(dtblSource, strFullPathAndExcelFileName, "", isAddColComment);
        }

        /// <summary>
        /// DataSet导出到Excel文件
        /// </summary>
        /// <param name="dstSource">数据源（内存表集）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataSetToExcel(DataSet dstSource, string strFullPathAndExcelFileName, bool isAddColComment)
        {
            // One sheet per table; unnamed tables become Sheet0, Sheet1 and so on by zero-based
            // index.
            return TableHelper.DataSetToExcel(dstSource, strFullPathAndExcelFileName, isAddColComment);
        }

        /// <summary>
        /// DataSet导出到Excel文件
        /// </summary>
        /// <param name="dstSource">数据源（内存表集）</param>
        /// <param name="strFullPathAndExcelFileName">保存Excel的完整路径和文件名，如果为NULL或者“”，则自动在当前目录下生成以当前时间为名字的Excel文件</param>
        /// <returns>返回字符串，此字符串的内容为存储Excel文件的完整路径和文件名</returns>
        public static string DataSetToExcel(DataSet dstSource, string strFullPathAndExcelFileName)
        {
            // Same as the overload above, with header comments turned off.
            return TableHelper.DataSetToExcel(dstSource, strFullPathAndExcelFileName, false);
        }
    }
}
