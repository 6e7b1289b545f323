using System;

namespace Weltanex.Lib.Database
  {
  /// <summary>
  /// Handed in by the library's caller: knows its data context types and checks a connection for them.
  /// </summary>
  public interface IDataContextHandler
    {
    void RegisterDataContextType(Type dataContextType);
    bool CheckConnectionForDataContext(Type dataContextType, DatabaseConnectionConfiguration configuration);
    }

  /// <summary>
  /// Handed in by the library's caller: where connection configurations are kept.
  /// </summary>
  public interface IDatabaseConnectionConfigurationStorage
    {
    /// <returns>the stored configuration, or null when there is none</returns>
    DatabaseConnectionConfiguration Load(string connectionId);
    void Save(DatabaseConnectionConfiguration configuration);
    }

  /// <summary>
  /// Asks the user for a connection; true when the configuration was filled.
  /// </summary>
  public interface IDatabaseConnectionConfigurator
    {
    bool Configure(ref DatabaseConnectionConfiguration configuration);
    }
  }
