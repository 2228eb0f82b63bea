using System;
using System.Linq;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace rxpod_wpf
{
    class base_functions
    {
        /// <summary>
        /// Accepts anything Double.TryParse takes under NumberStyles.Any with invariant formatting,
        /// so signs, decimal points, thousands separators, exponents and surrounding spaces pass; a
        /// null argument becomes an empty string and fails.
        /// </summary>
        public static bool isNumeric(object Expression)
        {
            double retNum;
            return Double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
        }
        public static bool isID(string _id){
            string retVal = stripZone(_id);
            if (retVal != null)
            {
                if (retVal.StartsWith("I") && isNumeric(retVal.Replace("I", "")))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the patient number itself, not a row id, when tblpatients holds a row with that
        /// number; the database is chosen by the code's zone letter.
        /// </summary>
        public static Int32? getID(string _id){
            if (isID(_id))
            {
                string retVal = stripZone(_id).Replace("I", "");
                string query = @"SELECT COUNT(*) AS `count`
                                             FROM `tblpatients`
                                             WHERE `number` = @number";
                using (MySqlConnection conn = new MySqlConnection(DBsettings.getConnectStringForPrefix(getZone(_id))))
                {
                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    cmd.Parameters.AddWithValue("@number", retVal);
                    MySqlDataReader rdr = cmd.ExecuteReader();
                    // The COUNT query returns one row, so the loop body runs once and returns.
                    while (rdr.Read())
                    {
                        if (Convert.ToInt32(rdr["count"]) > 0)
                        {
                            return Convert.ToInt32(retVal);
                        }
                        return null;
                    }
                }
                
            }
            return null;
        }
        public static bool isBox(string _box){
            string retVal = stripZone(_box);
            if (retVal != null)
            {
                if (retVal.StartsWith("B") && isNumeric(retVal.Replace("B", "")))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same pattern as getID, for box codes checked against boxList.
        /// </summary>
        public static Int32? getBox(string _box)
        {
            if (isBox(_box))
            {
                string retVal = stripZone(_box).Replace("B", "");
                string query = @"SELECT COUNT(*) AS `count`
                                             FROM `boxList`
                                             WHERE `boxid` = @boxid";
                using (MySqlConnection conn = new MySqlConnection(DBsettings.getConnectStringForPrefix(getZone(_box))))
                {
                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    cmd.Parameters.AddWithValue("@boxid", retVal);
                    MySqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        if (Convert.ToInt32(rdr["count"]) > 0)
                        {
                            return Convert.ToInt32(retVal);
                        }
                        return null;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// PRX is removed before the numeric test, so APRX17, A17 and a bare 17 all count as script
        /// codes.
        /// </summary>
        public static bool isScript(string _script) {
            string retVal = stripZone(_script);
            if (retVal != null)
            {
                if (isNumeric(retVal.Replace("PRX", "")))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Requires a zone letter, since the database is picked by it. The row must also match the
        /// privacy flag: APRX17 looks for script 17 with is_private Yes, and A17 for No.
        /// </summary>
        public static Int32? getScript(string _script){
            if (isScript(_script))
            {
                string retVal = stripZone(_script).Replace("PRX", "");
                string query = @"SELECT COUNT(*) AS `count`
                                             FROM `scriptList`
                                             WHERE `script_id` = @script_id
                                             AND `is_private` = @is_private";

                if (getZone(_script) == null) {
                    return null;
                }

                using (MySqlConnection conn = new MySqlConnection(DBsettings.getConnectStringForPrefix(getZone(_script))))
                {
                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    cmd.Parameters.AddWithValue("@script_id", retVal);
                    cmd.Parameters.AddWithValue("@is_private", getPrivateString(_script));
                    MySqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        if (Convert.ToInt32(rdr["count"]) > 0)
                        {
                            return Convert.ToInt32(retVal);
                        }
                        return null;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the leading letter once the I, B and PRX markers are removed: APRX17 gives A,
        /// while a bare number or a single character gives null.
        /// </summary>
        public static string getZone(string _id){
            string input = _id.ToUpper();
            input = input.Replace("B", "").Replace("PRX", "").Replace("I", "");
            if (isNumeric(input)) {
                return null;
            }
            if (input.Length > 1)
            {
                if (!isNumeric(input.Substring(0, 1)))
                {
                    return input.Substring(0, 1);
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// Removes an allowed zone letter: APRX17 becomes PRX17 when the General/Prefix setting
        /// contains A, and null when it does not. A code without a zone letter comes back
        /// upper-cased. The first-character comparison requires the zone letter to come first, so
        /// PRXA17 gives null.
        /// </summary>
        public static string stripZone(string _id) {
            string input = _id.ToUpper();
            input = input.Replace("B", "").Replace("PRX", "").Replace("I", "");
            if (isNumeric(input)) {
                return _id.ToUpper();
            }
            if (input.Length > 0 && isNumeric(input.Substring(1)) && input.Substring(0, 1) == _id.ToUpper().Substring(0, 1)) {
                XMLsettings.Settings settings = new XMLsettings.Settings();
                if (settings.GetSetting("General/Prefix", "").ToUpper().Contains(getZone(_id)))
                {
                    return _id.Substring(1).ToUpper();
                }
                return null;
            }
            return null;
        }
        public static bool isValidID(string _id){
            if (isBox(_id) || isScript(_id))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Private scripts are those whose stripped code starts with PRX; getPrivateString maps
        /// this to the Yes or No stored in is_private.
        /// </summary>
        public static bool isPrivate(string _id){
            if(isScript(_id) && stripZone(_id).StartsWith("PRX")){
                return true;
            }
            return false;
        }
        public static string getPrivateString(string _id){
            if(isPrivate(_id)){
                return "Yes";
            }else{
                return "No";
            }
        }
        /// <summary>
        /// Sets the bin for all scripts in a box or for one script, stamping date_dispatched for
        /// bins 2 and 6, date_delivered for 3 and 7, date_failed for 4 and 8, and no date
        /// otherwise; codes that are neither a known box nor a known script change nothing.
        /// </summary>
        public static void setBin(string _item, int _bin) {
            string query;
            string extra = "";
            switch (_bin)
            {
                case 2:
                case 6:
                    extra = ", `date_dispatched` = NOW()";
                    break;
                case 3:
                case 7:
                    extra = ", `date_delivered` = NOW()";
                    break;
                case 4:
                case 8:
                    extra = ", `date_failed` = NOW()";
                    break;
            }

            if (isBox(_item) && getBox(_item) != null)
            {
                query = string.Format("UPDATE `scriptList` SET `binid` = '{0}' {2} WHERE `boxid` = '{1}'", _bin, getBox(_item), extra);
            }
            else if (isScript(_item) && getScript(_item) != null)
            {
                query = string.Format("UPDATE `scriptList` SET `binid` = '{0}' {3} WHERE `script_id` = '{1}' AND `is_private` = '{2}'", _bin, getScript(_item), getPrivateString(_item), extra);
            }
            else {
                return;
            }
            runQuery(query, getZone(_item));
        }
        /// <summary>
        /// Opens a connection to the prefix's database for one statement, and the using block
        /// disposes it afterwards.
        /// </summary>
        public static void runQuery(string _query, string _prefix){
            using (MySqlConnection conn = new MySqlConnection(DBsettings.getConnectStringForPrefix(_prefix)))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(_query, conn);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
