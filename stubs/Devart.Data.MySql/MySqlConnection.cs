// Replacement for Devart's dotConnect for MySQL (Devart.Data.MySql), which cannot be had here:
// MySqlConnection and MySqlCommand with the members the server calls, handing every call on to MySqlConnector.
using System;
using System.Data;
using System.Data.Common;

namespace Devart.Data.MySql
{
    /// <summary>
    /// A connection to MySQL / MariaDB, carried by a MySqlConnector connection.
    /// </summary>
    public class MySqlConnection : DbConnection
    {
        private readonly MySqlConnector.MySqlConnection m_Connection;

        /// <summary>Creates a connection for a connection string.</summary>
        public MySqlConnection(String ConnectionString)
        {
            m_Connection = new MySqlConnector.MySqlConnection(WithoutEnlisting(ConnectionString));
            m_Connection.StateChange += delegate(Object sender, StateChangeEventArgs e) { OnStateChange(e); };
        }

        internal MySqlConnector.MySqlConnection Connection
        {
            get { return m_Connection; }
        }

        /// <summary>The connection string.</summary>
        public override String ConnectionString
        {
            get { return m_Connection.ConnectionString; }
            set { m_Connection.ConnectionString = WithoutEnlisting(value); }
        }

        /// <summary>The server uses no distributed transactions: its connections never enlist in an ambient one.</summary>
        private static String WithoutEnlisting(String ConnectionString)
        {
            MySqlConnector.MySqlConnectionStringBuilder aBuilder = new MySqlConnector.MySqlConnectionStringBuilder(ConnectionString);
            aBuilder.AutoEnlist = false;
            return aBuilder.ConnectionString;
        }

        /// <summary>The current database.</summary>
        public override String Database
        {
            get { return m_Connection.Database; }
        }

        /// <summary>The server.</summary>
        public override String DataSource
        {
            get { return m_Connection.DataSource; }
        }

        /// <summary>The server version.</summary>
        public override String ServerVersion
        {
            get { return m_Connection.ServerVersion; }
        }

        /// <summary>The state of the connection.</summary>
        public override ConnectionState State
        {
            get { return m_Connection.State; }
        }

        /// <summary>Changes the current database.</summary>
        public override void ChangeDatabase(String DatabaseName)
        {
            m_Connection.ChangeDatabase(DatabaseName);
        }

        /// <summary>Opens the connection.</summary>
        public override void Open()
        {
            m_Connection.Open();
        }

        /// <summary>Closes the connection.</summary>
        public override void Close()
        {
            m_Connection.Close();
        }

        /// <summary>Starts a transaction.</summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel Level)
        {
            return m_Connection.BeginTransaction(Level);
        }

        /// <summary>Creates a command on this connection.</summary>
        protected override DbCommand CreateDbCommand()
        {
            MySqlCommand aCommand = new MySqlCommand();
            aCommand.Connection = this;
            return aCommand;
        }

        /// <summary>Releases the connection.</summary>
        protected override void Dispose(Boolean Disposing)
        {
            if (Disposing) { m_Connection.Dispose(); }
            base.Dispose(Disposing);
        }
    }

    /// <summary>
    /// A command to MySQL / MariaDB, carried by a MySqlConnector command.
    /// </summary>
    public class MySqlCommand : DbCommand
    {
        private readonly MySqlConnector.MySqlCommand m_Command = new MySqlConnector.MySqlCommand();
        private MySqlConnection m_Connection;

        /// <summary>The SQL text.</summary>
        public override String CommandText
        {
            get { return m_Command.CommandText; }
            set { m_Command.CommandText = value; }
        }

        /// <summary>The timeout in seconds.</summary>
        public override Int32 CommandTimeout
        {
            get { return m_Command.CommandTimeout; }
            set { m_Command.CommandTimeout = value; }
        }

        /// <summary>How the text is read.</summary>
        public override CommandType CommandType
        {
            get { return m_Command.CommandType; }
            set { m_Command.CommandType = value; }
        }

        /// <summary>Whether the command shows in designers.</summary>
        public override Boolean DesignTimeVisible
        {
            get { return m_Command.DesignTimeVisible; }
            set { m_Command.DesignTimeVisible = value; }
        }

        /// <summary>How results update a row.</summary>
        public override UpdateRowSource UpdatedRowSource
        {
            get { return m_Command.UpdatedRowSource; }
            set { m_Command.UpdatedRowSource = value; }
        }

        /// <summary>The connection (a <see cref="MySqlConnection"/>).</summary>
        protected override DbConnection DbConnection
        {
            get { return m_Connection; }
            set
            {
                m_Connection = (MySqlConnection)value;
                m_Command.Connection = m_Connection == null ? null : m_Connection.Connection;
            }
        }

        /// <summary>The parameters.</summary>
        protected override DbParameterCollection DbParameterCollection
        {
            get { return m_Command.Parameters; }
        }

        /// <summary>The transaction.</summary>
        protected override DbTransaction DbTransaction
        {
            get { return m_Command.Transaction; }
            set { m_Command.Transaction = (MySqlConnector.MySqlTransaction)value; }
        }

        /// <summary>Cancels the command.</summary>
        public override void Cancel()
        {
            m_Command.Cancel();
        }

        /// <summary>Runs the command; gives the number of rows affected.</summary>
        public override Int32 ExecuteNonQuery()
        {
            return m_Command.ExecuteNonQuery();
        }

        /// <summary>Runs the command; gives the first column of the first row.</summary>
        public override Object ExecuteScalar()
        {
            return m_Command.ExecuteScalar();
        }

        /// <summary>Prepares the command.</summary>
        public override void Prepare()
        {
            m_Command.Prepare();
        }

        /// <summary>Creates a parameter.</summary>
        protected override DbParameter CreateDbParameter()
        {
            return m_Command.CreateParameter();
        }

        /// <summary>Runs the command; gives a reader over the rows.</summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior Behavior)
        {
            return m_Command.ExecuteReader(Behavior);
        }

        /// <summary>Releases the command.</summary>
        protected override void Dispose(Boolean Disposing)
        {
            if (Disposing) { m_Command.Dispose(); }
            base.Dispose(Disposing);
        }
    }
}
