// Stand-in for NDesk.Options, which NuGet does not serve. It holds only the members that
// ArgumentParser calls and hands the parsing on to Mono.Options.
namespace NDesk.Options
{
    /// <summary>
    /// Adds the CaseSensitive property to Mono.Options' OptionSet, which supplies Add, Parse and
    /// WriteOptionDescriptions.
    /// </summary>
    public class OptionSet : Mono.Options.OptionSet
    {
        /// <summary>
        /// Mono.Options matches option names only in their exact case, which is what true asks
        /// for, so this adds no matching of its own.
        /// </summary>
        public bool CaseSensitive { get; set; }
    }

    public class OptionException : Mono.Options.OptionException
    {
        public OptionException(string message, string optionName)
            : base(message, optionName)
        {
        }
    }
}
