/*
 * Runs Program.Main end to end against a small WAV file that the constructor writes to a new
 * temporary path, which Dispose deletes; xunit builds a new instance for each test, so no test
 * sees another's file. Run swaps Console.Out and Console.Error for StringWriters, calls Main and
 * restores both streams. Several tests call Run once to set fields and save them, then call it
 * again with bare options to print them. ReadTag reopens the file with TagLib to check what was
 * saved.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TaggerSharp.Tests
{
    /// <summary>
    /// Runs Program.Main on a small WAV file as a user would. Every test that redirects Console
    /// stays in this one class, as xunit runs classes in parallel.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");

        public ProgramTests()
        {
            // A RIFF header for 16-bit mono PCM at 8000 Hz, then 1600 bytes of silence.
            using (var writer = new BinaryWriter(System.IO.File.Create(_path)))
            {
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts every byte after this field: 4 for "WAVE", 8 for the fmt
                // header, 16 for the fmt body and 8 for the data header, which makes 36, plus the
                // 1600 data bytes.
                writer.Write(36 + 1600);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                // The byte rate is 8000 samples times 2 bytes times 1 channel, which gives 16000,
                // and the block align on the next line is 2 bytes per sample frame.
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(1600);
                writer.Write(new byte[1600]);
            }
        }

        public void Dispose()
        {
            System.IO.File.Delete(_path);
        }

        /// <summary>
        /// Runs Main on the test file, or with no arguments at all when none are given.
        /// </summary>
        private (int Code, string Out, string Error) Run(params string[] options)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var oldOut = Console.Out;
            var oldError = Console.Error;
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                // With no options, args stays empty so that Main takes its usage branch; otherwise
                // the file path goes first as FILE.
                var args = options.Length == 0 ? options : new[] { _path }.Concat(options).ToArray();
                // "\r" is stripped so that expected output uses "\n" on every platform, and Error
                // is trimmed to drop the newline that WriteLine adds.
                return (Program.Main(args), output.ToString().Replace("\r", ""), error.ToString().Trim());
            }
            finally
            {
                // Restoring in finally keeps the real console in place for later tests even when
                // Main throws.
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
        }

        private TagLib.Tag ReadTag()
        {
            using (var file = TagLib.File.Create(_path))
            {
                return file.Tag;
            }
        }

        [Fact]
        public void NoArgumentsPrintUsageAndEveryOption()
        {
            var result = Run();

            Assert.Equal(0, result.Code);
            Assert.StartsWith("Usage: TaggerSharp FILE [OPTIONS]\n", result.Out);
            Assert.Contains("-e, --Clear", result.Out);
            Assert.Contains("--mbtid[=VALUE]", result.Out);
        }

        [Fact]
        public void OptionsWithoutValuePrintFieldsInTheOrderGiven()
        {
            Run("-b:Album", "-a:X,Y");

            var result = Run("-y", "-a", "-b", "-i");

            Assert.Equal(0, result.Code);
            // Year was never set, so -y prints 0, and the unset field read by -i prints an empty
            // line.
            Assert.Equal("0\nX,Y\nAlbum\n\n", result.Out);
        }

        [Fact]
        public void OptionsWithValueSetFieldsAndSave()
        {
            // The first -y prints 0 before --Year sets the value, and the second prints 2001,
            // which shows that options run in the order given.
            var result = Run("-y", "--Year=2001", "-y", "-b:Album", "-a:X,Y", "--as=Sort", "--mbtid=abc", "-d:3");

            Assert.Equal(0, result.Code);
            Assert.Equal("0\n2001\n", result.Out);
            var tag = ReadTag();
            Assert.Equal(2001u, tag.Year);
            Assert.Equal("Album", tag.Album);
            Assert.Equal(new[] { "X", "Y" }, tag.Performers);
            Assert.Equal("Sort", tag.AlbumSort);
            Assert.Equal("abc", tag.MusicBrainzTrackId);
            Assert.Equal(3u, tag.Disc);
        }

        [Fact]
        public void ClearDeletesAllMetadata()
        {
            Run("-b:Album", "-y:2001");

            Assert.Equal(0, Run("--Clear").Code);

            var tag = ReadTag();
            Assert.Null(tag.Album);
            Assert.Equal(0u, tag.Year);
        }

        [Fact]
        public void MistakesPrintOneLineAndLeaveTheFileUnchanged()
        {
            var before = System.IO.File.ReadAllBytes(_path);

            var badNumber = Run("-b:Album", "-y:abc");
            var leftovers = Run("-b:Album", "a", "b");

            // -b:Album comes before each mistake, yet the file bytes stay the same, because Main
            // saves only after Parse returns.
            Assert.Equal((1, "Error parsing Year - cannot convert abc to System.UInt32"), (badNumber.Code, badNumber.Error));
            Assert.Equal((1, "Unrecognized parameters encountered: a, b"), (leftovers.Code, leftovers.Error));
            Assert.Equal(before, System.IO.File.ReadAllBytes(_path));
        }

        [Fact]
        public void MissingFilePrintsItsMessage()
        {
            System.IO.File.Delete(_path);

            var result = Run("-b");

            Assert.Equal(1, result.Code);
            Assert.Contains(_path, result.Error);
            Assert.DoesNotContain("\n", result.Error);
        }

        [Fact]
        public void ArtistsAndPerformersAreAliasesOfOneField()
        {
            Run("--Artists=X");

            Assert.Equal("X\nX\nX\n", Run("-a", "--Artists", "--Performers").Out);
        }

        [Fact]
        public void OptionNamesAreCaseSensitive()
        {
            var result = Run("-B");

            Assert.Equal((1, "Unrecognized parameters encountered: -B"), (result.Code, result.Error));
        }

        [Fact]
        public void EmptyValueSetsTheFieldRatherThanReadingIt()
        {
            Run("-b:Album");

            // "-b:" sets Album to the empty string, so the -b that follows prints an empty line
            // instead of "Album".
            Assert.Equal("\n", Run("-b:", "-b").Out);
        }
    }
}
