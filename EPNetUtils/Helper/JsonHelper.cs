using Newtonsoft.Json.Linq;

namespace EPNetUtils.Helper
{
    public static class JsonHelper
    {
        /// <summary>
        /// Merges source into target; arrays are joined, other values replaced.
        /// </summary>
        public static void Merge(JObject target, JObject source)
        {
            if (target == null || source == null)
                return;
            target.Merge(source, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Concat });
        }
    }
}
