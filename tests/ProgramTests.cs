using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

public class ProgramTests
{
	[Fact]
	public void ForwardsChannelOneNotesWhileStarted ()
	{
		var devices = Directory.CreateTempSubdirectory ().FullName;
		var info = new ProcessStartInfo ("dotnet", Path.Combine (AppContext.BaseDirectory, "UDPServerMac.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
		info.Environment ["MIDI_DEVICES"] = devices;
		using var receiver = new UdpClient (new IPEndPoint (IPAddress.Parse ("127.0.0.2"), 4283));
		receiver.Client.ReceiveTimeout = 10000;
		using var app = Process.Start (info);
		using var watchdog = new Timer (_ => app.Kill (), null, 30000, Timeout.Infinite);
		try {
			void Expect (params string [] lines)
			{
				foreach (var line in lines)
					Assert.Equal (line, app.StandardOutput.ReadLine ());
			}
			void Type (string line) => app.StandardInput.WriteLine (line);

			Type ("click buttonStop");
			Expect ("ipTextField: 127.0.0.1", "colorOnOff: Blue", "colorMidi: Blue");
			Type ("click buttonStart");
			Expect ("colorMidi: Red", "colorOnOff: Green");
			Type ("click buttonStop");
			Expect ("colorOnOff: Blue", "colorMidi: Blue");

			var device = Path.Combine (devices, "midi0");
			// The start above ran with no midi file and printed colorMidi: Red; this start finds
			// one, and the second click must print nothing.
			File.WriteAllBytes (device, []);
			Type ("type ipTextField 127.0.0.2");
			Type ("click buttonStart");
			Type ("click buttonStart");
			Expect ("ipTextField: 127.0.0.2", "colorOnOff: Green");
			// The stub splits these bytes into six messages: 0xFE is read alone, 0xC0 takes one
			// data byte, and the rest take two. Only the three channel-one note messages are
			// expected back.
			File.AppendAllBytes (device, [0x90, 0x3C, 0x64, 0x91, 0x3E, 0x64, 0xFE, 0x90, 0x3C, 0x00, 0xC0, 0x05, 0x80, 0x40, 0x40]);
			Expect ("colorMidi: Green", "colorMidi: DarkGray", "colorMidi: Green");
			// The note-on with velocity 0 must arrive as note-off 80 3C 00, and the note-off's
			// velocity 0x40 must become 00.
			foreach (var packet in new byte [][] { [0x90, 0x3C, 0x64], [0x80, 0x3C, 0x00], [0x80, 0x40, 0x00] }) {
				var from = new IPEndPoint (IPAddress.Any, 0);
				Assert.Equal (packet, receiver.Receive (ref from));
				Assert.Equal (26500, from.Port);
			}
			// Nothing else has arrived, so the channel-two note, 0xFE and the program change were
			// not sent.
			Assert.Equal (0, receiver.Available);

			Type ("click buttonStop");
			Expect ("colorOnOff: Blue", "colorMidi: Blue");
			app.StandardInput.Close ();
			app.WaitForExit ();
			Assert.Equal (0, app.ExitCode);
		} finally {
			app.Kill ();
		}
	}
}
