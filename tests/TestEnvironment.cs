using System;
using System.IO;
using Npgsql;
using Xunit;

// The parameter store is found through one environment variable, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixdalin.Ace.ManagedDialogs.Tests
{
    /// <summary>The ACE database that test.sh starts, and a parameter file that points at it.</summary>
    internal static class TestEnvironment
    {
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("ACE_DB_CONNECTION") ?? "Host=127.0.0.1;Username=ace;Password=ace;Database=ace";

        /// <summary>Writes a parameter file with the Global topic and the extra lines, and points ACE_SPC_FILE at it.</summary>
        public static string WriteParameterStore(params string[] extraLines)
        {
            var path = Path.Combine(Path.GetTempPath(), "ace-spc-" + Guid.NewGuid().ToString("N") + ".ini");
            var lines = new[] { "[Global]", "PS_MASTER=127.0.0.1", "DB_CONNECTION=" + ConnectionString, "DB_DRIVER=Npgsql" };
            File.WriteAllLines(path, extraLines.Length == 0 ? lines : Concat(lines, extraLines));
            Environment.SetEnvironmentVariable("ACE_SPC_FILE", path);
            return path;
        }

        /// <summary>Runs SQL on the ACE database; @p0, @p1 … are the values.</summary>
        public static void Execute(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                }

                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        private static string[] Concat(string[] first, string[] second)
        {
            var all = new string[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }
    }
}
