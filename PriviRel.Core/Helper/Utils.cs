using System.IO;
using System.Linq;

namespace PriviRel.Core.Helper
{
    public static class Utils
    {
        /// <summary>
        /// Files directly in folder whose extension is one of types, e.g. ".txt".
        /// </summary>
        public static string[] FindFilesByTypes(string folder, params string[] types)
        {
            return Directory.GetFiles(folder).Where(f => types.Contains(Path.GetExtension(f).ToLower())).ToArray();
        }
    }
}
