using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common.PowerShell;
using Xunit;

namespace SelbeLix.Tests
{
    // WAP common script layer: a script's properties become PowerShell literals in its text; a script's error reaches the task's result.
    public class ScriptLayerTests
    {
        private class NewThingScript : TextScript
        {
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
            Assert.Equal("New-Thing -Name 'web01' -Count 3 -Enabled $true -Tags @('a','b') -Owner $null -Note \"it's `\"x`\"\"", lines[1]);
        }

        // A script that throws on a single runspace (no pool) fails the task with its error, not as "No output".
        [Fact]
        public void ScriptExecutionTask_OnASingleRunspace_ReportsTheScriptsError()
        {
            var result = ScriptExecutionTask.QueueAndWaitForCompletion(new ScriptServerInfo("localhost", "user", "secret"), "throw 'disk full'");

            Assert.False(result.IsSuccess);
            Assert.Contains("disk full", result.Message);
        }
    }
}
