/*
 * Holds public static build and changelist numbers and a flag, all writable fields.
 */
namespace Frontend
{
    public static class Version
    {
        public static bool UseOldVersion = false;
        public static int Build = 68470;
        public static int Changelist = 69085;
    }
}
