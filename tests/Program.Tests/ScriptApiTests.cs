/*
 * Tests ScriptConverter for CSCS and Python: how values become script literals, and how script
 * text is read back into bools, enums and objects. It also tests how ScriptInfo maps languages to
 * URI parameter names in both directions.
 */
using System;
using Elretra.Pcmover.ScriptApi;
using Xunit;

namespace Program.Tests
{
    public class ScriptApiTests
    {
        [Fact]
        public void CscsConverterWritesAndReadsItsForms()
        {
            var cscs = ScriptConverter.Create(ScriptLanguage.CSCS);
            // CSCS writes lowercase bools and enums as quoted names. Strings are quoted with
            // backslash and quote escaped, null stays null and numbers are plain.
            Assert.Equal(new[] { "true", "\"Python\"", "\"a\\\\b\\\"c\"", "null", "5" },
                cscs.ArrayToScript(new object[] { true, ScriptLanguage.Python, "a\\b\"c", null, 5 }));
            // A null string becomes an empty quoted string, while a null array gives null.
            Assert.Equal("\"\"", cscs.StringToScript(null));
            Assert.Null(cscs.ArrayToScript(null));
            Assert.True(cscs.ScriptToBool("1"));
            Assert.False(cscs.ScriptToBool("0"));
            // CSCS reads bools only as "1" or "0": "true" throws FormatException and null throws
            // ArgumentNullException.
            Assert.Throws<FormatException>(() => cscs.ScriptToBool("true"));
            Assert.Throws<ArgumentNullException>(() => cscs.ScriptToBool(null));
            Assert.Equal(ScriptLanguage.Python, cscs.ScriptToEnum<ScriptLanguage>("Python"));
        }

        [Fact]
        public void PythonConverterWritesAndReadsItsForms()
        {
            var python = ScriptConverter.Create(ScriptLanguage.Python);
            // Python writes False, prefixes enums with their type name, escapes the quote and
            // writes null as None.
            Assert.Equal(new[] { "False", "ScriptLanguage.CSCS", "\"q\\\"\"", "None" },
                python.ArrayToScript(new object[] { false, ScriptLanguage.CSCS, "q\"", null }));
            Assert.True(python.ScriptToBool("True"));
            Assert.Equal(ScriptLanguage.Python, python.Language);
        }

        [Fact]
        public void CreateRefusesTheNoneLanguage()
        {
            Assert.IsType<CscsScriptConverter>(ScriptConverter.Create(ScriptLanguage.CSCS));
            Assert.Throws<ArgumentException>(() => ScriptConverter.Create(ScriptLanguage.None));
        }

        [Fact]
        public void ScriptInfoMapsLanguagesAndUriParametersBothWays()
        {
            Assert.Equal("cscs", new ScriptInfo(ScriptLanguage.CSCS).UriParameter);
            Assert.Equal("python", new ScriptInfo(ScriptLanguage.Python).UriParameter);
            // None has no URI parameter; the reverse lookup ignores case and gives None for an
            // unknown name.
            Assert.Null(new ScriptInfo(ScriptLanguage.None).UriParameter);
            Assert.Equal(ScriptLanguage.Python, new ScriptInfo("PYTHON").Language);
            Assert.Equal(ScriptLanguage.CSCS, new ScriptInfo("cscs").Language);
            Assert.Equal(ScriptLanguage.None, new ScriptInfo("perl").Language);
        }

        public class Versioned
        {
            public string Name { get; set; }
            public Version Version { get; set; }
        }

        [Fact]
        public void ScriptResultsBecomeObjectsWithVersions()
        {
            var converter = ScriptConverter.Create(ScriptLanguage.CSCS);
            // Version is read from a dotted string: "1.2.3" gives three parts and "4.5" gives two.
            var result = converter.ScriptToObject<Versioned>("{\"Name\":\"app\",\"Version\":\"1.2.3\"}");
            Assert.Equal(new Version(1, 2, 3), result.Version);
            Assert.Equal(new Version(4, 5), ((Versioned)converter.ScriptToObject("{\"Version\":\"4.5\"}", typeof(Versioned))).Version);

            var target = new Versioned { Name = "kept" };
            // Only properties present in the text are set, so Name stays "kept"; SerializeObject
            // writes Version back as the string "2.0" with no spaces.
            converter.ScriptPopulateObject("{\"Version\":\"2.0\"}", target);
            Assert.Equal(("kept", new Version(2, 0)), (target.Name, target.Version));
            Assert.Equal("{\"Name\":\"kept\",\"Version\":\"2.0\"}", converter.SerializeObject(target));
        }
    }
}
