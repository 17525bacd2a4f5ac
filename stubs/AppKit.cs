// Stand-in for Xamarin.Mac's AppKit and Foundation (the macOS host): Main loads Main.storyboard,
// typed lines ("click ID", "type ID TEXT") stand in for the mouse and controls print "ID: VALUE".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Foundation;

namespace Foundation
{
	public class NSObject
	{
		internal string id;

		/// <summary>
		/// This stub does nothing here, whereas Xamarin.Mac's Dispose releases the object's
		/// reference to its native counterpart.
		/// </summary>
		public void Dispose ()
		{
		}
	}

	public class NSNotification : NSObject
	{
	}

	public class ExportAttribute (string name) : Attribute
	{
		public string Name = name;
	}

	public class RegisterAttribute (string name) : ExportAttribute (name)
	{
	}

	public class OutletAttribute (string name) : ExportAttribute (name)
	{
	}

	public class ActionAttribute (string name) : ExportAttribute (name)
	{
	}
}

namespace AppKit
{
	public enum NSColor
	{
		Red, Green, DarkGray, Blue
	}

	public class NSButton : NSObject
	{
		internal Action activated;
	}

	public class NSTextField : NSObject
	{
		string value;

		public string StringValue {
			get { return value; }
			set { Console.WriteLine (id + ": " + (this.value = value)); }
		}
	}

	public class NSColorWell : NSObject
	{
		public NSColor Color {
			set { Console.WriteLine (id + ": " + value); }
		}
	}

	public class NSViewController : NSObject
	{
		/// <summary>
		/// The handle is ignored here; in Xamarin.Mac this constructor binds the managed object to
		/// an existing native view controller.
		/// </summary>
		public NSViewController (IntPtr handle)
		{
		}

		public virtual void ViewDidLoad ()
		{
		}

		public virtual NSObject RepresentedObject { get; set; }
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void DidFinishLaunching (NSNotification notification)
		{
		}

		public virtual void WillTerminate (NSNotification notification)
		{
		}
	}

	public static class NSApplication
	{
		static readonly object gate = new object ();

		class MainLoop : SynchronizationContext
		{
			/// <summary>
			/// Runs the callback at once on the posting thread, serialized by the lock, whereas the
			/// AppKit main-thread context queues it for the main loop and returns.
			/// </summary>
			public override void Post (SendOrPostCallback callback, object state)
			{
				Run (() => callback (state));
			}
		}

		public static void Init ()
		{
			SynchronizationContext.SetSynchronizationContext (new MainLoop ());
		}

		// One event at a time; as AppKit does, an exception is reported and the loop goes on.
		static void Run (Action handle)
		{
			lock (gate)
				try {
					handle ();
				} catch (Exception e) {
					Console.WriteLine ((e.InnerException ?? e).Message);
				}
		}

		static MemberInfo Find (object target, string name)
		{
			return target.GetType ().GetMembers (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.First (m => m.GetCustomAttribute<ExportAttribute> ()?.Name == name);
		}

		public static void Main (string [] args)
		{
			var doc = XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Main.storyboard"));
			var objects = new Dictionary<string, NSObject> ();
			foreach (var e in doc.Descendants ().Where (e => e.Attribute ("id") != null)) {
				var name = (string) e.Attribute ("customClass");
				var element = e.Name.LocalName;
				// A control's element is its class name: textField is NSTextField.
				var type = name == null ? Type.GetType ("AppKit.NS" + char.ToUpper (element [0]) + element.Substring (1))
					: Assembly.GetEntryAssembly ().GetTypes ().First (t => t.GetCustomAttribute<RegisterAttribute> ()?.Name == name);
				var o = (NSObject) Activator.CreateInstance (type, element == "viewController" ? new object [] { IntPtr.Zero } : null);
				o.id = (string) e.Attribute ("id");
				objects [o.id] = o;
			}
			NSObject Get (XElement c, string name) => objects [(string) c.Attribute (name)];
			foreach (var c in doc.Descendants ("outlet")) {
				var owner = Get (c.Parent.Parent, "id");
				((PropertyInfo) Find (owner, (string) c.Attribute ("property"))).SetValue (owner, Get (c, "destination"));
			}
			foreach (var c in doc.Descendants ("action")) {
				var button = (NSButton) Get (c.Parent.Parent, "id");
				var target = Get (c, "target");
				var method = (MethodInfo) Find (target, (string) c.Attribute ("selector"));
				button.activated = () => method.Invoke (target, new object [] { button });
			}
			var app = objects.Values.OfType<NSApplicationDelegate> ().Single ();
			app.DidFinishLaunching (null);
			foreach (var controller in objects.Values.OfType<NSViewController> ())
				controller.ViewDidLoad ();
			string line;
			while ((line = Console.ReadLine ()) != null) {
				var words = line.Split (' ', 3);
				Run (() => {
					if (words [0] == "click")
						((NSButton) objects [words [1]]).activated?.Invoke ();
					else if (words [0] == "type")
						((NSTextField) objects [words [1]]).StringValue = words [2];
				});
			}
			app.WillTerminate (null);
		}
	}
}
