/*
 * Names of UI regions, kept as constants so every place that uses a region spells its name the
 * same way.
 */
namespace PriviRel.Core
{
    public static class RegionNames
    {
        public const string ContentRegion = "ContentRegion";
        public const string MenuRegion = "MenuRegion";
        public const string SoftUpdateRegion = "SoftUpdateRegion";
        public const string UserRegion = "UserRegion";
    }
}
