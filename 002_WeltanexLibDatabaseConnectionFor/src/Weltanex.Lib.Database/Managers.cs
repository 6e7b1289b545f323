/*
 * Two static holders of objects supplied by the caller: DataContextManager keeps a handler and
 * DatabaseConnectionManager keeps a storage, and each Initialize replaces the earlier one.
 * Initialized is true once a non-null storage is set. GetConfiguration and SaveConfiguration call
 * the storage directly, so before that they throw NullReferenceException.
 */
namespace Weltanex.Lib.Database
  {
  public static class DataContextManager
    {
    private static IDataContextHandler dataContextHandler;

    public static void Initialize(IDataContextHandler handler)
      {
      dataContextHandler = handler;
      }
    }

  /// <summary>
  /// Loads and saves connection configurations through the storage it was initialized with.
  /// </summary>
  public static class DatabaseConnectionManager
    {
    private static IDatabaseConnectionConfigurationStorage storage;

    public static bool Initialized
      {
      get { return storage != null; }
      }

    public static void Initialize(IDatabaseConnectionConfigurationStorage configurationStorage)
      {
      storage = configurationStorage;
      }

    public static DatabaseConnectionConfiguration GetConfiguration(string connectionId)
      {
      return storage.Load(connectionId);
      }

    public static void SaveConfiguration(DatabaseConnectionConfiguration configuration)
      {
      storage.Save(configuration);
      }
    }
  }
