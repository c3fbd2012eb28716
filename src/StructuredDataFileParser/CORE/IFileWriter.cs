/*
 * Declares the contract for writers that save a DataTable to a file in a directory and return the
 * written path, report progress through ShowProgressHandler, and take an extra field name and
 * value via SetPlusField, plus delegates for running-state and parameter-change notifications.
 */
using System.Data;
namespace LorneMex.StructuredDataFileParser.CORE
{
    public delegate void HandlerSetRunning(bool running);
    public delegate void HandlerParameterChanged(string dealtype, string tgtpath, string filetype, bool addfilenamecol);

    public interface IFileWriter
    {
        /// <summary>
        /// 写文件
        /// </summary>
        /// <param name="fileName"> 文件名称</param>
        /// <param name="table">数据表</param>
        /// <returns>返回文件路径</returns>
        string WriteFile(string tablename,string fileName, DataTable table,string dir);

        /// <summary>
        /// 显示进度事件处理函数
        /// </summary>
        ShowProgressHandler ShowProgressHandler
        {
            get; set;
        }
        void SetPlusField(string fieldName, string fieldValue);
    }
}
