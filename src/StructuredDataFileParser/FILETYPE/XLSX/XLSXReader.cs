/*
 * Reads Office Open XML workbooks with NPOI's XSSF model into string-typed DataTables, following
 * the same steps as the binary-format reader. It differs in two ways: formula cells yield their
 * cached raw value, and streamed column names lose their spaces. GetFieldList inspects the first
 * six rows, chooses a header and records the data start in DataStartRowIndex. GetData, ReadData
 * and GetTableRowCount each run it before reading, and each opens the file again by path.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using LorneMex.StructuredDataFileParser.CORE;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace LorneMex.StructuredDataFileParser.FILETYPE.XLSX
{
    /// <summary>
    /// The header choice made by the latest GetFieldList call is kept in DataStartRowIndex and read
    /// by the row loops; no workbook stays open between calls.
    /// </summary>
    public class XLSXReader : IFileReader
    {
        private string mFileName;
        /// <summary>
        /// 读取文件内容开始的行索引
        /// 有可能文件有抬头，需要抬头下一行开始
        /// </summary>
        private int DataStartRowIndex = 1;

        /// <summary>
        /// Keeps only the path; opening and parsing happen inside each read call.
        /// </summary>
        public XLSXReader(string filename)
        {
            mFileName = filename;
        }

        /// <summary>
        /// Returns the header row's texts, taken from the first six rows, or generated names
        /// Column0..ColumnN if no row qualifies, passed through StandardFieldName. It also sets
        /// DataStartRowIndex and _HaveFieldNameRow for the readers that follow.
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
            // dtTemp rows follow sheet positions from FirstRowNum, padding included, so
            // headerRowIndex + 1 is where data starts. A header on the first row gives 1, and a
            // header after one blank row gives 2.
            foreach (DataRow row in dtTemp.Rows)
            {
                fieldList.Clear();

                for (int i = 0; i < dtTemp.Columns.Count; i++)
                {
                    // At most 100 names are taken from a header row.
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

                // A validator, when set, must accept the row; rejected rows are passed over just
                // like blank ones.
                if (CheckFieldValid?.Invoke(fieldList) == true)
                {
                    checkHeaderRow = true;
                    DataStartRowIndex = headerRowIndex + 1;
                    break;
                }

                fieldList.Clear();
                headerRowIndex++;
            }


            // With no header in the six rows, every row from the first is data, and the number of
            // names follows dtTemp's column count.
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

            _HaveFieldNameRow = checkHeaderRow;
            return StandardFieldName(fieldList);
        }

        public override DataTable GetData(int tableIndex)
        {
            return ReadExcelToTableForXLSX(tableIndex);
        }

        /// <summary>
        /// Positional read with no header logic; both indexes are inclusive offsets from the
        /// sheet's first row.
        /// </summary>
        public override DataTable GetData(int tableIndex, int startRowIndex, int endRowIndex)
        {
            return ReadExcelToTableForXLSX(tableIndex, startRowIndex, endRowIndex);
        }

        /// <summary>
        /// Hands rows to callback in chunks of 1000 through one reused table that is cleared after
        /// each false call. A closing call with true follows, carrying the leftover rows, which can
        /// be none: exactly 1000 rows give one false call and an empty true call.
        /// </summary>
        public override void ReadData(int tableIndex, HandlerGetDataCallBack callback)
        {
            DataTable fileDataTable = new DataTable();
            List<string> originalFieldList = GetFieldList(tableIndex);

            if (originalFieldList.Count == 0)
            {
                return;
            }

            List<int> fieldIndexList = new List<int>();
            int fieldIndex = 0;
            foreach (string field in originalFieldList)
            {
                // Spaces are removed from the names only here; GetData keeps the names as
                // GetFieldList returned them.
                fileDataTable.Columns.Add(field.Replace(" ", ""), typeof(string));
                fieldIndexList.Add(fieldIndex);
                ++fieldIndex;
            }

            using (FileStream stream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
            {
                XSSFWorkbook xssfworkbook = new XSSFWorkbook(stream);
                ISheet sheet = xssfworkbook.GetSheetAt(tableIndex);

                for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                {
                    // Skips the header and any rows above it, using the offset the GetFieldList
                    // call above just set.
                    if (i >= sheet.FirstRowNum + DataStartRowIndex)
                    {
                        XSSFRow row = sheet.GetRow(i) as XSSFRow;
                        if (row != null)
                        {
                            DataRow dataRow = fileDataTable.NewRow();

                            // 防止是空行的标志
                            bool isValidRow = false;

                            foreach (int index in fieldIndexList)
                            {
                                dataRow[index] = GetValueTypeForXLSX(row.GetCell(index) as XSSFCell);

                                // The row is kept if any of its first originalFieldList.Count
                                // cells has non-empty text; later cells are ignored.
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

            // This check is always true here, since an empty field list returned early, so the
            // callback always gets the closing call.
            if (fileDataTable.Columns.Count > 0)
            {
                callback(fileDataTable, true);
                fileDataTable.Rows.Clear();
            }

            GC.Collect();
        }

        /// <summary>
        /// Collects sheet names by index until GetSheetName throws past the last sheet; the list
        /// order is the index order used as tableIndex elsewhere.
        /// </summary>
        public override List<string> GetTableList()
        {
            List<string> tableList = new List<string>();

            //  table数量，用到时候的时候就知道用什么格式读了.xls  否则 .xlsx
            using (FileStream stream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
            {
                XSSFWorkbook xssfworkbook = new XSSFWorkbook(stream);
                int i = 0;
                while (true)
                {
                    try
                    {
                        tableList.Add(xssfworkbook.GetSheetName(i));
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
        /// Reads the whole sheet after header detection, with one string column per field. Rows
        /// with no text, or not stored in the sheet, are left out, so output row numbers do not
        /// track sheet rows.
        /// </summary>
        private DataTable ReadExcelToTableForXLSX(int tableIndex)
        {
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
                XSSFWorkbook xssfworkbook = new XSSFWorkbook(stream);
                ISheet sheet = xssfworkbook.GetSheetAt(tableIndex);
                for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                {
                    if (i >= sheet.FirstRowNum + DataStartRowIndex)
                    {
                        XSSFRow row = sheet.GetRow(i) as XSSFRow;
                        if (row != null)
                        {
                            DataRow dataRow = outputData.NewRow();

                            // 防止是空行的标志
                            bool isValidRow = false;

                            foreach (int index in fieldIndexList)
                            {
                                dataRow[index] = GetValueTypeForXLSX(row.GetCell(index) as XSSFCell);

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
        /// Reads raw rows startRowIndex..endRowIndex inclusive as Column0..n, adding blank rows for
        /// missing or empty rows so positions line up during header detection.
        /// </summary>
        private DataTable ReadExcelToTableForXLSX(int tableIndex, int startRowIndex, int endRowIndex)
        {
            DataTable outputData = new DataTable();
            using (FileStream stream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
            {
                XSSFWorkbook xssfworkbook = new XSSFWorkbook(stream);
                ISheet sheet = xssfworkbook.GetSheetAt(tableIndex);

                // 按最大列数建立DataTable列，解决DataTable列数不对问题
                int cellCnt = 0;
                // LastCellNum is one past the last cell's index, so the widest row sets the column
                // count; a row ending at index 3 gives 4 columns, and a row with no cells reports
                // -1 and adds none.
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

                // Reading stops at whichever comes first of LastRowNum and the end index, so a
                // short sheet gives fewer rows than requested.
                for (int i = (sheet.FirstRowNum + startRowIndex); i <= sheet.LastRowNum; i++)
                {
                    if (i > (sheet.FirstRowNum + endRowIndex))
                    {
                        break;
                    }

                    XSSFRow row = sheet.GetRow(i) as XSSFRow;
                    if (row == null)
                    {
                        InsertBlankRow(outputData);
                        continue;
                    }

                    DataRow dataRow = outputData.NewRow();

                    // 防止是空行
                    bool isValidRow = false;

                    foreach (int j in fieldIndexList)
                    {
                        dataRow[j] = GetValueTypeForXLSX(row.GetCell(j) as XSSFCell);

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

                    // Rows without text are still padded in, so each output position stays equal
                    // to its sheet offset.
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
        /// Converts a cell to a plain value: null for a missing or blank cell, bool, double for
        /// numbers and dates, string, and the error code for error cells. For a formula cell it
        /// returns the cached raw value stored in the file rather than the formula. Any other cell
        /// type reaches the default branch and returns '=' plus the formula text.
        /// </summary>
        private static object GetValueTypeForXLSX(XSSFCell cell)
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
                case CellType.Formula: //FORMULA:
                    return cell.GetRawValue();

                default:
                    //因为格式不支持的数据类型改成 "=公式"
                    return "=" + cell.CellFormula;
            }
        }

        /// <summary>
        /// Returns how many stored rows after the header have non-empty text within the field
        /// width, which are the same rows GetData(tableIndex) keeps; it returns 0 when there are no
        /// fields.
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
                XSSFWorkbook xssfworkbook = new XSSFWorkbook(stream);
                ISheet sheet = xssfworkbook.GetSheetAt(tableIndex);
                for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                {
                    if (i >= sheet.FirstRowNum + DataStartRowIndex)
                    {
                        XSSFRow row = sheet.GetRow(i) as XSSFRow;
                        if (row != null)
                        {
                            bool hasData = false;
                            // Only presence matters here, so no number conversion is done and the
                            // loop does not stop at the first non-empty cell.
                            for (int j = 0; j < fieldList.Count; j++)
                            {
                                object value = GetValueTypeForXLSX(row.GetCell(j) as XSSFCell);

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
