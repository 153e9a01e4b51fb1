// Plain stand-in for a device (FLARM/AirConnect, Flybox, GDL90/SkyEcho, X-Plane, Avidyne): a loopback
// source that sends the sentences or packets of a recording, and nothing made up. It is no device:
// it answers nothing and sends only what the recording holds, in its order.
//   mono Devices.exe tcp <port> <recording> [milliseconds]   a TCP server on 127.0.0.1 that the program
//                                                            connects to (FLARM, Flybox); each client
//                                                            gets the recording once
//   mono Devices.exe udp <port> <recording> [milliseconds]   datagrams to 127.0.0.1:<port>, the port the
//                                                            program listens on (GDL90 4000, X-Plane
//                                                            49002, Avidyne 5681)
// A recording is text, one NMEA sentence ($GPRMC, $PFLAA, ...) a line; or a .hex file, one packet a
// line in hex (GDL90 frames with their 7e flags, X-Plane or Avidyne packets); or a .bin file, GDL90
// frames as a receiver sent them, cut at the flags. The milliseconds between two (default 1000).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Garvelix.PelroZo.Devices
{
	public static class DeviceStandIn
	{
		/// <summary>
		/// The messages of a recording as the device sent them: a text line with CR LF, a hex line's
		/// bytes, or each flag-to-flag frame of a binary GDL90 file.
		/// </summary>
		public static List<byte[]> ReadRecording(string path)
		{
			var messages = new List<byte[]>();
			if (path.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
			{
				byte[] data = File.ReadAllBytes(path);
				int start = -1;
				for (int i = 0; i < data.Length; i++)
				{
					if (data[i] != 0x7e)
						continue;
					if (start >= 0 && i > start + 1)
					{
						var frame = new byte[i - start + 1];
						Array.Copy(data, start, frame, 0, frame.Length);
						messages.Add(frame);
						start = -1;
					}
					else
						start = i;
				}
				return messages;
			}
			bool hex = path.EndsWith(".hex", StringComparison.OrdinalIgnoreCase);
			foreach (string line in File.ReadAllLines(path))
			{
				string text = line.Trim();
				if (text.Length == 0)
					continue;
				if (!hex)
				{
					messages.Add(Encoding.ASCII.GetBytes(text + "\r\n"));
					continue;
				}
				text = text.Replace(" ", "");
				var packet = new byte[text.Length / 2];
				for (int i = 0; i < packet.Length; i++)
					packet[i] = byte.Parse(text.Substring(i * 2, 2), NumberStyles.HexNumber);
				messages.Add(packet);
			}
			return messages;
		}

		/// <summary>
		/// Sends each message as one datagram to 127.0.0.1:port, waiting between two.
		/// </summary>
		public static void SendUdp(int port, List<byte[]> messages, int milliseconds)
		{
			using (var client = new UdpClient())
			{
				var target = new IPEndPoint(IPAddress.Loopback, port);
				for (int i = 0; i < messages.Count; i++)
				{
					if (i > 0)
						Thread.Sleep(milliseconds);
					client.Send(messages[i], messages[i].Length, target);
				}
			}
		}

		/// <summary>
		/// Listens on 127.0.0.1:port (0 takes a free one; see LocalEndpoint) and sends each client the
		/// messages once, waiting between two, then leaves the connection open until the client closes
		/// it. Stop the returned listener to end.
		/// </summary>
		public static TcpListener ServeTcp(int port, List<byte[]> messages, int milliseconds)
		{
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client;
					try { client = listener.AcceptTcpClient(); }
					catch (Exception) { return; }
					new Thread(() => Send(client, messages, milliseconds)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		static void Send(TcpClient client, List<byte[]> messages, int milliseconds)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					for (int i = 0; i < messages.Count; i++)
					{
						if (i > 0)
							Thread.Sleep(milliseconds);
						stream.Write(messages[i], 0, messages[i].Length);
					}
					// What the program sends (commands, keys) is read and let go; the stand-in answers nothing.
					var buffer = new byte[1024];
					while (stream.Read(buffer, 0, buffer.Length) > 0)
					{
					}
				}
				catch (IOException)
				{
				}
			}
		}

		static int Main(string[] args)
		{
			if (args.Length < 3 || (args[0] != "tcp" && args[0] != "udp"))
			{
				Console.Error.WriteLine("usage: Devices.exe tcp|udp <port> <recording> [milliseconds]");
				return 2;
			}
			int port = int.Parse(args[1], CultureInfo.InvariantCulture);
			List<byte[]> messages = ReadRecording(args[2]);
			int milliseconds = args.Length > 3 ? int.Parse(args[3], CultureInfo.InvariantCulture) : 1000;
			if (args[0] == "udp")
			{
				SendUdp(port, messages, milliseconds);
				Console.WriteLine("sent {0} packets to 127.0.0.1:{1}", messages.Count, port);
				return 0;
			}
			TcpListener listener = ServeTcp(port, messages, milliseconds);
			Console.WriteLine("serving {0} messages on {1}; Ctrl+C ends", messages.Count, listener.LocalEndpoint);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
