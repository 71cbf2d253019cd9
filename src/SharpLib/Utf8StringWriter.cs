/*
 * StringWriter variant whose Encoding property reports UTF-8 instead of StringWriter's default
 * UTF-16.
 */
namespace SharpLib {
    using System.IO;
    using System.Text;


    public sealed class Utf8StringWriter : StringWriter {
        public override Encoding Encoding {
            get {
                return Encoding.UTF8;
            }
        }
    }
}
