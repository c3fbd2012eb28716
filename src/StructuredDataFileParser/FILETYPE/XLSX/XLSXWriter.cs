/*
 * Writes a DataTable into a new worksheet of an .xlsx file with EPPlus: column names go in row 1,
 * values start in row 2, and any extra fields are added as constant columns. GenerateTemplate
 * builds a sheet holding only a styled header row, from a table that describes each column.
 * SetPlusField must be called before WriteFile for its fields to appear.
 */
using LorneMex.StructuredDataFileParser.CORE;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;

namespace LorneMex.StructuredDataFileParser.FILETYPE.XLSX
{
    public class XLSXWriter : IFileWriter
    {
        /// <summary>
        /// 附加字段信息
        /// </summary>       
        Dictionary<string, string> mPlusFieldInfo;
        /// <summary>
        /// Optional progress callback, called once for each data row.
        /// </summary>
        public ShowProgressHandler ShowProgressHandler { get; set; }
        /// <summary>
        /// 生成XLSX数据文件
        /// </summary>
        /// <param name="tablename">表名</param>
        /// <param name="fileName">文件名</param>
        /// <param name="table">数据源表</param>
        /// <param name="dir">输出目录</param>
        /// <returns></returns>
        public string WriteFile(string tablename, string fileName, DataTable table, string dir)
        {
            // If the file already exists, ExcelPackage loads it, so the new sheet is added to that
            // workbook rather than replacing it.
            FileInfo file = new FileInfo(System.IO.Path.Combine(dir, fileName + ".xlsx"));
            using ExcelPackage ep = new ExcelPackage(file);
            ExcelWorksheet ws = ep.Workbook.Worksheets.Add(tablename);

            // The extra columns are added to a copy, so the caller's table is left as it is.
            if (mPlusFieldInfo != null)
            {
                table = table.Copy();
                foreach (string key in mPlusFieldInfo.Keys)
                {
                    // Each extra field becomes a string column with the same value in every row,
                    // placed after the table's own columns.
                    table.Columns.Add(key, typeof(System.String));
                    foreach (DataRow row in table.Rows)
                    { row[key] = mPlusFieldInfo[key]; }
                }
            }

            int colidx = 1;
            foreach (DataColumn c in table.Columns)
            {
                // EPPlus cells are 1-based, so the header fills row 1 from column 1, and DataTable
                // column i is written to sheet column i+1.
                ws.Cells[1, colidx].Value = c.ColumnName;
                colidx++;
            }
            int cnt_total = table.Rows.Count;
            int cnt_curr = 1;
            int colcnt = colidx - 1;
            int rowidx = 2;
            foreach (DataRow r in table.Rows)
            {
                if (ShowProgressHandler != null)
                {
                    // Progress is reported before each row is written and counts from 1, so the
                    // first call reports 1 of the total.
                    ShowProgressHandler(cnt_curr, cnt_total, "正在写入");
                }
                cnt_curr++;

                colidx = 1;
                for (; colidx <= colcnt; colidx++)
                {
                    // Null values are written as an empty string, and other values keep their .NET
                    // type in the cell.
                    ws.Cells[rowidx, colidx].Value = r[colidx - 1] == DBNull.Value ? "" : r[colidx - 1];
                }
                rowidx++;
            }

            ep.Save();
            ep.Dispose();
            // The full path is returned, while MDBWriter returns only the file name.
            return System.IO.Path.Combine(dir, fileName + ".xlsx");
        }

        /// <summary>
        /// 设置附加字段数据
        /// </summary>
        /// <param name="fieldName">附加字段名称</param>
        /// <param name="fieldValue">附加字段的值</param>
        public void SetPlusField(string fieldName, string fieldValue)
        {
            // The dictionary is created on first use, and a repeated name keeps its first value.
            if (mPlusFieldInfo == null)
            {
                mPlusFieldInfo = new Dictionary<string, string>();
            }
            if (mPlusFieldInfo.ContainsKey(fieldName) == false)
            { mPlusFieldInfo.Add(fieldName, fieldValue); }
        }

        /// <summary>
        /// 生成XLSX导入模板文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="sheetName">属性表名</param>
        /// <param name="xlsHeader">表头描述</param>
        public void GenerateTemplate(string fileName,string sheetName, DataTable xlsHeader)
        {
            //创建文件
            FileInfo fileinfo = new FileInfo(fileName);
            ExcelPackage excelpackage = null;
            ExcelWorksheet oWS = null;
         
            using (excelpackage= new ExcelPackage(fileinfo))
            {
               oWS = excelpackage.Workbook.Worksheets.Add(sheetName); //添加Sheet   
               int i = 1;
               // Each row of xlsHeader describes one column: Field_Cn gives its header text and
               // FieldType picks its format, so xlsHeader must have both columns.
               foreach(DataRow r in xlsHeader.Rows)
               {
                    //设置表头 
                    oWS.Cells[1, i].Value = r["Field_Cn"].ToString().Trim();
                    oWS.Cells[1, i].Style.Font.Bold = true;//加粗显示
                    oWS.Cells[1, i].Style.Font.Name = "微软雅黑";//字体
                    oWS.Cells[1, i].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;//细边框
                    oWS.Cells[1, i].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                    oWS.Cells[1, i].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    oWS.Cells[1, i].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                    oWS.Cells[1, i].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left; //水平居左
                    oWS.Cells[1, i].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    oWS.Cells[1, i].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(175,238,238));
                    oWS.Cells[1, i].Style.Locked = true;//锁定该单元格
                    // The type check ignores case, so "date" and "Date" also match.
                    if(r["FieldType"].ToString().ToUpper()=="DATE")
                    {
                        // The date format covers rows 2 to 65535 of that column, and only date
                        // columns get AutoFit.
                        oWS.Cells[2, i, 65535, i].Style.Numberformat.Format = "yyyy/M/d"; //设置为日期
                        //自动列宽
                        oWS.Column(i).AutoFit();
                    }

                    i++;
                }
               excelpackage.Save();
                excelpackage.Dispose();
            }
            
        }
    }
}
