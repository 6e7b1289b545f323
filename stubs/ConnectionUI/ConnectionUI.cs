// Stand-in for Microsoft.Data.ConnectionUI (the data connection dialog), which no registry serves:
// a plain WinForms dialog where the user picks one of the added data sources and edits the
// connection string.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Data.ConnectionUI
{
    public class DataSource
    {
        public static readonly DataSource SqlDataSource = new DataSource("MicrosoftSqlServer");
        public static readonly DataSource OracleDataSource = new DataSource("Oracle");

        private DataSource(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// This stub adds only SQL Server and Oracle, whereas the library's AddStandardDataSources
        /// also adds further standard sources such as Access and ODBC.
        /// </summary>
        public static void AddStandardDataSources(DataConnectionDialog dialog)
        {
            dialog.DataSources.Add(SqlDataSource);
            dialog.DataSources.Add(OracleDataSource);
        }
    }

    public class DataConnectionDialog : IDisposable
    {
        public string Title { get; set; }
        public string ChooseDataSourceTitle { get; set; }
        public string ConnectionString { get; set; } = "";
        public DataSource SelectedDataSource { get; set; }
        public List<DataSource> DataSources { get; } = new List<DataSource>();

        /// <summary>
        /// OK takes the chosen data source and the edited connection string into the dialog.
        /// </summary>
        public static DialogResult Show(DataConnectionDialog dialog)
        {
            using (var form = new Form { Text = dialog.Title, Width = 480, Height = 210, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var sourceLabel = new Label { Text = dialog.ChooseDataSourceTitle, Left = 10, Top = 10, AutoSize = true };
                var sources = new ComboBox { DisplayMember = "Name", DropDownStyle = ComboBoxStyle.DropDownList, Left = 10, Top = 32, Width = 440 };
                sources.Items.AddRange(dialog.DataSources.ToArray());
                sources.SelectedItem = dialog.SelectedDataSource;
                var textLabel = new Label { Text = "Connection string:", Left = 10, Top = 66, AutoSize = true };
                var text = new TextBox { Text = dialog.ConnectionString, Left = 10, Top = 88, Width = 440 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 290, Top = 126 };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 375, Top = 126 };
                form.Controls.AddRange(new Control[] { sourceLabel, sources, textLabel, text, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    dialog.SelectedDataSource = (DataSource)sources.SelectedItem;
                    dialog.ConnectionString = text.Text;
                }
                return result;
            }
        }

        public void Dispose()
        {
        }
    }
}
