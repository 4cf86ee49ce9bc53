/*
 * Checks that Hashes.MD5 on a stream returns upper-case hex and leaves the stream unreadable,
 * while the byte and string forms return lower-case hex, and that the string form hashes its UTF-8
 * bytes.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Teldetia.Client.Tests
{
    public class HashesTests
    {
        [Fact]
        public void StreamFormIsUpperCaseAndClosesTheStream_ByteAndStringFormsAreLowerCase()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read);

            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hashes.MD5(stream));
            Assert.False(stream.CanRead);
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hashes.MD5(Encoding.ASCII.GetBytes("abc")));
            // An empty string gives the MD5 of zero bytes.
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Hashes.MD5(""));
            Assert.Equal(Hashes.MD5(Encoding.UTF8.GetBytes("é")), Hashes.MD5("é"));
        }
    }
}
