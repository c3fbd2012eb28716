/*
 * Reads delimited text files into string-typed DataTables and detects a file's text encoding. The
 * delimiter (comma, tab or quote pairs) is picked from the first line this instance reads and then
 * kept, and lines with too few fields are joined until a full record forms. GetFieldList reads the
 * first three records to find a header row and sets DataStartRowIndex. The full-table methods
 * GetData, ReadData and GetTableRowCount call it first, so the column names and that index are
 * known before data is read. Row positions count complete records, not physical lines.
 */
using LorneMex.StructuredDataFileParser.CORE;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LorneMex.StructuredDataFileParser.FILETYPE.TXT
{
    public class TXTReader : IFileReader
    {
        /// <summary>
        /// 数据文件
        /// </summary>
        string mFileName;

        /// <summary>
        /// 数据起始行索引
        /// </summary>
        int DataStartRowIndex = 1;
        /// <summary>
        /// Holds the text of lines that gave too few fields, joined without separators, until
        /// enough fields form; it is cleared when a line or joined text completes a record and
        /// otherwise kept across calls.
        /// </summary>
        string mLine = "";
        /// <summary>
        /// Stays empty until GetLineValues first runs; after that it holds ",", a tab or a double
        /// quote for the life of the instance, and every later read uses it.
        /// </summary>
        string mColDelimiter = "";
        /// <summary>
        /// A field in quote mode: the text between a pair of double quotes.
        /// </summary>
        static readonly Regex mQuotedField = new Regex("\"([^\"]*)\"", RegexOptions.Singleline);
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="filename">数据文件</param>
        public TXTReader(string filename)
        {
            // No file is read here; the encoding and the delimiter are found on the first read.
            mFileName = filename;
        }
        /// <summary>
        /// 获取数据源表列表,如果返回:null表示数据源不支持列表
        /// </summary>
        /// <returns></returns>
        public override List<string> GetTableList()
        {
            return null;
        }

        /// <summary>
        /// 获取字段列名
        /// </summary>
        /// <param name="tableIndex">表序号</param>
        /// <returns></returns>
        public override List<string> GetFieldList(int tableIndex)
        {
            List<string> fieldname = new List<string>();
            //系统读取文件
            DataTable oTable = GetData(tableIndex, 0, 2);
            int rowidx = 0;
            bool ok = false;
            foreach (DataRow r in oTable.Rows)
            {
                fieldname.Clear();
                foreach (DataColumn col in oTable.Columns)
                {
                    fieldname.Add(r[col].ToString());
                }
                // Without a check, the first record is taken as the header and data starts at
                // record 1.
                if (CheckFieldValid == null)
                {
                    //不判断,默认
                    ok = true;
                    DataStartRowIndex = 1;
                    break;
                }

                // With a check, the first of the three records that it accepts is the header, and
                // data starts right after it: a match at record 1 gives DataStartRowIndex 2.
                if (CheckFieldValid(fieldname) == true)
                {
                    ok = true;
                    DataStartRowIndex = rowidx + 1;
                    break;
                }
                // Clearing here leaves the list empty when no record passes, so the generated
                // names below are not appended to rejected values.
                fieldname.Clear();
                rowidx++;
            }
            // When no record passes, every record is data and names are generated from the column
            // count of the range read: three fields give Column0, Column1 and Column2.
            if (ok == false)
            {
                DataStartRowIndex = 0;
                //如果没有字段名行则自动生成
                int colidx = 0;
                foreach (DataColumn col in oTable.Columns)
                {
                    fieldname.Add("Column" + colidx.ToString());
                    colidx++;
                }
            }
            _HaveFieldNameRow = ok;
            // The names returned here are the ones the data methods create as columns.
            return StandardFieldName(fieldname);
        }
        /// <summary>
        /// 遍历所有数据
        /// </summary>       
        public override DataTable GetData(int tableIndex)
        {
            // Lines are read with ReadLine, which ends a line at "\r", "\n" or "\r\n".
            return GetData_ReadLine(tableIndex);
        }
        private DataTable GetData_ReadChar(int tableIndex)
        {
            DataTable table = new DataTable();
            // GetFieldList runs first so that DataStartRowIndex and the column count are set
            // before the file is read again from its start.
            List<string> fieldName = GetFieldList(tableIndex);

            if (fieldName.Count > 0)
            {
                //创建列
                foreach (string n in fieldName)
                {
                    table.Columns.Add(n, typeof(System.String));
                }
            }
            List<string> vals = new List<string>();
            using (StreamReader sr = new StreamReader(mFileName, EncodingType.GetType(mFileName)))
            {
                StringBuilder sb = new StringBuilder("");
                int rowidx = 0;
                while (sr.Peek() >= 0)
                {
                    char c = (char)sr.Read();
                    sb.Append(c.ToString());
                    // Only "\r\n" ends a line here, so text after the last "\r\n" is not
                    // processed.
                    if (sb.ToString().EndsWith("\r\n"))
                    {
                        string line = sb.ToString();
                        line = line.Substring(0, line.Length - 2);
                        vals = GetLineValues(line, fieldName.Count);
                        // Short records are skipped and do not advance rowidx.
                        if (vals.Count >= fieldName.Count)
                        {
                            if (rowidx >= DataStartRowIndex)
                            {
                                DataRow row = table.NewRow();
                                for (int i = 0; i < fieldName.Count; i++)
                                {
                                    row[i] = vals[i];
                                }
                                table.Rows.Add(row);
                            }
                            rowidx++;
                        }
                        sb = new StringBuilder("");
                    }
                }
                GC.Collect();
            }
            return table;
        }

        private DataTable GetData_ReadLine(int tableIndex)
        {
            DataTable table = new DataTable();
            // GetFieldList runs first and sets the columns and DataStartRowIndex used below.
            List<string> fieldName = GetFieldList(tableIndex);

            if (fieldName.Count > 0)
            {
                //创建列
                foreach (string n in fieldName)
                {
                    table.Columns.Add(n, typeof(System.String));
                }
            }
            List<string> vals = new List<string>();
            using (StreamReader sr = new StreamReader(mFileName, EncodingType.GetType(mFileName)))
            {
                string line = sr.ReadLine();
                int rowidx = 0;
                while (line != null)
                {
                    // GetLineValues may return an empty list while it joins broken lines, so one
                    // record can span several physical lines, and rowidx counts records.
                    vals = GetLineValues(line, fieldName.Count);
                    // Records that come back short are skipped and do not advance rowidx; longer
                    // ones are cut to the field count.
                    if (vals.Count >= fieldName.Count)
                    {
                        // Records before DataStartRowIndex, that is the header and any rows above
                        // it, are not stored.
                        if (rowidx >= DataStartRowIndex)
                        {
                            DataRow row = table.NewRow();
                            for (int i = 0; i < fieldName.Count; i++)
                            {
                                row[i] = vals[i];
                            }
                            table.Rows.Add(row);
                        }
                        rowidx++;
                    }
                    line = sr.ReadLine();
                }
                GC.Collect();
            }
            return table;
        }

        /// <summary>
        /// 获取指定行的数据
        /// </summary>
        /// <param name="tableIndex">表序号</param>
        /// <param name="startRowIndex">开始行序号</param>
        /// <param name="endRowIndex">结束行序号</param>
        /// <returns></returns>
        public override DataTable GetData(int tableIndex, int startRowIndex, int endRowIndex)
        {
            // Unlike GetData(tableIndex), this does not call GetFieldList, so columns are named
            // Column0, Column1 and so on, and a header row counts as row 0 like any other.
            return GetData_ReadLine(tableIndex, startRowIndex, endRowIndex);
        }

        private DataTable GetData_ReadChar(int tableIndex, int startRowIndex, int endRowIndex)
        {
            DataTable table = new DataTable();
            
            int fieldCount = 0;
            List<string> vals = new List<string>();
            using (StreamReader sr = new StreamReader(mFileName, EncodingType.GetType(mFileName)))
            {
                int rowidx = 0;
                StringBuilder sb = new StringBuilder("");
                while (sr.Peek() >= 0)
                {
                    // The range is zero-based and inclusive; reading stops once the record after
                    // endRowIndex is reached.
                    if (rowidx > endRowIndex)
                    {
                        break;
                    }
                    char c = (char)sr.Read();
                    sb.Append(c.ToString());
                    if (sb.ToString().EndsWith("\r\n"))
                    {
                        string line = sb.ToString();
                        line = line.Substring(0, line.Length - 2);
                        // fieldCount is 0 on the first line, so GetLineValues takes that line's own
                        // field count, and that line fixes the column count for the rest of the
                        // file.
                        vals = GetLineValues(line, fieldCount);
                        if (fieldCount == 0)
                        {
                            //创建列
                            int colidx = 0;
                            foreach (string n in vals)
                            {
                                table.Columns.Add("Column" + colidx.ToString(), typeof(System.String));
                                colidx++;
                            }
                            fieldCount = vals.Count;
                        }
                        if (vals.Count >= fieldCount)
                        {
                            if (rowidx >= startRowIndex)
                            {
                                DataRow row = table.NewRow();
                                for (int i = 0; i < fieldCount; i++)
                                {
                                    row[i] = vals[i];
                                }
                                table.Rows.Add(row);
                            }
                            rowidx++;
                        }
                        sb = new StringBuilder("");
                    }
                }
                GC.Collect();
            }
            return table;
        }

        private DataTable GetData_ReadLine(int tableIndex, int startRowIndex, int endRowIndex)
        {
            DataTable table = new DataTable();
            int fieldCount = 0;
            List<string> vals = new List<string>();
            using (StreamReader sr = new StreamReader(mFileName, EncodingType.GetType(mFileName)))
            {
                int rowidx = 0;               
                string line = sr.ReadLine();
                while (line != null)
                {
                    // The check runs before the next line is parsed, so for start 0 and end 2 the
                    // loop ends as soon as three records are stored and the rest of the file is
                    // left unparsed.
                    if (rowidx > endRowIndex)
                    {
                        break;
                    }                   
                   
                    // A first line "a,b,c" gives fieldCount 3 and columns Column0 to Column2, and
                    // later lines with two fields are held for joining.
                    vals = GetLineValues(line, fieldCount);
                    if (fieldCount == 0)
                    {
                        //创建列
                        int colidx = 0;
                        foreach (string n in vals)
                        {
                            table.Columns.Add("Column" + colidx.ToString(), typeof(System.String));
                            colidx++;
                        }
                        fieldCount = vals.Count;
                    }
                    if (vals.Count >= fieldCount)
                    {
                        // Records before startRowIndex are counted but not stored.
                        if (rowidx >= startRowIndex)
                        {
                            DataRow row = table.NewRow();
                            for (int i = 0; i < fieldCount; i++)
                            {
                                row[i] = vals[i];
                            }
                            table.Rows.Add(row);
                        }
                        rowidx++;
                    }
                    line = sr.ReadLine();
                }
                GC.Collect();
            }
            return table;
        }
        /// <summary>
        /// 数据读取
        /// </summary>
        /// <param name="tableIndex">表序号</param>
        /// <param name="callback">回调函数</param>
        public override void ReadData(int tableIndex, HandlerGetDataCallBack callback)
        {
            ReadData_ReadLine(tableIndex, callback);
        }
        private void ReadData_ReadChar(int tableIndex, HandlerGetDataCallBack callback)
        {
            DataTable table = new DataTable();
            // The column names and DataStartRowIndex come from GetFieldList, as in GetData.
            List<string> fieldName = GetFieldList(tableIndex);

            if (fieldName.Count > 0)
            {
                //创建列
                foreach (string n in fieldName)
                {
                    table.Columns.Add(n, typeof(System.String));
                }
            }
            List<string> vals = new List<string>();
            using (StreamReader sr = new StreamReader(mFileName, EncodingType.GetType(mFileName)))
            {
                StringBuilder sb = new StringBuilder("");
                int rowidx = 0;
                while (sr.Peek() >= 0)
                {
                    char c = (char)sr.Read();
                    sb.Append(c.ToString());
                    if (sb.ToString().EndsWith("\r\n"))
                    {
                        string line = sb.ToString();
                        line = line.Substring(0, line.Length - 2);
                        vals = GetLineValues(line, fieldName.Count);
                        if (vals.Count >= fieldName.Count)
                        {
                            if (rowidx >= DataStartRowIndex)
                            {
                                DataRow row = table.NewRow();
                                for (int i = 0; i < fieldName.Count; i++)
                                {
                                    row[i] = vals[i];
                                }
                                table.Rows.Add(row);
                                //以万行为节点，进行数据的读取
                                if (table.Rows.Count >= 10000)
                                {
                                    callback(table, false);
                                    table.Rows.Clear();
                                }
                            }
                            rowidx++;
                        }
                        sb.Clear();
                    }
                }
                // A final call with true is made whenever columns exist, even if no rows are left.
                if (table.Columns.Count > 0)
                {
                    callback(table, true);
                    table.Rows.Clear();
                }
                GC.Collect();
            }
        }

        private void ReadData_ReadLine(int tableIndex, HandlerGetDataCallBack callback)
        {
            DataTable table = new DataTable();
            List<string> fieldName = GetFieldList(tableIndex);

            if (fieldName.Count > 0)
            {
                //创建列
                foreach (string n in fieldName)
                {
                    table.Columns.Add(n, typeof(System.String));
                }
            }
            List<string> vals = new List<string>();
            using (StreamReader sr = new StreamReader(mFileName, EncodingType.GetType(mFileName)))
            {
                string line = sr.ReadLine();
                int rowidx = 0;
                while (line != null)
                {
                    vals = GetLineValues(line, fieldName.Count);
                    if (vals.Count >= fieldName.Count)
                    {
                        if (rowidx >= DataStartRowIndex)
                        {
                            DataRow row = table.NewRow();
                            for (int i = 0; i < fieldName.Count; i++)
                            {
                                row[i] = vals[i];
                            }
                            table.Rows.Add(row);
                            //以万行为节点，进行数据的读取
                            if (table.Rows.Count >= 10000)
                            {
                                callback(table, false);
                                table.Rows.Clear();
                            }
                        }
                        rowidx++;
                    }
                    line = sr.ReadLine();
                }
                // The call with true comes whenever columns exist, even with no rows left: a file
                // of exactly 10000 data rows gives one full block and then an empty final one.
                if (table.Columns.Count > 0)
                {
                    callback(table, true);
                    table.Rows.Clear();
                }
                GC.Collect();
            }
        }

        /// <summary>
        /// 导入文本文件时处理引号的问题
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private List<string> GetLineValues(string line, int colCnt)
        {
            // Detection runs on the first line this instance parses, which is the first line of
            // the file when GetFieldList reads first.
            if (string.IsNullOrEmpty(mColDelimiter))
            {
                //统计列的分隔符
                if (StatCharCount(line, ',') > StatCharCount(line, '\t'))
                {
                    mColDelimiter = ",";
                }
                else
                {
                    mColDelimiter = '\t'.ToString();
                }
                // Quote mode is chosen when the delimiter appears less than half as often as
                // double quotes. "a" "b" "c" has six quotes and no commas or tabs, and 0 < 3 picks
                // quote mode. a,"b",c has two commas and two quotes, and 2 < 1 is false, so the
                // comma stays.
                if (StatCharCount(line, mColDelimiter[0]) < StatCharCount(line, '"') / 2)
                {
                    mColDelimiter = "\"";
                }
            }
            List<string> cols = new List<string>();
            if (mColDelimiter != "\"")
            {
                // This is a plain split, so a delimiter inside quotes still splits the field.
                cols = line.Split(new string[] { mColDelimiter }, StringSplitOptions.None).ToList<string>();
            }
            else
            {
                // Text outside quote pairs, such as separators, is dropped, and each pair's
                // content becomes one field.
                foreach (Match m in mQuotedField.Matches(line))
                {
                    cols.Add(m.Groups[1].Value.Trim());
                }
            }
            if (colCnt == 0)
            {
                // A count of 0 means the line's own field count is expected, so such a line always
                // counts as complete.
                colCnt = cols.Count;
            }
            // Example with three expected fields: "a,b" gives two, so it is held in mLine and an
            // empty list is returned. The next line "x,c" makes mLine "a,bx,c", which splits into
            // a, bx and c.
            if (cols.Count < colCnt)
            {
                // The pieces are joined with nothing between them, so a line break inside a field
                // is lost. In quote mode the joined text is read by quote pairs, as a line is.
                mLine += line;
                cols = mColDelimiter != "\"" ? mLine.Split(new string[] { mColDelimiter }, StringSplitOptions.None).ToList<string>() : mQuotedField.Matches(mLine).Select(m => m.Groups[1].Value).ToList();
                if (cols.Count >= colCnt)
                {
                    if (ShowMessage != null)
                    {
                        // The joined text is reported through ShowMessage when that handler is
                        // set.
                        ShowMessage("文件有串行\r\n" + mLine);
                    }
                    mLine = "";
                    // Joined fields are trimmed of spaces but keep any surrounding quotes, unlike
                    // fields on the path below.
                    for (int i = 0; i < cols.Count; i++)
                    {
                        cols[i] = cols[i].Trim();
                    }
                    return cols.ToList<string>();
                }
                else
                {
                    return new List<string>();
                }
            }
            else
            {
                // A line that is complete on its own clears mLine, including any pieces held from
                // earlier short lines.
                mLine = "";
                List<string> ret = new List<string>();
                foreach (string v in cols)
                {
                    // Only a field that both starts and ends with a quote is unwrapped, and Trim
                    // removes every leading and trailing quote, so ""x"" becomes x. Fields on this
                    // path are not trimmed of spaces.
                    if (v.StartsWith("\"") && v.EndsWith("\""))
                    {
                        ret.Add(v.Trim('"'));
                    }
                    else
                    {
                        ret.Add(v);
                    }
                }
                return ret;
            }
        }

        private int StatCharCount(string src, char chr)
        {
            int cnt = 0;
            for (int i = 0; i < src.Length; i++)
            {
                if (src[i] == chr)
                {
                    cnt++;
                }
            }
            return cnt;
        }
        /// <summary>
        /// 获取数据表总行数
        /// </summary>
        /// <param name="tableIndex"></param>
        /// <returns></returns>
        public override int GetTableRowCount(int tableIndex)
        {
            // GetFieldList runs first to set DataStartRowIndex; if it yields no field names, 0 is
            // returned without reading further.
            List<string> fieldName = GetFieldList(tableIndex);
            if (fieldName.Count == 0)
            {
                return 0;
            }

            int cnt = 0;

            List<string> vals = new List<string>();
            using (StreamReader sr = new StreamReader(mFileName, EncodingType.GetType(mFileName)))
            {
                string line = sr.ReadLine();
                int rowidx = 0;
                while (line != null)
                {
                    // Records are counted with the same rules GetData uses: short lines are
                    // joined, and rows before DataStartRowIndex are left out.
                    vals = GetLineValues(line, fieldName.Count);
                    if (vals.Count >= fieldName.Count)
                    {
                        if (rowidx >= DataStartRowIndex)
                        {
                            cnt++;
                        }
                        rowidx++;
                    }
                    line = sr.ReadLine();
                }
                GC.Collect();
            }
            return cnt;
        }
    }
    /// <summary>
    /// Picks a text encoding from a file's bytes; every reader above opens its file with the
    /// result.
    /// </summary>
    public class EncodingType
    {
        /// <summary>
        /// 通过给定的文件，判断文件的编码类型
        /// </summary>
        /// <param name="FILE_NAME">文件名</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetType(string FILE_NAME)
        {
            using System.IO.FileStream fs = new System.IO.FileStream(FILE_NAME, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.Text.Encoding r = GetType(fs);
            fs.Close();
            return r;
        }
        public static System.Text.Encoding GetType(System.IO.FileStream fs)
        {
            // Encoding.Default is the result when none of the tests below matches.
            System.Text.Encoding reVal = System.Text.Encoding.Default;

            System.IO.BinaryReader r = new System.IO.BinaryReader(fs, System.Text.Encoding.Default);
            int i;
            byte[] ss = null;
            try
            {
                // The whole file is read into memory. A length above int.MaxValue fails the parse
                // and leaves i at 0, so no bytes are read.
                int.TryParse(fs.Length.ToString(), out i);
                ss = r.ReadBytes(i);
            }
            catch (Exception)
            {
                ss = r.ReadBytes(1024);
            }
            // Bytes that form valid UTF-8, which includes plain ASCII, count as UTF-8 with or
            // without a BOM. An empty array also passes, so the index checks are not reached for
            // an empty file.
            if (IsUTF8Bytes(ss) || (ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
            {
                reVal = System.Text.Encoding.UTF8;
            }
            else if (ss[0] == 0xFE && ss[1] == 0xFF && ss[2] == 0x00)
            {
                reVal = System.Text.Encoding.BigEndianUnicode;
            }
            else if (ss[0] == 0xFF && ss[1] == 0xFE && ss[2] == 0x41)
            {
                reVal = System.Text.Encoding.Unicode;
            }
            r.Close();
            return reVal;

        }

        /// <summary>
        /// 判断是否是不带 BOM 的 UTF8 格式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool IsUTF8Bytes(byte[] data)
        {
            // Number of bytes still expected in the current sequence, counting the byte being
            // read; 1 means the next byte must start a new character.
            int charByteCounter = 1; //计算当前正分析的字符应还有的字节数
            byte curByte; //当前分析的字节.
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    // Bytes below 0x80 are single-byte characters and need no further check.
                    if (curByte >= 0x80)
                    {
                        //判断当前
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始 如:110XXXXX...........1111110X　
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    charByteCounter--;
                }
            }
            if (charByteCounter > 1)
            {
                // A file that ends inside a multi-byte sequence is not UTF-8.
                return false;
            }
            return true;
        }
    }
}
