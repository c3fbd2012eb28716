// Stand-in for the dBASE reader that DBFReader was built against: one field descriptor of a .dbf
// file, read by TDbfTable.
namespace Dbf
{
    public class TDbfField
    {
        private string mName;

        internal TDbfField(string name, int length)
        {
            mName = name;
            Length = length;
        }

        internal int Length { get; private set; }

        public string GetFieldName()
        {
            return mName;
        }
    }
}
