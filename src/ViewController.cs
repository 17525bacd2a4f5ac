/*
 * Connects the storyboard controls to a MidiServer. Once the view loads, it creates the server
 * with the two color wells and fills the IP field with the loopback default. Start reads the
 * address from the text field. Any exception from Start, such as an unparsable address or a local
 * port already bound, is swallowed, so the color wells are the only feedback.
 */
using System;

using AppKit;
using Foundation;

namespace UDPServerMac
{
	[Register ("ViewController")]
	public class ViewController : AppKit.NSViewController
	{

		MidiServer        server;

		public ViewController (IntPtr handle) : base (handle)
		{
		}

		[Outlet ("buttonStart")]
		private NSButton buttonStart { get; set; }

		[Outlet ("buttonStop")]
		private NSButton buttonStop { get; set; }

		[Outlet ("colorMidi")]
		private NSColorWell colorMidi { get; set; }

		[Outlet ("colorOnOff")]
		private NSColorWell colorOnOff { get; set; }

		[Outlet ("ipTextField")]
		private NSTextField ipTextField { get; set; }

		[Action ("onClickStart:")]
		private void onClickStart (NSObject sender)
		{			
			try {
				server.Start(ipTextField.StringValue);
			}
			catch(Exception) {
			}
		}


		[Action ("onClickStop:")]
		private void onClickStop (NSObject sender)
		{			
			server.Stop();
		}

		/// <summary>
		/// Disposes each outlet that is set and then clears it, so a second call does nothing.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			if (ipTextField != null) {
				ipTextField.Dispose ();
				ipTextField = null;
			}

			if (buttonStart != null) {
				buttonStart.Dispose ();
				buttonStart = null;
			}

			if (buttonStop != null) {
				buttonStop.Dispose ();
				buttonStop = null;
			}

			if (colorOnOff != null) {
				colorOnOff.Dispose ();
				colorOnOff = null;
			}

			if (colorMidi != null) {
				colorMidi.Dispose ();
				colorMidi = null;
			}
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			server = new MidiServer(colorOnOff,colorMidi);
			ipTextField.StringValue = MidiServer.DST_IP;
		}

		public override NSObject RepresentedObject {
			get { 
				return base.RepresentedObject;
			}
			set { 
				base.RepresentedObject = value;
			}
		}
	}
}
