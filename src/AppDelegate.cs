/*
 * Registers an application delegate whose constructor, launch hook and termination hook add
 * nothing to the default behaviour.
 */
using AppKit;
using Foundation;

namespace UDPServerMac
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		public AppDelegate()
		{
		}

		public override void DidFinishLaunching (NSNotification notification)
		{
		}

		public override void WillTerminate (NSNotification notification)
		{
		}
	}
}
