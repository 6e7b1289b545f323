/*
 * Opens the data link editor on a new ADODB connection and returns whatever connection string the
 * editor leaves on it.
 */
using ADODB;
using MSDASC;
using System.Threading.Tasks;

namespace GaldaVik
{
    class DataBase
    {
		/// 链接数据库字符串
        public async Task<object> ShowDBConnectionDialog(object input)
		{
			Connection connection = new ADODB.Connection();
			object o = connection;
			DataLinks dataLinks = new DataLinks();
			dataLinks.PromptEdit(ref o);
			return connection.ConnectionString;
		}
    }
}
