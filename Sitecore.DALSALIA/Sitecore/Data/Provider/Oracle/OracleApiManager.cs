/*
 * Loads the ODP.NET Oracle.DataAccess assembly at run time and builds connections from it through
 * reflection, without a compile-time reference. The constructor takes a version from the
 * "oraversion" parameter or picks one from the registry. It then loads that exact assembly and
 * looks up the connection, info-message args and handler types. CreateConnection instantiates the
 * connection type and can route its InfoMessage event to a callback through a dynamically emitted
 * handler. IsOracleException recognizes ODP.NET exceptions by type name and error number.
 */
namespace Sitecore.Data.Provider.Oracle
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;

    using Microsoft.Win32;

    /// <summary>
    /// Manages communication with the underlying third party library.
    /// </summary>
    public class OracleApiManager
    {
        #region Fields

        /// <summary>
        /// Full names of the ODP.NET types that LoadVersion reads from the loaded assembly.
        /// </summary>
        private const string OracleConnectionClassName = "Oracle.DataAccess.Client.OracleConnection";

        private const string OracleInfoMessageEventArgsClassName = "Oracle.DataAccess.Client.OracleInfoMessageEventArgs";

        private const string OracleInfoMessageEventHandlerClassName =
            "Oracle.DataAccess.Client.OracleInfoMessageEventHandler";

        /// <summary>
        /// Set once by LoadVersion; assembly.GetType leaves a field null if the assembly lacks that
        /// type.
        /// </summary>
        private Type OracleConnectionType;

        private Type OracleInfoMessageEventArgsType;

        private Type OracleInfoMessageEventHandlerType;

        #endregion

        #region Constructors and Destructors

        public OracleApiManager(IDictionary<string, string> parameters)
        {
            // An explicit oraversion value wins, and auto-detection runs only when the key is
            // missing.
            string version = this.GetSpecificVersion(parameters) ?? this.AutoDetectVersion();
            this.LoadVersion(version);
        }

        #endregion

        #region Private Methods

        private void LoadVersion(string version)
        {
            // The full assembly name fixes version, culture and public key token, so the load
            // binds to that exact ODP.NET build or throws.
            var assembly =
                Assembly.Load("Oracle.DataAccess, Version=" + version + ", Culture=Neutral, PublicKeyToken=89b483f429c47342");

            if (assembly == null)
            {
                throw new Exception("Failed to load Oracle provider version " + version);
            }

            this.OracleConnectionType = assembly.GetType(OracleConnectionClassName);
            this.OracleInfoMessageEventArgsType = assembly.GetType(OracleInfoMessageEventArgsClassName);
            this.OracleInfoMessageEventHandlerType = assembly.GetType(OracleInfoMessageEventHandlerClassName);
        }

        #endregion

        #region Public Methods

        private string AutoDetectVersion()
        {
            string[] versions = this.GetOdpNetVersions();

            foreach (string version in versions.OrderBy(version => !version.StartsWith("2."))
                .ThenBy(version => !version.StartsWith("1.")).ThenByDescending(version => version))
            {
                return version;
            }

            throw new Exception("No usable versions of ODP.NET were found.");
        }

        /// <summary>
        /// Collects versions from two registry places: the subkey names under
        /// Software\Oracle\ODP.NET, and the Version value of each
        /// Software\Oracle\&lt;home&gt;\ODP.NET subkey. Missing keys are skipped, and duplicates
        /// are kept.
        /// </summary>
        public string[] GetOdpNetVersions()
        {
            var versions = new List<string>();

            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Oracle\ODP.NET");
            if (key != null)
            {
                using (key)
                {
                    versions.AddRange(key.GetSubKeyNames());
                }
            }

            key = Registry.LocalMachine.OpenSubKey(@"Software\Oracle");
            if (key != null)
            {
                using (key)
                {
                    foreach (string keyname in key.GetSubKeyNames())
                    {
                        RegistryKey subkey = key.OpenSubKey(keyname + @"\ODP.NET");
                        if (subkey != null)
                        {
                            using (subkey)
                            {
                                // A missing Version value is null, which Convert.ToString turns
                                // into an empty string; empty entries sort last in
                                // AutoDetectVersion.
                                versions.Add(Convert.ToString(subkey.GetValue("Version", null)));
                            }
                        }
                    }
                }
            }

            return versions.ToArray();
        }

        #endregion

        /// <summary>
        /// Returns null only when the key is absent; an empty value is passed on to LoadVersion as
        /// it is.
        /// </summary>
        private string GetSpecificVersion(IDictionary<string, string> parameters)
        {
            string version;
            if (!parameters.TryGetValue("oraversion", out version))
            {
                return null;
            }

            return version;
        }

        public IDbConnection CreateConnection(string connectionString, Action<string, IEnumerable<string>> onmessage)
        {
            // Calls the constructor that takes one string argument; the as cast yields null, and
            // so the exception, if the created object is not an IDbConnection.
            var connection = Activator.CreateInstance(this.OracleConnectionType, connectionString) as IDbConnection;
            if (connection == null)
            {
                throw new Exception("Failed to create connection");
            }

            // The event is wired only when a callback is given and the handler type was found in
            // the assembly.
            if (onmessage != null && this.OracleInfoMessageEventHandlerType != null)
            {
                InfoMessageHandler.Subscribe(this, connection, onmessage);
            }

            return connection;
        }

        public IDbConnection CreateConnection(string connectionString)
        {
            return this.CreateConnection(connectionString, null);
        }

        /// <summary>
        /// Matching is by type name, so no ODP.NET reference is needed. Code 0 accepts any
        /// OracleException; otherwise the Number property is read by reflection, so
        /// IsOracleException(ex, 123) is true only when Number is 123.
        /// </summary>
        public static bool IsOracleException(Exception exception, int code)
        {
            return exception.GetType().Name == "OracleException" && (code == 0
                                                                     || Convert.ToInt32(
                                                                         exception.GetType().GetProperty("Number").
                                                                             GetValue(exception, new object[0])) == code);
        }

        /// <summary>
        /// Bridges the InfoMessage event, whose delegate type is known only at run time, to a plain
        /// Action callback. The emitted method calls the static OnMessage, which finds the handler
        /// registered for the sending connection and forwards the args.
        /// </summary>
        private class InfoMessageHandler
        {
            #region Constructors and Destructors

            public InfoMessageHandler(Action<string, IEnumerable<string>> onmessage, OracleApiManager manager)
            {
                this.onmessage = onmessage;
                this.manager = manager;
            }

            #endregion

            #region Methods

            public static void CreateHandler(
                OracleApiManager manager, IDbConnection connection, Action<string, IEnumerable<string>> onmessage)
            {
                var handler = new InfoMessageHandler(onmessage, manager);
                // The indexer replaces any earlier handler for the same connection. The Disposed
                // subscription removes the entry so the map does not keep disposed connections,
                // which requires the connection to derive from Component.
                handlers[connection] = handler;
                ((System.ComponentModel.Component)connection).Disposed += delegate { handlers.Remove(connection); };
            }

            /// <summary>
            /// Messages from a connection with no registered handler are dropped.
            /// </summary>
            public static void OnMessage(object sender, EventArgs args)
            {
                if (handlers.ContainsKey(sender as IDbConnection))
                {
                    InfoMessageHandler handler = handlers[sender as IDbConnection];
                    handler.OnMessageInternal(args);
                }
            }

            public static void Subscribe(
                OracleApiManager manager, IDbConnection connection, Action<string, IEnumerable<string>> action)
            {
                CreateHandler(manager, connection, action);
                // A dynamic method is needed because the event delegate's second parameter is the
                // ODP.NET args type, which cannot be named in source here. Associating the method
                // with InfoMessageHandler gives it that type's access.
                var method = new DynamicMethod(
                    "x",
                    typeof(void),
                    new[] { typeof(object), manager.OracleInfoMessageEventArgsType },
                    typeof(InfoMessageHandler));

                ILGenerator gen = method.GetILGenerator();
                // The IL only forwards both arguments, calling OnMessage(sender, args), which
                // takes them as object and EventArgs.
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldarg_1);
                gen.EmitCall(OpCodes.Call, typeof(InfoMessageHandler).GetMethod("OnMessage"), null);
                gen.Emit(OpCodes.Ret);

                // Binding to the ODP.NET handler delegate type is what lets AddEventHandler accept
                // the delegate for InfoMessage.
                Delegate d = method.CreateDelegate(manager.OracleInfoMessageEventHandlerType);

                manager.OracleConnectionType.GetEvent("InfoMessage").AddEventHandler(connection, d);
            }

            private void OnMessageInternal(EventArgs args)
            {
                // Args of any other type are ignored.
                if (!this.manager.OracleInfoMessageEventArgsType.IsAssignableFrom(args.GetType()))
                {
                    return;
                }

                var message =
                    this.manager.OracleInfoMessageEventArgsType.GetProperty("Message").GetValue(args, new object[0]) as
                    string;
                var errors =
                    this.manager.OracleInfoMessageEventArgsType.GetProperty("Errors").GetValue(args, new object[0]) as
                    System.Collections.IEnumerable;

                // Passes the main message plus each error's Message read by reflection; the query
                // is lazy, so that reflection runs only as the callback enumerates it.
                this.onmessage.Invoke(
                    message,
                    from error in errors.Cast<object>()
                    select error.GetType().GetProperty("Message").GetValue(error, new object[0]) as string);
            }

            #endregion

            #region Fields

            /// <summary>
            /// Static, so connections from every OracleApiManager share one map keyed by
            /// connection.
            /// </summary>
            private static Dictionary<IDbConnection, InfoMessageHandler> handlers =
                new Dictionary<IDbConnection, InfoMessageHandler>();

            private readonly OracleApiManager manager;

            private readonly Action<string, IEnumerable<string>> onmessage;

            #endregion
        }
    }
}
