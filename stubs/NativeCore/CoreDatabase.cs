// Stand-in for the native core's database (not in this repository): the user database on SQLite with the reference database attached as "refdb".
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using UnityEngine;

namespace NativeCore
{
	/// <summary>
	/// Runs the SQL it is given, as sqlite3_exec would: every statement of a batch in turn, the rows
	/// of all of them collected, every value as text. The user database lives in the user data
	/// folder and the reference database in the app data folder; each is created from its schema
	/// file (Data/shared.sql, then Data/user.sql or Data/reference.sql, beside the program) when it is not there yet. They are
	/// opened at the first query, with the folders known by then.
	/// </summary>
	internal static class CoreDatabase
	{
		internal const string UserDatabaseFile = "user.db";
		internal const string ReferenceDatabaseFile = "reference.db";

		// Folders as InitPlugin hands them to the core; these are also the core's own defaults, so a
		// query made before InitPlugin finds the same databases.
		static string s_UserDataFolder = "../User/";
		static string s_AppDataFolder = "../Media/";

		static SqliteConnection s_User;
		static SqliteConnection s_Reference;
		static string s_UserPath;
		static string s_ReferencePath;

		internal static string schemaFolder
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
		}

		internal static string userDataFolder
		{
			get { return s_UserDataFolder; }
		}

		internal static void SetUserDataFolder(string folder)
		{
			s_UserDataFolder = folder;
		}

		internal static void SetAppDataFolder(string folder)
		{
			s_AppDataFolder = folder;
		}

		internal static void Close()
		{
			if (s_User != null)
				s_User.Dispose();
			if (s_Reference != null)
				s_Reference.Dispose();
			s_User = null;
			s_Reference = null;
			s_UserPath = null;
		}

		/// <summary>
		/// Factory state of the user's data: the user database is made anew from its schema.
		/// </summary>
		internal static void ResetUser()
		{
			string userPath = Path.GetFullPath(Path.Combine(s_UserDataFolder, UserDatabaseFile));
			Close();
			File.Delete(userPath);
			Open();
		}

		/// <summary>
		/// The folders are relative to the working directory (the install folder), so the files are
		/// found again, and opened anew, whenever the folders or the working directory change.
		/// </summary>
		static void Open()
		{
			string userPath = Path.GetFullPath(Path.Combine(s_UserDataFolder, UserDatabaseFile));
			string referencePath = Path.GetFullPath(Path.Combine(s_AppDataFolder, ReferenceDatabaseFile));
			if (s_User != null && userPath == s_UserPath && referencePath == s_ReferencePath)
				return;
			Close();
			CreateIfMissing(referencePath, "reference.sql");
			CreateIfMissing(userPath, "user.sql");

			s_User = OpenFile(userPath);
			Attach(s_User, referencePath);

			// The editor's reference queries run on the reference database itself; some of them
			// still name their tables "refdb.", so it is attached to itself under that name too.
			s_Reference = OpenFile(referencePath);
			Attach(s_Reference, referencePath);

			s_UserPath = userPath;
			s_ReferencePath = referencePath;
		}

		static SqliteConnection OpenFile(string path)
		{
			var builder = new SqliteConnectionStringBuilder();
			builder.DataSource = path;
			builder.Pooling = false;
			var connection = new SqliteConnection(builder.ToString());
			connection.Open();
			return connection;
		}

		static void Attach(SqliteConnection connection, string referencePath)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "ATTACH DATABASE $path AS refdb";
				command.Parameters.AddWithValue("$path", referencePath);
				command.ExecuteNonQuery();
			}
		}

		static void CreateIfMissing(string path, string schemaFile)
		{
			if (File.Exists(path))
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string schema = File.ReadAllText(Path.Combine(schemaFolder, "shared.sql")) + File.ReadAllText(Path.Combine(schemaFolder, schemaFile));
			using (var connection = OpenFile(path))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = schema;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The user database (refdb attached).
		/// </summary>
		internal static weldetro.json.query Execute(string sql)
		{
			return Run(false, sql, null);
		}

		/// <summary>
		/// The reference database on its own.
		/// </summary>
		internal static weldetro.json.query ExecuteReference(string sql)
		{
			return Run(true, sql, null);
		}

		/// <summary>
		/// The core's own statements, with their values as parameters ($name).
		/// </summary>
		internal static weldetro.json.query Execute(string sql, Dictionary<string, object> parameters)
		{
			return Run(false, sql, parameters);
		}

		internal static string ToJson(weldetro.json.query result)
		{
			return JsonConvert.SerializeObject(result);
		}

		static weldetro.json.query Run(bool reference, string sql, Dictionary<string, object> parameters)
		{
			var result = new weldetro.json.query();
			if (string.IsNullOrEmpty(sql))
				return result;
			try
			{
				Open();
				using (var command = (reference ? s_Reference : s_User).CreateCommand())
				{
					command.CommandText = sql;
					if (parameters != null)
					{
						foreach (var parameter in parameters)
							command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
					}
					using (var reader = command.ExecuteReader())
					{
						do
						{
							while (reader.Read())
							{
								var row = new weldetro.json.rows();
								for (int i = 0; i < reader.FieldCount; i++)
								{
									var field = new weldetro.json.field();
									field.name = reader.GetName(i);
									field.value = reader.IsDBNull(i) ? string.Empty : reader.GetString(i);
									row.fieldPairs.Add(field);
								}
								result.rows.Add(row);
							}
						}
						while (reader.NextResult());
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("SQL error: " + e.Message + " in: " + sql);
			}
			return result;
		}
	}
}
