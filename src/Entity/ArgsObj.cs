/*
 * Holds the two values read from the JSON command-line argument.
 */
namespace UniDrawer.Entity
{
    class ArgsObj
    {
        public string PortName { get; set; }
        public string DeviceType { get; set; }
    }
}
