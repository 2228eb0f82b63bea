/*
 * Checks that setBin moves a scanned script or a whole box to a bin and stamps the moved rows.
 * Each test adds and then deletes its own rows in zone A.
 */
using System;
using Xunit;

namespace rxpod_wpf.Tests
{
    public class SetBinTests
    {
        [Fact]
        public void CollectedScriptGetsItsDeliveryDate()
        {
            // Both rows share script id 940001, one non-private and one private, so the test can
            // see which row a plain code touches.
            Db.Run("INSERT INTO `scriptList` (`script_id`, `is_private`, `patient_id`, `binid`) VALUES (@p0, 'No', 1, 6), (@p0, 'Yes', 1, 6)", 940001);
            try
            {
                base_functions.setBin("A940001", 7);
                Assert.Equal(1L, Convert.ToInt64(Db.Run("SELECT COUNT(*) FROM `scriptList` WHERE `script_id` = @p0 AND `is_private` = 'No' AND `binid` = 7 AND `date_delivered` IS NOT NULL", 940001)));
                // The private twin must keep bin 6 and have no delivery date, which shows a plain
                // code moves only the non-private row.
                Assert.Equal(1L, Convert.ToInt64(Db.Run("SELECT COUNT(*) FROM `scriptList` WHERE `script_id` = @p0 AND `is_private` = 'Yes' AND `binid` = 6 AND `date_delivered` IS NULL", 940001)));
            }
            finally
            {
                Db.Run("DELETE FROM `scriptList` WHERE `script_id` = @p0", 940001);
            }
        }

        [Fact]
        public void BoxCodeMovesEveryScriptInTheBox()
        {
            Db.Run("INSERT INTO `boxList` (`boxid`) VALUES (@p0)", 950001);
            Db.Run("INSERT INTO `scriptList` (`script_id`, `is_private`, `patient_id`, `binid`, `boxid`) VALUES (@p0, 'No', 1, 5, @p2), (@p1, 'No', 1, 5, @p2)", 950001, 950002, 950001);
            try
            {
                // The AB code names box 950001, and both scripts in that box must end up in bin 8
                // with date_failed set.
                base_functions.setBin("AB950001", 8);
                Assert.Equal(2L, Convert.ToInt64(Db.Run("SELECT COUNT(*) FROM `scriptList` WHERE `boxid` = @p0 AND `binid` = 8 AND `date_failed` IS NOT NULL", 950001)));
            }
            finally
            {
                // The scripts are deleted before the box row they point to.
                Db.Run("DELETE FROM `scriptList` WHERE `boxid` = @p0", 950001);
                Db.Run("DELETE FROM `boxList` WHERE `boxid` = @p0", 950001);
            }
        }
    }
}
