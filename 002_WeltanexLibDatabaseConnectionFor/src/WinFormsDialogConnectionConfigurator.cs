/*
 * Lets the user edit a database connection configuration in a single Windows Forms connection
 * dialog, prefilled from the configuration when it already has a connection string. Unlike the
 * static Configure beside it, this implementation does not save the result, so persisting it is
 * left to the caller.
 */
using System;
using System.Windows.Forms;
using Weltanex.Lib.Database;
using Microsoft.Data.ConnectionUI;

namespace Weltanex.Lib.Database.Connection.FormsUI
  {
  public class WinFormsDialogConnectionConfigurator: IDatabaseConnectionConfigurator
    {
    #region IDatabaseConnectionConfigurator

    /// <summary>
    /// Only properties of the passed object are changed and no new object is assigned to the ref
    /// parameter; returns true only when the dialog closes with OK.
    /// </summary>
    public bool Configure(ref DatabaseConnectionConfiguration configuration)
      {
      try
	{
	using (var dataConnectionDialog = new DataConnectionDialog())
	  {
	  dataConnectionDialog.ChooseDataSourceTitle = $"Database connection: {configuration.ConnectionId}";
	  dataConnectionDialog.Title = $"Database connection: {configuration.ConnectionId}";
	  DataSource.AddStandardDataSources(dataConnectionDialog);

      if (!string.IsNullOrEmpty(configuration.ConnectionString))
          {
          if (configuration.DatabaseType == EDatabaseType.MSSQL)
            {
            dataConnectionDialog.SelectedDataSource = DataSource.SqlDataSource;
            }
          else
            {
            // Every DatabaseType other than MSSQL preselects the Oracle source.
            dataConnectionDialog.SelectedDataSource = DataSource.OracleDataSource;
            }
          dataConnectionDialog.ConnectionString = configuration.ConnectionString;
          }

	  DialogResult dialogResult = DataConnectionDialog.Show(dataConnectionDialog);
	  if (dialogResult == DialogResult.OK)
	    {
       configuration.ConnectionString = dataConnectionDialog.ConnectionString;
	    // Names containing "Oracle" give Oracle, and every other selected source is recorded as
	    // MSSQL.
	    if (dataConnectionDialog.SelectedDataSource.Name.Contains(@"Oracle"))
	      {
              configuration.DatabaseType = EDatabaseType.Oracle;
	      }
	    else
	      {
              configuration.DatabaseType = EDatabaseType.MSSQL;
	      }
	    return true;
	    }
	  }
	}
      catch (Exception ex)
	{
	// Failures, such as a null SelectedDataSource, are shown to the user and reported as false,
	// and properties already assigned before the failure keep their new values.
	MessageBox.Show(ex.Message);
	}
      return false;
      }

    #endregion
    }
  }
