/*
 * Reads the update tool's arguments as key/value pairs and hands each recognised key to a small
 * parser, which checks the value and writes it into a CommandLineArguments instance. Keys are
 * matched case-insensitively through the _parsers table, and every parser throws
 * InvalidCommandlineException on a bad value. Parse ends by calling Validate, so a returned object
 * always has a defined boot type, an existing file and an existing directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace AboutUtil.UpdateTool
{
    public class CommandLineParser
    {
        private readonly Dictionary<string, IPrimitiveParser> _parsers = new Dictionary<string, IPrimitiveParser>(StringComparer.OrdinalIgnoreCase)
        {
            {
                "/bootType",
                new BootTypeParser()
            },
            {
                "/filePath",
                new FilePathParser()
            },
            {
                "/directory",
                new DirectoryParser()
            },
            {
                "/culture",
                new CultureParser()
            }
        };


        public virtual CommandLineArguments Parse(string[] args)
        {
            // Logs the raw arguments joined by spaces, tagged with this type's full name and
            // method name.
            LogWriter.Write(LogLevel.Normal, string.Join(" ", args), $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}");

            var commandLineArguments = new CommandLineArguments();

            // Every position except the last is tried as a key, with the following argument as its
            // value. For ["/bootType", "X", "/filePath", "a.txt"], indexes 0 and 2 match keys and
            // index 1 matches none. A repeated key is parsed again, and its later value overwrites
            // the earlier one.
            for (var index = 0; index < args.Length - 1; index++)
            {
                var value = args[index + 1];
                // Unknown keys and blank values are skipped silently; a required value left
                // missing is then reported by Validate.
                if (!string.IsNullOrWhiteSpace(value) && this._parsers.ContainsKey(args[index]))
                {
                    var primitiveParser = this._parsers[args[index]];
                    primitiveParser.Parse(value, commandLineArguments);
                }
            }

            commandLineArguments.Validate();
            return commandLineArguments;
        }

        private class BootTypeParser : IPrimitiveParser
        {
            public void Parse(string value, CommandLineArguments commandLineArguments)
            {
                BootType t;
                // Matching is case-sensitive and also accepts numeric strings, which Validate
                // checks against the defined members.
                if (!Enum.TryParse(value, out t))
                {
                    throw new InvalidCommandlineException($"Unknown boot type {value}");
                }
                commandLineArguments.BootType = t;
            }
        }
        private class FilePathParser : IPrimitiveParser
        {
            public void Parse(string value, CommandLineArguments commandLineArguments)
            {
                if (!File.Exists(value))
                {
                    throw new InvalidCommandlineException($"Update target file is not found. {value}");
                }
                commandLineArguments.FileInfo = new FileInfo(value);
            }
        }
        private class DirectoryParser : IPrimitiveParser
        {
            public void Parse(string value, CommandLineArguments commandLineArguments)
            {
                if (!Directory.Exists(value))
                {
                    throw new InvalidCommandlineException($"Update target directory is not found. {value}");
                }
                commandLineArguments.TargetDirectory = new DirectoryInfo(value);
            }
        }

        private class CultureParser : IPrimitiveParser
        {
            public void Parse(string value, CommandLineArguments commandLineArguments)
            {
                int culture;
                // The value must be an integer culture identifier, such as 1033 for en-US; a name
                // like "en-US" fails here.
                if (!int.TryParse(value, out culture))
                {
                    throw new InvalidCommandlineException($"Culture must be integer. {value}");
                }
                try
                {
                    commandLineArguments.CultureInfo = CultureInfo.GetCultureInfo(culture);
                }
                catch (Exception ex)
                {
                    // GetCultureInfo throws CultureNotFoundException for an unknown identifier; it
                    // is wrapped so that every argument error shares one exception type.
                    throw new InvalidCommandlineException($"Unknown culture. {value}", ex);
                }
            }
        }

        private interface IPrimitiveParser
        {
            void Parse(string value, CommandLineArguments commandLineArguments);
        }

    }
    [System.Serializable]
    public class InvalidCommandlineException : System.Exception
    {
        public InvalidCommandlineException(string message)
            : base(message)
        {

        }

        public InvalidCommandlineException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
