/*
 * Loads the kiosk's settings through XMLsettings.Settings into the static DBsettings_base fields
 * and into a table that maps card prefixes to database names. DBsettings_init must run before any
 * connection string is built from these values. getConnectStringForPrefix then puts a prefix's
 * database into the database-free MySQL template.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace rxpod_wpf
{
    public static class DBsettings
    {
        public static void DBsettings_init()
        {
            XMLsettings.Settings xmlSettings = new XMLsettings.Settings();
            int x = 0;
            // Entries are read from index 0 upward, and the first index whose Prefix is empty ends
            // the list, so a gap hides every later entry. Keys are stored in upper case, and Add
            // throws on a repeated prefix.
            while (xmlSettings.GetSetting(string.Format("General/Prefixes/prefix{0}/Prefix", x), "") != "")
            {
                prefixes.Add(xmlSettings.GetSetting(string.Format("General/Prefixes/prefix{0}/Prefix", x), "").ToUpper(), xmlSettings.GetSetting(string.Format("General/Prefixes/prefix{0}/Database", x), ""));
                x += 1;
            }
            DBsettings_base.FileDB = xmlSettings.GetSetting("Proscript/Database", "");
            DBsettings_base.Ip = xmlSettings.GetSetting("MySQL/IP", "");
            // The port is overwritten only when an IP is set and the port differs from 3306;
            // otherwise the field keeps its "3306" default.
            if ((DBsettings_base.Ip != "") && (xmlSettings.GetSetting("MySQL/Port", 3306) != 3306))
            {
                DBsettings_base.Port = Convert.ToString(xmlSettings.GetSetting("MySQL/Port", 3306));
            }
            DBsettings_base.Username = xmlSettings.GetSetting("MySQL/Username", "");
            DBsettings_base.Password = xmlSettings.GetSetting("MySQL/Password", "");
            DBsettings_base.Database = xmlSettings.GetSetting("MySQL/Database", "(none)");
        }

        public static Dictionary<string, string> prefixes = new Dictionary<string, string>();
        public static string getConnectStringForPrefix(string str)
        {
            // The caller must pass an upper-case prefix to match the stored keys, and an unknown
            // prefix throws KeyNotFoundException. Example: prefix0 "ab" with Database "db1" is
            // stored as "AB", which gives a string containing database=db1.
            return DBsettings_base.MySQLDBFreeConnectString.Replace("{0}", prefixes[str]);

        }
       
    }
}
