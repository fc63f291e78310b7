/*
 * Gives each test a fresh database and a captured console: Open wipes the tables, seeds one user
 * row and one settings row and publishes the engine as current, and Console swaps standard output
 * and input around an action. Tests run one at a time because both are process-wide state.
 */
using System;
using System.IO;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// An emptied test database (RDM_TEST_CONNECTION), opened as the program opens it, and the console.
internal static class DataSourceFixture
{
    public static readonly string ConnectionString = Environment.GetEnvironmentVariable("RDM_TEST_CONNECTION") ?? "Server=localhost;User ID=rdm;Password=rdm;Database=rdm_test";

    public static ConnectionEngine Open(bool administrator, bool nonAdministratorsMaySync = false)
    {
        var dataSource = new DataSource(ConnectionString);
        // The user row takes the data source's own user name, so the administrator flag applies to
        // that data source's user.
        Execute("DELETE FROM Connections; DELETE FROM Users; DELETE FROM DataSourceSettings; DELETE FROM TemporaryAccess; DELETE FROM ConnectionLog;" +
            "INSERT INTO Users VALUES (@p0, @p1); INSERT INTO DataSourceSettings VALUES (@p2)", dataSource.UserName, administrator, nonAdministratorsMaySync);
        EngineCurrencyManager.DataSourceEngine = dataSource.Engine;
        return dataSource.Engine;
    }

    public static void Execute(string sql, params object[] values)
    {
        using var connection = new MySqlConnection(ConnectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        for (var index = 0; index < values.Length; index++)
        {
            // Values bind by position: the first is @p0, the second @p1, and so on.
            command.Parameters.AddWithValue("@p" + index, values[index]);
        }

        command.ExecuteNonQuery();
    }

    public static Connection Save(ConnectionEngine engine, Connection connection)
    {
        ConnectionManager.SaveConnection(engine, connection);
        return connection;
    }

    // What the program prints while the action runs and until it meets the condition (10 s at most).
    public static string Console(Action action, Func<string, bool> until, string input = "")
    {
        var output = new StringWriter();
        // Writes go through the synchronized wrapper, and text() locks that same wrapper, so
        // output from background threads is never read half-written.
        var console = TextWriter.Synchronized(output);
        System.Console.SetOut(console);
        System.Console.SetIn(new StringReader(input));
        Func<string> text = () =>
        {
            lock (console)
            {
                return output.ToString();
            }
        };
        action();
        // On timeout the output so far is still returned, leaving callers to assert on it.
        SpinWait.SpinUntil(() => until(text()), 10000);
        return text();
    }
}
