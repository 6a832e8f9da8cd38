/*
 * Builds a two-row Users table and a Cities table, exports Users alone and then a DataSet holding
 * a copy of Users plus Cities, both into the folder given as the first argument, and prints each
 * returned file path.
 */
using System;
using System.Data;
using System.Database.Extend;
using System.IO;

//用法：dotnet run --project example -- <保存Excel文件的目录>
DataTable dtblUsers = new DataTable("Users");
dtblUsers.Columns.Add("Name").Caption = "姓名";
dtblUsers.Columns.Add("Age", typeof(int)).Caption = "年龄";
dtblUsers.Rows.Add("张三", 30);
dtblUsers.Rows.Add("李四", 25);

DataTable dtblCities = new DataTable("Cities");
dtblCities.Columns.Add("City");
dtblCities.Rows.Add("北京");
dtblCities.Rows.Add("上海");

DataSet dstSource = new DataSet();
dstSource.Tables.Add(dtblUsers.Copy());
dstSource.Tables.Add(dtblCities);

// No extension is given for this file, so the printed path shows the name that was actually
// written.
Console.WriteLine(OfficeHelper.DataTableToExcel(dtblUsers, Path.Combine(args[0], "Users"), true));
Console.WriteLine(OfficeHelper.DataSetToExcel(dstSource, Path.Combine(args[0], "DataSet.xls"), true));
