/*
 * Holds a machine's name and MachineType; the Java.Lang.Object base lets it pass into Android Java
 * APIs, and ToString returns the name.
 */
using Android.Widget;
using Java.Lang;

namespace PhotoTransfer
{
    class Machine : Java.Lang.Object
    {
        // Constructor
        public Machine(string name, MachineType type)
        {
            Name = name;
            Type = type;
        }

        public string Name
        { get; set; }

        public MachineType Type
        { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
