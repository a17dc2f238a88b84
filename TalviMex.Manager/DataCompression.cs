/*
 * Compresses and decompresses byte streams with LZW, storing each code in 12 bits so that two
 * codes share three bytes. Compress keeps a hashtable dictionary of byte sequences and writes
 * codes through Output. Decompress rebuilds the same dictionary as prefix and suffix entries in h,
 * reads codes through Code and expands them with OutputDe. Both public methods reset the static
 * fields at the start, and the packing helpers carry half-bytes between calls through those
 * fields.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;

namespace TalviMex.Manager
{
	public class DataCompression
	{
		/// <summary>
		/// leftOver holds the spare 4-bit nibble between 12-bit codes, and bitsLeftOver tells
		/// whether such a nibble is pending.
		/// </summary>
		private static int leftOver = 0;
		private static bool bitsLeftOver = false;
		private static Stream inRenamed;
		private static MemoryStream outRenamed;
		/// <summary>
		/// s is a scratch buffer that OutputDe fills with a code's bytes in reverse order; size is
		/// its last filled index, and that slot holds the string's first byte.
		/// </summary>
		private static int[] s;
		private static int size;
		/// <summary>
		/// The decompression dictionary, indexed by code, filled from 256 up to the next free code.
		/// </summary>
		private static Element[] h;

		/// <summary>
		/// Reads the next 12-bit code, or -1 at the end of input. Bytes 0x12 0x34 0x56 give 0x123,
		/// keeping nibble 4, and then (4 &lt;&lt; 8) + 0x56 = 0x456.
		/// </summary>
		private static int Code
		{
			get
			{
				int rval;
				int c = inRenamed.ReadByte();
				if (c == -1)
					return -1;

				if (bitsLeftOver)
				{
					rval = (leftOver << 8) + c;
				}
				else
				{
					int c1 = inRenamed.ReadByte();
					rval = (c << 4) + (c1 >> 4);
					leftOver = c1 & 15;
				}

				bitsLeftOver = !bitsLeftOver;
				return rval;
			}
		}

		/// <summary>
		/// Mirror of Code: writes the high 8 bits and keeps the low nibble, then joins that nibble
		/// with the next code. Codes 0x123 and 0x456 write 0x12, 0x34 and 0x56.
		/// </summary>
		private static void Output(int pcode)
		{
			if (bitsLeftOver)
			{
				int b1 = pcode & 255;
				int b0 = (leftOver << 4) + (pcode >> 8);
				outRenamed.WriteByte((byte)b0);
				outRenamed.WriteByte((byte)b1);
				bitsLeftOver = false;
			}
			else
			{
				leftOver = pcode & 15;
				int nb0 = pcode >> 4;
				outRenamed.WriteByte((byte)nb0);
				bitsLeftOver = true;
			}
		}

		/// <summary>
		/// Walks the prefix chain down to a single-byte code and collects the suffixes backwards in
		/// s, then writes them in reverse so that the bytes come out in order.
		/// </summary>
		private static void OutputDe(int code)
		{
			size = -1;
			while (code >= 256)
			{
				s[size = size + 1] = h[code].suffix;
				code = h[code].prefix;
			}
			s[size = size + 1] = code;
			for (int i = size; i >= 0; i--)
				outRenamed.WriteByte((byte)s[i]);
		}
		
		public static MemoryStream Compress(Stream input)
		{
			leftOver = 0;
			bitsLeftOver = false;
			s = null;
			size = 0;
			h = null;
			inRenamed = input;
			outRenamed = new MemoryStream();
			// Codes 0 to 255 stand for the single bytes themselves.
			Hashtable codetab = new Hashtable();
			int nextcode;
			int c;

			for (int i = 0; i < 256; i++)
				SupportClass.PutElement(codetab, i, i);

			nextcode = 256;
			c = inRenamed.ReadByte();
			if (c != -1)
			{
				int curcode = c;
				c = inRenamed.ReadByte();
				while (c != -1)
				{
					// The dictionary key is the current code plus one, which keeps it apart from the
					// single-byte keys, followed by the next byte. New codes stop at 4096, the 12-bit
					// limit.
					int key = ((curcode + 1) << 8) + c;
					if (!codetab.ContainsKey(key))
					{
						Output(curcode);
						// Once 4096 codes exist the table stops growing, but coding goes on with
						// the entries it already has.
						if (nextcode < 4096)
						{
							SupportClass.PutElement(codetab, key, nextcode++);
						}
						curcode = c;
					}
					else
					{
						curcode = (int)codetab[key];
					}

					c = inRenamed.ReadByte();
				}
				Output(curcode);
				// After the last code an odd count leaves a nibble, which is padded with four zero
				// bits so the reader sees a whole byte.
				if (bitsLeftOver)
				{
					outRenamed.WriteByte((byte)(leftOver << 4));
				}
			}

			return outRenamed;
		}

		public static MemoryStream Decompress(Stream input)
		{
			leftOver = 0;
			bitsLeftOver = false;
			s = null;
			size = 0;
			h = null;
			inRenamed = input;
			outRenamed = new MemoryStream();
			int next = 256;
			s = new int[4096];
			h = new Element[4096];
			int oldcode = Code;

			// The first code must be a single byte, since no dictionary entries exist yet; -1
			// means empty input and gives an empty stream.
			if (oldcode >= 256)
				throw new InvalidDataException();

			if (oldcode >= 0)
			{
				s[0] = oldcode;
				outRenamed.WriteByte((byte)s[0]);
				size = 0;
				int newcode;
				while ((newcode = Code) >= 0)
				{
					// A code may be at most the next free code, and may equal it only while the
					// table still has room.
					if (newcode > next || (newcode == next && next >= 4096))
						throw new InvalidDataException();

					if (newcode < next)
					{
						// Known code: write it out, then add the old string plus the first byte of
						// this one, which sits in s[size] after OutputDe.
						OutputDe(newcode);
						if (next < 4096)
						{
							h[next++] = new Element(oldcode, s[size]);
						}
					}
					else
					{
						// A code not yet defined happens when a string repeats its own first byte.
						// Its entry is the old string plus that string's first byte, still in
						// s[size], and it must be added before OutputDe can expand it.
						h[next++] = new Element(oldcode, s[size]);
						OutputDe(newcode);
					}
					oldcode = newcode;
				}
			}

			return outRenamed;
		}
		
		class Element
		{
			public int prefix;
			public int suffix;

			public Element(int prefix, int suffix)
			{
				this.prefix = prefix;
				this.suffix = suffix;
			}
		}

		class SupportClass
		{
			/// <summary>
			/// Stores the value under the key and returns the previous value, which is null for a
			/// new Hashtable key.
			/// </summary>
			public static Object PutElement(IDictionary collection, Object key, Object newValue)
			{
				Object element = collection[key];
				collection[key] = newValue;
				return element;
			}
		}
	}
}
