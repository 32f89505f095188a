/*
 * Adds GetText to FeatureVersionType values, returning whatever GetEnumDescription gives for the
 * value.
 */
using Newtonsoft.Json;
using VZUtils;

namespace PriviRel.Core.Models
{
    public static class FeatureVersionTypExtension
    {
        public static string GetText(this FeatureVersionType t)
        {
            return t.GetEnumDescription();
        }
    }
}
