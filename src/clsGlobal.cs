/*
 * Holds process-wide static settings: a shared connection for clsBizman, a connection string that
 * each clsFlight uses for its own connection, and station, user, computer and Mac values that
 * start empty until set.
 */
using System.Windows.Forms;
using System.Data.SqlClient;

namespace OAP
{
    public class clsGlobal
    {
        public clsGlobal()
        {
            
        }

        /// <summary>
        /// Created on the first use of clsGlobal. If EncDec.Decrypt throws there, every later
        /// access to clsGlobal throws as well.
        /// </summary>
        public static SqlConnection bizman = new SqlConnection(EncDec.Decrypt("L2JktVRIe/+TzNNbSIH7wCdmllNy+U+P8ucoDcf/hy+ni/ytKxzwy4amQCZLC+wbVfyI/54Q7AMXV7lPwk7qOa9tm2miP7uMfpW00Uu+kU15Obkydd2yWLKI15+48Ma1", "<EncryptionKey>"));
        public static string BaseStation = string.Empty;
        public static string UserId = string.Empty;
        public static string Computer = string.Empty;
        public static string Mac = string.Empty;
        public static string connection_string = "user id=<DbUser>;data source=<Server>;persist security info=False;initial catalog=<DbName>;password=<DbPwd>";


    } 
}
