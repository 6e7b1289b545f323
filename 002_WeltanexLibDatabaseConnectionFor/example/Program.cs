/*
 * Runs the database connection library once from a console. It hands
 * DatabaseConnectionConfigurator.InitializeDatabaseAccessClasses a handler that checks connection
 * strings, a dictionary-backed storage and one data context type, with the third argument set to
 * true. It then prints the result and every configuration the storage holds afterwards. The
 * storage starts empty, so anything printed was saved during that call.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Weltanex.Lib.Database;
using Weltanex.Lib.Database.Connection.FormsUI;

namespace Example
  {
  /// <summary>
  /// The library's caller: hands in its own handler and storage, lets the dialog ask for the
  /// connection of one data context type, and prints what was saved.
  /// </summary>
  public static class Program
    {
    /// <summary>
    /// An empty type passed only as a Type; its Name is what the handler prints.
    /// </summary>
    private class CustomerDataContext
      {
      }

    /// <summary>
    /// Takes a connection as usable when its string parses and names a Data Source.
    /// </summary>
    private class Handler : IDataContextHandler
      {
      public void RegisterDataContextType(Type dataContextType)
        {
        Console.WriteLine("registered " + dataContextType.Name);
        }

      public bool CheckConnectionForDataContext(Type dataContextType, DatabaseConnectionConfiguration configuration)
        {
        // A null configuration or null string becomes an empty string, which parses to no keys, so
        // the check below answers false instead of throwing; a string that does not parse throws
        // ArgumentException out of this method.
        var builder = new DbConnectionStringBuilder { ConnectionString = configuration?.ConnectionString ?? "" };
        // DbConnectionStringBuilder matches keys case-insensitively, so "data source=srv;Initial
        // Catalog=db" is usable, while "Initial Catalog=db" alone is not.
        bool usable = builder.ContainsKey("Data Source") && builder["Data Source"].ToString() != "";
        Console.WriteLine("checked " + dataContextType.Name + ": " + (usable ? "usable" : "not usable"));
        return usable;
        }
      }

    private class Storage : IDatabaseConnectionConfigurationStorage
      {
      public readonly Dictionary<string, DatabaseConnectionConfiguration> Configurations = new Dictionary<string, DatabaseConnectionConfiguration>();

      public DatabaseConnectionConfiguration Load(string connectionId)
        {
        DatabaseConnectionConfiguration configuration;
        // For an unknown id, TryGetValue leaves configuration null, which is the interface's
        // answer when nothing is stored.
        Configurations.TryGetValue(connectionId, out configuration);
        return configuration;
        }

      public void Save(DatabaseConnectionConfiguration configuration)
        {
        // Saving under an id that is already stored replaces the earlier configuration; a null
        // ConnectionId makes the dictionary throw.
        Configurations[configuration.ConnectionId] = configuration;
        }
      }

    /// <summary>
    /// The connection dialog is a Windows Forms dialog, which needs a single-threaded apartment
    /// thread.
    /// </summary>
    [STAThread]
    public static void Main()
      {
      var storage = new Storage();
#pragma warning disable CS0618 // the configurator is marked obsolete but still does the work
      bool initialized = DatabaseConnectionConfigurator.InitializeDatabaseAccessClasses(new Handler(), storage, true, typeof(CustomerDataContext));
#pragma warning restore CS0618
      Console.WriteLine("initialized: " + initialized);
      // Lists only what the call saved; with nothing saved, only the "initialized" line is
      // printed.
      foreach (var configuration in storage.Configurations.Values)
        {
        Console.WriteLine("saved " + configuration.ConnectionId + ": " + configuration.DatabaseType + ", " + configuration.ConnectionString);
        }
      }
    }
  }
