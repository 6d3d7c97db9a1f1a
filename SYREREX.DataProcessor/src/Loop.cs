using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Mono.Options;

namespace SYREREX.DataProcessor
{
	/// <summary>
	/// SYREREX.DataProcessor.exe: started by SYREREX.TTILMDJ1 with the two ends of its pipes
	/// (--in: the commands come in, --out: the answers go out). Reads one command after the other
	/// and runs the handler registered for it; the handlers read the command's parameters and
	/// write its answer. Ends when the pipe is closed.
	/// </summary>
	public static class Loop
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static readonly Dictionary<Commands, Action> CommandDict = new Dictionary<Commands, Action>();

		public static AnonymousPipe pipe;

		/// <summary>
		/// A property command is followed by Get (the answer is the property's value, or
		/// defaultValue when it can't be read) or by Set and the new value.
		/// </summary>
		public static void PropGetSet(object target, string propertyName, object defaultValue)
		{
			PropertyInfo property = target.GetType().GetProperty(propertyName);
			Commands getSet = (Commands)pipe.Read();
			if (getSet == Commands.Get)
			{
				object value;
				try { value = property.GetValue(target) ?? defaultValue; }
				catch (Exception ex) { Log.Error($"Get {propertyName}: {ex.Message}"); value = defaultValue; }
				pipe.Write(value);
			}
			else if (getSet == Commands.Set)
			{
				object value = pipe.Read();
				property.SetValue(target, Convert.ChangeType(value, property.PropertyType));
			}
			else
			{
				Log.Error($"{propertyName}: {getSet} is neither Get nor Set");
			}
		}

		public static int Main(string[] args)
		{
			string pipeIn = null;
			string pipeOut = null;
			OptionSet options = new OptionSet
			{
				{ "in=", "handle of the pipe the commands come in", v => pipeIn = v },
				{ "out=", "handle of the pipe the answers go out", v => pipeOut = v },
			};
			List<string> extra = options.Parse(args);
			if (pipeIn == null || pipeOut == null)
			{
				Log.Error("Usage: SYREREX.DataProcessor --in <handle> --out <handle>");
				return 1;
			}
			if (extra.Count > 0)
			{
				Log.Warn("Ignored arguments: " + string.Join(" ", extra));
			}
			pipe = new AnonymousPipe(false, pipeIn, pipeOut);

			TTILMD ttilmd = new TTILMD();
			CommandDict.Add(Commands.TTILMD_ExtensionAvailable, () => { pipe.Write(true); });
			CommandDict.Add(Commands.TTILMD_GetAvailableIDs, () => { pipe.Write(ttilmd.GetAvailableIDs()); });
			return Run();
		}

		/// <summary>
		/// Runs the commands until the pipe is closed (0). A command that fails ends the program
		/// (2), which closes the pipe, so the client gets no answer instead of waiting for one.
		/// </summary>
		private static int Run()
		{
			while (true)
			{
				object command;
				try
				{
					command = pipe.Read();
				}
				catch (Exception ex)
				{
					Log.Info($"Pipe closed ({ex.GetType().Name}), exit.");
					return 0;
				}
				if (command is Commands c && CommandDict.TryGetValue(c, out Action action))
				{
					Log.Debug($"Command {c}");
					try
					{
						action();
					}
					catch (Exception ex)
					{
						Log.Error($"Command {c} failed: {ex}");
						return 2;
					}
				}
				else
				{
					Log.Error($"Unknown command {command}");
				}
			}
		}
	}
}
