/*
 * Forwards note-on and note-off messages from the last listed MIDI input to a UDP target as
 * three-byte packets, and shows its state in two color wells. Start binds a UDP socket on local
 * port 26500, captures the caller's synchronization context and opens the input. Incoming messages
 * are posted back to that context, so filtering, sending and color updates all run where Start was
 * called. Stop closes the input and the socket and turns both wells blue.
 */
using System;
using System.Net;
using System.Net.Sockets;
using AppKit;
using System.Linq;
using Commons.Music.Midi;

using System.Threading;

namespace UDPServerMac
{	
	public class MidiServer
	{
		public const string DST_IP = "127.0.0.1";
		public const int    DST_PORT = 4283;

		private UdpClient	socket;
		private IPEndPoint	target;

		private IMidiInput	inputDevice;

		private const byte NOTE_ON = 0x90;
		private const byte NOTE_OFF = 0x80;

		private SynchronizationContext context;

		private NSColorWell runningStateColorPanel;
		private NSColorWell midiColorPanel;

		private IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 26500);

		public MidiServer(NSColorWell runningStateColorPanel,NSColorWell midiColorPanel)
		{
			this.runningStateColorPanel = runningStateColorPanel;
			this.midiColorPanel = midiColorPanel;
		}

		public void Start(string targetIP) {
			target = new IPEndPoint(IPAddress.Parse(targetIP), DST_PORT);
			socket = new UdpClient(endpoint);

			context = SynchronizationContext.Current;

			IMidiAccess access = MidiAccessManager.Default;

			try {
				// .Result blocks until the device opens. Any failure here, including an empty
				// input list, turns the MIDI well red, but the running well still turns green.
				inputDevice = access.OpenInputAsync (access.Inputs.Last ().Id).Result;
				inputDevice.MessageReceived += OnReceiveMIDIMessage;

			}
			catch(Exception) {
				midiColorPanel.Color = NSColor.Red;
			}
			runningStateColorPanel.Color = NSColor.Green;

		}

		//When receive MIDI Message and send UDP message
		public void OnReceiveMIDIMessage(object sender, MidiReceivedEventArgs ev) {
			context.Post (dummy => {

				// Only exact status bytes pass, so note messages on any channel but the first are
				// dropped.
				if ( (ev.Data[0] != NOTE_ON) && (ev.Data[0] != NOTE_OFF) )
					return;

				byte note = ev.Data[1];
				byte velocity = ev.Data[2];

				if ( velocity > 0 )
					midiColorPanel.Color = NSColor.Green;
				else
					midiColorPanel.Color = NSColor.DarkGray;

				switch(ev.Data[0]) {

				case NOTE_ON :
					// A note-on with velocity 0 is sent as note-off: for example 90 3C 00 goes out
					// as 80 3C 00.
					if ( velocity > 0)
					{
						SendMessage (NOTE_ON,note,velocity);
					}
					else {
						SendMessage (NOTE_OFF,note);
					}
					break;

				case NOTE_OFF : SendMessage (NOTE_OFF,note); break;

				}
			}, null);
		}


		private void SendMessage(byte cmd,byte note, byte velocity = 0)  {
			byte [] message = new byte[3]{cmd,note, velocity};
			socket.Send (message, message.Length, target);
		}

		public void Stop() {
			try {
				inputDevice.CloseAsync ();
			}
			catch(Exception) {
			}
			finally  {
				socket?.Close ();
				runningStateColorPanel.Color = NSColor.Blue;
				midiColorPanel.Color = NSColor.Blue;
			}
		}


	}

}
