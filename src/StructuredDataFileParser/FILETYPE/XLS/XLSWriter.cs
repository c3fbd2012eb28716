/*
 * Writes a DataTable to a new binary Excel workbook with NPOI's HSSF model, and separately builds
 * a styled header-only template through EPPlus. WriteFile puts the column names in row 0 and every
 * value as text below them, adding any constant columns registered beforehand with SetPlusField.
 * Those registrations stay on the instance and apply to every later WriteFile call.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using LorneMex.StructuredDataFileParser.CORE;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;

namespace LorneMex.StructuredDataFileParser.FILETYPE.XLS
{
    public class XLSWriter : IFileWriter
    {
        /// <summary>
        /// 附加字段信息， 用于填充附加字段的值
        /// </summary>
        private Dictionary<string, string> mPlusFieldInfo;

        /// <summary>
        /// Called before each data row with the 1-based row number, the row total and a status
        /// text; when it is null, no progress is reported.
        /// </summary>
        public ShowProgressHandler ShowProgressHandler { get; set; }

        public string WriteFile(string tablename, string fileName, DataTable table, string dir)
        {
            HSSFWorkbook hssfworkbook = new HSSFWorkbook();

            #region 新建sheet
            ISheet isheet = hssfworkbook.CreateSheet(tablename);
            IRow irRow = isheet.CreateRow(0);

            // 添加附加字段到DataTable
            if (mPlusFieldInfo != null)
            {
                // Works on a copy so the caller's table keeps its own columns; every row gets the
                // same constant value for each extra field.
                table = table.Copy();
                foreach (string plusField in mPlusFieldInfo.Keys)
                {
                    table.Columns.Add(plusField, typeof(string));
                    foreach (DataRow row in table.Rows)
                    {
                        row[plusField] = mPlusFieldInfo[plusField];
                    }
                }
            }

            int icol = 0;
            foreach (DataColumn column in table.Columns)
            {
                ICell icell = irRow.CreateCell(icol);
                icell.SetCellValue(column.ColumnName);
                icol++;
            }

            int totalcount = table.Rows.Count;
            int ircount = 1;
            string tempstr = null;

            foreach (DataRow dr in table.Rows)
            {
                if (ShowProgressHandler != null)
                {
                    ShowProgressHandler(ircount, totalcount, "正在写入");
                }

                IRow irowOut = isheet.CreateRow(ircount);
                icol = 0;
                foreach (DataColumn dc in table.Columns)
                {
                    // Every value is written as a string cell, so numbers and dates are stored as
                    // text, and DBNull becomes empty text.
                    tempstr = dr[icol] == DBNull.Value ? "" : dr[icol].ToString();

                    // 长度大于xls的最大长度，截取一下，不然报错“Maximum length of a string (or char array) exceeded!”
                    tempstr = tempstr.Length >= 32767 ? tempstr.Substring(0, 32766) : tempstr;
                    // Lengths of 32767 or more are cut to 32766, so a 40000-character value keeps
                    // its first 32766 characters.
                    irowOut.CreateCell(icol).SetCellValue(tempstr);
                    icol++;
                }
                ircount++;
            }
            #endregion

            string excelFilename = System.IO.Path.Combine(dir, fileName + ".xls");
            // FileMode.Create replaces any file of the same name in dir; the returned path is dir
            // combined with fileName plus ".xls".
            using (FileStream stream = new FileStream(excelFilename, FileMode.Create))
            {
                hssfworkbook.Write(stream);
            }
            hssfworkbook.Close();
            GC.Collect();

            return excelFilename;
        }

        /// <summary>
        /// 设置附加字段信息，写文件时用于填充附加字段的值。
        /// </summary>
        /// <param name="fieldName">附加字段名称</param>
        /// <param name="fieldValue">附加字段值</param>
        public void SetPlusField(string fieldName, string fieldValue)
        {
            // The dictionary is created on first use; a later call with a name already present is
            // ignored, so the first value set for a name wins.
            if (mPlusFieldInfo == null)
            {
                mPlusFieldInfo = new Dictionary<string, string>();
            }

            if (!mPlusFieldInfo.ContainsKey(fieldName))
            {
                mPlusFieldInfo.Add(fieldName, fieldValue);
            }
        }

        /// <summary>
        /// Expects xlsHeader rows with Field_Cn (header text) and FieldType columns; each row
        /// becomes one styled header cell on row 1, placed left to right. EPPlus writes the Office
        /// Open XML format whatever extension fileName has.
        /// </summary>
        public void GenerateTemplate(string fileName, string sheetName, System.Data.DataTable xlsHeader)
        {
            FileInfo filinfo = new FileInfo(fileName);
            ExcelPackage pkg = null;
            ExcelWorksheet xlSheet = null;
            using (pkg = new ExcelPackage(filinfo))
            {
                xlSheet = pkg.Workbook.Worksheets.Add(sheetName);
                int col = 1;
                foreach (DataRow dr in xlsHeader.Rows)
                {
                    xlSheet.Cells[1, col].Value = dr["Field_Cn"].ToString().Trim();
                    xlSheet.Cells[1, col].Style.Font.Bold = true;
                    xlSheet.Cells[1, col].Style.Font.Name = "微软雅黑";

                    xlSheet.Cells[1, col].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                    xlSheet.Cells[1, col].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                    xlSheet.Cells[1, col].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                    xlSheet.Cells[1, col].Style.Border.Right.Style = ExcelBorderStyle.Thin;

                    xlSheet.Cells[1, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                    /*************添加颜色******************/
                    xlSheet.Cells[1, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    xlSheet.Cells[1, col].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(175, 238, 238));
                    // Locked takes effect only when the sheet is protected, and this method does
                    // not turn protection on.
                    xlSheet.Cells[1, col].Style.Locked = true;
                    // FieldType is compared without regard to case through ToUpper; for DATE, rows
                    // 2 to 65535 of that column get the yyyy/M/d number format.
                    if (dr["FieldType"].ToString().ToUpper() == "DATE")
                    {
                        xlSheet.Cells[2, col, 65535, col].Style.Numberformat.Format = "yyyy/M/d";
                        xlSheet.Column(col).AutoFit();
                    }
                    col++;
                }
                pkg.Save();
                pkg.Dispose();
            }
        }
    }
}
