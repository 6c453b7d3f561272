/*
 * Tests the ConfigParam singleton: Parse reads a Params Lua string, CheckSystemParam validates a
 * system parameter file, and UpdateSystemParam copies that file and loads it. Each test instance
 * gets its own temporary folder. The constructor points the static Ch0_PEPmtzFilePath at a file in
 * that folder that does not exist yet, and tests copy or write to it. Dispose deletes the folder.
 * The sample Ch0_PE.pmtz must sit beside the test assembly, and the assertions depend on its
 * MaxPower of 3000 and its three gases.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LayerParamPlane.Tests
{
    /// <summary>
    /// ConfigParam is one instance with static paths and gases, so these run in one class, one
    /// after another.
    /// </summary>
    public class ConfigParamTests : IDisposable
    {
        private static readonly string SamplePmtz = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ch0_PE.pmtz");
        /// <summary>
        /// The GUID suffix keeps each test's folder apart, so one test's files never reach another
        /// test's folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "LayerParamPlaneTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is the shared instance, so values set by one Parse stay on it until another call
        /// changes them.
        /// </summary>
        private readonly ConfigParam config = ConfigParam.GetInstance();

        public ConfigParamTests()
        {
            Directory.CreateDirectory(folder);
            // The static path now names a file that is missing until a test creates it.
            ConfigParam.Ch0_PEPmtzFilePath = Path.Combine(folder, "Ch0_PE.pmtz");
        }

        public void Dispose()
        {
            // Clearing the static path keeps it from naming the folder that is deleted on the next
            // line.
            ConfigParam.Ch0_PEPmtzFilePath = null;
            Directory.Delete(folder, true);
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ParseTellsSingleFromAllLayerScriptsAndReadsOptionalFields()
        {
            // LayerParams here holds a SingleParams key instead of numbered layers, and
            // EditSingleLayerParams then reads true.
            config.Parse("Params={DialogTitle=[[单图层设置]],Colors=[[Red-#00FF00]],EditMode=2,TechnicLibraryMode=1,StartAction=2,"
                + "LayerParams={SingleParams={Enabled=true}}}");

            Assert.True(config.EditSingleLayerParams);
            Assert.Equal("单图层设置", config.DialogTitle);
            Assert.Equal("Red-#00FF00", config.Colors);
            Assert.Equal(2, config.EditMode);
            Assert.Equal(1, config.TechnicLibraryMode);
            Assert.Equal(2, config.StartAction);

            // The sample is copied in before the second Parse, whose MaxPower and gas-name
            // assertions depend on its contents.
            File.Copy(SamplePmtz, ConfigParam.Ch0_PEPmtzFilePath);
            config.Parse("Params={LayerParams={[0]={Enabled=true},[1]={Enabled=true}}}");

            // With the optional fields absent, the values from the first parse are not kept: the
            // text fields become "" and the numbers become 0.
            Assert.False(config.EditSingleLayerParams);
            Assert.Equal("", config.DialogTitle);
            Assert.Equal("", config.Colors);
            Assert.Equal(0, config.EditMode);
            Assert.Equal(0, config.StartAction);
            Assert.Equal(3000, config.MaxPower);
            // The names are taken in the key order of GasParams.
            Assert.Equal(new[] { "空气", "氧气", "氮气" }, ConfigParam.GasParams.Values.Select(t => t.GasName));
        }

        [Fact]
        public void CheckSystemParamAcceptsOnlyAFileDefiningGasParams()
        {
            Assert.True(config.CheckSystemParam(SamplePmtz));
            // A truncated Lua chunk, a table without GasParams and a missing file all return false
            // instead of throwing.
            Assert.False(config.CheckSystemParam(WriteFile("broken.pmtz", "SystemParams = { MaxPower = ")));
            Assert.False(config.CheckSystemParam(WriteFile("nogas.pmtz", "SystemParams = { MaxPower = 3000 }")));
            Assert.False(config.CheckSystemParam(Path.Combine(folder, "missing.pmtz")));
        }

        [Fact]
        public void UpdateSystemParamCopiesTheFileAndLoadsItsGases()
        {
            // The gas entries are written with [1] before [0]. The later assertion on Keys expects
            // 0 then 1, so the loaded gases are ordered by index, not by their place in the file.
            string source = WriteFile("import.pmtz", "SystemParams = { MaxPower = 6000, BackupGasIndex = 1, GasParams = {"
                + " [1] = { GasName = [[N2]], GasIndex = 7, MaxValue = 30 }, [0] = { GasName = [[O2]], GasIndex = 5, MaxValue = 12.5 } } }");

            config.UpdateSystemParam(source);

            // The target file must hold exactly the source text.
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(ConfigParam.Ch0_PEPmtzFilePath));
            Assert.Equal(6000, config.MaxPower);
            Assert.Equal(1, config.BackupGasIndex);
            Assert.Equal(new[] { 0, 1 }, ConfigParam.GasParams.Keys);
            Assert.Equal(5, ConfigParam.GasParams[0].GasIndex);
            Assert.Equal(12.5, ConfigParam.GasParams[0].MaxValue);
            Assert.Equal("N2", ConfigParam.GasParams[1].GasName);
        }
    }
}
