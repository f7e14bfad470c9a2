/*
 * Runs a configured command once per directory search result, binding the loaded property values
 * as command parameters. Export opens a connection from a provider chosen by name and builds the
 * command once, with parameters taken from the @names in its text. For each result it then
 * refreshes the parameter values and executes the command. Names that match neither a loaded
 * property nor 'path' are left out and warned about once per exporter instance. A failure is
 * logged with a script rendering of the command and rethrown unless ContinueOnError is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using telsaTia.ADExtractor.Core.Properties;

namespace telsaTia.ADExtractor.Core.Exporters.Sql
{
	public class SqlExporter : ExporterBase<SqlExporterConfiguration>
	{
		/// <summary>
		/// Registered ADO.NET provider factories, read once per instance; CreateConnection and
		/// GetRegisteredDbProviders use each row's Name and InvariantName columns.
		/// </summary>
		private readonly DataTable _providers = DbProviderFactories.GetFactoryClasses();
		/// <summary>
		/// Holds names already reported, so each undeclared parameter is warned about only once,
		/// even across several Export calls on the same instance.
		/// </summary>
		private readonly HashSet<string> _warnedParameters = new HashSet<string>();

		public override void Export(QueryInformation query, SearchResultCollection searchResults, SqlExporterConfiguration configuration)
		{
			using (DbConnection connection = CreateConnection(configuration))
			{
				connection.Open();

				// The parameter set is built once and reused for every result; only the parameter
				// values change from row to row.
				DbCommand command = CreateCommand(connection, query, configuration);
				foreach (SearchResult searchResult in searchResults)
				{
					UpdateParameters(command, searchResult, query);
					
					RunCommand(command, configuration.ContinueOnError);
				}
			}
		}

		private void UpdateParameters(DbCommand command, SearchResult result, QueryInformation query)
		{
			foreach (DbParameter item in command.Parameters)
			{
				// Strips the leading '@'; e.g. '@mail' is looked up as the property with display
				// name 'mail', ignoring case.
				string propName = item.ParameterName.Substring(1);
				if (propName.Equals("path", StringComparison.InvariantCultureIgnoreCase))
				{
					item.Value = result.Path;
					continue;
				}

				// Single throws when no property, or more than one, has this display name.
				var adProperty = query.PropertiesToLoad.Single(p => (p.DisplayName.Equals(propName, StringComparison.CurrentCultureIgnoreCase)));

				// A null value is sent as DBNull so the provider passes an SQL NULL.
				item.Value = ActiveDirectoryExtractor.GetValue(result, adProperty, query) ?? DBNull.Value;
				if (item.Value is string)
				{
					item.Size = 4000;
				}
			}
		}

		private DbCommand CreateCommand(DbConnection connection, QueryInformation query, SqlExporterConfiguration configuration)
		{
			var command = connection.CreateCommand();
			command.CommandText = configuration.CommandText;
			command.CommandType = configuration.CommandType;

			// get parameters
			Regex rgx = new Regex(@"(?in)[^@]\@((?<param>[a-z0-9_#][a-z0-9$#_]*)|[\[""](?<param>[^\]""]+[^\]""]))");
			var matches = rgx.Matches(command.CommandText);

			// let's create them
			foreach (Match match in matches)
			{
				var paramName = @"@" + match.Groups["param"].Value;
				// A name used several times in the text yields only one parameter.
				if (command.Parameters.Contains(paramName))
					continue;

				// Undeclared names get no parameter at all.
				if (!EnsureParameterSpecified(query, paramName))
					continue;

				var param = command.CreateParameter();
				param.ParameterName = paramName;

				command.Parameters.Add(param);
			}

			return command;
		}

		public bool DontWarnUndeclaredParameters { get; set; }

		/// <summary>
		/// Ensures that parameter has been defined in query configuration.
		/// </summary>
		/// <param name="query"></param>
		/// <param name="paramName">Name of the parameter. This includes leading '@'</param>
		/// <returns>True, if the parameter is declared, otherwise false.</returns>
		protected virtual bool EnsureParameterSpecified(QueryInformation query, string paramName)
		{
			// '@path' is always accepted because UpdateParameters fills it from the result's
			// directory path.
			if (paramName.Equals("@path", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (query.PropertiesToLoad.Any(p => paramName.Substring(1).Equals(p.DisplayName, StringComparison.InvariantCultureIgnoreCase)))
				return true;

			if (!_warnedParameters.Contains(paramName))
			{
				_warnedParameters.Add(paramName);
				// Setting DontWarnUndeclaredParameters only silences the log; the name is still
				// recorded and the parameter is still skipped.
				if (!DontWarnUndeclaredParameters)
					RaiseLogMessage(TraceEventType.Warning, Properties.Resources.ParamNotSpecified, paramName);
			}

			return false;
		}

		protected virtual void RunCommand(DbCommand command, bool continueOnError)
		{
			try
			{						
				command.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				// The rendered script goes both into the error log event and into the exception's
				// Data under the key "SQL".
				var commandString = CommandToString(command);
				RaiseLogMessage(new LogEventArgs(TraceEventType.Error, ex.Message)
				{
					DebugInformation = commandString
				});

				ex.Data["SQL"] = commandString;

				// A bare throw keeps the original stack trace; with continueOnError set, the
				// failed row is skipped and Export moves on to the next result.
				if (!continueOnError)
					throw;
			}
		}

		protected virtual string CommandToString(DbCommand command)
		{
			// Renders each parameter as one DECLARE/SET line and then the command text. E.g. a
			// string parameter @mail holding x'y becomes "DECLARE @mail varchar(6); SET @mail =
			// 'x''y';", followed by its DbType.
			StringBuilder buffer = new StringBuilder(1024);
			foreach (DbParameter item in command.Parameters)
			{
				string paramSize = "";
				string dbType = item.DbType.ToString();
				string value;

				switch (item.DbType)
				{
					case DbType.Date:
					case DbType.DateTime:
					case DbType.DateTime2:
						value = item.Value == null ? "NULL" : String.Format("'{0:o}'", (DateTime)item.Value);
						break;

					case DbType.Int16:
					case DbType.Int32:
					case DbType.Int64:
					case DbType.UInt16:
					case DbType.UInt32:
					case DbType.UInt64:
						value = item.Value == null ? "NULL" : item.Value.ToString();
						break;

					case DbType.Decimal:
					case DbType.Double:
					case DbType.Single:
					case DbType.VarNumeric:
						paramSize = "(10,2)";
						value = item.Value == null ? "NULL" : ((decimal)item.Value).ToString("n");
						break;

					default:
						dbType = "varchar";
						value = item.Value == null ? "NULL" : String.Format("'{0}'", item.Value.ToString().Replace("'", "''"));
						// The declared length is that of the quoted, escaped text, quotes
						// included.
						paramSize = String.Format("({0})", value.Length);
						break;
				}
				
				paramSize = String.Format(paramSize, value.Length);
				buffer.AppendFormat("DECLARE {0} {1}{2}; SET {0} = {3}; --DbType: {4}", item.ParameterName, dbType, paramSize, value, item.DbType);
				buffer.AppendLine();					
			}

			buffer.AppendLine();
			buffer.AppendLine(command.CommandText);

			return buffer.ToString();
		}

		protected virtual DbConnection CreateConnection(SqlExporterConfiguration configuration)
		{
			// get it
			DataRow dataRow = null;
			// Each row is checked against both columns, ignoring case; when several rows match,
			// the last one wins.
			foreach (DataRow item in _providers.Rows)
			{
				if (configuration.ProviderName.Equals(item["InvariantName"].ToString(), StringComparison.InvariantCultureIgnoreCase))
					dataRow = item;

				if (configuration.ProviderName.Equals(item["Name"].ToString(), StringComparison.InvariantCultureIgnoreCase))
					dataRow = item;
			}

			// An unknown provider name throws a configuration error whose message lists every
			// registered provider.
			if (dataRow == null)
				throw new System.Configuration.ConfigurationErrorsException(
					string.Format(Properties.Resources.DbProviderNotFound, configuration.ProviderName, GetRegisteredDbProviders())
					);

			// create provider
			DbProviderFactory factory = DbProviderFactories.GetFactory(dataRow);
			DbConnection connection = factory.CreateConnection();
			if (connection != null)
			{
				connection.ConnectionString = configuration.ConnectionString;
			}
			
			// Info messages are forwarded unless suppressed in the configuration.
			if (!configuration.SuppressSqlInfoMessages)
				TryAttachToConnectionInfoMessages(connection);

			// return connection
			return connection;
		}

		protected virtual void TryAttachToConnectionInfoMessages(DbConnection connection)
		{
			// not avaible for all but sql server
			var sqlServerConn = connection as SqlConnection;
			// Only SqlConnection offers InfoMessage, so connections from other providers get no
			// subscription.
			if (sqlServerConn == null)
				return;
			
			sqlServerConn.InfoMessage += OnInfoMessageReceived;
		}

		protected virtual void OnInfoMessageReceived(object sender, SqlInfoMessageEventArgs e)
		{
			RaiseLogMessage(TraceEventType.Information, e.Message);
		}

		public virtual string GetRegisteredDbProviders()
		{
			// The leading newline puts the provider list on its own line when it is inserted into
			// the error message.
			var buffer = new StringBuilder();
			buffer.AppendLine();
			foreach (DataRow item in _providers.Rows)
			{
				buffer.AppendFormat("{0} ({1})", item["Name"], item["InvariantName"]);
				buffer.AppendLine();
			}

			return buffer.ToString();
		}
	}
}
