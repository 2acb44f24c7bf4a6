using System;

namespace GiftBox.Core
{
    public class GiftBoxCore
    {
        // One line per call on standard error: class name, number, message.
        public static void LogStatic(string classname, string message, int line)
        {
            Console.Error.WriteLine(classname + " " + line + ": " + message);
        }
    }
}
