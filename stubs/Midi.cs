// Replacement for the managed-midi package, which no registry here serves: the inputs are the midi*
// files in $MIDI_DEVICES (else /dev/snd), and bytes appended to one arrive as MIDI messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Commons.Music.Midi
{
	/// <summary>
	/// This stub carries only Id, whereas managed-midi's port details also give Manufacturer, Name
	/// and Version.
	/// </summary>
	public interface IMidiPortDetails
	{
		string Id { get; }
	}

	/// <summary>
	/// This stub has no Outputs, OpenOutputAsync or StateChanged members, which managed-midi's
	/// IMidiAccess has.
	/// </summary>
	public interface IMidiAccess
	{
		IEnumerable<IMidiPortDetails> Inputs { get; }

		Task<IMidiInput> OpenInputAsync (string portId);
	}

	public interface IMidiInput
	{
		event EventHandler<MidiReceivedEventArgs> MessageReceived;

		Task CloseAsync ();
	}

	public class MidiReceivedEventArgs : EventArgs
	{
		public byte [] Data { get; set; }
	}

	public static class MidiAccessManager
	{
		public static IMidiAccess Default { get; } = new FileMidiAccess ();
	}

	record FilePort (string Id) : IMidiPortDetails;

	class FileMidiAccess : IMidiAccess
	{
		public IEnumerable<IMidiPortDetails> Inputs =>
			Directory.GetFiles (Environment.GetEnvironmentVariable ("MIDI_DEVICES") ?? "/dev/snd", "midi*").Order ().Select (path => new FilePort (path));

		public Task<IMidiInput> OpenInputAsync (string portId)
		{
			return Task.FromResult<IMidiInput> (new FileMidiInput (portId));
		}
	}

	class FileMidiInput : IMidiInput
	{
		public event EventHandler<MidiReceivedEventArgs> MessageReceived;

		volatile bool closed;

		public FileMidiInput (string path)
		{
			var stream = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			if (stream.CanSeek)
				stream.Seek (0, SeekOrigin.End);
			new Thread (() => Read (stream)) { IsBackground = true }.Start ();
		}

		// At the end of a plain file, waits for more until closed.
		int Next (Stream stream)
		{
			int b;
			while ((b = stream.ReadByte ()) < 0 && !closed)
				Thread.Sleep (10);
			return b;
		}

		void Read (Stream stream)
		{
			using (stream)
				while (!closed) {
					int status = Next (stream);
					int length = status >= 0xF0 ? 0 : status >= 0xC0 && status < 0xE0 ? 1 : 2;
					var data = new byte [length + 1];
					data [0] = (byte) status;
					for (int i = 1; i <= length; i++)
						data [i] = (byte) Next (stream);
					if (!closed)
						MessageReceived?.Invoke (this, new MidiReceivedEventArgs { Data = data });
				}
		}

		public Task CloseAsync ()
		{
			closed = true;
			return Task.CompletedTask;
		}
	}
}
