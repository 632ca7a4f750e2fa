using System;
using System.Linq;
using NDesk.Options;

namespace TaggerSharp
{
    public static class Program
    {
        /// <summary>
        /// Usage: TaggerSharp FILE [OPTIONS]. Runs the options on FILE's tag and saves the file.
        /// With no arguments, prints the usage and the options. A mistake prints one line on
        /// standard error, leaves the file unsaved and returns 1.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: TaggerSharp FILE [OPTIONS]");
                Console.Write(new ArgumentParser(null, null).GetHelpString());
                return 0;
            }

            try
            {
                using (var file = TagLib.File.Create(args[0]))
                {
                    new ArgumentParser(file.Tag, new ConsoleWriter()).Parse(args.Skip(1));
                    file.Save();
                }
                return 0;
            }
            catch (OptionException e)
            {
                Console.Error.WriteLine("{0}: {1}", e.Message, e.OptionName);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
            return 1;
        }
    }
}
