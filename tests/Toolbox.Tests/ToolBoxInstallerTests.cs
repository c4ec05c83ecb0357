/*
 * Runs ToolBoxInstaller's Install and Uninstall against the in-memory toolbox from Stubs. Each
 * test seeds the toolbox with Tab and builds its config from Component strings. It then compares
 * the toolbox, rendered as one line by Toolbox, along with the progress list, the solution state
 * and the log file. xUnit makes a new instance for each test, so visualStudio and progress start
 * empty every time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NorraTix;
using Stubs;
using Xunit;

namespace Toolbox.Tests
{
    public class ToolBoxInstallerTests
    {
        readonly VisualStudio visualStudio = new VisualStudio();
        readonly Progress progress = new Progress();
        string dir;

        // A ToolBoxInstaller as Main makes it, for VS 2005, on the Visual Studio stand-in as Init would set it.
        ToolBoxInstaller Installer(string components)
        {
            string configFile;
            dir = MainTests.TargetDir("<components>" + components + "</components>", out configFile);
            // The constructor is not public, hence Activator with NonPublic; its arguments are
            // progress, the parsed config and the VS 2005 version, in that order.
            ToolBoxInstaller installer = (ToolBoxInstaller)Activator.CreateInstance(typeof(ToolBoxInstaller),
                BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { progress, ProductConfiguration.FromFile(dir, configFile), EnvVersion.VS2005 }, null);
            // With Dte set by hand, every automation call reaches the in-memory toolbox, whose
            // SolutionOpen starts true so that adding items succeeds.
            installer.Dte = visualStudio.Dte;
            return installer;
        }

        static string Component(string assembly, string controls, string tab)
        {
            // The assembly name fills both attributes, so Component("Grid", "Grid", "Grids")
            // yields assemblypath "Grid.dll".
            return string.Format("<component controls=\"{1}\" assembly=\"{0}\" assemblypath=\"{0}.dll\" tabname=\"{2}\" />", assembly, controls, tab);
        }

        Tab Tab(string name, params string[] items)
        {
            // Add appends the tab to Tabs with a Pointer item first, so Last() is the tab just
            // made.
            visualStudio.Add(name);
            Tab tab = visualStudio.Tabs.Last();
            foreach (string item in items)
                tab.Add(item, null, 0);
            return tab;
        }

        string Toolbox()
        {
            // Renders the toolbox as, for example, "Grids: Pointer, Grid / Editors: Pointer,
            // Editor"; an empty tab gives "Broken: " with a trailing space.
            return string.Join(" / ", visualStudio.Tabs.Select(tab => tab.Name + ": " + string.Join(", ", tab.Items.Select(item => item.Name))));
        }

        [Fact]
        public void InstallAddsEachAssemblyToItsTab()
        {
            // Grid and Chart name the same tab, so the second component must reuse Grids rather
            // than add another.
            Installer(Component("Grid", "Grid", "Grids") + Component("Chart", "Chart", "Grids") + Component("Editor", "Editor", "Editors")).Install();

            Assert.Equal("Grids: Pointer, Grid, Chart / Editors: Pointer, Editor", Toolbox());
            // An item's data is its assembly path joined to the target directory.
            Assert.Equal(Path.Combine(dir, "Editor.dll"), visualStudio.Tabs[1].Items[1].Data);
            Assert.False(visualStudio.SolutionOpen);
            Assert.Equal(new[] {
                "Removing Grid from the VS 2005 toolbox...", "Installing Grid to the VS 2005 toolbox...",
                "Removing Chart from the VS 2005 toolbox...", "Installing Chart to the VS 2005 toolbox...",
                "Removing Editor from the VS 2005 toolbox...", "Installing Editor to the VS 2005 toolbox..." },
                ((ListBox)progress.Controls[0]).Items.Cast<string>());
            // A run with no failure writes no log file at all.
            Assert.False(File.Exists(Path.Combine(dir, "ToolboxVS8.log")));
        }

        [Fact]
        public void UninstallRemovesControlsAndTabsLeftEmpty()
        {
            // Grid appears twice, so the test needs every item of that name removed, not just the
            // first.
            Tab("Grids", "Grid", "Grid", "Chart");
            Tab("Editors", "Editor", "Other");

            // Both names in "Grid, Chart" go, leaving Grids with only Pointer, so it is deleted;
            // Editors keeps Other and stays.
            Installer(Component("Grid", "Grid, Chart", "Grids") + Component("Editor", "Editor", "Editors")).Uninstall();

            Assert.Equal("Editors: Pointer, Other", Toolbox());
            Assert.False(visualStudio.SolutionOpen);
        }

        [Fact]
        public void FailurePartWayIsLoggedAndCleanedUp()
        {
            // Made through the constructor instead of Add, this tab has no Pointer item and no
            // items at all; installing into it fails.
            visualStudio.Tabs.Add(new Tab(visualStudio, "Broken"));

            Installer(Component("Grid", "Grid", "Grids") + Component("Editor", "Editor", "Broken")).Install();

            // Grid, installed before the failure, stays in place, and the new Grids tab sits after
            // the existing Broken tab.
            Assert.Equal("Broken:  / Grids: Pointer, Grid", Toolbox());
            // The log line starts with the failing step and the Visual Studio version.
            Assert.StartsWith("AddToToolBox(VS 2005) - ", File.ReadAllLines(Path.Combine(dir, "ToolboxVS8.log"))[0]);
            Assert.False(visualStudio.SolutionOpen);
        }
    }
}
