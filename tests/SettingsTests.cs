/*
 * Checks connect strings built from the shipped settings.xml and the folder-based connect string
 * built from FileDB.
 */
using Xunit;

namespace rxpod_wpf.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void PrefixPicksItsDatabaseFromTheShippedSettings()
        {
            // getConnectStringForPrefix needs the settings loaded first.
            Db.Init();
            Assert.Contains("database=rxpod;", DBsettings.getConnectStringForPrefix("A"));
            Assert.Contains("server=127.0.0.1;port=3306;user id=rxpod;", DBsettings.getConnectStringForPrefix("A"));
        }

        [Fact]
        public void ProscriptFolderComesFromTheFilePath()
        {
            // FileDB is static and shared with other tests, so the finally block restores it.
            string saved = DBsettings_base.FileDB;
            try
            {
                DBsettings_base.FileDB = @"C:\data\file.dbc";
                Assert.Equal(@"Provider=VFPOLEDB.1;Data Source=C:\data\", DBsettings_base.ProscriptFreeConnectString);
                DBsettings_base.FileDB = "file.dbc";
                // The connect string keeps the folder with its trailing backslash. A bare file
                // name has no folder, so the result is an empty string.
                Assert.Equal("", DBsettings_base.ProscriptFreeConnectString);
            }
            finally
            {
                DBsettings_base.FileDB = saved;
            }
        }
    }
}
