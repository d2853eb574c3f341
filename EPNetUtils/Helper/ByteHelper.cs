using System.IO;
using System.Reflection;
using System.Text;

namespace EPNetUtils.Helper
{
    public static class ByteHelper
    {
        /// <summary>
        /// The text's UTF-8 bytes (a 16-character ASCII password gives a 16-byte key).
        /// </summary>
        public static byte[] GetBytes(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? string.Empty);
        }
    }

    public static class StreamHelper
    {
        /// <summary>
        /// The rest of the stream.
        /// </summary>
        public static byte[] GetBytes(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    public static class EmbeddedResourceHelper
    {
        /// <summary>
        /// The text of a resource embedded in the assembly at assemblyPath.
        /// </summary>
        public static string GetResourceString(string assemblyPath, string resourceName)
        {
            var assembly = Assembly.LoadFrom(assemblyPath);
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException("No resource " + resourceName + " in " + assemblyPath);
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
