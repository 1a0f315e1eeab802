/*
 * Stand-in for the controller OS's console, whose SDK assembly cannot be had here: only the members
 * the driver calls. PrintLine writes to standard output. SendControlSystemCommand answers the ver
 * command with the text of the CONTROLLER_VERSION environment variable; with no such setting, or
 * for any other command, it answers as a controller with no answer: false and an empty response.
 */
using System;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }

        public static bool SendControlSystemCommand(string command, ref string response)
        {
            string version = Environment.GetEnvironmentVariable("CONTROLLER_VERSION");
            bool answered = command == "ver" && !String.IsNullOrEmpty(version);
            response = answered ? version : String.Empty;
            return answered;
        }
    }
}
