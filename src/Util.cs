/*
 * Writes debug messages to the console only when isDebug is true. version feeds the no-argument
 * response.
 */
namespace UniDrawer
{
    class Util
    {
        public const bool isDebug = false;
        public const string version = "v1.0";

        public static void WriteDebug(string message)
        {
            if (isDebug)
            {
                System.Console.WriteLine(message);
            }
        }
    }
}
