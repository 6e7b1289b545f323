namespace Weltanex.Lib.Database
  {
  public enum EDatabaseType
    {
    MSSQL,
    Oracle
    }

  /// <summary>
  /// One database connection, stored under its ConnectionId.
  /// </summary>
  public class DatabaseConnectionConfiguration
    {
    public string ConnectionId { get; set; }
    public string ConnectionString { get; set; }
    public EDatabaseType DatabaseType { get; set; }
    }
  }
