using System;

namespace TaggerSharp
{
    /// <summary>
    /// Writes each value that ArgumentParser reads to standard output, one line each.
    /// </summary>
    public class ConsoleWriter : IWriter
    {
        public void WriteLine(string value)
        {
            Console.WriteLine(value);
        }
    }
}
