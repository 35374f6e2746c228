/*
 * Checks how a TextScript subclass turns its properties into PowerShell. Each @(Prop) placeholder
 * in the base text becomes a literal for that property's value. The processed script opens with a
 * line that sets the script file name.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common.PowerShell;
using Xunit;

namespace SelbeLix.Tests
{
    // WAP common script layer: a script's properties become PowerShell literals in its text.
    public class ScriptLayerTests
    {
        private class NewThingScript : TextScript
        {
            /// <summary>
            /// Owner is never set in the test, so its placeholder shows how a null string is
            /// rendered.
            /// </summary>
            public NewThingScript() : base("New-Thing -Name @(Name) -Count @(Count) -Enabled @(Enabled) -Tags @(Tags) -Owner @(Owner) -Note @(!Note)") { }
            public string Name { get; set; }
            public int Count { get; set; }
            public bool Enabled { get; set; }
            public List<string> Tags { get; set; }
            public string Owner { get; set; }
            public string Note { get; set; }
        }

        [Fact]
        public void ScriptText_CarriesPropertiesAsPowerShellLiterals()
        {
            var script = new NewThingScript { Name = "web01", Count = 3, Enabled = true, Tags = new List<string> { "a", "b" }, Note = "it's \"x\"" };

            var lines = script.GetProcessedScript().Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Assert.Equal("$scriptFileName = \"Script.ps1\"", lines[0]);
            // Strings become single-quoted, a bool becomes $true, a list becomes @('a','b') and
            // null becomes $null. The @(!Note) form gives a double-quoted string whose inner
            // quotes are escaped with backticks.
            Assert.Equal("New-Thing -Name 'web01' -Count 3 -Enabled $true -Tags @('a','b') -Owner $null -Note \"it's `\"x`\"\"", lines[1]);
        }
    }
}
