/*
 * Exports tables and data sets through OfficeHelper and TableHelper into a temporary folder, then
 * reopens each .xls with NPOI to check sheet names and order, header cells, column captions stored
 * as cell comments, and row values. xUnit builds a new instance for each test, so each test gets
 * its own folder, and Dispose removes it. One test changes the process-wide current directory and
 * another starts a process, and both undo this in finally blocks.
 */
using System;
using System.Data;
using System.Database.Extend;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

public class ExportTests : IDisposable
{
    /// <summary>
    /// The folder is created when the instance is built and deleted recursively, with its files, in
    /// Dispose.
    /// </summary>
    private readonly string strFolder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
        Directory.Delete(strFolder, true);
    }

    private static DataTable NewTable(string strTableName)
    {
        DataTable dtblSource = new DataTable(strTableName);
        dtblSource.Columns.Add("Name").Caption = "姓名";
        dtblSource.Columns.Add("Age", typeof(int)).Caption = "年龄";
        dtblSource.Rows.Add("张三", 30);
        dtblSource.Rows.Add("李四", 25);
        return dtblSource;
    }

    /// <summary>
    /// The workbook is read from the stream inside the constructor, so the file is closed again
    /// before any assertion runs.
    /// </summary>
    private static HSSFWorkbook Open(string strFullPathAndExcelFileName)
    {
        using (FileStream fs = File.OpenRead(strFullPathAndExcelFileName))
        {
            return new HSSFWorkbook(fs);
        }
    }

    private static string Text(ISheet sheet, int row, int column)
    {
        // A missing row or cell gives null from NPOI, so the test fails with an exception rather
        // than a failed assertion.
        return sheet.GetRow(row).GetCell(column).StringCellValue;
    }

    [Fact]
    public void DataTableToExcel_WritesHeaderCommentsAndRows()
    {
        string strFile = Path.Combine(strFolder, "users.xls");

        Assert.Equal(strFile, OfficeHelper.DataTableToExcel(NewTable("Users"), strFile, true));

        HSSFWorkbook book = Open(strFile);
        Assert.Equal(1, book.NumberOfSheets);
        ISheet sheet = book.GetSheetAt(0);
        Assert.Equal("Users", sheet.SheetName);
        // Row 0 holds the column names, not the captions, which the next two lines expect to find
        // as comments instead.
        Assert.Equal(new[] { "Name", "Age" }, new[] { Text(sheet, 0, 0), Text(sheet, 0, 1) });
        Assert.Equal("姓名", sheet.GetRow(0).GetCell(0).CellComment.String.String);
        Assert.Equal("年龄", sheet.GetRow(0).GetCell(1).CellComment.String.String);
        // Values are written as text, so Age reads back as the strings "30" and "25".
        Assert.Equal(new[] { "张三", "30", "李四", "25" }, new[] { Text(sheet, 1, 0), Text(sheet, 1, 1), Text(sheet, 2, 0), Text(sheet, 2, 1) });
        // LastRowNum is zero-based: header row 0 plus two data rows gives 2.
        Assert.Equal(2, sheet.LastRowNum);
    }

    [Fact]
    public void DataSetToExcel_WritesOneSheetPerTableInOrder()
    {
        DataSet dstSource = new DataSet();
        dstSource.Tables.Add(NewTable("Users"));
        DataTable dtblCities = dstSource.Tables.Add("Cities");
        dtblCities.Columns.Add("City").Caption = "城市";
        dtblCities.Rows.Add("北京");
        string strFile = Path.Combine(strFolder, "set.xls");

        Assert.Equal(strFile, OfficeHelper.DataSetToExcel(dstSource, strFile, true));

        HSSFWorkbook book = Open(strFile);
        // Sheet order follows the order of DataSet.Tables, with Users first and Cities second.
        Assert.Equal(2, book.NumberOfSheets);
        Assert.Equal("Users", book.GetSheetAt(0).SheetName);
        Assert.Equal("李四", Text(book.GetSheetAt(0), 2, 0));
        ISheet sheet = book.GetSheetAt(1);
        Assert.Equal("Cities", sheet.SheetName);
        Assert.Equal("城市", sheet.GetRow(0).GetCell(0).CellComment.String.String);
        Assert.Equal(new[] { "City", "北京" }, new[] { Text(sheet, 0, 0), Text(sheet, 1, 0) });
    }

    [Fact]
    public void DataTableToExcel_SheetNameIsGivenElseTableNameElseSheet1()
    {
        // A string third argument names the sheet, while the two TableHelper calls leave the name
        // to the table; the empty table name falls back to "Sheet1".
        string strGiven = OfficeHelper.DataTableToExcel(NewTable("Users"), Path.Combine(strFolder, "given.xls"), "Named");
        string strTableName = TableHelper.DataTableToExcel(NewTable("Users"), Path.Combine(strFolder, "table.xls"));
        string strNoName = TableHelper.DataTableToExcel(NewTable(""), Path.Combine(strFolder, "none.xls"));

        Assert.Equal("Named", Open(strGiven).GetSheetAt(0).SheetName);
        Assert.Equal("Users", Open(strTableName).GetSheetAt(0).SheetName);
        Assert.Equal("Sheet1", Open(strNoName).GetSheetAt(0).SheetName);
    }

    [Fact]
    public void DataTableToExcel_NoCommentsUnlessAsked()
    {
        string strFile = OfficeHelper.DataTableToExcel(NewTable("Users"), Path.Combine(strFolder, "plain.xls"), false);

        // Passing false writes no comment, so NPOI returns null for the header cell's comment.
        Assert.Null(Open(strFile).GetSheetAt(0).GetRow(0).GetCell(0).CellComment);
    }

    [Fact]
    public void DataTableToExcel_AppendsXlsAndDefaultsToCurrentDirectory()
    {
        // "users" has no extension, and the returned path shows that ".xls" was appended.
        string strFile = TableHelper.DataTableToExcel(NewTable("Users"), Path.Combine(strFolder, "users"));
        Assert.Equal(Path.Combine(strFolder, "users.xls"), strFile);
        Assert.True(File.Exists(strFile));

        string strCurrent = Directory.GetCurrentDirectory();
        // The current directory is process-wide, so it is restored in finally even if an assertion
        // fails.
        Directory.SetCurrentDirectory(strFolder);
        try
        {
            // With no path given, the file lands in the current directory, which is checked
            // through its parent folder.
            strFile = TableHelper.DataTableToExcel(NewTable("Users"));
            Assert.Equal(Directory.GetCurrentDirectory(), Path.GetDirectoryName(strFile));
            Assert.True(File.Exists(strFile));
        }
        finally
        {
            Directory.SetCurrentDirectory(strCurrent);
        }
    }

    /// <summary>
    /// 写入单元格时启动一个名为 Excel 的进程，如同用户在导出期间打开 Excel
    /// </summary>
    private sealed class StartsExcel
    {
        internal string strExcelPath;
        internal Process proc;

        /// <summary>
        /// The export turns the cell value into text, which calls this method; the 1.1 s sleeps on
        /// each side put more than a second between the export's start, the process start and the
        /// export's end.
        /// </summary>
        public override string ToString()
        {
            Thread.Sleep(1100);
            proc = Process.Start(strExcelPath, "60");
            Thread.Sleep(1100);
            return "";
        }
    }

    [Fact]
    public void DataTableToExcel_LeavesExcelStartedMeanwhileRunning()
    {
        StartsExcel excel = new StartsExcel { strExcelPath = Path.Combine(strFolder, "Excel") };
        // The copied binary runs as a process named Excel and sleeps for the 60 seconds passed to
        // it, which needs a Unix-like system with /bin/sleep.
        File.Copy("/bin/sleep", excel.strExcelPath);
        DataTable dtblSource = new DataTable("Users");
        dtblSource.Columns.Add("Value", typeof(object));
        dtblSource.Rows.Add(excel);
        try
        {
            TableHelper.DataTableToExcel(dtblSource, Path.Combine(strFolder, "meanwhile.xls"));

            // WaitForExit(1000) returning false means the process is still alive one second after
            // the export returned.
            Assert.False(excel.proc.WaitForExit(1000));
        }
        finally
        {
            // The process is killed and awaited so it does not outlive the test or hold files
            // while Dispose deletes the folder.
            excel.proc.Kill();
            excel.proc.WaitForExit();
        }
    }

    [Fact]
    public void NullSourceThrows()
    {
        // Assert.Throws matches the exact type, so a subclass such as ArgumentNullException would
        // fail these checks.
        Assert.Throws<Exception>(() => TableHelper.DataTableToExcel(null));
        Assert.Throws<Exception>(() => TableHelper.DataSetToExcel(null));
    }
}
