using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using Jotunn.Managers;
using RunestoneRecords.Example;
using Xunit;

namespace RunestoneRecords.Tests
{
    /// <summary>One test a job of shared/PROJECT.md, each through the example host as a player would.</summary>
    public sealed class JobTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "runestone-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter log = new StringWriter();
        private Host host;

        private Host Start() => host = new Host(folder, log);
        private string Config => File.ReadAllText(Path.Combine(folder, Plugin.PluginGuid + ".cfg"));
        private string Setting(string key) => Regex.Match(Config, "^" + key + " = (.*)$", RegexOptions.Multiline).Groups[1].Value;
        private void Run(params string[] commands) { foreach (string command in commands) host.Run(command); }

        public void Dispose()
        {
            host?.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoadBindsSettingsPatchesTheGameAndBuildsJournalAndTracker()
        {
            Start();
            Assert.Contains("[Info   :Runestone Records] Runestone Records ready | RunestoneRecords | 1.4.0", log.ToString());
            Assert.Equal(13, Regex.Matches(Config, @"^\w+ = ", RegexOptions.Multiline).Count);
            foreach (var method in new[] { AccessTools.Method(typeof(Achievements), "CanGetAchievements"),
                AccessTools.Method(typeof(InventoryGui), "OnOpenAchievements"), AccessTools.Method(typeof(Menu), "Update") })
            {
                Assert.Contains(Harmony.GetPatchInfo(method).Prefixes, patch => patch.owner == Plugin.PluginGuid);
            }
            Assert.Equal(1, GUIManager.CustomGUIFront.transform.childCount);
            Assert.Equal(1, Hud.instance.m_rootObject.transform.childCount);
        }

        [Fact]
        public void AchievementGateLetsProgressCountOnlyWhileEnabled()
        {
            Start();
            Run("gate");
            Plugin.Enabled.Value = false;
            Run("gate");
            Assert.Equal(new[] { "Achievement gate: open", "Achievement gate: closed" },
                log.ToString().Split('\n').Where(line => line.StartsWith("Achievement gate")).Select(line => line.Trim()));
        }

        [Fact]
        public void ToggleKeyOpensAndEscapeClosesTheJournalInsteadOfThePauseMenu()
        {
            Start();
            Run("key F7");
            Assert.True(GUIManager.IsInputBlocked);
            Assert.Contains("Light on Your Feet", host.Show());
            Run("key Escape");
            Assert.False(GUIManager.IsInputBlocked);
            Assert.False(Menu.IsVisible());
            Assert.DoesNotContain("Light on Your Feet", host.Show());
            Run("inventory");
            Assert.True(GUIManager.IsInputBlocked);
            Assert.False(InventoryGui.IsVisible());
            Assert.False(InventoryGui.instance.m_achievementsOpen);
            Run("button JoyButtonB", "key F7", "key F7");
            Assert.False(GUIManager.IsInputBlocked);
        }
    }
}
