// Stand-in for the help text builder of the command-line parser library that pioutil was built
// against: only the members that pioutil calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    /// <summary>
    /// Usage text: the program's name and version, any parsing errors, then one line per option
    /// with its help text.
    /// </summary>
    public class HelpText
    {
        private readonly List<string> _preOptionsLines = new List<string>();
        private readonly List<string> _optionLines = new List<string>();
        private string _heading;

        /// <summary>
        /// Builds the text from the options' attributes; onError is called when the last parse of
        /// these options found errors.
        /// </summary>
        public static HelpText AutoBuild(object options, Action<HelpText> onError)
        {
            HelpText help = new HelpText();
            Assembly program = Assembly.GetEntryAssembly();
            if (program != null)
            {
                AssemblyInformationalVersionAttribute version = program.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                help._heading = program.GetName().Name + (version != null ? " " + version.InformationalVersion : "");
            }

            CommandLineOptionsBase optionsBase = options as CommandLineOptionsBase;
            if (optionsBase != null && optionsBase.ParsingErrors.Count > 0 && onError != null)
            {
                onError(help);
            }

            List<OptionAttribute> attributes = options.GetType().GetProperties()
                .Select(p => p.GetCustomAttribute<OptionAttribute>())
                .Where(a => a != null).ToList();
            int width = attributes.Max(a => a.ShortName.Length + a.LongName.Length) + 6;
            foreach (OptionAttribute option in attributes)
            {
                help._optionLines.Add(("  -" + option.ShortName + ", --" + option.LongName).PadRight(width + 4) + option.HelpText);
            }
            help._optionLines.Add("  -?, --help".PadRight(width + 4) + "Display this help screen.");
            return help;
        }

        /// <summary>
        /// Adds the errors of the options' last parse to the help text.
        /// </summary>
        public static void DefaultParsingErrorsHandler(CommandLineOptionsBase options, HelpText current)
        {
            current._preOptionsLines.Add("ERROR(S):");
            foreach (string error in options.ParsingErrors)
            {
                current._preOptionsLines.Add("  " + error);
            }
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            if (_heading != null)
            {
                text.AppendLine(_heading);
            }
            foreach (string line in _preOptionsLines)
            {
                text.AppendLine(line);
            }
            text.AppendLine();
            foreach (string line in _optionLines)
            {
                text.AppendLine(line);
            }
            return text.ToString();
        }
    }
}
