/*
 * Registers data context types and checks each one's database connection, opening a Windows Forms
 * connection dialog when a check fails or throws. InitializeDatabaseAccessClasses initializes
 * DataContextManager, registers each type and passes its name to CheckDatabaseConnection as the
 * connection id, along with a validator that asks the handler to test a configuration.
 * CheckDatabaseConnection initializes DatabaseConnectionManager from the storage on first use,
 * loads the stored configuration and shows the dialog only when showConfigurationInterface is
 * true. The private Configure repeats the dialog until validation succeeds or the user cancels,
 * while the public Configure shows it once, prefilled from the given configuration, and both save
 * an accepted result through DatabaseConnectionManager.
 */
using System;
using System.Windows.Forms;
using Weltanex.Lib.Database;
using Microsoft.Data.ConnectionUI;

namespace Weltanex.Lib.Database.Connection.FormsUI
  {
  [Obsolete("This class is obsolete and must not be used anymore. For initialization use ")]
  public static class DatabaseConnectionConfigurator
    {
    #region implementation

    /// <summary>
    /// Stops at the first type whose connection neither validates nor gets fixed through the
    /// dialog, so later types stay unregistered; an empty dbContextTypes returns true after only
    /// initializing DataContextManager.
    /// </summary>
    public static bool InitializeDatabaseAccessClasses(IDataContextHandler dataContextHandler, IDatabaseConnectionConfigurationStorage configurationStorage, bool showConfigurationInterface, params Type[] dbContextTypes)
      {
      DataContextManager.Initialize(dataContextHandler);
      foreach (var dbType in dbContextTypes)
        {
        dataContextHandler.RegisterDataContextType(dbType);
        // The type's short Name is the connection id, so two types with the same name in different
        // namespaces share one stored configuration.
        if (!CheckDatabaseConnection(dbType.Name,
                                     configurationStorage,
                                     conf => dataContextHandler.CheckConnectionForDataContext(dbType,
                                                                                              conf),
                                     showConfigurationInterface))
          {
          //mit den angegebenen Parametern funktioniert die DB-Verbindung nicht und showConfigurationInterface == false - d.h. die Programmausführung soll aborted werden, 
          //daher völlig unwichtig ob die Konfiguration erfolgreich war (DialogResult.OK)
          return false;
          }
        }
      return true;
      }

    #endregion
    /// <summary>
    /// Any exception from initialization, lookup or the validator is handled like a failed
    /// validation; with showConfigurationInterface false a failed check returns false without any
    /// UI.
    /// </summary>
    public static bool CheckDatabaseConnection(string connectionId, IDatabaseConnectionConfigurationStorage configurationStorage, 
					       Func<DatabaseConnectionConfiguration, bool> validateConfigFunc,bool showConfigurationInterface)
      {
      try
	{
	// Once the manager is initialized, a storage passed in a later call is not used.
	if (!DatabaseConnectionManager.Initialized)
	  {
	  DatabaseConnectionManager.Initialize(configurationStorage);
	  }
	var configuration = DatabaseConnectionManager.GetConfiguration(connectionId);
	if (!validateConfigFunc(configuration))
	  {
	  //mit den angegebenen Parametern funktioniert die DB-Verbindung nicht -> Dialog anzeigen
	  return showConfigurationInterface && Configure(connectionId, validateConfigFunc);
	  }
	}
      catch (Exception)
	{
	return showConfigurationInterface && Configure(connectionId, validateConfigFunc);
	}

      return true;
      }

    /// <summary>
    /// Repeats the dialog until a validated configuration is returned or the user cancels.
    /// </summary>
    private static bool Configure(string connectionId, Func<DatabaseConnectionConfiguration, bool> validateConfigFunc)
      {
      // Each accepted dialog result is saved before it is validated, so a configuration that fails
      // validation stays stored while the dialog opens again.
      var isConnectionOk = false;
      try
	{
	using (var dataConnectionDialog = new DataConnectionDialog())
	  {
	  dataConnectionDialog.ChooseDataSourceTitle = $"Database connection: {connectionId}";
	  dataConnectionDialog.Title = $"Database connection: {connectionId}";
	  DataSource.AddStandardDataSources(dataConnectionDialog);

	  // The exits are a connection that validates, Cancel, or an exception such as a null
	  // SelectedDataSource.
	  while (!isConnectionOk)
	    {
	    if (DataConnectionDialog.Show(dataConnectionDialog) == DialogResult.OK)
	      {
	      DatabaseConnectionConfiguration newConfig = new DatabaseConnectionConfiguration();
	      newConfig.ConnectionString = dataConnectionDialog.ConnectionString;
	      newConfig.ConnectionId = connectionId;
	      // A data source whose Name contains "Oracle" maps to Oracle, and every other source,
	      // including any that is not SQL Server, maps to MSSQL.
	      if (dataConnectionDialog.SelectedDataSource.Name.Contains(@"Oracle"))
		{
		newConfig.DatabaseType = EDatabaseType.Oracle;
		}
	      else
		{
		newConfig.DatabaseType = EDatabaseType.MSSQL;
		}
	      DatabaseConnectionManager.SaveConfiguration(newConfig);
	      isConnectionOk = validateConfigFunc(newConfig);
	      }
	    else
	      {
	      // Cancel leaves the loop and reports false.
	      isConnectionOk = false;
	      break;
	      }
	    }
	  }
	}
      catch (Exception ex)
	{
	// An exception can only leave isConnectionOk false, because the loop ends as soon as
	// validation returns true, so this path reports false after the message box.
	MessageBox.Show(ex.Message);
	}
      return isConnectionOk;
      }

	/// <param name="configuration">connection string wird in configuration gesetzt</param>
	public static bool Configure(DatabaseConnectionConfiguration configuration)
      {
	  try
      {
          using (var dataConnectionDialog = new DataConnectionDialog())
          {
              dataConnectionDialog.ChooseDataSourceTitle = $"Database connection: {configuration.ConnectionId}";
              dataConnectionDialog.Title = $"Database connection: {configuration.ConnectionId}";
              DataSource.AddStandardDataSources(dataConnectionDialog);

              // The dialog is prefilled only when a connection string exists, and any DatabaseType
              // other than MSSQL preselects the Oracle source.
              if (!string.IsNullOrEmpty(configuration.ConnectionString))
              {
                  if (configuration.DatabaseType == EDatabaseType.MSSQL)
                  {
                      dataConnectionDialog.SelectedDataSource = DataSource.SqlDataSource;
                  }
                  else
                  {
                      dataConnectionDialog.SelectedDataSource = DataSource.OracleDataSource;
                  }
                  //wenn connection string gesetzt ist in den Dialog übernehmen
                  dataConnectionDialog.ConnectionString = configuration.ConnectionString;
              }


              DialogResult dialogResult = DataConnectionDialog.Show(dataConnectionDialog);
              if (dialogResult == DialogResult.OK)
              {
                  configuration.ConnectionString = dataConnectionDialog.ConnectionString;
                  if (dataConnectionDialog.SelectedDataSource.Name.Contains(@"Oracle"))
                  {
                      configuration.DatabaseType = EDatabaseType.Oracle;
                  }
                  else
                  {
                      configuration.DatabaseType = EDatabaseType.MSSQL;
                  }

				  DatabaseConnectionManager.SaveConfiguration(configuration);
                  return true;
              }
          }
      }
      catch (Exception ex)
	{
	MessageBox.Show(ex.Message);
	}
      return false;

	}
    }
  }
