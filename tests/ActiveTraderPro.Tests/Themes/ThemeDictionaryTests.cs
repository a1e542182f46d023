using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace ActiveTraderPro.Tests.Themes
{
    /// <summary>
    /// Applying a theme needs PresentationFramework, which Mono lacks; these read the first commit's
    /// XAML and code as text, the Themes dictionaries as XML and the built Themes.dll's resources.
    /// </summary>
    public class ThemeDictionaryTests
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string Root = FindRoot();
        private static readonly string ThemesSrc = Path.Combine(Root, "061_TellevexActiveTraderWPFATPThemes", "src");

        // The parts whose lookups the application's resources answer from the Themes dictionaries
        // (023/043 look up 025's chart theme, 031 its own PC_ dictionaries, 058 its QuoteResources).
        private static readonly string[] Parts = { "006", "008", "011", "063", "065" };

        [Fact]
        public void EveryKeyThePartsLookUpIsDefined()
        {
            // Defined: in a Themes dictionary, or in a dictionary of the same parts (the controls' own).
            string[] files = Directory.GetDirectories(Root).Where(d => Parts.Any(p => Path.GetFileName(d).StartsWith(p + "_")))
                .SelectMany(d => Directory.GetFiles(d, "*.*", SearchOption.AllDirectories))
                .Where(f => f.EndsWith(".xaml") || f.EndsWith(".cs")).ToArray();
            var defined = new HashSet<string>(Directory.GetFiles(ThemesSrc, "*.xaml", SearchOption.AllDirectories)
                .Concat(files.Where(f => f.EndsWith(".xaml"))).SelectMany(KeysOf));

            var missing = files.SelectMany(f => LookedUp(File.ReadAllText(f), f.EndsWith(".xaml"))
                .Where(k => !defined.Contains(k)).Select(k => Path.GetFileName(f) + ": " + k)).ToList();
            Assert.Empty(missing);
        }

        [Fact]
        public void EveryThemeDefinesTheSameKeys()
        {
            string[][] keys = ThemeNames().Select(t => ThemeKeys("BrushResources-" + t + ".xaml").OrderBy(k => k).ToArray()).ToArray();
            Assert.Equal(3, keys.Length);
            Assert.NotEmpty(keys[0]);
            Assert.All(keys, k => Assert.Equal(keys[0], k));
        }

        [Fact]
        public void EveryThemesPackUriNamesADictionaryOfTheBuiltAssembly()
        {
            // The URIs of the first commit's code, ThemeManager's "{0}" given each theme name, and the
            // Sources the dictionaries merge.
            var uris = Directory.GetFiles(Root, "*.cs", SearchOption.AllDirectories)
                .Where(f => Regex.IsMatch(f.Substring(Root.Length + 1), @"^\d{3}_"))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"/Themes;component/([^""]+?)\.xaml").Cast<Match>())
                .Select(m => m.Groups[1].Value)
                .SelectMany(p => p.Contains("{0}") ? ThemeNames().Select(t => p.Replace("{0}", t)) : new[] { p })
                .Concat(Directory.GetFiles(ThemesSrc, "*.xaml", SearchOption.AllDirectories).SelectMany(SourcesOf))
                .Distinct().ToList();

            var baml = new HashSet<string>();
            using (Stream stream = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes.dll"))
                .GetManifestResourceStream("Themes.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    baml.Add((string)entry.Key);
                }
            }

            Assert.Contains("Controls/AllControls", uris);
            Assert.Contains("BrushResources-BlueTheme", uris);
            Assert.All(uris, u => Assert.Contains(u.ToLowerInvariant() + ".baml", baml));
        }

        /// <summary>The keys a file looks up by name in the resources it can reach.</summary>
        private static IEnumerable<string> LookedUp(string text, bool isXaml)
        {
            if (isXaml)
            {
                return Regex.Matches(text, @"\{(?:Static|Dynamic)Resource\s+(?:ResourceKey=)?([\w.]+)\s*\}").Cast<Match>().Select(m => m.Groups[1].Value);
            }
            var keys = new List<string>();
            foreach (Match m in Regex.Matches(text, @"(?:Application\.Current\.Resources|ThemeResources)(?:\[|\.Contains\()\s*(?:""([^""]+)""|(\w+))|FindResource\(""([^""]+)""\)"))
            {
                if (!m.Groups[2].Success)
                {
                    keys.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[3].Value);
                    continue;
                }
                // A name: the strings assigned to it, or those of the list a foreach takes it from.
                string name = m.Groups[2].Value;
                keys.AddRange(Strings(text, @"\b" + name + @"\s*=\s*(""[^""]+"")"));
                Match loop = Regex.Match(text, @"foreach\s*\(\s*\w+\s+" + name + @"\s+in\s+(\w+)\s*\)");
                if (loop.Success)
                {
                    keys.AddRange(Strings(text, @"\b" + loop.Groups[1].Value + @"\s*=\s*new[^{]*\{([^}]*)\}"));
                }
            }
            return keys;
        }

        private static IEnumerable<string> Strings(string text, string pattern)
        {
            return Regex.Matches(text, pattern).Cast<Match>()
                .SelectMany(m => Regex.Matches(m.Groups[1].Value, @"""([^""]+)""").Cast<Match>())
                .Select(s => s.Groups[1].Value);
        }

        private static IEnumerable<string> KeysOf(string xaml)
        {
            return XDocument.Load(xaml).Descendants().Select(e => (string)e.Attribute(X + "Key")).Where(k => k != null);
        }

        private static IEnumerable<string> SourcesOf(string xaml)
        {
            return XDocument.Load(xaml).Descendants().Select(e => (string)e.Attribute("Source"))
                .Where(s => s != null && s.StartsWith("/Themes;component/"))
                .Select(s => s.Substring("/Themes;component/".Length).Replace(".xaml", ""));
        }

        /// <summary>A theme's keys, those of the dictionaries it merges included.</summary>
        private static IEnumerable<string> ThemeKeys(string relative)
        {
            string file = Path.Combine(ThemesSrc, relative);
            return KeysOf(file).Concat(SourcesOf(file).SelectMany(s => ThemeKeys(s + ".xaml")));
        }

        /// <summary>The names ThemeManager's WhiteTheme, BlackTheme and BlueTheme return.</summary>
        private static IEnumerable<string> ThemeNames()
        {
            string code = File.ReadAllText(Path.Combine(ThemesSrc, "ThemeManager", "ThemeManager.cs"));
            return Regex.Matches(code, @"return\s+""(\w+Theme)"";").Cast<Match>().Select(m => m.Groups[1].Value);
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ActiveTraderPro.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }
}
