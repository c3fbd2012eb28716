/*
 * Reads legacy binary Excel workbooks through NPOI's HSSF model and turns one sheet into
 * string-typed DataTables for the base reader contract. Every public read reopens the file by
 * path. GetFieldList must come first: it scans the first six rows through the range reader, picks
 * the header row and stores in DataStartRowIndex where data begins. GetData, ReadData and
 * GetTableRowCount each call it before walking rows from that offset. A row counts as data only
 * when some cell within the header's width has text, and numeric text in E notation is rewritten
 * as a plain decimal.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using LorneMex.StructuredDataFileParser.CORE;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace LorneMex.StructuredDataFileParser.FILETYPE.XLS
{
    /// <summary>
    /// Holds no open workbook between calls; the only value in this class carried from one call to
    /// the next is DataStartRowIndex, which the latest GetFieldList call sets.
    /// </summary>
    public class XLSReader : IFileReader
    {
        private string mFileName;

        /// <summary>
        /// 读取文件内容开始的行索引
        /// 有可能文件有抬头，需要抬头下一行开始
        /// </summary>
        private int DataStartRowIndex = 1;
        /// <summary>
        /// Stores the path only; nothing is opened or checked until a read method runs, so a
        /// missing or unreadable file fails there.
        /// </summary>
        public XLSReader(string filename)
        {
            mFileName = filename;
        }


        /// <summary>
        /// Asks for sheet names at index 0, 1, 2 and so on until the workbook throws for an index
        /// past the last sheet. The list therefore holds one name per sheet in workbook order; with
        /// three sheets, indexes 0 to 2 succeed and index 3 ends the loop. These positions are the
        /// tableIndex values the other methods take.
        /// </summary>
        public override List<string> GetTableList()
        {
            List<string> tableList = new List<string>();

            //  table数量，用到时候的时候就知道用什么格式读了.xls  否则 .xlsx
            using (FileStream stream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
            {
                HSSFWorkbook hssfworkbook = new HSSFWorkbook(stream);
                int i = 0;
                while (true)
                {
                    try
                    {
                        tableList.Add(hssfworkbook.GetSheetName(i));
                        i++;
                    }
                    catch
                    { break; }
                }

            }

            GC.Collect();
            return tableList;
        }

        /// <summary>
        /// Decides which of the first six sheet rows is the header and returns its cell texts as
        /// field names through StandardFieldName, or Column0..ColumnN when no row qualifies. It
        /// also sets DataStartRowIndex and _HaveFieldNameRow, which the row readers below depend
        /// on, so every reader calls it first.
        /// </summary>
        public override List<string> GetFieldList(int tableIndex)
        {
            List<string> fieldList = new List<string>();

            #region 提取表头
            //获取 前 6行数据
            DataTable dtTemp = GetData(tableIndex, 0, 5);

            // 验证表头行
            int headerRowIndex = 0;
            bool checkHeaderRow = false;
            // Rows of dtTemp line up one-to-one with sheet rows from FirstRowNum because the range
            // read pads missing and empty rows, so headerRowIndex is the header's offset. For
            // example, two blank title rows followed by a header give headerRowIndex 2 and
            // DataStartRowIndex 3.
            foreach (DataRow row in dtTemp.Rows)
            {
                fieldList.Clear();

                for (int i = 0; i < dtTemp.Columns.Count; i++)
                {
                    // Names are taken from at most the first 100 columns of a header row, while
                    // the generated names further down cover every column of dtTemp.
                    if (i >= 100)
                        break;

                    fieldList.Add(row[dtTemp.Columns[i]].ToString());
                }

                // Without a validator the first row that is not blank is taken as the header, and
                // data starts on the row after it.
                if (CheckFieldValid == null && fieldList.Exists(name => name != ""))
                {
                    checkHeaderRow = true;
                    DataStartRowIndex = headerRowIndex + 1;
                    break;
                }

                // With a validator set, only a row it accepts becomes the header; blank rows and
                // rejected rows are passed over until the six scanned rows run out.
                if (CheckFieldValid?.Invoke(fieldList) == true)
                {
                    checkHeaderRow = true;
                    DataStartRowIndex = headerRowIndex + 1;
                    break;
                }

                fieldList.Clear();
                headerRowIndex++;
            }

            // When no header is found, data is read from the sheet's first row and columns are
            // named by position, one per column of the widest scanned row. A widest row of four
            // cells gives Column0 to Column3.
            if (checkHeaderRow == false)
            {
                DataStartRowIndex = 0;
                int i = 0;
                foreach (DataColumn column in dtTemp.Columns)
                {
                    fieldList.Add("Column" + i.ToString());
                    i += 1;
                }
            }

            #endregion

            // Tells callers whether the names came from the sheet or were generated.
            _HaveFieldNameRow = checkHeaderRow;
            return StandardFieldName(fieldList);
        }

        public override DataTable GetData(int tableIndex)
        {
            return ReadExcelToTableForXLS(tableIndex);
        }

        /// <summary>
        /// Raw positional read of rows startRowIndex..endRowIndex, both inclusive and counted from
        /// the sheet's first row, with no header detection.
        /// </summary>
        public override DataTable GetData(int tableIndex, int startRowIndex, int endRowIndex)
        {
            return ReadExcelToTableForXLS(tableIndex, startRowIndex, endRowIndex);
        }

        /// <summary>
        /// Streams the sheet to callback in batches. The same DataTable is filled, passed with
        /// false each time it reaches 1000 rows, and then cleared, so a callback must copy any rows
        /// it keeps. A final call with true passes the rest, which may be zero rows: 2000 data rows
        /// give two false calls and one true call with an empty table.
        /// </summary>
        public override void ReadData(int tableIndex, HandlerGetDataCallBack callback)
        {
            DataTable fileDataTable = new DataTable();
            List<string> originalFieldList = GetFieldList(tableIndex);

            // With no fields there is nothing to map, and the callback is not called.
            if (originalFieldList.Count == 0)
            {
                return;
            }

            List<int> fieldIndexList = new List<int>();
            int fieldIndex = 0;
            foreach (string field in originalFieldList)
            {
                // Field k is read from sheet column k, so names and cells share the same
                // zero-based position.
                fileDataTable.Columns.Add(field, typeof(string));
                fieldIndexList.Add(fieldIndex);
                ++fieldIndex;
            }

            using (FileStream stream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
            {
                HSSFWorkbook hssfworkbook = new HSSFWorkbook(stream);
                ISheet sheet = hssfworkbook.GetSheetAt(tableIndex);
                for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                {
                    // Rows before FirstRowNum + DataStartRowIndex are the header and anything
                    // above it, and are not read as data.
                    if (i >= sheet.FirstRowNum + DataStartRowIndex)
                    {
                        HSSFRow row = sheet.GetRow(i) as HSSFRow;
                        // Rows the sheet does not store are skipped here, unlike in the range
                        // read, so the output holds only rows with content.
                        if (row != null)
                        {
                            DataRow dataRow = fileDataTable.NewRow();

                            // 防止是空行的标志
                            bool isValidRow = false;

                            foreach (int index in fieldIndexList)
                            {
                                dataRow[index] = GetValueTypeForXLS(row.GetCell(index) as HSSFCell);

                                // A row is kept when at least one cell within the field width has
                                // non-empty text; cells beyond that width are never read.
                                if (dataRow[index] != null && dataRow[index].ToString() != string.Empty)
                                {
                                    isValidRow = true;

                                    // 如果是科学计数，转数值
                                    if (row.GetCell(index).CellType == CellType.Numeric && dataRow[index].ToString().Contains("E"))
                                    {
                                        if (dataRow[index].ToString().Contains("+"))
                                        {
                                            string[] sl = dataRow[index].ToString().Split('+');
                                            if (Convert.ToInt32(sl[1]) > 25)
                                            {
                                                dataRow[index] = sl[0] + "+25";
                                            }
                                        }
                                        dataRow[index] = decimal.Parse(dataRow[index].ToString(), System.Globalization.NumberStyles.Float);
                                    }
                                }
                            }

                            if (isValidRow == true)
                            {
                                fileDataTable.Rows.Add(dataRow);

                                if (fileDataTable.Rows.Count >= 1000)
                                {
                                    callback(fileDataTable, false);
                                    fileDataTable.Rows.Clear();
                                }
                            }
                        }
                    }
                }
                stream.Dispose();
            }

            // Columns always exist at this point, because an empty field list returned earlier, so
            // the closing true call is always made.
            if (fileDataTable.Columns.Count > 0)
            {
                callback(fileDataTable, true);
                fileDataTable.Rows.Clear();
            }

            GC.Collect();
        }

        /// <summary>
        /// 用于Excel导入到数据库DataTable
        /// </summary>
        private DataTable ReadExcelToTableForXLS(int tableIndex)
        {
            // Uses the same row filter and number conversion as ReadData, but collects every kept
            // row in one table. Empty rows and rows not stored in the sheet are dropped, so row k
            // of the result need not be sheet row k.
            DataTable outputData = new DataTable();
            List<string> originalFieldList = GetFieldList(tableIndex);

            if (originalFieldList.Count == 0)
            {
                return outputData;
            }

            List<int> fieldIndexList = new List<int>();
            int fieldIndex = 0;
            foreach (string field in originalFieldList)
            {
                outputData.Columns.Add(field, typeof(string));
                fieldIndexList.Add(fieldIndex);
                ++fieldIndex;
            }

            using (FileStream stream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
            {
                HSSFWorkbook hssfworkbook = new HSSFWorkbook(stream);
                ISheet sheet = hssfworkbook.GetSheetAt(tableIndex);
                for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                {
                    // Row skipping depends on the DataStartRowIndex set by the GetFieldList call
                    // at the top of this method.
                    if (i >= sheet.FirstRowNum + DataStartRowIndex)
                    {
                        HSSFRow row = sheet.GetRow(i) as HSSFRow;
                        if (row != null)
                        {
                            DataRow dataRow = outputData.NewRow();

                            // 防止是空行的标志
                            bool isValidRow = false;

                            foreach (int index in fieldIndexList)
                            {
                                dataRow[index] = GetValueTypeForXLS(row.GetCell(index) as HSSFCell);

                                if (dataRow[index] != null && dataRow[index].ToString() != string.Empty)
                                {
                                    isValidRow = true;

                                    // 如果是科学计数，转数值
                                    if (row.GetCell(index).CellType == CellType.Numeric && dataRow[index].ToString().Contains("E"))
                                    {
                                        if (dataRow[index].ToString().Contains("+"))
                                        {
                                            string[] sl = dataRow[index].ToString().Split('+');
                                            if (Convert.ToInt32(sl[1]) > 25)
                                            {
                                                dataRow[index] = sl[0] + "+25";
                                            }
                                        }
                                        dataRow[index] = decimal.Parse(dataRow[index].ToString(), System.Globalization.NumberStyles.Float);
                                    }
                                }
                            }

                            if (isValidRow == true)
                            {
                                outputData.Rows.Add(dataRow);
                            }
                        }
                    }
                }
            }
            GC.Collect();
            return outputData;
        }


        /// <summary>
        /// Builds the positional table used by header detection. It has columns Column0 up to the
        /// widest row in the range, and one output row per sheet position from FirstRowNum +
        /// startRowIndex up to FirstRowNum + endRowIndex or LastRowNum, whichever comes first.
        /// </summary>
        private DataTable ReadExcelToTableForXLS(int tableIndex, int startRowIndex, int endRowIndex)
        {
            DataTable outputData = new DataTable();
            using (FileStream stream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
            {
                HSSFWorkbook hssfworkbook = new HSSFWorkbook(stream);
                ISheet sheet = hssfworkbook.GetSheetAt(tableIndex);

                // 按最大列数建立DataTable列，解决DataTable列数不对问题
                int cellCnt = 0;
                // LastCellNum is one past the last cell's index, so it equals the number of
                // columns needed; rows whose last cells sit at index 2 and 4 give 5 columns. A row
                // with no cells reports -1 and leaves cellCnt unchanged.
                for (int i = sheet.FirstRowNum + startRowIndex; i <= sheet.FirstRowNum + endRowIndex; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row != null)
                    {
                        if (cellCnt < row.LastCellNum)
                        {
                            cellCnt = row.LastCellNum;
                        }
                    }
                }
                List<int> fieldIndexList = new List<int>();
                for (int i = 0; i < cellCnt; i++)
                {
                    outputData.Columns.Add(new DataColumn("Column" + i.ToString()));
                    fieldIndexList.Add(i);
                }

                // The loop also stops at LastRowNum, so a sheet shorter than the range gives fewer
                // rows: range 0..5 on a two-row sheet yields two rows.
                for (int i = (sheet.FirstRowNum + startRowIndex); i <= sheet.LastRowNum; i++)
                {
                    if (i > (sheet.FirstRowNum + endRowIndex))
                    {
                        break;
                    }

                    HSSFRow row = sheet.GetRow(i) as HSSFRow;
                    if (row == null)
                    {
                        // Missing rows become blank rows, as rows that exist but are blank do, so
                        // row positions still match sheet rows for header detection.
                        InsertBlankRow(outputData);
                        continue;
                    }

                    DataRow dataRow = outputData.NewRow();

                    // 防止是空行
                    bool isValidRow = false;

                    foreach (int j in fieldIndexList)
                    {
                        dataRow[j] = GetValueTypeForXLS(row.GetCell(j) as HSSFCell);

                        if (dataRow[j] != null && dataRow[j].ToString() != string.Empty)
                        {
                            isValidRow = true;

                            // 如果是科学计数，转数值
                            if (row.GetCell(j).CellType == CellType.Numeric && dataRow[j].ToString().Contains("E"))
                            {
                                if (dataRow[j].ToString().Contains("+"))
                                {
                                    string[] sl = dataRow[j].ToString().Split('+');
                                    if (Convert.ToInt32(sl[1]) > 25)
                                    {
                                        dataRow[j] = sl[0] + "+25";
                                    }
                                }
                                dataRow[j] = decimal.Parse(dataRow[j].ToString(), System.Globalization.NumberStyles.Float);
                               
                            }
                        }
                    }

                    // Empty rows are padded in the same way as missing ones, so the output
                    // position still equals the sheet offset.
                    if (isValidRow == true)
                    {
                        outputData.Rows.Add(dataRow);
                    }
                    else
                    {
                        InsertBlankRow(outputData);
                    }
                }
            }
            GC.Collect();
            return outputData;
        }

        /// <summary>
        /// Maps a cell to its raw value: null for a missing or blank cell, bool, double for numbers
        /// (dates arrive as serial numbers), string, and the error code for error cells. Formula
        /// cells reach the default branch and yield the formula text prefixed with '=', not the
        /// computed result.
        /// </summary>
        private object GetValueTypeForXLS(HSSFCell cell)
        {
            if (cell == null)
                return null;

            switch (cell.CellType)
            {
                case CellType.Blank: //BLANK:

                    return null;

                case CellType.Boolean: //BOOLEAN:

                    return cell.BooleanCellValue;

                case CellType.Numeric: //NUMERIC:

                    return cell.NumericCellValue;

                case CellType.String: //STRING:

                    return cell.StringCellValue;

                case CellType.Error: //ERROR:

                    return cell.ErrorCellValue;

                default:

                    return "=" + cell.CellFormula;
            }
        }

        /// <summary>
        /// Counts the rows the full read would keep: stored rows from the data start on that have
        /// non-empty text in at least one of the first fieldList.Count columns. It returns 0 when
        /// no fields are found, and does no number conversion because only the presence of text
        /// matters.
        /// </summary>
        public override int GetTableRowCount(int tableIndex)
        {
            //  过滤空数据行
            List<string> fieldList = GetFieldList(tableIndex);
            if (fieldList.Count == 0)
            {
                return 0;
            }

            int dataNum = 0;

            using (FileStream stream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
            {
                HSSFWorkbook hssfworkbook = new HSSFWorkbook(stream);
                ISheet sheet = hssfworkbook.GetSheetAt(tableIndex);
                for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                {
                    if (i >= sheet.FirstRowNum + DataStartRowIndex)
                    {
                        HSSFRow row = sheet.GetRow(i) as HSSFRow;
                        if (row != null)
                        {
                            bool hasData = false;
                            for (int j = 0; j < fieldList.Count; j++)
                            {
                                object value = GetValueTypeForXLS(row.GetCell(j) as HSSFCell);

                                if (value != null && value.ToString() != string.Empty)
                                {
                                    hasData = true;
                                }
                            }

                            if (hasData)
                            {
                                dataNum++;
                            }
                        }
                    }
                }
            }

            GC.Collect();

            return dataNum;
        }
    }
}
