/*
 * Checks how getScript and getID turn scanned codes into rows of zone A's database. The codes are
 * a zone letter, an optional tag such as PRX or I, and a number. Each test inserts its own rows
 * with ids in the 9xxxxx range and deletes them in finally, so a failed assertion still leaves the
 * tables as they were.
 */
using Xunit;

namespace rxpod_wpf.Tests
{
    public class BarcodeTests
    {
        [Fact]
        public void ZonedScriptIsFoundAndPrxOnlyAsPrivate()
        {
            Db.Run("INSERT INTO `scriptList` (`script_id`, `is_private`, `patient_id`, `binid`) VALUES (@p0, 'No', 1, 6), (@p1, 'Yes', 1, 6)", 910001, 910002);
            try
            {
                Assert.Equal(910001, base_functions.getScript("A910001"));
                // The zone letter matches in either case, so a lowercase a finds the same
                // non-private script.
                Assert.Equal(910001, base_functions.getScript("a910001"));
                Assert.Equal(910002, base_functions.getScript("APRX910002"));
                // Each form finds only its own kind of script. The plain form misses the private
                // row 910002, and the PRX form misses the non-private row 910001.
                Assert.Null(base_functions.getScript("A910002"));
                Assert.Null(base_functions.getScript("APRX910001"));
            }
            finally
            {
                Db.Run("DELETE FROM `scriptList` WHERE `script_id` IN (@p0, @p1)", 910001, 910002);
            }
        }

        [Fact]
        public void ZonedPatientCardIsFound()
        {
            Db.Run("INSERT INTO `tblpatients` (`number`, `title`, `fname`, `surname`) VALUES (@p0, 'Mr', 'Test', 'Patient')", 920001);
            try
            {
                Assert.Equal(920001, base_functions.getID("AI920001"));
                Assert.Equal("A", base_functions.getZone("AI920001"));
                Assert.Null(base_functions.getID("AI920002"));
            }
            finally
            {
                Db.Run("DELETE FROM `tblpatients` WHERE `number` = @p0", 920001);
            }
        }

        [Fact]
        public void UnknownUnzonedOrForeignZoneGivesNull()
        {
            Db.Run("INSERT INTO `scriptList` (`script_id`, `is_private`, `patient_id`, `binid`) VALUES (@p0, 'No', 1, 6)", 930001);
            try
            {
                Assert.Null(base_functions.getScript("A930002"));
                // Script 930001 exists, yet a code with zone Z, a code with no zone letter and an
                // empty code all give null rather than a match or an exception.
                Assert.Null(base_functions.getScript("Z930001"));
                Assert.Null(base_functions.getScript("930001"));
                Assert.Null(base_functions.getScript(""));
                Assert.Null(base_functions.getID("ZI930001"));
            }
            finally
            {
                Db.Run("DELETE FROM `scriptList` WHERE `script_id` = @p0", 930001);
            }
        }
    }
}
