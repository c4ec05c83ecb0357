/*
 * Checks ProductConfiguration.FromFile, which reads the component elements of a config file into
 * ProductInfo entries. A complete file yields one entry per element, in file order, with its
 * attribute values copied and its controls list split into names. If a file lacks a required
 * attribute or is not XML at all, FromFile gives null and writes a line into ToolboxVS8.log in the
 * target directory.
 */
using System.IO;
using NorraTix;
using Xunit;

namespace Toolbox.Tests
{
    public class ProductConfigurationTests
    {
        [Fact]
        public void ReadsComponentsInFileOrder()
        {
            string configFile;
            string dir = MainTests.TargetDir(
                "<components>" +
                "<component controls=\"Grid,Chart;Gauge Map\" assembly=\"NorraTix.Grid\" assemblypath=\"bin\\Grid.dll\" tabname=\"Grids\" />" +
                "<component controls=\"Editor\" assembly=\"NorraTix.Editor\" assemblypath=\"Editor.dll\" tabname=\"Editors\" />" +
                "</components>", out configFile);

            ProductConfiguration config = ProductConfiguration.FromFile(dir, configFile);

            Assert.Equal(dir, config.TargetDir);
            Assert.Equal(2, config.Products.Count);
            ProductInfo grid = (ProductInfo)config.Products[0];
            // "Grid,Chart;Gauge Map" is split at commas, semicolons and spaces alike, giving four
            // names.
            Assert.Equal(new[] { "Grid", "Chart", "Gauge", "Map" }, grid.Controls);
            Assert.Equal("NorraTix.Grid", grid.Assembly);
            // The assembly path is kept as written, relative and not joined to the target
            // directory.
            Assert.Equal("bin\\Grid.dll", grid.AssemblyPath);
            Assert.Equal("Grids", grid.TabName);
            ProductInfo editor = (ProductInfo)config.Products[1];
            Assert.Equal(new[] { "Editor" }, editor.Controls);
            Assert.Equal("NorraTix.Editor", editor.Assembly);
            Assert.Equal("Editors", editor.TabName);
        }

        /// <summary>
        /// Each row pairs a config text with the start of the first log line it must produce. For
        /// the missing controls attribute and the non-XML text, only the "CONFIGURATION - " prefix
        /// is checked.
        /// </summary>
        [Theory]
        [InlineData("<components><component controls=\"Grid\" assembly=\"Grid\" tabname=\"Tab\" /></components>", "CONFIGURATION - 'assemblypath' attribute is not specified in the config file.")]
        [InlineData("<components><component controls=\"Grid\" assembly=\"Grid\" assemblypath=\"Grid.dll\" /></components>", "CONFIGURATION - 'tabname' attribute is not specified in the config file.")]
        [InlineData("<components><component assembly=\"Grid\" assemblypath=\"Grid.dll\" tabname=\"Tab\" /></components>", "CONFIGURATION - ")]
        [InlineData("no xml", "CONFIGURATION - ")]
        public void IncompleteOrBrokenFileGivesNullAndIsLogged(string components, string logLine)
        {
            string configFile;
            string dir = MainTests.TargetDir(components, out configFile);

            Assert.Null(ProductConfiguration.FromFile(dir, configFile));
            Assert.StartsWith(logLine, File.ReadAllLines(Path.Combine(dir, "ToolboxVS8.log"))[0]);
        }
    }
}
