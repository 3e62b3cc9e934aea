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

        /// <summary>Whether a user's debug level is switched on; the stand-in switches none on.</summary>
        public static bool Is_wPrintf_User_Level_Active(uint user, uint level)
        {
            return false;
        }

        public static void Set_wPrintf_Level(uint user, uint level, bool active) { }
    }
}
