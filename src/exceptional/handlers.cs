/*
 * Records every unhandled exception of the process, with its time, in exceptions.log beside the
 * executable.
 */
using System;
using System.IO;

namespace exceptional
{
    public static class handlers
    {
        public static void addHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exceptions.log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, e.ExceptionObject, Environment.NewLine));
            };
        }
    }
}
