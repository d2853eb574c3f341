/*
 * Reports a caller-chosen Encoding from a StringWriter, so XML written through it declares that
 * encoding instead of UTF-16.
 */
using System.IO;
using System.Text;

namespace ZENLAVO
{
    public sealed class StringWriterWithEncoding : StringWriter
    {
        private readonly Encoding encoding;

        public StringWriterWithEncoding(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return encoding; }
        }
    }
}
