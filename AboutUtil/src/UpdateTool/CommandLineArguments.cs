/*
 * Holds the update tool's parsed command-line settings and checks them after parsing:
 * CommandLineParser fills the properties and then calls Validate, which throws
 * InvalidCommandlineException for anything missing.
 */
using System.Globalization;
using System.IO;
using System.Threading;

namespace AboutUtil.UpdateTool
{
    public class CommandLineArguments
    {
        public CommandLineArguments()
        {
            // None marks "not given", so Validate can tell an absent /bootType from a parsed one.
            this.BootType = BootType.None;
            // Culture is optional: without /culture, the current thread's UI culture is kept.
            this.CultureInfo = Thread.CurrentThread.CurrentUICulture;
        }

        public BootType BootType { get; set; }

        public FileInfo FileInfo { get; set; }

        public DirectoryInfo TargetDirectory { get; set; }

        public CultureInfo CultureInfo { get; set; }

        public void Validate()
        {
            if (this.BootType == BootType.None)
            {
                throw new InvalidCommandlineException("Boot type is not specified. Please check command line arguments.");
            }
            // Catches numbers that are not enum members, since Enum.TryParse accepts a numeric
            // string such as "99" and casts it.
            if (!System.Enum.IsDefined(typeof(BootType), this.BootType))
            {
                throw new InvalidCommandlineException(string.Format("Unknown boot type is specified. Please check command line arguments. BootType : {0}", this.BootType));
            }
            if (this.FileInfo == null)
            {
                throw new InvalidCommandlineException("file is not specified.");
            }
            if (this.TargetDirectory == null)
            {
                throw new InvalidCommandlineException("file is not specified.");
            }
        }
    }
}
