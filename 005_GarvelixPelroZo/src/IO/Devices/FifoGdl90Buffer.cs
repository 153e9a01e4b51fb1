/*
 * Splits a byte stream into frames bounded by 0x7e ('~') flag bytes. Append adds bytes to a shared
 * list under a one-slot semaphore, then drains it: bytes before a flag are dropped, each complete
 * flag-to-flag frame is cut out, unescaped and passed to the constructor's callback, and a partial
 * frame waits for more bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Garvelix.PelroZo.IO.Devices
{
	internal class FifoGdl90Buffer : IDisposable
	{
		public delegate void ProcessItem(byte[] packet);

		/// <summary>
		/// Guards buffer and allows one holder at a time.
		/// </summary>
		private SemaphoreSlim sync;
		private List<byte> buffer;
		private ProcessItem processItem;

		public FifoGdl90Buffer(ProcessItem processItem)
		{
			this.processItem = processItem;
			this.sync = new SemaphoreSlim(1, 1);
			this.buffer = new List<byte>();
		}

		private void ProcessBuffer() {
			while(true) {
				byte[] packet;

				sync.Wait();
				try
				{
					if(buffer.Count == 0) {
						break;
					}

					int packetLength;

					//If the buffer doesn't start with the 0x7e Start of Frame byte, discard all until we find 0x7e
					if (buffer[0] != '~')
					{
						int pos = FindEndOfPacket(buffer, 0);
						if (pos == -1)
						{
							break;
						}

						// If the found flag is followed by another, the first is taken as a lost
						// frame's end and the second is kept as the new start.
						if (pos < buffer.Count - 1 && buffer[pos+1] == '~')
						{
							buffer.RemoveRange(0, pos + 1);
						}
						else
						{
							buffer.RemoveRange(0, pos);
						}
					}

					// Index of the closing flag, so the frame includes both flags.
					packetLength = FindEndOfPacket(buffer, 0);
					if(packetLength == -1) {
						break;
					}

					packet = new byte[packetLength + 1];
					buffer.CopyTo(0, packet, 0, packet.Length);

					try
					{
						packet = UnescapeCharacters(packet);
					}
					catch (Exception e)
					{
						// A frame that fails to unescape is logged and dropped, but its bytes are
						// still removed below.
						CrashReporter.LogException(e, "Unescaping GDL90 Packet " + Convert.ToBase64String(packet));
						packet = null;
					}

					buffer.RemoveRange(0, packetLength + 1);
				}
				finally {
					sync.Release();
				}

				// Runs the callback after the lock is released.
				if(packet != null) {
					processItem(packet);
				}
			}
		}

		/// <summary>
		/// Returns the index of the first '~' after start, or -1 if there is none; start itself is
		/// skipped.
		/// </summary>
		private static int FindEndOfPacket(List<byte> buffer, int start) {
			for(int i = start + 1; i < buffer.Count; i++) {
				if(buffer[i] == '~') {
					return i;
				}
			}
			return -1;
		}

		public void Append(byte[] bytes, int start, int length) {
			sync.Wait();
			try {
				if(start == 0 && length == bytes.Length) {
					buffer.AddRange(bytes);
				}
				else {
					for(int i = start; i < start+length; i++) {
						buffer.Add(bytes[i]);
					}
				}
			}
			finally {
				sync.Release();
			}
			ProcessBuffer();
		}

		/// <summary>
		/// Clear the buffer.
		/// </summary>
		public void Reset()
		{
			sync.Wait();
			try
			{
				buffer.Clear();
			}
			finally
			{
				sync.Release();
			}
		}

		/// <summary>
		/// Drops each interior 0x7d and XORs the next byte with 0x20, so 7e 7d 5e 7e becomes 7e 7e
		/// 7e. Without escapes the same array is returned.
		/// </summary>
		public static byte[] UnescapeCharacters(byte[] packet)
		{
			int countNumberOfReplacements = 0;
			for (int i = 1; i < packet.Length - 1; i++)
			{
				if (packet[i] == 0x7d)
				{
					countNumberOfReplacements++;
					i++;
				}
			}

			if (countNumberOfReplacements == 0)
			{
				return packet;
			}

			byte[] ret = new byte[packet.Length - countNumberOfReplacements];
			int pos = 0;

			for (int i = 0; i < packet.Length; i++)
			{
				if (i == 0 || i == packet.Length - 1)
				{
					ret[pos++] = packet[i];
				}
				else if (packet[i] == 0x7d)
				{
					i++;
					ret[pos++] = (byte)(packet[i] ^ 0x20);
				}
				else
				{
					ret[pos++] = packet[i];
				}
			}

			return ret;
		}

		/// <summary>
		/// Reverses UnescapeCharacters: an interior 0x7e becomes 7d 5e and 0x7d becomes 7d 5d,
		/// while the first and last bytes are kept.
		/// </summary>
		public static byte[] EscapeCharacters(byte[] packet)
		{
			int countNumberOfReplacements = 0;
			for (int i = 1; i < packet.Length - 1; i++)
			{
				if (packet[i] == 0x7d || packet[i] == 0x7e)
				{
					countNumberOfReplacements++;
				}
			}

			if (countNumberOfReplacements == 0)
			{
				return packet;
			}

			byte[] ret = new byte[packet.Length + countNumberOfReplacements];
			int pos = 0;

			for (int i = 0; i < packet.Length; i++)
			{
				if (i == 0 || i == packet.Length - 1)
				{
					ret[pos++] = packet[i];
				}
				else if (packet[i] == 0x7d || packet[i] == 0x7e)
				{
					ret[pos++] = 0x7d;
					ret[pos++] = (byte)(packet[i] ^ 0x20);
				}
				else
				{
					ret[pos++] = packet[i];
				}
			}

			return ret;
		}

		public void Dispose()
		{
			sync.Dispose();
		}
	}
}
