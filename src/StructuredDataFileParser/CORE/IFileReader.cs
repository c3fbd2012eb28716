/*
 * Defines the base for readers that turn a structured file into DataTables of string values.
 * Callers ask for field names, a whole table, a row range, a row count, or rows in batches through
 * HandlerGetDataCallBack. Default members return null, zero or do nothing, and a subclass
 * overrides what it supports. Subclasses share StandardFieldName to clean header names and set
 * _HaveFieldNameRow while detecting the header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorneMex.StructuredDataFileParser.CORE
{
    public delegate void HandlerGetDataCallBack(DataTable dtRet, bool isOver);
    public delegate void ShowProgressHandler(int cur, int max, string msg);
    public delegate void HandlerShowMessage(string msg);

    /// <summary>
    /// Returns true when the values of a row are accepted as field names; readers test sampled rows
    /// against it to find the header row.
    /// </summary>
    public delegate bool HandlerCheckFieldValid(List<string> fieldList);

    public abstract class IFileReader
    {
        #region 公共的方法
        public virtual List<string> GetFieldList(int tableIndex)
        {
            return null;
        }
        public virtual DataTable GetData(int tableIndex)
        {
            return null;
        }
        public virtual DataTable GetData(int tableIndex, int startRowIndex, int endRowIndex)
        {
            return null;
        }
        public virtual void ReadData(int tableIndex,HandlerGetDataCallBack callback)
        {
            
        }
        public virtual int GetTableRowCount(int tableIndex) { return 0; }

        public HandlerShowMessage ShowMessage { get; set; }

        public virtual List<string> GetTableList()
        {
            return null;
        }

        public object ParamObject { get; set; }
        #endregion
        #region 公共的属性
        /// <summary>
        /// 是否有字段行
        /// </summary>
        public bool HaveFieldNameRow
        {
            get { return _HaveFieldNameRow; }
        }

        public HandlerCheckFieldValid CheckFieldValid { get; set; }
        #endregion
        /// <summary>
        /// 标准化字段命名
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        protected List<string> StandardFieldName(List<string> fields)
        {
            List<string> ret = new List<string>();
            foreach (var item in fields)
            {
                // Strips tabs, line breaks and spaces and turns dots into underscores, so "a b.c"
                // becomes "ab_c"; a name that StringUtil.RemoveAllSymbol reduces to empty becomes
                // UnknowColumn.
                string cur = item.Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace('.','_');
                if(string.IsNullOrEmpty(StringUtil.RemoveAllSymbol(cur)))
                {
                    cur = "UnknowColumn";
                }
                int curNum = 1;
                string curName = cur;
                // Duplicates get the first free numeric suffix: "ab","ab","ab" becomes
                // "ab","ab_1","ab_2", so every returned name is distinct.
                while (ret.Contains(curName))
                {
                    curName = cur + "_" + curNum;
                    curNum++;
                }
                ret.Add(curName);
            }
            return ret;
        }

        /// <summary>
        /// Appends a row holding an empty string in every column of dt.
        /// </summary>
        protected void InsertBlankRow(DataTable dt)
        {
            DataRow row = dt.NewRow();
            foreach (DataColumn dc in dt.Columns)
            {
                row[dc] = "";
            }
            dt.Rows.Add(row);
        }

        /// <summary>
        /// Starts true; CSVReader sets it in GetFieldList according to whether a header row was
        /// found.
        /// </summary>
        protected Boolean _HaveFieldNameRow = true;
    }
}
