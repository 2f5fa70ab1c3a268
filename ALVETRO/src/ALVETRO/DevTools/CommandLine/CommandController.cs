/*
 * Turns a typed line into a call of a static method marked with CommandAttribute, and records the
 * exchange as text. Execute splits the line and looks up the first word in a name table that the
 * Commands property builds by reflection on first use. It converts each remaining word to the
 * matching parameter type with TryConvert, invokes the method, and writes the result or an error
 * through WriteToScrollbackBuffer. Every written line lands in the scrollback and is raised
 * through OnLineWritten, so a view can show it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ALVETRO.DevTools.CommandLine
{
    /// <summary>
    /// The debug console: runs typed lines as calls of the static methods marked [Command] and keeps
    /// what it prints in a scrollback buffer.
    /// </summary>
    public static class CommandController
    {
        /// <summary>
        /// Raised with every line written to the scrollback.
        /// </summary>
        public static readonly Event<string> OnLineWritten = new Event<string>();

        /// <summary>
        /// Only ever appended to, so lines are kept for the life of the program.
        /// </summary>
        private static readonly List<string> _scrollback = new List<string>();
        /// <summary>
        /// Null until the Commands getter first runs. It is sorted with ordinal comparison, so
        /// names are case-sensitive ('Help' does not find 'help') and help lists them in ordinal
        /// order.
        /// </summary>
        private static SortedDictionary<string, MethodInfo> _commands;

        public static IReadOnlyList<string> Scrollback => _scrollback;

        public static void WriteToScrollbackBuffer(string line)
        {
            // The line is added before the event fires, so listeners already find it in
            // Scrollback.
            _scrollback.Add(line);
            OnLineWritten.Invoke(line);
        }

        /// <summary>
        /// Echoes the line, then runs it: the first word names the command, the rest are its
        /// arguments, separated by white space. A result other than null is written back.
        /// </summary>
        public static void Execute(string line)
        {
            // A null separator splits on any white space and empty entries are dropped, so a null
            // or blank line returns here without even an echo.
            string[] words = (line ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;

            WriteToScrollbackBuffer("> " + line.Trim());

            if (!Commands.TryGetValue(words[0], out MethodInfo method))
            {
                WriteToScrollbackBuffer($"Unknown command '{words[0]}'. Type 'help' to see the list of commands.");
                return;
            }

            ParameterInfo[] parameters = method.GetParameters();
            // There is no handling of optional or params parameters: the word count must match
            // exactly, so 'spawn 3' fits only a method with one parameter.
            if (words.Length - 1 != parameters.Length)
            {
                WriteToScrollbackBuffer($"'{words[0]}' takes {parameters.Length} argument(s): {Usage(words[0], method)}");
                return;
            }

            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // The first word that fails to convert stops the whole call, and nothing is
                // invoked.
                if (!TryConvert(words[i + 1], parameters[i].ParameterType, out arguments[i]))
                {
                    WriteToScrollbackBuffer($"Argument '{words[i + 1]}' is not a valid {parameters[i].ParameterType.Name} for '{parameters[i].Name}': {Usage(words[0], method)}");
                    return;
                }
            }

            object result;
            try
            {
                // The target is null because only static methods are registered. An exception
                // thrown inside the command arrives wrapped in TargetInvocationException.
                result = method.Invoke(null, arguments);
            }
            catch (TargetInvocationException exception)
            {
                WriteToScrollbackBuffer($"'{words[0]}' failed: {exception.InnerException?.Message}");
                return;
            }

            // A void command yields null from Invoke, so it prints nothing beyond the echo.
            if (result != null)
                WriteToScrollbackBuffer(result.ToString());
        }

        [Command("help", "lists every command with its arguments")]
        private static string Help()
        {
            StringBuilder text = new StringBuilder("Commands:");
            foreach (KeyValuePair<string, MethodInfo> command in Commands)
            {
                text.Append('\n').Append(Usage(command.Key, command.Value));
                string description = command.Value.GetCustomAttribute<CommandAttribute>().Description;
                if (!string.IsNullOrEmpty(description))
                    text.Append(" - ").Append(description);
            }

            return text.ToString();
        }

        /// <summary>
        /// For a method with one int parameter named count, registered as spawn, this gives 'spawn
        /// &lt;count:Int32&gt;'.
        /// </summary>
        private static string Usage(string name, MethodInfo method) =>
            string.Join(" ", new[] { name }.Concat(method.GetParameters().Select(p => $"<{p.Name}:{p.ParameterType.Name}>")));

        private static bool TryConvert(string word, Type type, out object value)
        {
            value = null;
            try
            {
                if (type.IsEnum)
                {
                    // Matching is case-insensitive, so 'red' finds a member named Red; numeric
                    // text also parses.
                    return Enum.TryParse(type, word, true, out value);
                }

                // Uses the invariant culture, so '1.5' reads as one and a half for a float
                // whatever the machine's locale. Types with no conversion from string throw
                // InvalidCastException, which turns into false.
                value = Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// Found once, on first use: the static methods marked [Command] in this assembly and in
        /// every loaded assembly that references it (in Unity the game's commands live in other
        /// assemblies than this package). The first of two commands with one name wins.
        /// </summary>
        private static SortedDictionary<string, MethodInfo> Commands
        {
            get
            {
                // Built once, so assemblies loaded after the first call are never scanned.
                if (_commands != null)
                    return _commands;

                _commands = new SortedDictionary<string, MethodInfo>(StringComparer.Ordinal);
                Assembly own = typeof(CommandAttribute).Assembly;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // An assembly that is neither this one nor references it by full name cannot
                    // use CommandAttribute, so it is skipped.
                    if (assembly != own && !assembly.GetReferencedAssemblies().Any(a => a.FullName == own.FullName))
                        continue;

                    foreach (Type type in GetTypes(assembly))
                    {
                        // DeclaredOnly keeps a static method from being found a second time
                        // through a derived type.
                        foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            CommandAttribute attribute = method.GetCustomAttribute<CommandAttribute>();
                            if (attribute == null)
                                continue;

                            string name = attribute.OverrideName ?? method.Name;
                            // On a name clash the earlier entry stays. Which one is earlier
                            // follows the order in which GetAssemblies, GetTypes and GetMethods
                            // return them.
                            if (!_commands.TryAdd(name, method))
                                UnityEngine.Debug.LogWarning($"Command '{name}' of {type.FullName} is already taken by {_commands[name].DeclaringType?.FullName}.");
                        }
                    }
                }

                return _commands;
            }
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                // Types that failed to load come back as null entries; the rest are still scanned.
                return exception.Types.Where(t => t != null);
            }
        }
    }
}
