/*
 * xUnit tests of DatabaseConnectionConfigurator, driven by a handler that records each register
 * and check call and by a dictionary storage. The tests assert both the boolean result and the
 * exact order of recorded calls. xUnit builds a fresh class instance per test, so each test has
 * its own handler and storage, and the constructor hands that storage to the static
 * DatabaseConnectionManager. One test answers the modal dialog from a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Weltanex.Lib.Database;
using Weltanex.Lib.Database.Connection.FormsUI;
using Xunit;

#pragma warning disable CS0618 // the configurator is marked obsolete but is what the callers use

namespace Tests
{
    public class DatabaseConnectionConfiguratorTests
    {
        /// <summary>
        /// Empty types whose Names are also the ids passed to Put; the tests pass only if the
        /// configurator looks each type up under its Name.
        /// </summary>
        private class FirstContext
        {
        }

        private class SecondContext
        {
        }

        /// <summary>
        /// Usable when the connection string is "good"; records what it was asked.
        /// </summary>
        private class Handler : IDataContextHandler
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// When set, every check throws, to show that an exception during validation ends in
            /// false.
            /// </summary>
            public bool Throws;

            public void RegisterDataContextType(Type dataContextType)
            {
                Calls.Add("register " + dataContextType.Name);
            }

            public bool CheckConnectionForDataContext(Type dataContextType, DatabaseConnectionConfiguration configuration)
            {
                Calls.Add("check " + dataContextType.Name);
                if (Throws)
                {
                    throw new InvalidOperationException("no server");
                }
                // Only the exact string "good" validates; "bad" or an empty string does not.
                return configuration.ConnectionString == "good";
            }
        }

        private class Storage : IDatabaseConnectionConfigurationStorage
        {
            public readonly Dictionary<string, DatabaseConnectionConfiguration> Configurations = new Dictionary<string, DatabaseConnectionConfiguration>();
            public bool Throws;

            public DatabaseConnectionConfiguration Load(string connectionId)
            {
                if (Throws)
                {
                    throw new System.IO.IOException("unreadable");
                }
                // Indexing throws KeyNotFoundException for an id that was never put, so each test
                // puts every id the configurator will ask for.
                return Configurations[connectionId];
            }

            public void Save(DatabaseConnectionConfiguration configuration)
            {
                Configurations[configuration.ConnectionId] = configuration;
            }

            /// <summary>
            /// Sets only the id and string; DatabaseType keeps its default, MSSQL.
            /// </summary>
            public void Put(string connectionId, string connectionString)
            {
                Save(new DatabaseConnectionConfiguration { ConnectionId = connectionId, ConnectionString = connectionString });
            }
        }

        private readonly Handler handler = new Handler();
        private readonly Storage storage = new Storage();

        public DatabaseConnectionConfiguratorTests()
        {
            // The manager keeps the first storage it is given, so each test hands in its own.
            DatabaseConnectionManager.Initialize(storage);
        }

        [Fact]
        public void StoredConfigurationsThatValidateInitializeEveryType()
        {
            storage.Put("FirstContext", "good");
            storage.Put("SecondContext", "good");

            Assert.True(DatabaseConnectionConfigurator.InitializeDatabaseAccessClasses(handler, storage, false, typeof(FirstContext), typeof(SecondContext)));
            // Each type is registered and then checked before the next type is taken.
            Assert.Equal(new[] { "register FirstContext", "check FirstContext", "register SecondContext", "check SecondContext" }, handler.Calls);
        }

        [Fact]
        public void FailedCheckWithoutDialogStopsAtThatType()
        {
            storage.Put("FirstContext", "bad");
            storage.Put("SecondContext", "good");

            Assert.False(DatabaseConnectionConfigurator.InitializeDatabaseAccessClasses(handler, storage, false, typeof(FirstContext), typeof(SecondContext)));
            // The bad first type ends the call with false, and SecondContext is never registered
            // even though its configuration is good.
            Assert.Equal(new[] { "register FirstContext", "check FirstContext" }, handler.Calls);
        }

        [Fact]
        public void CancelInTheDialogStopsAtThatType()
        {
            storage.Put("FirstContext", "bad");
            storage.Put("SecondContext", "good");
            // shown counts the distinct dialogs seen; last holds the form already answered, so
            // later ticks that still see it before it closes do nothing.
            int shown = 0;
            Form last = null;
            // Presses Cancel on the first dialog; a dialog shown again gets a connection that
            // validates, so the call ends either way.
            using (var timer = new Timer { Interval = 100 })
            {
                // A Windows Forms Timer, whose Tick is dispatched by the modal dialog's message
                // loop on this same thread, so the handler can reach the open form.
                timer.Tick += (sender, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                    if (form == null || form == last)
                    {
                        return;
                    }
                    last = form;
                    if (++shown > 1)
                    {
                        // A second dialog gets the first data source and the string "good", so
                        // pressing OK there would validate.
                        form.Controls.OfType<ComboBox>().Single().SelectedIndex = 0;
                        form.Controls.OfType<TextBox>().Single().Text = "good";
                    }
                    // Setting DialogResult on a modal form closes it, and ShowDialog returns that
                    // value.
                    form.DialogResult = shown > 1 ? DialogResult.OK : DialogResult.Cancel;
                };
                timer.Start();

                Assert.False(DatabaseConnectionConfigurator.InitializeDatabaseAccessClasses(handler, storage, true, typeof(FirstContext), typeof(SecondContext)));
            }
            // Exactly one dialog appeared: after Cancel, the call returned false without showing
            // another.
            Assert.Equal(1, shown);
            Assert.Equal(new[] { "register FirstContext", "check FirstContext" }, handler.Calls);
        }

        [Fact]
        public void ExceptionWhileLoadingOrValidatingIsAFailure()
        {
            storage.Put("FirstContext", "good");
            storage.Throws = true;
            // The check here accepts anything, so the false can only come from the storage's
            // IOException.
            Assert.False(DatabaseConnectionConfigurator.CheckDatabaseConnection("FirstContext", storage, conf => true, false));

            storage.Throws = false;
            handler.Throws = true;
            // The handler now throws InvalidOperationException from its check.
            Assert.False(DatabaseConnectionConfigurator.InitializeDatabaseAccessClasses(handler, storage, false, typeof(FirstContext)));
        }
    }
}
