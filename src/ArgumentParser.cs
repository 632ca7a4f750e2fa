/*
 * Turns command-line arguments into reads and writes on a TagLib Tag. The constructor builds an
 * NDesk OptionSet in which each tag field has an option whose value is optional. When Parse(args)
 * runs, each matched option calls one of the private Parse overloads with the field's current
 * value and the given text. With no text, the current value is printed through Writer; otherwise a
 * setter lambda converts the text (split on commas for lists, uint parsing for numbers) and
 * assigns it to Tag. Leftover arguments raise an OptionException, and GetHelpString renders the
 * same OptionSet as help text.
 */
using System;
using System.IO;
using System.Linq;
using NDesk.Options;
using TagLib;

namespace TaggerSharp
{
    /// <summary>
    /// Options here only change the in-memory Tag object or print its fields through Writer;
    /// nothing in this class writes a file.
    /// </summary>
    public class ArgumentParser
    {
        // The order of the options here is pretty important.
        // The reading order of the options in the output is dependent upon the order of these lists.
        // And since all properties are nullable, they need to be in the "correct" order for the batch
        // file to work for the most part.
        // (Imagine trying to add metadata to MP3s; the composers would need to be specified *after* the artists.)
        #region Option Definitions
        public static readonly string[] AlbumOptions = { "b", "Album" };
        public static readonly string[] AlbumSortOptions = { "as" };
        public static readonly string[] AmazonIdOptions = { "z", "AmazonId" };
        public static readonly string[] AlbumArtistsOptions = { "r", "AlbumArtists" };
        public static readonly string[] AlbumArtistsSortOptions = { "aas" };
        public static readonly string[] BpmOptions = { "p", "BPM" };
        public static readonly string[] CommentOptions = { "c", "Comment" };
        public static readonly string[] ComposersOptions = { "s", "Composers" };
        public static readonly string[] CopyrightOptions = { "h", "Copyright" };
        public static readonly string[] ConductorOptions = { "u", "Conductor" };
        public static readonly string[] YearOptions = { "y", "Year" };
        public static readonly string[] TrackCountOptions = { "k", "TrackCount" };
        public static readonly string[] TrackOptions = { "t", "Track" };
        public static readonly string[] TitleOptions = { "i", "Title" };
        public static readonly string[] PerformersSortOptions = { "ps" };
        /// <summary>
        /// Three names map to the same Performers field, so -a, -Artists and -Performers behave
        /// alike.
        /// </summary>
        public static readonly string[] PerformersOptions = { "a", "Artists", "Performers" };
        public static readonly string[] MusicIpIdOptions = { "m", "MusicIpId" };
        public static readonly string[] LyricsOptions = { "l", "Lyrics" };
        public static readonly string[] GroupingOptions = { "o", "Grouping" };
        public static readonly string[] GenresOptions = { "g", "Genres" };
        public static readonly string[] DiscCountOptions = { "n", "DiscCount" };
        public static readonly string[] DiscOptions = { "d", "Disc" };
        /// <summary>
        /// The MusicBrainz and sort options have no single-letter alias, so the one multi-letter
        /// name is the only way to reach them.
        /// </summary>
        public static readonly string[] MusicBrainzTrackIdOptions = { "mbtid" };
        public static readonly string[] MusicBrainzReleaseTypeOptions = { "mbrt" };
        public static readonly string[] MusicBrainzReleaseStatusOptions = { "mbrs" };
        public static readonly string[] MusicBrainzReleaseIdOptions = { "mbrid" };
        public static readonly string[] MusicBrainzReleaseCountryOptions = { "mbrc" };
        public static readonly string[] MusicBrainzReleaseArtistIdOptions = { "mbraid" };
        public static readonly string[] MusicBrainzDiscIdOptions = { "mbdid" };
        public static readonly string[] MusicBrainzArtistIdOptions = { "mbaid" };
        public static readonly string[] TitleSortOptions = { "ts" };
        public static readonly string[] ComposersSortOptions = { "cs" };
        #endregion

        /// <summary>
        /// Built once in the constructor and shared by Parse(args) and GetHelpString, so the help
        /// text lists exactly the options that parsing accepts.
        /// </summary>
        private readonly OptionSet _options;

        /// <summary>
        /// The option lambdas read this property when they run rather than capturing its value at
        /// construction, so assigning a new Tag later redirects subsequent parses.
        /// </summary>
        public Tag Tag { get; set; }
        /// <summary>
        /// Receives one WriteLine for each option given without a value.
        /// </summary>
        public IWriter Writer { get; set; }

        /// <summary>
        /// Neither argument is checked; a null Tag or Writer surfaces only when an option that uses
        /// it is parsed.
        /// </summary>
        public ArgumentParser(Tag tag, IWriter writer)
        {
            Tag = tag;
            Writer = writer;

            // Each entry pairs a prototype from GetPrototype with an action, and Clear is the only
            // prototype without a ':', so it takes no value. For a typed field such as -t:7, the
            // action hands Tag.Track (a uint) to the generic Parse. That method either prints the
            // current value or calls the setter, which runs ParseUInt("7", "Track") and stores 7.
            _options = new OptionSet {
                {"e|Clear", "Clears (deletes) all metadata", v => Tag.Clear()},
                {GetPrototype(AlbumOptions), v => this.Parse(Tag.Album, v, a => Tag.Album = a)},
                {GetPrototype(AlbumSortOptions), "Album Sort", v => this.Parse(Tag.AlbumSort, v, asrt => Tag.AlbumSort = asrt)},
                {GetPrototype(AlbumArtistsOptions), "comma-delimited list", v => this.Parse(Tag.AlbumArtists, v, aa => Tag.AlbumArtists = ParseList(aa))},
                {GetPrototype(AlbumArtistsSortOptions), "Album Artists Sort Options (comma-delimited list)", v => this.Parse(Tag.AlbumArtistsSort, v, aas => Tag.AlbumArtistsSort = ParseList(aas))},
                {GetPrototype(AmazonIdOptions), v => this.Parse(Tag.AmazonId, v, aid => Tag.AmazonId = aid)},
                {GetPrototype(BpmOptions), "non-negative (unsigned) integer", v => this.Parse(Tag.BeatsPerMinute, v, bpm => Tag.BeatsPerMinute = ParseUInt(bpm, "BPM"))},
                {GetPrototype(CommentOptions), v => this.Parse(Tag.Comment, v, c => Tag.Comment = c)},
                {GetPrototype(ComposersOptions), "comma-delimited list", v => this.Parse(Tag.Composers, v, c => Tag.Composers = ParseList(c))},
                {GetPrototype(ComposersSortOptions), "ComposersSort (comma-delimited list)", v => this.Parse(Tag.ComposersSort, v, cs => Tag.ComposersSort = ParseList(cs))},
                {GetPrototype(ConductorOptions), v => this.Parse(Tag.Conductor, v, c => Tag.Conductor = c)},
                {GetPrototype(CopyrightOptions), v => this.Parse(Tag.Copyright, v, c => Tag.Copyright = c)},
                {GetPrototype(DiscOptions), "non-negative (unsigned) integer", v => this.Parse(Tag.Disc, v, d => Tag.Disc = ParseUInt(d, "Disc"))},
                {GetPrototype(DiscCountOptions), "non-negative (unsigned) integer", v => this.Parse(Tag.DiscCount, v, dc => Tag.DiscCount = ParseUInt(dc, "DiscCount"))},
                {GetPrototype(GenresOptions), "comma-delimited list", v => this.Parse(Tag.Genres, v, g => Tag.Genres = ParseList(g))},
                {GetPrototype(GroupingOptions), v => this.Parse(Tag.Grouping, v, g => Tag.Grouping = g)},
                {GetPrototype(LyricsOptions), v => this.Parse(Tag.Lyrics, v, l => Tag.Lyrics = l)},
                {GetPrototype(MusicIpIdOptions), v => this.Parse(Tag.MusicIpId, v, mip => Tag.MusicIpId = mip)},
                {GetPrototype(PerformersOptions), "comma-delimited list", v => this.Parse(Tag.Performers, v, a => Tag.Performers = ParseList(a))},
                {GetPrototype(PerformersSortOptions), "Artists / Performers Sort (comma-delimited list)", v => this.Parse(Tag.PerformersSort, v, ps => Tag.PerformersSort = ParseList(ps))},
                {GetPrototype(TitleOptions), v => this.Parse(Tag.Title, v, t => Tag.Title = t)},
                {GetPrototype(TitleSortOptions), v => this.Parse(Tag.TitleSort, v, ts => Tag.TitleSort = ts)},
                {GetPrototype(TrackOptions), v => this.Parse(Tag.Track, v, t => Tag.Track = ParseUInt(t, "Track"))},
                {GetPrototype(TrackCountOptions), v => this.Parse(Tag.TrackCount, v, tc => Tag.TrackCount = ParseUInt(tc, "TrackCount"))},
                {GetPrototype(YearOptions), v => this.Parse(Tag.Year, v, y => Tag.Year = ParseUInt(y, "Year"))},
                {GetPrototype(MusicBrainzArtistIdOptions), "MusicBrainz Artist ID", v => this.Parse(Tag.MusicBrainzArtistId, v, mbai => Tag.MusicBrainzArtistId = mbai)},
                {GetPrototype(MusicBrainzDiscIdOptions), "MusicBrainz Disc ID", v => this.Parse(Tag.MusicBrainzDiscId, v, mbdi => Tag.MusicBrainzDiscId = mbdi)},
                {GetPrototype(MusicBrainzReleaseArtistIdOptions), "MusicBrainz Release Artist ID", v => this.Parse(Tag.MusicBrainzReleaseArtistId, v, mbrai => Tag.MusicBrainzReleaseArtistId = mbrai)},
                {GetPrototype(MusicBrainzReleaseCountryOptions), "MusicBrainz Release Country", v => this.Parse(Tag.MusicBrainzReleaseCountry, v, mbrc => Tag.MusicBrainzReleaseCountry = mbrc)},
                {GetPrototype(MusicBrainzReleaseIdOptions), "MusicBrainz Release ID", v => this.Parse(Tag.MusicBrainzReleaseId, v, mbri => Tag.MusicBrainzReleaseId = mbri)},
                {GetPrototype(MusicBrainzReleaseStatusOptions), "MusicBrainz Release Status", v => this.Parse(Tag.MusicBrainzReleaseStatus, v, mbrs => Tag.MusicBrainzReleaseStatus = mbrs)},
                {GetPrototype(MusicBrainzReleaseTypeOptions), "MusicBrainz Release Type", v => this.Parse(Tag.MusicBrainzReleaseType, v, mbrt => Tag.MusicBrainzReleaseType = mbrt)},
                {GetPrototype(MusicBrainzTrackIdOptions), "MusicBrainz Track ID", v => this.Parse(Tag.MusicBrainzTrackId, v, mbti => Tag.MusicBrainzTrackId = mbti)}
            };

            // The parser is case-sensitive; however "case-sensitive" here means 'easier to compare for the user',
            // does not mean the user can only pass in "-b" for the "Album" option.
            // "Album" is a valid option; however if the user viewed the help and didn't notice that the options
            // were supposed to be represented with lower case, it wouldn't be awesome.
            // Make sure all options are unique so that no ambiguity errors can occur.
            _options.CaseSensitive = true;
        }

        /// <summary>
        /// Matched options run their actions inside _options.Parse, so tag changes and printed
        /// values have already happened before leftovers are checked. Anything left over, such as a
        /// bare file name or an unregistered option, raises an OptionException whose option name
        /// lists those arguments comma-separated.
        /// </summary>
        public void Parse(System.Collections.Generic.IEnumerable<string> args)
        {
            var extras =_options.Parse(args);
            if (extras.Count > 0)
            {
                throw new OptionException("Unrecognized parameters encountered", string.Join(", ", extras.ToArray()));
            }
        }

        /// <summary>
        /// Writes the option descriptions into an in-memory StringWriter and returns the text;
        /// nothing goes to Writer.
        /// </summary>
        public string GetHelpString()
        {
            using (var writer = new StringWriter())
            {
                _options.WriteOptionDescriptions(writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Splits on every comma without trimming, so "A, B" gives "A" and " B". An empty value
        /// gives an array holding one empty string.
        /// </summary>
        private static string[] ParseList(string v)
        {
            return v.Split(',');
        }

        /// <summary>
        /// Accepts only text that uint.TryParse accepts: "-1" or "4294967296" fail and surface as
        /// an ArgumentException naming the field.
        /// </summary>
        private static uint ParseUInt(string str, string description)
        {
            return Parse<uint>(str, uint.TryParse, description);
        }

        /// <summary>
        /// Chosen for the list fields. The current array is printed comma-joined, so {"A","B"}
        /// prints "A,B", the same format ParseList splits when the value is set.
        /// </summary>
        private void Parse(string[] currentVal, string newVal, Action<string> setter)
        {
            // if currentVal is null, the empty string is more useful than literally printing 'null'
            this.Parse(currentVal == null ? string.Empty : string.Join(",", currentVal), newVal, setter);
        }

        /// <summary>
        /// Chosen for the uint fields such as Year and Track; the number is simply turned into
        /// text, so a value of 0 prints as "0".
        /// </summary>
        private void Parse<T>(T currentVal, string newVal, Action<string> setter) where T : struct
        {
            this.Parse(currentVal.ToString(), newVal, setter);
        }

        /// <summary>
        /// All three overloads end here. A null newVal means the option appeared without a value,
        /// so the field is printed; any other value, including an empty string, goes to the setter.
        /// </summary>
        private void Parse(string currentVal, string newVal, Action<string> setter)
        {
            // if no value was provided, the user cannot indicate they want to 'clear' that option -- only "read" it
            if (newVal == null)
            {
                Writer.WriteLine(currentVal);
            }
            else
            {
                // The setter does the conversion, so an unparsable number throws from here before
                // the assignment and the field keeps its old value.
                setter(newVal);
            }
        }

        // need to prepend the option with a - or -- for all multi-letter options,
        // followed by a : or =
        // order of args unimportant
        private static string GetPrototype(System.Collections.Generic.IEnumerable<string> options)
        {
            // return 'a|b:'; the colon indicates that the option takes an optional value, e.g. "-b:Album"
            return string.Join("|",
                               options.Select(o => o + ":")
                                   .ToArray());
        }

        /// <summary>
        /// Matches the shape of uint.TryParse(string, out uint), which lets ParseUInt pass that
        /// method group directly.
        /// </summary>
        private delegate bool TryParser<T>(string str, out T val);
        private static T Parse<T>(string str, TryParser<T> tryParser, string description)
        {
            T val;
            if (tryParser(str, out val))
                return val;

            // For example, Track given as "7a" yields "Error parsing Track - cannot convert 7a to
            // System.UInt32".
            throw new ArgumentException(string.Format("Error parsing {0} - cannot convert {1} to {2}", description, str, typeof(T)));
        }
    }
}
