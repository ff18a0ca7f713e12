// Stand-in for Oracle's managed provider (Oracle.ManagedDataAccess.Client): there is no Oracle server or
// Oracle client here, so opening an OracleConnection fails plainly with an exception that says so. A command
// keeps its text and parameters; nothing can run it, as no connection opens.
using System;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// A connection to Oracle that cannot open: there is no Oracle server here.
    /// </summary>
    public class OracleConnection : DbConnection
    {
        private String m_ConnectionString;

        /// <summary>Creates a connection for a connection string.</summary>
        public OracleConnection(String ConnectionString)
        {
            m_ConnectionString = ConnectionString;
        }

        /// <summary>The connection string.</summary>
        public override String ConnectionString
        {
            get { return m_ConnectionString; }
            set { m_ConnectionString = value; }
        }

        /// <summary>No database: the connection never opens.</summary>
        public override String Database
        {
            get { return String.Empty; }
        }

        /// <summary>The data source named by the connection string.</summary>
        public override String DataSource
        {
            get
            {
                DbConnectionStringBuilder aBuilder = new DbConnectionStringBuilder();
                aBuilder.ConnectionString = m_ConnectionString;
                Object aValue;
                return aBuilder.TryGetValue("Data Source", out aValue) ? aValue.ToString() : String.Empty;
            }
        }

        /// <summary>No server version: the connection never opens.</summary>
        public override String ServerVersion
        {
            get { return String.Empty; }
        }

        /// <summary>Always closed.</summary>
        public override ConnectionState State
        {
            get { return ConnectionState.Closed; }
        }

        /// <summary>Fails: the connection is not open.</summary>
        public override void ChangeDatabase(String DatabaseName)
        {
            throw OracleCommand.NotOpen();
        }

        /// <summary>Fails plainly: no Oracle server is available here.</summary>
        public override void Open()
        {
            throw new InvalidOperationException(String.Format("No Oracle server is available (data source '{0}'): this build has no Oracle client", DataSource));
        }

        /// <summary>Nothing to close: the connection never opens.</summary>
        public override void Close()
        {
        }

        /// <summary>Fails: the connection is not open.</summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel Level)
        {
            throw OracleCommand.NotOpen();
        }

        /// <summary>Creates a command on this connection.</summary>
        protected override DbCommand CreateDbCommand()
        {
            OracleCommand aCommand = new OracleCommand();
            aCommand.Connection = this;
            return aCommand;
        }
    }

    /// <summary>
    /// A command to Oracle: keeps its text and parameters; running it fails, as its connection cannot open.
    /// </summary>
    public class OracleCommand : DbCommand
    {
        private readonly System.Data.OleDb.OleDbCommand m_Parameters = new System.Data.OleDb.OleDbCommand();
        private DbConnection m_Connection;

        /// <summary>The SQL text.</summary>
        public override String CommandText { get; set; }

        /// <summary>The timeout in seconds.</summary>
        public override Int32 CommandTimeout { get; set; }

        /// <summary>How the text is read.</summary>
        public override CommandType CommandType { get; set; }

        /// <summary>Whether the command shows in designers.</summary>
        public override Boolean DesignTimeVisible { get; set; }

        /// <summary>How results update a row.</summary>
        public override UpdateRowSource UpdatedRowSource { get; set; }

        /// <summary>The connection.</summary>
        protected override DbConnection DbConnection
        {
            get { return m_Connection; }
            set { m_Connection = value; }
        }

        /// <summary>The parameters (held in a provider-neutral collection).</summary>
        protected override DbParameterCollection DbParameterCollection
        {
            get { return m_Parameters.Parameters; }
        }

        /// <summary>The transaction.</summary>
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>Nothing runs, so nothing to cancel.</summary>
        public override void Cancel()
        {
        }

        /// <summary>Fails: the connection is not open.</summary>
        public override Int32 ExecuteNonQuery()
        {
            throw NotOpen();
        }

        /// <summary>Fails: the connection is not open.</summary>
        public override Object ExecuteScalar()
        {
            throw NotOpen();
        }

        /// <summary>Fails: the connection is not open.</summary>
        public override void Prepare()
        {
            throw NotOpen();
        }

        /// <summary>Creates a parameter.</summary>
        protected override DbParameter CreateDbParameter()
        {
            return new System.Data.OleDb.OleDbParameter();
        }

        /// <summary>Fails: the connection is not open.</summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior Behavior)
        {
            throw NotOpen();
        }

        internal static Exception NotOpen()
        {
            return new InvalidOperationException("The Oracle connection is not open: no Oracle server is available");
        }

        /// <summary>Releases the command.</summary>
        protected override void Dispose(Boolean Disposing)
        {
            if (Disposing) { m_Parameters.Dispose(); }
            base.Dispose(Disposing);
        }
    }
}
