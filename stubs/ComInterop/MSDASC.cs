// Stand-in for the MSDASC (OLE DB data links) COM interop, which exists only on Windows: PromptEdit
// shows a plain WinForms dialog where the connection's ConnectionString is edited.
using System.Windows.Forms;

namespace MSDASC
{
    public class DataLinks
    {
        /// <summary>
        /// OK writes the edited string back into the ADODB.Connection and answers true; Cancel
        /// leaves it and answers false.
        /// </summary>
        public bool PromptEdit(ref object ppADOConnection)
        {
            var connection = (ADODB.Connection)ppADOConnection;
            using (var form = new Form { Text = "Data Link Properties", Width = 480, Height = 150, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var label = new Label { Text = "Connection string:", Left = 10, Top = 10, AutoSize = true };
                var text = new TextBox { Text = connection.ConnectionString, Left = 10, Top = 32, Width = 440 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 290, Top = 70 };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 375, Top = 70 };
                form.Controls.AddRange(new Control[] { label, text, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                connection.ConnectionString = text.Text;
                return true;
            }
        }
    }
}
