// The words the user sees for laps, in/out laps and so on, in the capitalisation asked for: the
// plain words, as no brand table is held here.
using System;
using System.Globalization;

namespace DordaVio.Toolbox.Branding
{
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
                    return textInfo.ToUpper(word[0]) + word.Substring(1);
                case BrandingCapitalisation.TitleCase:
                    return textInfo.ToTitleCase(word);
                case BrandingCapitalisation.Plural:
                    return Plural(word);
                case BrandingCapitalisation.PluralTitleCase:
                    return textInfo.ToTitleCase(Plural(word));
                default:
                    throw new ArgumentOutOfRangeException(nameof(capitalisation));
            }
        }

        private static string Plural(string word)
        {
            return word.EndsWith("s", StringComparison.Ordinal) ? word : word + "s";
        }

        public void Dispose()
        {
        }
    }
}
