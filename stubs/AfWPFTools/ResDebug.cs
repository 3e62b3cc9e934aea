// Stand-in for the host framework's debug output: the channels and levels the components log
// with. Output is dropped.
namespace Braveren.AppFramework
{
    public static class RD
    {
        public const uint User = 1;
        public const uint Error = 1;
        public const uint IPMMessage = 2;
        public const uint PIMMessage = 3;
    }

    public static class ResDebug
    {
        public static void wPrintf(uint channel, uint level, string message) { }
    }
}
