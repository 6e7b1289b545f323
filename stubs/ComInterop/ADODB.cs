// Stand-in for the ADODB COM interop, which exists only on Windows: the connection that GaldaVik's
// DataBase hands to the data link dialog, carrying its connection string.
namespace ADODB
{
    public class Connection
    {
        public string ConnectionString { get; set; } = "";
    }
}
