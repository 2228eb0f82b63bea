/*
 * Loads the settings once and runs parameterised SQL against zone A for the tests.
 */
using MySql.Data.MySqlClient;

namespace rxpod_wpf.Tests
{
    /// <summary>
    /// Loads the shipped settings once, as MainWindow does, and runs the tests' own rows in
    /// zone A's database.
    /// </summary>
    static class Db
    {
        private static readonly object gate = new object();
        private static bool ready;

        public static void Init()
        {
            // The lock keeps DBsettings_init to one call when xUnit runs test classes in parallel.
            lock (gate)
            {
                if (!ready)
                {
                    DBsettings.DBsettings_init();
                    ready = true;
                }
            }
        }

        public static object Run(string sql, params object[] values)
        {
            Init();
            using (MySqlConnection conn = new MySqlConnection(DBsettings.getConnectStringForPrefix("A")))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                {
                    // Values bind by position, the first as @p0 and the second as @p1, to match
                    // the names the tests write in their SQL.
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                // ExecuteScalar serves both the COUNT queries and the INSERT and DELETE
                // statements, whose results callers ignore.
                return cmd.ExecuteScalar();
            }
        }
    }
}
