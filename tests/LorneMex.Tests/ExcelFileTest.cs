/*
 * Writes the fruit table with XLSWriter and XLSXWriter and reads it back with XLSReader and
 * XLSXReader. It also builds titled sheets directly with NPOI to check header detection and the
 * output of large numbers. Finally, it opens the generated header templates with EPPlus to check
 * their text and styling.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using LorneMex.StructuredDataFileParser.CORE;
using LorneMex.StructuredDataFileParser.FILETYPE.XLS;
using LorneMex.StructuredDataFileParser.FILETYPE.XLSX;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Xunit;

namespace LorneMex.Tests
{
    public class ExcelFileTest : TempFolderTest
    {
        /// <summary>
        /// Row 0 of the written sheet is the header, so GetData(0, 2, 3) counts rows from 0 and
        /// yields pear and plum.
        /// </summary>
        private static void ReadsTheWrittenSheet(IFileReader reader, List<string> fields)
        {
            Assert.Equal(new List<string> { "fruit" }, reader.GetTableList());
            Assert.Equal(fields, reader.GetFieldList(0));
            DataTable table = reader.GetData(0);
            Assert.Equal(fields, DataFiles.Names(table));
            Assert.Equal(new List<string> { "apple", "pear", "plum" }, DataFiles.Column(table, 0));
            Assert.Equal(new List<string> { "pear", "plum" }, DataFiles.Column(reader.GetData(0, 2, 3), 0));
            Assert.Equal(3, reader.GetTableRowCount(0));
            Assert.Equal(new List<int> { 3 }, DataFiles.Batches(reader));
        }

        [Fact]
        public void WritesAndReadsXlsWithAPlusField()
        {
            XLSWriter writer = new XLSWriter();
            writer.SetPlusField("source", "shop 1");
            DataTable table = DataFiles.Fruit();
            // The same file is written twice, yet one fruit sheet with three rows is expected, so
            // a second write replaces the sheet rather than appending to it.
            writer.WriteFile("fruit", "fruit", table, mDir);
            string file = writer.WriteFile("fruit", "fruit", table, mDir);

            Assert.Equal(Path.Combine(mDir, "fruit.xls"), file);
            // The plus field goes only into the file, and the caller's table keeps its two
            // columns.
            Assert.Equal(2, table.Columns.Count);
            ReadsTheWrittenSheet(new XLSReader(file), new List<string> { "name", "qty", "source" });
        }

        [Fact]
        public void WritesAndReadsXlsxWithAPlusField()
        {
            XLSXWriter writer = new XLSXWriter();
            writer.SetPlusField("source", "shop 1");
            DataTable table = DataFiles.Fruit();
            // The first write goes to first.xlsx, so only the second write lands in fruit.xlsx.
            writer.WriteFile("fruit", "first", table, mDir);
            string file = writer.WriteFile("fruit", "fruit", table, mDir);

            ReadsTheWrittenSheet(new XLSXReader(file), new List<string> { "name", "qty", "source" });
            // Every row is expected to carry the plus field value in column 2.
            Assert.Equal(new List<string> { "shop 1", "shop 1", "shop 1" }, DataFiles.Column(new XLSXReader(file).GetData(0), 2));
        }

        [Fact]
        public void FindsATitledHeaderAndExpandsLargeNumbers()
        {
            foreach (IWorkbook book in new IWorkbook[] { new HSSFWorkbook(), new XSSFWorkbook() })
            {
                ISheet sheet = book.CreateSheet("report");
                // Row 7 exists but is empty, and the rows before it are absent. Row 8 is a title,
                // row 9 the header and row 10 the only data row.
                sheet.CreateRow(7);
                sheet.CreateRow(8).CreateCell(0).SetCellValue("Yearly report");
                sheet.CreateRow(9).CreateCell(0).SetCellValue("name");
                sheet.GetRow(9).CreateCell(1).SetCellValue("amount");
                sheet.CreateRow(10).CreateCell(0).SetCellValue("big");
                // 1.5E+20 is expected back written out in full digits, not in exponent form.
                sheet.GetRow(10).CreateCell(1).SetCellValue(1.5E+20);
                string file = Path.Combine(mDir, book is HSSFWorkbook ? "report.xls" : "report.xlsx");
                using (FileStream stream = File.Create(file))
                {
                    book.Write(stream);
                }
                IFileReader reader = book is HSSFWorkbook ? new XLSReader(file) : new XLSXReader(file);
                reader.CheckFieldValid = fields => fields.Contains("amount");

                Assert.Equal(new List<string> { "name", "amount" }, reader.GetFieldList(0));
                DataTable table = reader.GetData(0);
                Assert.Single(table.Rows);
                Assert.Equal("150000000000000000000", table.Rows[0]["amount"]);

                // With no check, the title becomes the header, with its space dropped. The data is
                // then the name row and the big row, two rows in all.
                reader.CheckFieldValid = null;
                Assert.Equal("Yearlyreport", reader.GetFieldList(0)[0]);
                Assert.Equal(2, reader.GetData(0).Rows.Count);
            }
        }

        [Fact]
        public void GeneratesStyledTemplates()
        {
            // Field_Cn lists each template column and FieldType its type. The trailing space in
            // "Name " is expected to be trimmed in the header cell.
            DataTable header = new DataTable();
            header.Columns.Add("Field_Cn");
            header.Columns.Add("FieldType");
            header.Rows.Add("Name ", "TEXT");
            header.Rows.Add("Born", "date");
            string xls = Path.Combine(mDir, "xls-template.xlsx");
            string xlsx = Path.Combine(mDir, "xlsx-template.xlsx");
            // Both templates are saved to .xlsx paths and both are opened with EPPlus, so
            // XLSWriter's template is expected to be an Open XML workbook too.
            new XLSWriter().GenerateTemplate(xls, "import", header);
            new XLSXWriter().GenerateTemplate(xlsx, "import", header);

            foreach (string file in new[] { xls, xlsx })
            {
                using (ExcelPackage package = new ExcelPackage(new FileInfo(file)))
                {
                    ExcelWorksheet sheet = package.Workbook.Worksheets["import"];
                    Assert.Equal("Name", sheet.Cells[1, 1].Value);
                    Assert.Equal("Born", sheet.Cells[1, 2].Value);
                    Assert.Null(sheet.Cells[1, 3].Value);
                    Assert.True(sheet.Cells[1, 2].Style.Font.Bold);
                    Assert.Equal(ExcelFillStyle.Solid, sheet.Cells[1, 1].Style.Fill.PatternType);
                    Assert.Equal("FFAFEEEE", sheet.Cells[1, 1].Style.Fill.BackgroundColor.Rgb);
                    // On the first data row, the column typed date gets the yyyy/M/d format and
                    // the TEXT column does not.
                    Assert.Equal("yyyy/M/d", sheet.Cells[2, 2].Style.Numberformat.Format);
                    Assert.NotEqual("yyyy/M/d", sheet.Cells[2, 1].Style.Numberformat.Format);
                }
            }
        }
    }
}
