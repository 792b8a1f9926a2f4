using System.IO;

namespace EjectPassenger.Properties
{
    // The script's embedded resources. Woosh.wav is a silent placeholder for the missing sound.
    internal static class Resources
    {
        internal static Stream Woosh => typeof(Resources).Assembly.GetManifestResourceStream("EjectPassenger.Properties.Woosh.wav");
    }
}
