/*
 * Picks a file reader by extension and a writer by format key, and reads legacy Excel workbooks
 * through the Access database engine's OLE DB provider. SelectReader maps a path's extension to a
 * reader. For .xls it first probes the sheet at index 0 and may swap in the XLSX or XLS_OLD reader
 * depending on the error it gets. XLS_OLDReader loads a whole sheet into a DataTable on every
 * call, and its row-range reads, row counts and header probe all filter that full table.
 * GetFieldList records in DataStartRowIndex and _HaveFieldNameRow where data begins, for later
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
//https://archive.codeplex.com/?p=npoi //NPOI frame

namespace LorneMex.StructuredDataFileParser.SELECTOR
{
    public class ReaderSelector
    {
        /// <summary>
        /// Extensions are matched after lowercasing, so "DATA.CSV" gets the CSV reader. Any
        /// extension other than csv, mdb, accdb, db, xls, xlsx, dbf or txt returns null. The path
        /// must not be null, since ToLower is called on it.
        /// </summary>
        public static CORE.IFileReader SelectReader(string file)
        {            
            CORE.IFileReader freader = null;
            if (file.ToLower().EndsWith(".csv"))
            {
                freader = new FILETYPE.CSV.CSVReader(file);
            }
            else if (file.ToLower().EndsWith(".mdb") || file.ToLower().EndsWith(".accdb"))
            {
                freader = new FILETYPE.MDB.MDBReader(file);
            }
            else if (file.ToLower().EndsWith(".db"))
            {
                freader = new FILETYPE.DB.DBReader(file);
            }
            else if (file.ToLower().EndsWith(".xls"))
            {
                freader = new FILETYPE.XLS.XLSReader(file);
                // The probe reads the header rows of the sheet at index 0, so a workbook whose
                // content does not match its .xls extension fails here. An exception whose message
                // matches neither text below is swallowed, and the XLS reader is returned anyway.
                try
                {
                    freader.GetFieldList(0);
                }
                catch (Exception ex)
                {
                    
                    if (ex.Message.IndexOf("The supplied data appears to be in the Office 2007+ XML") >= 0)
                    {
                        freader = new FILETYPE.XLSX.XLSXReader(file);
                    }
                    if (ex.Message.IndexOf("The supplied spreadsheet seems to be Excel 5.0/7.0 (BIFF5) format") >= 0)
                    {
                        freader = new FILETYPE.XLS_OLD.XLS_OLDReader(file);
                    }
                }
            }
            else if (file.ToLower().EndsWith(".xlsx"))
            {
                freader = new FILETYPE.XLSX.XLSXReader(file);
            }
            else if (file.ToLower().EndsWith(".dbf"))
            {
                freader = new FILETYPE.DBF.DBFReader(file);
            }
            else if (file.ToLower().EndsWith(".txt"))
            {
                freader = new FILETYPE.TXT.TXTReader(file);
            }
            return freader;
        }
    }
    public class WriterSelector
    {
        /// <summary>
        /// ext is compared exactly, without a dot and with case: "xlsx" gets a writer, while
        /// ".xlsx" or "XLSX" return null.
        /// </summary>
        public static CORE.IFileWriter SelectWriter(string ext)
        {            
            CORE.IFileWriter fwriter=null;
            if (ext == "mdb")
            {
                fwriter = new FILETYPE.MDB.MDBWriter();
            }
            else if(ext=="db")
            {
                fwriter = new FILETYPE.DB.DBWriter();
            }
            else if (ext=="xlsx")
            {
                    fwriter = new FILETYPE.XLSX.XLSXWriter();
            }
            else if (ext == "xls")
            {
                fwriter = new FILETYPE.XLS.XLSWriter();
            }
            else
            {
                return null;
            }
            return fwriter;
        }
    }
}
namespace LorneMex.StructuredDataFileParser.FILETYPE.XLS_OLD
{
    /// <summary>
    /// Reads .xls sheets through OLE DB rather than NPOI; SelectReader sends files here when the
    /// probe reports a BIFF5 workbook. HDR=NO makes any header row come back as an ordinary data
    /// row.
    /// </summary>
    public class XLS_OLDReader : CORE.IFileReader
    {
        string mFileName;
        /// <summary>
        /// Row where data starts, as set by GetFieldList: 1 when CheckFieldValid is unset, the row
        /// after the accepted header, or 0 when no header was found.
        /// </summary>
        int DataStartRowIndex = 1;

        public XLS_OLDReader(string filename)
        {
            mFileName = filename;
        }
        /// <summary>
        /// Returns the TABLE_NAME of every schema row, including any _FilterDatabase entries that
        /// ReadExcelToTableForXLS skips when counting. Returns null when the schema query yields
        /// nothing or when opening or reading throws.
        /// </summary>
        public override System.Collections.Generic.List<string> GetTableList()
        {
            List<string> sheets = new List<string>();

            OleDbConnection conn = null;
            DataTable dtSheetName = null;

            try
            {
                // prepare the connection to a XLS file   
                conn = new OleDbConnection("Provider=Microsoft.Ace.OleDb.12.0;data source=" + mFileName + ";Extended Properties='Excel 12.0; HDR=NO; IMEX=1'");
                // open the connection   
                conn.Open();
                // retrieve Excel named sheets and put them in a datatable   
                dtSheetName = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                // Nothing in there! Let's return null   
                if (dtSheetName == null)
                {
                    return null;
                }

                // Get every sheet name that the Excel file have and let's put them   
                // into a list   
                foreach (DataRow drSheet in dtSheetName.Rows)
                {
                    sheets.Add(drSheet["TABLE_NAME"].ToString());
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                // close the connection   
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }               
                // clean up    
                if (dtSheetName != null)                    dtSheetName.Dispose();
            }
            System.GC.Collect();
            return sheets;
        } //GetTableList

        /// <summary>
        /// Takes rows 0 to 5 of the sheet (the range is inclusive, so up to six rows) and offers
        /// each row's cell texts, in order, to CheckFieldValid. The first accepted row becomes the
        /// field names, and the result passes through StandardFieldName.
        /// </summary>
        public override System.Collections.Generic.List<string> GetFieldList(int tableIndex)
        {
            List<string> list = new List<string>();

            DataTable dt = GetData(tableIndex,0,5);

            int rowindex = 0;
            bool foundFieldRow = false;
            foreach (DataRow dr in dt.Rows)
            {
                list.Clear();
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // Only the first 100 columns are offered as field names; wider sheets are cut
                    // at 100.
                    if (j >= 100)
                    {
                        break;
                    }
                    list.Add(dr[dt.Columns[j]].ToString());
                }
                // With no validator set, the first row is taken as the header without any check.
                if (CheckFieldValid == null)
                {
                    foundFieldRow = true;
                    DataStartRowIndex = 1;
                    break;
                }
                if (CheckFieldValid(list))
                {
                    foundFieldRow = true;
                    // Example: if the third row (rowindex 2) is accepted, data starts at row 3.
                    DataStartRowIndex = rowindex + 1;
                    break;
                }
                else
                {
                    list.Clear();
                }
                rowindex++;
            }
            if (foundFieldRow == false)
            {
                // List was cleared after the last rejected row, so only generated names remain.
                // Example: three columns give Column0, Column1, Column2.
                DataStartRowIndex = 0;
                int index = 0;
                foreach (System.Data.DataColumn dc in dt.Columns)
                {
                    list.Add("Column"+index.ToString());
                    index++;
                }
            }
            // Also true when CheckFieldValid is unset and the first row was taken unchecked.
            _HaveFieldNameRow = foundFieldRow;
            return StandardFieldName(list);
        }


        public override System.Data.DataTable GetData(int tableIndex)
        {
            return ReadExcelToTableForXLS(tableIndex);
        } //GetData

        public override DataTable GetData(int tableIndex, int startRowIndex, int endRowIndex)
        {
            return ReadExcelToTableForXLS(tableIndex,startRowIndex,endRowIndex);
        }
        /// <summary>
        /// The whole sheet is delivered in a single callback, with true as the second argument.
        /// </summary>
        public override void ReadData(int tableIndex, CORE.HandlerGetDataCallBack callback)
        {
            callback(ReadExcelToTableForXLS(tableIndex), true);
        }

        #region private lib
        /// <summary>   
        /// read xls file to datatable   
        /// </summary>   
        /// <param name="tableIndex"></param>   
        /// <returns></returns>   
        private DataTable ReadExcelToTableForXLS(int tableIndex)
        {
            // this DataTable will hold the data coming from XLS   
            // this is what we will be returning to the calling procedure   
            DataTable dt = new DataTable();

            // Opens a fresh connection and picks a sheet by position, skipping _FilterDatabase
            // entries so they take no index. Example: with Sheet1$, _FilterDatabase and Sheet2$,
            // index 1 selects Sheet2$. If tableIndex is past the end, the loop ends on the last
            // listed name, and that sheet is read.
            OleDbConnection conn = null;
            string theSheetName = "";

            try
            {
                // Let's open the connection to the Excel File
                conn = new OleDbConnection("Provider=Microsoft.Ace.OleDb.12.0;data source=" + mFileName + ";Extended Properties='Excel 12.0; HDR=NO; IMEX=1'");
                // make sure it's open   
                conn.Open();
                // let's retrieve the sheets from Excel   
                dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                // nothing in there... let's return a null DataTable   
                if (dt == null)
                {
                    return dt;
                }
                // now let's get the sheet at the index passed in   
                int tableindex = 0;
                foreach (DataRow drSheet in dt.Rows)
                {
                    theSheetName = drSheet["TABLE_NAME"].ToString();
                    if (theSheetName == "_FilterDatabase")
                    {
                        continue;
                    }
                    if (tableindex == tableIndex)
                    {
                        break;
                    }
                    tableindex++;
                }
                // the return DataTable is then re-set and filled with data   
                // from the XLS file   
                dt = new DataTable();
                // this is my SELECT command   

                OleDbCommand cmd = conn.CreateCommand();

                // Square brackets let sheet names with spaces or a trailing $ form a valid table
                // reference.
                cmd.CommandText = "select * from [" + theSheetName + "]";

                // let's setup our adapter   
                OleDbDataAdapter adptr = new OleDbDataAdapter();

                adptr.SelectCommand = cmd;

                // let's feed our DataTable   
                adptr.Fill(dt);
            }
            catch
            {
                // Rethrows with the original stack, while the finally block still closes the
                // connection.
                throw;
            }
            finally
            {
                // close the connection   
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
                if (dt != null) dt.Dispose();
            }
            System.GC.Collect();
            return dt;
        } //ReadExcelToTableForXLS

        /// <summary>   
        /// read xls file to datatable   
        /// </summary>   
        /// <param name="tableIndex"></param>   
        /// <returns></returns>   
        private DataTable ReadExcelToTableForXLS(int tableIndex, int startRowIndex, int endRowIndex)
        {
            // this DataTable will hold the data coming from XLS   
            // this is what we will be returning to the calling procedure   
            DataTable dt = ReadExcelToTableForXLS(tableIndex);
            // Reads the full sheet, then copies the rows whose index lies from startRowIndex to
            // endRowIndex, both ends included. Counting starts at the sheet's first row, header
            // included, regardless of DataStartRowIndex.
            if (dt == null)
            {
                return null;
            }
            // Clone copies the column layout only, so the loop below must fill every row by column
            // name.
            DataTable dtnew = dt.Clone();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i >= startRowIndex && i <= endRowIndex)
                {
                    DataRow row = dtnew.NewRow();
                    foreach (DataColumn col in dt.Columns)
                    {
                        row[col.ColumnName] = dt.Rows[i][col];
                    }
                    dtnew.Rows.Add(row);
                }
            }

            // The returned table holds its own row copies, so the full table's rows can be
            // dropped.
            dt.Rows.Clear();
            System.GC.Collect();
            return dtnew;
        } //ReadExcelToTableForXLS

        #endregion

        /// <summary>
        /// Counts by reading the whole sheet; with HDR=NO the count includes any header row.
        /// </summary>
        public override int GetTableRowCount(int tableIndex)
        {
            DataTable dt = ReadExcelToTableForXLS(tableIndex);
            if (dt != null)
            {
                return dt.Rows.Count;
            }
            return 0;
        }

    }
}
