/*
 * Edits a SQL Server connection string through server, database, encryption, trusted-connection,
 * user and password fields. One SqlConnectionStringBuilder is shared: reading ConnectionString
 * rebuilds it from the boxes, and setting it parses the string into the boxes. Every box edit
 * raises ConnectionStringChanged with a freshly built string, so one ReadConnectionString raises
 * several such events while the boxes fill one by one.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
namespace WorkBook.Dialogs
{
    public partial class ConnectionStringBuilderUserControl : UserControl
    {
        /// <summary>
        /// Also carries the keys the boxes have no field for, as ReadConnectionString last parsed
        /// them, into the strings GetConnectionString returns.
        /// </summary>
        SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
        public string ConnectionString
        {
            get { return GetConnectionString(); }
            set { ReadConnectionString(value); }
        }
        public event EventHandler<ConnectionStringChangedEventArgs> ConnectionStringChanged;
        protected void OnConnectionStringChanged()
        {
            if (ConnectionStringChanged != null)
                ConnectionStringChanged(this, new ConnectionStringChangedEventArgs
                {
                    ConnectionString = ConnectionString,
                });
        }

        public ConnectionStringBuilderUserControl()
        {
            InitializeComponent();

            // InitializeComponent already wired trusted_CheckBox to enable or disable the login
            // boxes. That handler was added first, so the boxes are switched before the change
            // event is raised.
            server_TextBox.TextChanged += (ss, ee) => OnConnectionStringChanged();
            database_TextBox.TextChanged += (ss, ee) => OnConnectionStringChanged();
            encrypted_CheckBox.CheckedChanged += (ss, ee) => OnConnectionStringChanged();
            trusted_CheckBox.CheckedChanged += (ss, ee) => OnConnectionStringChanged();
            username_TextBox.TextChanged += (ss, ee) => OnConnectionStringChanged();
            password_TextBox.TextChanged += (ss, ee) => OnConnectionStringChanged();
        }

        public string GetConnectionString()
        {
            try
            {
                connectionStringBuilder.DataSource = server_TextBox.Text;
                connectionStringBuilder.InitialCatalog = database_TextBox.Text;
                connectionStringBuilder.Encrypt = encrypted_CheckBox.Checked;

                // With a trusted connection only IntegratedSecurity changes, and the builder's
                // UserID and Password keep whatever they held.
                if (trusted_CheckBox.Checked)
                {
                    connectionStringBuilder.IntegratedSecurity = true;
                }
                else
                {
                    connectionStringBuilder.IntegratedSecurity = false;
                    connectionStringBuilder.UserID = username_TextBox.Text;
                    connectionStringBuilder.Password = password_TextBox.Text;
                }

                return connectionStringBuilder.ToString();
            }
            catch (Exception)
            {
                // Any failure while setting or building yields null rather than an exception, so
                // callers of ConnectionString and event subscribers must handle null.
                return null;
            }
        }

        public void ReadConnectionString(string connectionString)
        {
            // A malformed string throws ArgumentException here, before any box has changed.
            connectionStringBuilder.ConnectionString = connectionString;
            var read = new SqlConnectionStringBuilder(connectionString); // change handlers rebuild the shared builder from the boxes meanwhile
            server_TextBox.Text = read.DataSource;
            database_TextBox.Text = read.InitialCatalog;
            encrypted_CheckBox.Checked = read.Encrypt;

            // For integrated security the user and password boxes keep their current text; only
            // the check box changes, which disables them.
            if (read.IntegratedSecurity)
            {
                trusted_CheckBox.Checked = true;
            }
            else
            {
                trusted_CheckBox.Checked = false;
                username_TextBox.Text = read.UserID;
                password_TextBox.Text = read.Password;
            }

            // Change handlers rebuilt the builder from the boxes half set, so the keys are read again.
            connectionStringBuilder.ConnectionString = connectionString;
        }

        private void trusted_CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            username_TextBox.Enabled = !trusted_CheckBox.Checked;
            password_TextBox.Enabled = !trusted_CheckBox.Checked;
        }

        public override string ToString()
        {
            return ConnectionString;
        }
    }

    public class ConnectionStringChangedEventArgs : EventArgs
    {
        public string ConnectionString { get; set; }
    }
}
