// The words the user sees for laps, in/out laps and so on, in the capitalisation asked for: the
// plain words, as no brand table is held here.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DordaVio.Toolbox.Branding
{
    /// <summary>
    /// Each alias (LapName, OutLap, InLap) shares the value of Lap, Out_Flag or In_Flag, so it
    /// reaches the same switch case and yields the same word.
    /// </summary>
    public enum BrandingText
    {
        Lap,
        Out_Flag,
        In_Flag,
        SlowLap,
        SlowLaps,
        Engine,
        LapName = Lap,
        OutLap = Out_Flag,
        InLap = In_Flag
    }

    /// <summary>
    /// Lower returns the stored word as is; every other member changes it through the invariant
    /// culture's TextInfo or the Plural rule.
    /// </summary>
    public enum BrandingCapitalisation
    {
        Lower,
        Uppercase,
        Sentence,
        TitleCase,
        Plural,
        PluralTitleCase
    }

    public sealed class BrandingInfo : IDisposable
    {
        /// <summary>
        /// Picks a lower-case base word, then reshapes it; the invariant culture keeps the result
        /// the same whatever culture the program runs in. For example SlowLap with TitleCase gives
        /// "Slow Lap", and Lap with PluralTitleCase gives "Laps".
        /// </summary>
        public string GetBrandedText(BrandingText text, BrandingCapitalisation capitalisation)
        {
            string word;
            switch (text)
            {
                case BrandingText.Lap:
                    word = "lap";
                    break;
                case BrandingText.Out_Flag:
                    word = "out";
                    break;
                case BrandingText.In_Flag:
                    word = "in";
                    break;
                case BrandingText.SlowLap:
                    word = "slow lap";
                    break;
                case BrandingText.SlowLaps:
                    word = "slow laps";
                    break;
                case BrandingText.Engine:
                    word = "engine";
                    break;
                // Reached by a value cast from an integer outside the enum.
                default:
                    throw new ArgumentOutOfRangeException(nameof(text));
            }
            TextInfo textInfo = CultureInfo.InvariantCulture.TextInfo;
            switch (capitalisation)
            {
                case BrandingCapitalisation.Lower:
                    return word;
                case BrandingCapitalisation.Uppercase:
                    return textInfo.ToUpper(word);
                case BrandingCapitalisation.Sentence:
                    // Only the first letter is raised: "slow lap" becomes "Slow lap". Every word
                    // in the table has at least one character, so word[0] exists.
                    return textInfo.ToUpper(word[0]) + word.Substring(1);
                case BrandingCapitalisation.TitleCase:
                    return textInfo.ToTitleCase(word);
                case BrandingCapitalisation.Plural:
                    return Plural(word);
                case BrandingCapitalisation.PluralTitleCase:
                    // Pluralises before title-casing, so "in" becomes "ins" and then "Ins".
                    return textInfo.ToTitleCase(Plural(word));
                default:
                    throw new ArgumentOutOfRangeException(nameof(capitalisation));
            }
        }

        /// <summary>
        /// The outing properties a metric export's relative path can name, as "&lt;token&gt;".
        /// </summary>
        public IEnumerable<RelativePathToken> RelativePathTokens
        {
            get
            {
                // Builds a new array on every read. The EngineTest token takes its name and
                // description from GetBrandedText, giving "Engine Test" and "Outing or engine
                // test"; only the date token has a format, "yyyy-MM-dd".
                return new[]
                {
                    new RelativePathToken("OutingDateTime", "Date", "date", "The date of the outing", new DateTime(2024, 5, 1), "yyyy-MM-dd"),
                    new RelativePathToken("TrackName", "Track", "track", "The track name", "Snetterton", null),
                    new RelativePathToken("DriverName", "Driver", "driver", "The driver's name", "Sam Driver", null),
                    new RelativePathToken("CarName", "Car", "car", "The car name", "Car 1", null),
                    new RelativePathToken("SessionNumber", "Session", "session", "The session number", 1, null),
                    new RelativePathToken("OutingNumber", "Outing", "outing", "The outing number", 3, null),
                    new RelativePathToken("EngineTest", GetBrandedText(BrandingText.Engine, BrandingCapitalisation.TitleCase) + " Test", "enginetest", "Outing or " + GetBrandedText(BrandingText.Engine, BrandingCapitalisation.Lower) + " test", 0, null),
                };
            }
        }

        /// <summary>
        /// Relative paths offered for the export files, made of <see cref="RelativePathTokens"/>.
        /// </summary>
        public IEnumerable<string> RelativePathSuggestions
        {
            // Each angle-bracketed text matches a Token of RelativePathTokens; the backslash
            // separates folder levels.
            get { return new[] { @"<date>\<track>\<driver>.<outing>", @"<track>\<date>.<car>.<outing>" }; }
        }

        /// <summary>
        /// Appends "s" unless the word already ends in a lower-case s, compared ordinally: "engine"
        /// gives "engines", "slow laps" stays as is.
        /// </summary>
        private static string Plural(string word)
        {
            return word.EndsWith("s", StringComparison.Ordinal) ? word : word + "s";
        }

        /// <summary>
        /// The class holds no fields, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An outing property as a token of a relative path: the property's name, the token's name,
    /// text and description, a value for previews and the format its value is written in.
    /// </summary>
    public sealed class RelativePathToken
    {
        /// <summary>
        /// Stores each argument unchanged; ConverterParameter is null for every token that needs no
        /// format.
        /// </summary>
        public RelativePathToken(string property, string name, string token, string description, object exampleValue, object converterParameter)
        {
            Property = property;
            Name = name;
            Token = token;
            Description = description;
            ExampleValue = exampleValue;
            ConverterParameter = converterParameter;
        }

        /// <summary>
        /// Name of the outing property the token stands for, e.g. "OutingDateTime".
        /// </summary>
        public string Property { get; }

        public string Name { get; }

        public string Token { get; }

        public string Description { get; }

        public object ExampleValue { get; }

        public object ConverterParameter { get; }
    }
}
