// Stand-in for the ADOX COM library (Microsoft ADO Ext. for DDL and Security): only the Catalog
// interface as its interop assembly declares it. MDBWriter creates the class by its COM CLSID, which
// only Windows can do.
namespace ADOX
{
    public interface Catalog
    {
        object Create(string ConnectString);
    }
}
