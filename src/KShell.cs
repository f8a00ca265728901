/*
 * Entry point for a command-line shell over the KEAPI library. It parses options, initializes the
 * library, and then runs one command (-e), runs each stdin line as a command (-x), or starts an
 * interactive shell through CmdLineEditor. On non-Unix platforms it also registers a console
 * control handler that uninitializes the library.
 */
using System;
using System.Linq;

using Peltebex.KEApi;

using Mono.Options;

namespace Peltebex.KShell
{
	class KShell
	{
		#region Console Event Handler

		// A delegate type to be used as the handler routine
		// for SetConsoleCtrlHandler.
		public delegate bool HandlerRoutine(CtrlTypes CtrlType);

		// An enumerated type for the control messages
		// sent to the handler routine.
		public enum CtrlTypes
		{
			CTRL_C_EVENT = 0,
			CTRL_BREAK_EVENT,
			CTRL_CLOSE_EVENT,
			/// <summary>
			/// Values 3 and 4 are skipped so the numbers match the Windows console control codes.
			/// </summary>
			CTRL_LOGOFF_EVENT = 5,
			CTRL_SHUTDOWN_EVENT
		}

		// Import the SetConsoleCtrlHandler function 
		// from the Kernel32.dll.
		[System.Runtime.InteropServices.DllImport("Kernel32")]
		public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);
		
		#endregion


		private readonly static KShell instance = new KShell();

		// Kept in a static field so the collector doesn't free the delegate that native code calls.
		private readonly static HandlerRoutine ctrlHandler = new HandlerRoutine(ConsoleCtrlCheck);

		public static KShell Instance {
			get { return instance; }
		}

		private KShell()
		{}

		static void Main (string[] args)
		{
			if (Environment.OSVersion.Platform != PlatformID.Unix) {
				// This doesn't work on Mono
				SetConsoleCtrlHandler(ctrlHandler, true);
			}

			bool show_help = false;
			bool execute = false;
			bool batch = false;

			var p = new OptionSet () {
				"K(EApi)Shell tool", "",
				"Usage: kshell [OPTIONS]+",
				"   or: kshell",
				"       (interactive mode)",
				"",
				"OPTIONS:",
				{ "e", "Execute single command and exit (put API name and parameters after -e).",
					v => execute = v != null },
				{ "x", "Execute commands from [stdin] in batch mode (e.g.: $> cat commands.keapi | kshell -x).",
					v => batch = v != null },
				{ "h|help",  "Show this message and exit.", v => show_help = v != null },
			};
			string unexpectedOpts;
			try
			{
				// Parse returns the arguments no option consumed; with -e they are joined into the
				// command text, e.g. "kshell -e Foo 1" gives "Foo 1".
				unexpectedOpts = string.Join(" ", p.Parse (args));
				// Because && binds tighter than ||, leftovers fail without -e, and any word
				// starting with a dash fails even with -e.
				if (execute == false && unexpectedOpts.Length > 0 ||
					unexpectedOpts.Contains(" -") || unexpectedOpts.StartsWith("-"))
				{
					throw new OptionException("illegal options(s): " + unexpectedOpts, unexpectedOpts);
				}
			} catch (OptionException e) {
				Console.Write ("Error: ");
				Console.WriteLine (e.Message);
				Console.WriteLine ("Try `kshell --help' for more information.");
				return;
			}

			if (show_help)
			{
				p.WriteOptionDescriptions (Console.Out);
				return;
			}

			// ---------------------------------
			// Initialize KEAPI library

			try
			{
				uint uiReturn = KEApiCS.KEApiLibInitialize();
				// A nonzero result is an error code, which PrintError turns into text.
				if (uiReturn != 0) {
					CmdLineEditor.PrintErrorMsg("Failed to initialize KEAPI: " + KEApiCS.PrintError(uiReturn));
					Environment.Exit (1);
				}

				// Run Shell
				if (execute) {
					CmdLineEditor es = new CmdLineEditor();
					es.Execute(unexpectedOpts);
				}
				else if (batch)
				{
					string batch_cmd;
					CmdLineEditor es = new CmdLineEditor();
					// ReadLine returns null at end of input, which ends the loop; every line goes
					// to the same editor.
					while((batch_cmd = System.Console.ReadLine()) != null) {
						es.Execute(batch_cmd);
					}
				}
				else
				{
					CmdLineEditor es = new CmdLineEditor();
					es.RunShell();
				}
			}
			catch (CmdParserException e)
			{
				CmdLineEditor.PrintErrorMsg(e.Message);
				// Command parser errors from any of the three modes end the process with exit code
				// 1.
				Environment.Exit (1);
			}
		}
		
		#region Console Event Handler

		// A handler function.
		public static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
		{
			Console.WriteLine ();
			// The library is uninitialized whatever control event arrived.
			var uiReturn = KEApiCS.KEApiLibUnInitialize();
			if (uiReturn != 0) {
				CmdLineEditor.PrintErrorMsg("Failed to uninitialize KEAPI: " + KEApiCS.PrintError(uiReturn));
			}
			CmdLineEditor.PrintInfoMsg("Bye.");
			// Returning false passes the event to the next handler, so default handling such as
			// ending the process still happens.
			return false;
		}

		#endregion
	}
}
