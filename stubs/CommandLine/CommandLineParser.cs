// Stand-in for the command-line parser library that pioutil was built against, which no package
// registry serves: only the members that pioutil calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    /// <summary>
    /// Marks a property as an option given as -shortName or --longName. A bool option is a switch;
    /// any other takes the next argument as its value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public string ShortName { get; private set; }
        public string LongName { get; private set; }
        public bool Required { get; set; }
        public string HelpText { get; set; }
        /// <summary>
        /// An instrument setting: given with no value, it asks for the current value instead.
        /// </summary>
        public bool IsHwSetting { get; set; }
    }

    /// <summary>
    /// Marks the method whose returned text is written when help is asked for or parsing fails.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpOptionAttribute : Attribute
    {
    }

    public abstract class CommandLineOptionsBase
    {
        internal List<string> ShortNameQueryList = new List<string>();
        internal List<string> ParsingErrors = new List<string>();

        /// <summary>
        /// Short names of the hardware settings that were given with no value.
        /// </summary>
        public List<string> GetShortNameQueryList()
        {
            return ShortNameQueryList;
        }
    }

    public class CommandLineParserSettings
    {
        public CommandLineParserSettings(TextWriter helpWriter)
        {
            HelpWriter = helpWriter;
        }

        public TextWriter HelpWriter { get; private set; }
    }

    public class CommandLineParser
    {
        private readonly CommandLineParserSettings _settings;

        public CommandLineParser(CommandLineParserSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Sets the options' properties from the arguments. On a help request or any error, writes
        /// the help text to the settings' writer and returns false.
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            CommandLineOptionsBase optionsBase = options as CommandLineOptionsBase;
            List<string> errors = new List<string>();
            bool helpRequested = false;

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "-?" || arg == "/?" || arg == "--help")
                {
                    helpRequested = true;
                    continue;
                }

                PropertyInfo property = findOption(options, arg);
                if (property == null)
                {
                    errors.Add("Unknown option: " + arg);
                    continue;
                }
                OptionAttribute option = property.GetCustomAttribute<OptionAttribute>();
                Type valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (valueType == typeof(bool))
                {
                    property.SetValue(options, true);
                    continue;
                }

                if (i + 1 >= args.Length || args[i + 1].StartsWith("-"))
                {
                    if (option.IsHwSetting && optionsBase != null)
                    {
                        optionsBase.ShortNameQueryList.Add(option.ShortName);
                    }
                    else
                    {
                        errors.Add("Missing value for option: " + arg);
                    }
                    continue;
                }

                string valueText = args[++i];
                object value = parseValue(valueType, valueText);
                if (value == null)
                {
                    errors.Add("Invalid value '" + valueText + "' for option: " + arg);
                    continue;
                }
                property.SetValue(options, value);
            }

            if (!helpRequested && errors.Count == 0)
            {
                return true;
            }
            if (optionsBase != null)
            {
                optionsBase.ParsingErrors = errors;
            }
            MethodInfo helpMethod = options.GetType().GetMethods()
                .FirstOrDefault(m => m.GetCustomAttribute<HelpOptionAttribute>() != null);
            if (helpMethod != null)
            {
                _settings.HelpWriter.WriteLine(helpMethod.Invoke(options, null));
            }
            return false;
        }

        private static PropertyInfo findOption(object options, string arg)
        {
            foreach (PropertyInfo property in options.GetType().GetProperties())
            {
                OptionAttribute option = property.GetCustomAttribute<OptionAttribute>();
                if (option != null && (arg == "--" + option.LongName || arg == "-" + option.ShortName))
                {
                    return property;
                }
            }
            return null;
        }

        // Returns null for text that is not a value of the type; enum names match without regard
        // to case.
        private static object parseValue(Type valueType, string text)
        {
            if (valueType == typeof(string))
            {
                return text;
            }
            if (valueType == typeof(int))
            {
                int number;
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? (object)number : null;
            }
            if (valueType.IsEnum)
            {
                string name = Enum.GetNames(valueType).FirstOrDefault(n => string.Equals(n, text, StringComparison.OrdinalIgnoreCase));
                return name == null ? null : Enum.Parse(valueType, name);
            }
            return null;
        }
    }
}
