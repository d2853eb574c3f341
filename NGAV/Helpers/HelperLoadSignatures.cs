/*
 * Lists the full paths of all .yar files anywhere under the yara folder beside the application, or
 * returns an empty list when that folder is absent. A three-letter extension pattern in
 * Directory.GetFiles also matches longer extensions such as .yara.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NGAV.Const;

namespace NGAV.Helpers
{
    public class HelperLoadSignatures
    {
        public static List<string> GetYaraSignatures()
        {
            string yaraDir = Path.Combine(Constants.CurrenDirectory, "yara");
            if (!Directory.Exists(yaraDir))
            {
                return new List<string>();
            }
            return Directory.GetFiles(yaraDir, "*.yar", SearchOption.AllDirectories).ToList();
        }
    }
}
