// Stand-in for Microsoft Excel's automation objects (namespace Excel), which can't run on these machines.
// It holds only the members that src/ calls, and hands the real work of writing .xls files to NPOI's HSSFWorkbook.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Excel
{
    public enum XlSheetType
    {
        xlWorksheet = -4167
    }

    public class Application
    {
        /// <summary>
        /// Visible is only stored here; in Excel, setting it shows or hides the application window.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// 主窗口句柄：替身不开窗口，也不启动进程，故为0
        /// </summary>
        public int Hwnd { get; }

        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class Workbooks
    {
        /// <summary>
        /// 新建工作簿，内含一个名为“Sheet1”的活动工作表
        /// </summary>
        public Workbook Add(object Template)
        {
            // Template is ignored, and the workbook always starts with the one sheet its
            // constructor makes; Excel uses Template to choose a template file or a sheet type.
            return new Workbook();
        }
    }

    public class Workbook
    {
        internal readonly HSSFWorkbook book = new HSSFWorkbook();
        internal readonly List<Worksheet> sheets = new List<Worksheet>();

        internal Workbook()
        {
            Worksheets = new Sheets(this);
            Worksheets.Insert(0, "Sheet1");
        }

        public object ActiveSheet
        {
            get { return sheets[book.ActiveSheetIndex]; }
        }

        public Sheets Worksheets { get; }

        public void SaveCopyAs(string Filename)
        {
            using (FileStream fs = new FileStream(Filename, FileMode.Create, FileAccess.Write))
            {
                book.Write(fs);
            }
        }
    }

    public class Sheets
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// 在 After 之后（或 Before 之前）新增 Count 个工作表，名为“Sheet”加未用的最小序号，最后新增的成为活动表
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            // Type is ignored, so every added sheet is a worksheet, whereas in Excel it can also
            // add other sheet kinds such as charts.
            int index = After is Worksheet ? workbook.sheets.IndexOf((Worksheet)After) + 1 : workbook.sheets.IndexOf((Worksheet)Before);
            Worksheet xlsSheet = null;
            for (int i = 0; i < Convert.ToInt32(Count); i++)
            {
                int number = 1;
                while (workbook.book.GetSheetIndex("Sheet" + number) >= 0)
                {
                    number++;
                }

                xlsSheet = Insert(index + i, "Sheet" + number);
            }

            return xlsSheet;
        }

        internal Worksheet Insert(int index, string strSheetName)
        {
            Worksheet xlsSheet = new Worksheet(workbook, workbook.book.CreateSheet(strSheetName));
            workbook.book.SetSheetOrder(strSheetName, index);
            workbook.sheets.Insert(index, xlsSheet);
            workbook.book.SetActiveSheet(index);
            workbook.book.SetSelectedTab(index);
            return xlsSheet;
        }
    }

    public class Worksheet
    {
        private readonly Workbook workbook;
        internal readonly ISheet sheet;
        internal ICellStyle cellStyle;

        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            this.workbook = workbook;
            this.sheet = sheet;
            Cells = new Range(this, 0, 0);
        }

        public string Name
        {
            get { return sheet.SheetName; }
            set { workbook.book.SetSheetName(workbook.sheets.IndexOf(this), value); }
        }

        public Range Cells { get; }

        /// <summary>
        /// 取从 Cell1 开始的区域（调用者只用到区域的第一个单元格）
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            return (Range)Cell1;
        }

        public void Delete()
        {
            int index = workbook.sheets.IndexOf(this);
            workbook.book.RemoveSheetAt(index);
            workbook.sheets.RemoveAt(index);
        }
    }

    public class Range
    {
        private readonly Worksheet worksheet;
        private readonly int rowIndex;
        private readonly int columnIndex;

        internal Range(Worksheet worksheet, int rowIndex, int columnIndex)
        {
            this.worksheet = worksheet;
            this.rowIndex = rowIndex;
            this.columnIndex = columnIndex;
        }

        /// <summary>
        /// 区域内从 1 开始计数的单元格：取值得到该单元格的 Range，赋值把值写入该单元格
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(worksheet, rowIndex + Convert.ToInt32(RowIndex) - 1, columnIndex + Convert.ToInt32(ColumnIndex) - 1); }
            set
            {
                ICell cell = ((Range)this[RowIndex, ColumnIndex]).GetCell();
                // Every value is stored as text, so the int 30 becomes the string "30"; Excel
                // keeps numbers as numbers unless the cell is formatted as text.
                cell.SetCellValue(Convert.ToString(value));
                if (worksheet.cellStyle != null)
                {
                    cell.CellStyle = worksheet.cellStyle;
                }
            }
        }

        /// <summary>
        /// 设置此后写入单元格的格式，如“@”为文本
        /// </summary>
        public string NumberFormatLocal
        {
            set
            {
                IWorkbook book = worksheet.sheet.Workbook;
                worksheet.cellStyle = book.CreateCellStyle();
                worksheet.cellStyle.DataFormat = book.CreateDataFormat().GetFormat(value);
            }
        }

        /// <summary>
        /// 在区域的第一个单元格上加批注
        /// </summary>
        public void AddComment(object Text)
        {
            IDrawing patriarch = worksheet.sheet.CreateDrawingPatriarch();
            IComment comment = patriarch.CreateCellComment(new HSSFClientAnchor(0, 0, 0, 0, columnIndex + 1, rowIndex, columnIndex + 3, rowIndex + 4));
            comment.String = new HSSFRichTextString(Convert.ToString(Text));
            GetCell().CellComment = comment;
        }

        private ICell GetCell()
        {
            IRow row = worksheet.sheet.GetRow(rowIndex) ?? worksheet.sheet.CreateRow(rowIndex);
            return row.GetCell(columnIndex) ?? row.CreateCell(columnIndex);
        }
    }
}
