// Stand-in for LOG of the maker's SMKCOM library: one timestamped line a call, with level and location, on standard error.
using System;

namespace SMKCOM
{
    public class LOG
    {
        public void Info(string location, string message)
        {
            write("INFO", location, message);
        }

        public void Error(string location, string message)
        {
            write("ERROR", location, message);
        }

        public void Data(string location, string message)
        {
            write("DATA", location, message);
        }

        private static void write(string level, string location, string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + location + ": " + message);
        }
    }
}
