/*
 * Reads a stream to its end into a single byte array, in 1024-byte chunks.
 */
using System.IO;

namespace Elretra.Tools.Helpers
{
	public static class StreamExtensions
	{
		private const int BUFLEN = 1024;
		/// <summary>
		/// Returns null both for a null stream and for an empty one. Each chunk reallocates and
		/// copies everything read so far.
		/// </summary>
		public static byte[] ReadIntoByteArray(this Stream s)
		{
			if (s == null)
				return null;
			byte[] streamBuff = new byte[BUFLEN];
			int len;
			byte[] retval = null;
			int oldlen = 0;
			do
			{
				len = s.Read(streamBuff, 0, BUFLEN);
				if (len != 0)
				{
					byte[] tempbuff = new byte[oldlen + len];
					if (oldlen > 0)
						System.Array.Copy(retval, tempbuff, oldlen);
					System.Array.Copy(streamBuff, 0, tempbuff, oldlen, len);
					oldlen += len;
					retval = tempbuff;
				}
			}
			while (len > 0);
			return retval;
		}
	}
}
