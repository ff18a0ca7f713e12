/*
 * Lays the test databases anew and prepares data folders for the server tests. Reset and
 * ResetPostgreSQL drop the listed tables and run the shipped schema script for their store.
 * UseDataFolder points the BPAS_DATA environment variable at a new temp folder and saves a config
 * there with the chosen store and three free ports. Execute runs SQL on MySQL with ANSI quoting
 * on. Invoke lets tests call non-public server methods by name, and AddUser creates a user.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;

using MySqlConnector;
using Npgsql;
using Xunit;

using BelveNex.Constructs.v11;
using BelveNex.Utilities.v11;

namespace BPAS_MAN.Tests
{
    /// <summary>
    /// The MariaDB test database (bpas_test, made by run.sh) laid anew from the shipped schema, and a data folder
    /// whose ManagementServer.config.xml points the server at it on free ports.
    /// </summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    /// <summary>
    /// Shared helpers for the test database and data folder; the tests that use them sit in the
    /// "Database" collection so they never run alongside each other.
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// AutoEnlist=false keeps MySqlConnector connections out of any ambient System.Transactions
        /// transaction.
        /// </summary>
        public const String ConnectionString = "Server=127.0.0.1;Port=3306;Database=bpas_test;Uid=bpas;Pwd=bpas;AutoEnlist=false;";

        /// <summary>
        /// Enlist=false does the same for Npgsql connections.
        /// </summary>
        public const String PostgreSQLConnectionString = "Host=127.0.0.1;Port=5432;Database=bpas_test;Username=bpas;Password=bpas;Enlist=false";

        /// <summary>
        /// Both reset methods drop these tables first, so the schema script creates them anew.
        /// </summary>
        private const String Tables = "bpasystem, constructs, snapshots, executionevents, generalevents, instances, taskstepevents";

        public static void Reset()
        {
            Execute("DROP TABLE IF EXISTS " + Tables);
            // The schema runs through Execute, so it gets the ANSI_QUOTES session mode like every
            // other statement here.
            Execute(Schema("mariadb.sql"));
        }

        public static void ResetPostgreSQL()
        {
            using (NpgsqlConnection aConnection = new NpgsqlConnection(PostgreSQLConnectionString))
            {
                aConnection.Open();
                // The drop and the schema script go as one command text, so they run in a single
                // round trip.
                using (NpgsqlCommand aCommand = new NpgsqlCommand("DROP TABLE IF EXISTS " + Tables + ";" + Schema("postgresql.sql"), aConnection))
                {
                    aCommand.ExecuteNonQuery();
                }
            }
        }

        private static String Schema(String Name)
        {
            // The schema scripts are read from a Schema folder beside the test assembly.
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", Name));
        }

        public static void Execute(String Sql)
        {
            using (MySqlConnection aConnection = new MySqlConnection(ConnectionString))
            {
                aConnection.Open();
                // ANSI_QUOTES makes double quotes mark identifiers, so SQL written with quoted
                // column names works here; the setting lasts only for this connection.
                using (MySqlCommand aCommand = new MySqlCommand("SET SESSION sql_mode = CONCAT(@@SESSION.sql_mode, ',ANSI_QUOTES');" + Sql, aConnection))
                {
                    aCommand.ExecuteNonQuery();
                }
            }
        }

        public static ManagementServerPropertiesConstruct UseDataFolder(DataStoreType DataStore = DataStoreType.MySQL)
        {
            // A new folder name on each call, so one test's config is never read by another.
            String aFolder = Path.Combine(Path.GetTempPath(), "bpas-test-" + Guid.NewGuid().ToString("N"));
            // Environment variables are process-wide, so the latest call decides the data folder
            // for every server started after it.
            Environment.SetEnvironmentVariable("BPAS_DATA", aFolder);
            ManagementServerPropertiesConstruct aProperties = new ManagementServerPropertiesConstruct();
            aProperties.DataStore = DataStore;
            aProperties.ConnectionString = DataStore == DataStoreType.PostgreSQLORM ? PostgreSQLConnectionString : ConnectionString;
            // Three distinct free ports, for net.tcp, HTTP and REST.
            aProperties.ManagementServerPort = FreePort();
            aProperties.HTTPPort = FreePort();
            aProperties.RESTPort = FreePort();
            aProperties.SaveToXml(Path.Combine(aFolder, "ManagementServer.config.xml"));
            return aProperties;
        }

        /// <summary>A user in the Users folder with the password "pw".</summary>
        public static UserConstruct AddUser(BelveNex.BPAServer.DataManager.v11.BPAServerDataManager Data, String Name, Boolean Enabled = true)
        {
            // Stores a hash of "pw", not the text, so logins with "pw" succeed.
            UserConstruct aUser = new UserConstruct { ID = Guid.NewGuid().ToString("B"), Name = Name, ParentID = ItemFactory.UsersRootFolderID, Enabled = Enabled, Password = UserConstruct.HashPassword("pw") };
            Data.CreateRecord(aUser);
            return aUser;
        }

        /// <summary>
        /// Calls a method of Target that is not public (the checks the server's handlers share), found by its name and
        /// arguments; what a ref or out parameter gives back is in Arguments afterwards.
        /// </summary>
        public static T Invoke<T>(Object Target, String Name, params Object[] Arguments)
        {
            // Instance and static, public and non-public methods of the target's own type; private
            // methods declared only on a base class are not returned.
            foreach (MethodInfo aMethod in Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ParameterInfo[] aParameters = aMethod.GetParameters();
                // A method is skipped unless both its name and its parameter count match.
                if (aMethod.Name != Name || aParameters.Length != Arguments.Length) { continue; }
                Boolean aFits = true;
                for (Int32 i = 0; i < aParameters.Length; i++)
                {
                    Type aType = aParameters[i].ParameterType;
                    // A null argument fits any parameter; for a ref or out parameter the argument
                    // is checked against the element type.
                    aFits &= Arguments[i] == null || (aType.IsByRef ? aType.GetElementType() : aType).IsInstanceOfType(Arguments[i]);
                }
                // The first method that fits is called, so the arguments must tell overloads
                // apart.
                if (!aFits) { continue; }
                try
                {
                    // Arguments is passed as the array itself, which is how ref and out results
                    // come back in it; a void method returns null, which is why callers use
                    // Invoke<Object>.
                    return (T)aMethod.Invoke(Target, Arguments);
                }
                catch (TargetInvocationException ex)
                {
                    // Rethrows the called method's own exception with its stack trace, so a test
                    // fails on the real error instead of the reflection wrapper.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
            // Reached only when no method matched by name, count and argument types.
            throw new MissingMethodException(Target.GetType().Name, Name);
        }

        private static Int32 FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read back and released.
            TcpListener aListener = new TcpListener(IPAddress.Loopback, 0);
            aListener.Start();
            Int32 aPort = ((IPEndPoint)aListener.LocalEndpoint).Port;
            aListener.Stop();
            return aPort;
        }
    }
}
