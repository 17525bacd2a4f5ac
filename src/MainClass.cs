/*
 * Initializes AppKit and then hands control to the application's main loop.
 */
using AppKit;

namespace UDPServerMac
{
	static class MainClass
	{
		static void Main (string[] args)
		{			
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
}
