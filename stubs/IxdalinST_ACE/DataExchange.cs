// Stand-in for the ACE master-data service: runs the caller's table queries on the ACE database
// (PostgreSQL), whose connection string is Global/DB_CONNECTION in the parameter store.
using System;
using System.Data;
using Npgsql;

namespace IxdalinST_ACE
{
    public class DataExchange : IDisposable
    {
        private NpgsqlConnection _connection;

        public string Workstation { get; set; }
        public bool UseOdbc { get; set; }
        public string Username { get; set; }

        public bool Connect()
        {
            try
            {
                string connectionString;
                using (var spc = new DataExchangeSpc())
                {
                    spc.Connect();
                    connectionString = spc.GetStringPar("Global", "DB_CONNECTION");
                }

                _connection = new NpgsqlConnection(connectionString);
                _connection.Open();
                return true;
            }
            catch (Exception)
            {
                _connection?.Dispose();
                _connection = null;
                return false;
            }
        }

        /// <summary>Fills the table with SELECT columns FROM name, and WHERE condition when there is one.</summary>
        public void LoadTable(DataTable table, string name, string columns, string condition)
        {
            var sql = $"SELECT {columns} FROM {name}";
            if (!string.IsNullOrEmpty(condition))
            {
                sql += " WHERE " + condition;
            }

            using (var adapter = new NpgsqlDataAdapter(sql, _connection))
            {
                adapter.Fill(table);
            }
        }

        public void Dispose()
        {
            _connection?.Dispose();
            _connection = null;
        }
    }
}
