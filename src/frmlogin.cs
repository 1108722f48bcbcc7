using System.Windows.Forms;

namespace BulkMailingSystem
{
    public class frmlogin : System.Windows.Forms.Form
    {
        //FOLDER OF THE E-MAIL SETTINGS AND THE LOGS
        public static string gsInitPath = Application.StartupPath;
    }
}
