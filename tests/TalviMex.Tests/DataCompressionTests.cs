/*
 * Compresses text through DataCompression and back, requiring repetitive input to shrink and the
 * bytes to return unchanged, and requires InvalidDataException for codes outside the dictionary.
 */
using System.IO;
using System.Linq;
using System.Text;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
	public class DataCompressionTests
	{
		[Fact]
		public void CompressedDataDecompressesToTheOriginal()
		{
			var text = string.Concat(Enumerable.Repeat("<worksheet><region>x:=1</region></worksheet>", 200)) + "ÄÖ end";
			var original = Encoding.UTF8.GetBytes(text);
			var packed = DataCompression.Compress(new MemoryStream(original));
			Assert.True(packed.Length < original.Length);
			// The packed stream is rewound so Decompress reads it from its first byte.
			packed.Position = 0;
			Assert.Equal(original, DataCompression.Decompress(packed).ToArray());
		}

		[Fact]
		public void CodeBeyondTheDictionaryIsInvalidData()
		{
			Assert.Throws<InvalidDataException>(() => DataCompression.Decompress(new MemoryStream(new byte[] { 0xFF, 0xF0 })));
			Assert.Throws<InvalidDataException>(() => DataCompression.Decompress(new MemoryStream(new byte[] { 0x04, 0x11, 0x05 })));
		}
	}
}
