/*
 * Turns relative-path templates containing angle-bracketed tokens into concrete file paths, and
 * validates root and relative paths for the editing UI. A static constructor builds one shared
 * token list from branding data plus a configuration-name entry, and every later call reads that
 * list. ExpandPath replaces each token through TokenReplace, which takes values from an outing's
 * properties or, when none are supplied, from each token's example value. The validators never
 * throw for bad input: they return a ValidationResult that holds the first problem found.
 * ValidateRelativePath scans the token syntax first and only then checks the path shape with
 * tokens substituted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Markup;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Branding;
using DordaVio.Toolbox.Controls.Converters;

namespace DordaVio.Toolbox.Export.Metrics.Definitions
{
    /// <summary>
    /// Outing path resolver class.
    /// </summary>
    [ContentProperty("Properties")]
    public class OutingPropertyResolver
    {
        /// <summary>
        /// Group 1 captures the token text between '&lt;' and '&gt;'; "&lt;&gt;" does not match
        /// because at least one character is required, so it stays as literal text.
        /// </summary>
        private static readonly Regex s_regex = new Regex(@"\<([^\>]+)\>");
        /// <summary>
        /// Used by ExpandPath in place of each character that is invalid in a file name and remains
        /// after expansion.
        /// </summary>
        private const char s_replacementPathChar = '_';
        /// <summary>
        /// Used when a token is unknown, has no value, or converts to an empty string, so a token
        /// never expands to an empty path segment.
        /// </summary>
        private const string s_emptyFieldPlaceholder = "Unknown";
        /// <summary>
        /// This property is not a StandardOutingProperty; TokenReplace resolves it from the
        /// configurationName argument instead of the outing properties.
        /// </summary>
        private const string s_configurationNameProperty = "ConfigurationName";
        /// <summary>
        /// Only the property with exactly this name (ordinal comparison) gets its default converter
        /// replaced.
        /// </summary>
        private const string s_engineTestProperty = "EngineTest";
        /// <summary>
        /// The separator character is left out so that a template can still name
        /// subfolders; every other character invalid in a file name is replaced after token
        /// expansion.
        /// </summary>
        private static readonly IEnumerable<char> s_relativePathCharactersToReplace = Path.GetInvalidFileNameChars().Where(c => c != Path.DirectorySeparatorChar).ToList();
        /// <summary>
        /// ValidateRootPath searches for these only after the two-character drive segment, so the
        /// colon in "C:" is not reported.
        /// </summary>
        private static readonly char[] s_invalidRootPathCharacters = new char[] { '*', '/', ':' };  // '/' is invalid for root path, but allowed for file names (e.g. 1/3 mile).
        /// <summary>
        /// Runs once before the first use of any static member, so Properties and
        /// RelativePathSuggestions are fully populated before any path is expanded or validated.
        /// </summary>
        static OutingPropertyResolver()
        {
            RelativePathSuggestions = new Collection<string>();

            Properties = new Collection<OutingProperty>();

            // Every read from branding happens inside this block because the object is disposed at
            // its end.
            using (var branding = new BrandingInfo())
            {
                foreach (var item in branding.RelativePathTokens)
                {
                    // Each branded token starts with the default ToStringConverter unless the
                    // check below replaces it.
                    var op = new OutingProperty(item.Property, item.Name, item.Token, item.Description, item.ExampleValue)
                    {
                        ConverterParameter = item.ConverterParameter
                    };

                    if (op.Property == s_engineTestProperty)
                    {
                        // The converter is given the lower-case branded engine text.
                        op.Converter = new EngineTestConverter(branding.GetBrandedText(BrandingText.Engine, BrandingCapitalisation.Lower));
                    }

                    // Properties keeps the branding order, and lookups take the first match, so
                    // with duplicate tokens the earlier entry wins.
                    Properties.Add(op);
                }

                // Added after the branded tokens with the token "configuration"; "My Metrics" is
                // what previews show, because without outing properties TokenReplace uses example
                // values.
                Properties.Add(new OutingProperty(s_configurationNameProperty, "Configuration Name", "configuration", "The configuration name", "My Metrics"));
                foreach (var item in branding.RelativePathSuggestions)
                {
                    RelativePathSuggestions.Add(item);
                }
            }
        }

        /// <summary>
        /// Gets the relative path suggestions.
        /// </summary>
        /// <value>The path suggestions.</value>
        public static Collection<string> RelativePathSuggestions { get; }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public static Collection<OutingProperty> Properties { get; }

        /// <summary>
        /// Returns the path-too-long message with the 260-character limit filled in, using the
        /// invariant culture for the number.
        /// </summary>
        public static string PathToLongWarningMessage
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, DefinitionsResources.PreviewPath_PathTooLong, s_maxFilePathSize);
            }
        }

        /// <summary>
        /// Length of the drive-letter prefix that ValidateRootPath skips and then adds back to the
        /// reported index.
        /// </summary>
        private const int s_driveSegmentLength = 2;  // For example "C:"
        /// <summary>
        /// IsValidPathLength accepts only lengths strictly below this, so 259 characters is the
        /// longest accepted path.
        /// </summary>
        private const int s_maxFilePathSize = 260;
        /// <summary>
        /// ValidateRootPath rejects root paths whose length is this value or more.
        /// </summary>
        private const int s_maxDirectorySize = 248;

        /// <summary>
        /// Checks that a file path does not exceed Windows imposed limits in terms
        /// of maximum path length.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsValidPathLength(string path)
        {
            // For a null path the lifted comparison null < 260 is false, so null is reported as
            // invalid; 259 characters gives true and 260 gives false.
            return path?.Length < s_maxFilePathSize;
        }

        /// <summary>
        /// Expands the relative path.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <param name="outingProperties">The outing properties.</param>
        /// <param name="configurationName">Name of the configuration.</param>
        /// <param name="fileExtension">The file extension.</param>
        public static string ExpandPath(string relativePath, OutingProperties outingProperties, string configurationName, string fileExtension)
        {
            // relativePath is not checked here; a null value reaches Regex.Replace, which throws
            // ArgumentNullException.
            if (configurationName == null)
            {
                throw new ArgumentNullException(nameof(configurationName));
            }

            if (fileExtension == null)
            {
                throw new ArgumentNullException(nameof(fileExtension));
            }

            // For example, "<configuration>\report" with configurationName "Run A" and non-null
            // outingProperties becomes "Run A\report"; with null outingProperties it becomes "My
            // Metrics\report".
            string expandedPath = s_regex.Replace(relativePath, match => TokenReplace(Properties, match, outingProperties, configurationName));

            // Replacement happens after expansion so that invalid characters coming from token
            // values are caught as well; on Windows "1/3 mile" becomes "1_3 mile", while '\' is
            // kept and still creates subfolders.
            foreach (char invalidChar in s_relativePathCharactersToReplace)
            {
                expandedPath = expandedPath.Replace(invalidChar, s_replacementPathChar);
            }

            // Must have a filename with some length, otherwise Unauthorised Access exception is thrown.
            if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(expandedPath)))
            {
                // Relative path does not specify a filename.
                throw new InvalidOperationException("The relative path does not specify a filename");
            }

            // The comparison ignores case, so with ".csv" the path "out.CSV" is kept as is, while
            // "out.txt" becomes "out.txt.csv".
            if (!string.Equals(Path.GetExtension(expandedPath), fileExtension, StringComparison.OrdinalIgnoreCase))
            {
                expandedPath += fileExtension;
            }

            return expandedPath;
        }

        /// <summary>
        /// Validates the root path of a file path.
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        public static ValidationResult ValidateRootPath(string rootPath)
        {
            // Each failing branch overwrites this value, so only the first problem found is
            // reported.
            ValidationResult result = ValidationResult.ValidResult;

            if (!string.IsNullOrEmpty(rootPath))
            {
                // LastIndexOfAny means the message names the last offending character, not the
                // first.
                var invalidPathCharactersIndex = rootPath.LastIndexOfAny(Path.GetInvalidPathChars());
                if (invalidPathCharactersIndex != -1)
                {
                    result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.RootPath_InvalidCharacter, rootPath[invalidPathCharactersIndex]));
                }
                else if (rootPath.Length >= s_maxDirectorySize)
                {
                    result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.RootPath_PathTooLong, s_maxDirectorySize));
                }
                else
                {
                    // ArgumentException from the Path calls below is turned into the generic
                    // invalid-path result instead of propagating.
                    try
                    {
                        if (!Path.IsPathRooted(rootPath))
                        {
                            result = new ValidationResult(false, DefinitionsResources.RootPath_MustNotBeRelative);
                        }
                        else
                        {
                            // We do not want to evaluate anything before the root directory... if it exists.
                            bool hasRooting = !rootPath.StartsWith("\\", StringComparison.OrdinalIgnoreCase);
                            string strippedAndNormalisedValidationPath;
                            // For "C:\Data" the first two characters are dropped and "\Data" is
                            // searched; a path starting with '\', such as a UNC share, is searched
                            // whole.
                            if (hasRooting)
                            {
                                // The "drive root" part will be included in the check.
                                strippedAndNormalisedValidationPath = rootPath.Substring(s_driveSegmentLength);
                            }
                            else
                            {
                                // The path is relative to the root of the drive.
                                strippedAndNormalisedValidationPath = rootPath;
                            }

                            // Check for invalid path characters in the path (other than root token chars) so that
                            // we're guaranteed a valid path.
                            var invalidRootPathCharindex = strippedAndNormalisedValidationPath.LastIndexOfAny(s_invalidRootPathCharacters);
                            if (invalidRootPathCharindex != -1)
                            {
                                if (hasRooting)
                                {
                                    // Maps the index in the stripped string back to rootPath; in
                                    // "C:\a:b" the ':' is at index 2 of "\a:b", which becomes 4 in
                                    // the original.
                                    invalidRootPathCharindex += s_driveSegmentLength;
                                }

                                result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.RootPath_InvalidCharacter, rootPath[invalidRootPathCharindex]));
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        result = new ValidationResult(false, DefinitionsResources.RootPath_InvalidPath);
                    }
                }
            }
            else
            {
                // Null and empty root paths take this branch instead of the character checks.
                result = new ValidationResult(false, DefinitionsResources.RootPath_NullOrEmpty);
            }

            return result;
        }

        /// <summary>
        /// Same delimiters as s_regex and RelativePathWindow.InsertTokenString, so the scanner,
        /// expansion and insertion agree on token syntax.
        /// </summary>
        private const char s_startTagChar = '<';
        private const char s_endTagChar = '>';

        /// <summary>
        /// Validates the relative path of a file path.
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static ValidationResult ValidateRelativePath(string relativePath)
        {
            // s_successResult is one shared instance, and the checks below compare against it by
            // reference, so assigning any new ValidationResult marks the path as failed.
            ValidationResult result = s_successResult;
            if (!string.IsNullOrEmpty(relativePath))
            {
                string currentTag = string.Empty;
                bool insideToken = false;

                // Single-pass scanner that tracks whether it is inside a token and stops at the
                // first error.
                for (int charIndex = 0; charIndex < relativePath.Length; charIndex++)
                {
                    char c = relativePath[charIndex];
                    // A closing '>' ends a token, whose text must match a known token ignoring
                    // case; for example, "<nosuch>" is rejected here.
                    if (c == s_endTagChar)
                    {
                        if (insideToken)
                        {
                            // Check the tag.
                            if (!Properties.Any(p => string.Equals(p.Token, currentTag, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.ValidationError_InvalidToken, currentTag));
                                break;
                            }

                            insideToken = false;
                        }
                        else
                        {
                            // A '>' with no open token is reported together with its character
                            // index.
                            result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.ValidationError_StartingCharacterMissing, charIndex, s_startTagChar));
                            break;
                        }
                    }
                    else if (c == s_startTagChar)
                    {
                        // Inside a token.
                        if (!insideToken)
                        {
                            insideToken = true;
                            currentTag = string.Empty;
                        }
                        else
                        {
                            // A second '<' before the current token is closed is reported as a
                            // missing '>' at that index.
                            result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.ValidationError_ClosingCharacterMissing, charIndex, s_endTagChar));
                            break;
                        }
                    }
                    else if (insideToken)
                    {
                        // Characters inside a token are collected and are not checked against the
                        // invalid path characters.
                        currentTag += c;
                    }
                    else if (c == ':')
                    {
                        result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.ValidationError_InvalidPathNameCharacter, c));
                        break;
                    }
                    else if (s_invalidPathChars.Contains(c))
                    {
                        result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.ValidationError_InvalidPathNameCharacter, c));
                        break;
                    }
                }

                // Catches a token left open at the end, as in "report<date", but only when no
                // earlier error was recorded.
                if (insideToken && result == s_successResult)
                {
                    result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.ValidationError_FinalCharacterMissing, s_endTagChar));
                }

                if (result == s_successResult)
                {
                    // The shape checks run only after the token syntax is valid, because they rely
                    // on s_regex finding whole tokens.
                    CheckDecodedRelativePath(ref result, relativePath);
                }
            }
            else
            {
                result = new ValidationResult(false, DefinitionsResources.NoRelativePathSpecifiedError);
            }
            return result;
        }

        /// <summary>
        /// Expands one regex match to text: it finds the token's definition, picks a value source,
        /// converts the value, and falls back to the placeholder at each point where no usable text
        /// results.
        /// </summary>
        private static string TokenReplace(IList<OutingProperty> properties, Match match, OutingProperties outingProperties, string configurationName)
        {
            var token = match.Groups[1].Value;

            string replacement = s_emptyFieldPlaceholder;
            // Tokens are matched ignoring case under the current culture; an unknown token leaves
            // the replacement as the placeholder.
            var property = properties.FirstOrDefault(p => string.Equals(p.Token, token, StringComparison.CurrentCultureIgnoreCase));
            if (property != null)
            {
                object propertyValue;

                if (outingProperties != null)
                {
                    // Properties whose name parses as a StandardOutingProperty value are read from
                    // the outing; a missing or null value ends as the placeholder.
                    if (Enum.TryParse<StandardOutingProperty>(property.Property, out StandardOutingProperty standardOutingProperty))
                    {
                        outingProperties.TryGetValue(standardOutingProperty, out propertyValue);
                    }
                    else if (property.Property == s_configurationNameProperty)
                    {
                        propertyValue = configurationName;
                    }
                    else
                    {
                        // Any other non-standard property has no value source in this mode and
                        // becomes the placeholder.
                        propertyValue = null;
                    }
                }
                else
                {
                    // Preview mode: with no outing, every token shows its example value and
                    // configurationName is ignored.
                    propertyValue = property.ExampleValue;
                }

                if (propertyValue != null)
                {
                    // Converter is ToStringConverter by default but settable, so a null converter
                    // falls back to ToString.
                    if (property.Converter != null)
                    {
                        // The converter's result is cast to string, so a converter that returns
                        // any other type throws InvalidCastException here.
                        replacement = (string)property.Converter.Convert(propertyValue, typeof(string), property.ConverterParameter, CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        replacement = propertyValue.ToString();
                    }
                }
            }

            // Also covers converters that return null or an empty string.
            if (string.IsNullOrEmpty(replacement))
            {
                replacement = s_emptyFieldPlaceholder;
            }

            return replacement;
        }

        /// <summary>
        /// Checks the shape of a syntactically valid relative path by substituting a fixed plain
        /// word for each token; result is written only when a problem is found.
        /// </summary>
        private static void CheckDecodedRelativePath(ref ValidationResult result, string relativePath)
        {
            try
            {
                // Replace tokens with some non-token string.
                string replacedRelativePath = s_regex.Replace(relativePath, "apple");
                // A template that is rooted after substitution, such as "\<date>.csv", is rejected
                // as a full path.
                if (!Path.IsPathRooted(replacedRelativePath))
                {
                    // A path ending in a separator, such as "folder\", has no file name and takes
                    // the else branch.
                    var filename = Path.GetFileNameWithoutExtension(replacedRelativePath);
                    if (!string.IsNullOrEmpty(filename))
                    {
                        // Rejects two or more backslashes in a row, such as "a\\b".
                        if (Regex.Match(replacedRelativePath, @"\\{2,}").Success)
                        {
                            result = new ValidationResult(false, DefinitionsResources.ValidationError_ConsecutiveBackslashes);
                            return;
                        }

                        // Only the final segment is checked against invalid file-name characters;
                        // GetFileName has already removed the directory part, so its backslashes
                        // are not reported.
                        filename = Path.GetFileName(replacedRelativePath);
                        var invalidFilenameCharactersIndex = filename.LastIndexOfAny(s_invalidFileNameChars);
                        if (invalidFilenameCharactersIndex != -1)
                        {
                            result = new ValidationResult(false, string.Format(CultureInfo.CurrentCulture, DefinitionsResources.ValidationError_InvalidFileNameCharacter, filename[invalidFilenameCharactersIndex]));
                        }
                    }
                    else
                    {
                        result = new ValidationResult(false, DefinitionsResources.ValidationError_NoRelativePathFileName);
                    }
                }
                else
                {
                    result = new ValidationResult(false, DefinitionsResources.ValidationError_RelativePathIsFullPath);
                }
            }
            catch (ArgumentException)
            {
                // Any ArgumentException from the Path calls above becomes a general invalid-path
                // result.
                result = new ValidationResult(false, DefinitionsResources.ValidationError_InvalidPath);
            }
        }

        private static readonly char[] s_invalidPathChars = Path.GetInvalidPathChars();
        private static readonly char[] s_invalidFileNameChars = Path.GetInvalidFileNameChars(); // This results in '\\' being invalid.
        /// <summary>
        /// Compared by reference in ValidateRelativePath to tell success from any failure result.
        /// </summary>
        private static readonly ValidationResult s_successResult = new ValidationResult(true, null);
    }
}
