/*
 * Holds the connection settings as static fields shared across the process and formats them into
 * MySQL and Visual FoxPro OLE DB connection strings. The strings are rebuilt on every read, so a
 * setter change shows in the next string. The "Free" variants leave the database open: the MySQL
 * one as a "{0}" placeholder, and the Proscript one as the folder that holds FileDB.
 */
using System;
using System.Linq;

namespace rxpod_wpf
{
    public class DBsettings_base
    {
        static String ip;
        /// <summary>
        /// This default stays in effect unless DBsettings_init finds both an IP and a port other
        /// than 3306.
        /// </summary>
        static String port = "3306";
        static String username;
        static String password;
        static String database;
        static String filedb;


        public static String Ip
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
            }
        }

        public static String Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        public static String Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }

        public static String Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        public static String Database
        {
            get
            {
                return database;
            }
            set
            {
                database = value;
            }
        }

        public static String FileDB
        {
            get
            {
                return filedb;
            }
            set
            {
                filedb = value;
            }
        }

        public static String MySQLConnectString
        {
            get
            {
                return string.Format("server={0};port={1};user id={2};Password={3};database={4};Convert Zero Datetime=true", ip, port, username, password, database);
            }
            
        }

        /// <summary>
        /// The database is written as a literal "{0}", which getConnectStringForPrefix replaces with
        /// a prefix's database.
        /// </summary>
        public static String MySQLDBFreeConnectString
        {
            get
            {
                return string.Format("server={0};port={1};user id={2};Password={3};database={4};Convert Zero Datetime=true", ip, port, username, password, "{0}");
            }

        }

       public static String ProscriptConnectString
        {
            get
            {
                return string.Format("Provider=VFPOLEDB.1;Data Source={0}", FileDB);
            }
        }
       /// <summary>
       /// Uses the directory that contains FileDB, with a trailing backslash, as the data source.
       /// Trace for C:\data\file.dbc: the three segments set segmentsLeft to 3. After "C:", folder
       /// is C:\ and segmentsLeft drops to 2. After "data", folder is C:\data\, segmentsLeft is 2,
       /// and that string is returned. A path with no backslash never brings segmentsLeft to 2, so
       /// it yields "".
       /// </summary>
       public static String ProscriptFreeConnectString
       {
           get
           {
               String[] filepath = FileDB.Split('\\');
               int segmentsLeft = filepath.Count();
               String folder = "";
               foreach (String dir in filepath)
               {
                   folder += dir+"\\";
                   if (segmentsLeft == 2)
                   {
                       return string.Format("Provider=VFPOLEDB.1;Data Source={0}", folder);
                   }
                   else
                   {
                       segmentsLeft--;
                   }
               }
               return "";
           }
       }
        
    }

}
