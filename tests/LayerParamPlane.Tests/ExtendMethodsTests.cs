/*
 * Tests the ExtendMethods helpers that move layer parameters between Lua tables and flat
 * dictionaries of LayerParamInfo keyed by dotted paths such as "Cut.Gas" or "Punch[0].Power". Most
 * tests make a round trip. They build or flatten layers in one Lua state, write them out with
 * ToLuaTableString, run that text wrapped in "Params={LayerParams={...}}" in a fresh state, and
 * read the values back. The remaining tests cover parsing a colon-separated single-layer remark,
 * deep and template copies of a layer dictionary, and writing nested .NET dictionaries as a Lua
 * table literal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLua;
using Xunit;

namespace LayerParamPlane.Tests
{
    public class ExtendMethodsTests
    {
        /// <summary>
        /// Seven named layers; the default table adds an eighth entry for the global set.
        /// </summary>
        private static readonly string[] LayerNames = { "大图形", "中图形", "小图形", "L1", "L2", "L3", "打标" };

        private static Lua NewLua()
        {
            // UTF-8 lets the Chinese names and strings pass unchanged between .NET and Lua.
            var lua = new Lua();
            lua.State.Encoding = Encoding.UTF8;
            return lua;
        }

        /// <summary>
        /// Flattens layer i of a Params script as the dialog does; the last layer becomes the
        /// global set with "GlobalParam." keys.
        /// </summary>
        private static Dictionary<string, LayerParamInfo> Flatten(Lua lua, int i, bool global)
        {
            // ToLayerParam fills dicParams with one entry per leaf of layer i's table, using lua
            // to read it.
            var dicParams = new Dictionary<string, LayerParamInfo>();
            ((LuaTable)lua.GetTable("Params.LayerParams")[i]).ToLayerParam(lua, dicParams);
            var result = new Dictionary<string, LayerParamInfo>();
            foreach (var item in dicParams)
            {
                // ToLuaTableString writes these keys without the prefix, as global["CutFilmType"]
                // in the next test shows.
                result.Add(global ? "GlobalParam." + item.Key : item.Key, item.Value);
            }
            return result;
        }

        [Fact]
        public void DefaultLayerParamsGiveSevenNamedLayersAndTheGlobalSetLast()
        {
            var layers = new List<Dictionary<string, LayerParamInfo>>();
            using (var lua = NewLua())
            {
                string templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultLayerParams.lua");
                // DefaultLayerParams.lua must be beside the test assembly. The count 8 is the
                // seven names plus the global set.
                ExtendMethods.CreateNewDefaultLayerParamTable(lua, layers, templatePath, LayerNames, 8);
            }
            // The body is only the inside of a table, so it has to be wrapped before Lua can run
            // it.
            string body = layers.ToLuaTableString();

            Assert.DoesNotContain("GlobalParam", body);
            using (var lua = NewLua())
            {
                lua.DoString("Params={LayerParams={" + body + "}}", "chunk");
                var layerTable = lua.GetTable("Params.LayerParams");
                Assert.Equal(8, layerTable.Keys.Count);
                for (int i = 0; i < 7; i++)
                {
                    var layer = (LuaTable)layerTable[i];
                    Assert.Equal(LayerNames[i], layer["Name"]);
                    Assert.Equal(i, Convert.ToInt32(layer["Index"]));
                    Assert.Equal(true, layer["IsUsed"]);
                    // Each named layer's Punch table reaches at least index 4.
                    Assert.NotNull(((LuaTable)layer["Punch"])[4]);
                    Assert.Equal("", layer["Remark"]);
                }
                var global = (LuaTable)layerTable[7];
                Assert.Equal("全局参数", global["Name"]);
                Assert.Equal(7, Convert.ToInt32(global["Index"]));
                // Dotted keys on a LuaTable reach into nested tables. The global set has
                // TechnicRemarks but no Punch.
                Assert.NotNull(global["TechnicRemarks.Material"]);
                Assert.Null(global["Punch.Type"]);
            }
        }

        [Fact]
        public void EditedParamsWrittenBackKeepTypesTextAndPunchPaths()
        {
            // Layer 0 has nested Cut and numbered Punch sub-tables. Layer 1 is flattened as the
            // global set.
            const string script = "Params={LayerParams={"
                + "[0]={Enabled=true,Name=[[大图形]],Cut={Gas=2},Punch={Remark=[[123]],[0]={Power=1500.5},[1]={Power=2000}}},"
                + "[1]={Enabled=false,Name=[[全局参数]],CutFilmType=2,Remark=[[未填写]]}}}";
            var layers = new List<Dictionary<string, LayerParamInfo>>();
            using (var lua = NewLua())
            {
                lua.DoString(script, "chunk");
                layers.Add(Flatten(lua, 0, false));
                layers.Add(Flatten(lua, 1, true));
            }
            // Flattened values are strings, and numbered sub-tables appear as "Punch[0]" in the
            // path.
            Assert.Equal("1500.5", layers[0]["Punch[0].Power"].Value);
            layers[0]["Punch[1].Power"].Value = "2500";
            // The text "False" is written back as the Lua boolean false.
            layers[0]["Enabled"].Value = "False";

            using (var lua = NewLua())
            {
                lua.DoString("Params={LayerParams={" + layers.ToLuaTableString() + "}}", "chunk");
                var layer = (LuaTable)lua.GetTable("Params.LayerParams")[0];
                Assert.Equal(false, layer["Enabled"]);
                Assert.Equal("大图形", layer["Name"]);
                // Numeric text comes back typed: whole numbers read as long (2L, and the edited
                // 2500L), while 1500.5 stays a double.
                Assert.Equal(2L, layer["Cut.Gas"]);
                // A remark that reads as a number stays text.
                Assert.Equal("123", layer["Punch.Remark"]);
                var punch = (LuaTable)layer["Punch"];
                Assert.Equal(1500.5, ((LuaTable)punch[0])["Power"]);
                Assert.Equal(2500L, ((LuaTable)punch[1])["Power"]);
                var global = (LuaTable)lua.GetTable("Params.LayerParams")[1];
                Assert.Equal(2L, global["CutFilmType"]);
                // The placeholder shown for an empty technic remark is not written out.
                Assert.Equal("", global["Remark"]);
            }
        }

        [Fact]
        public void ToSingleLayerParamsTakesEightRemarkFieldsOrGivesNull()
        {
            var layer = new Dictionary<string, LayerParamInfo>();
            foreach (var key in new[] { "Remark", "TechnicRemarks.Material", "TechnicRemarks.JetSize", "TechnicRemarks.MaterialThickness", "TechnicRemarks.UserDefine" })
            {
                // The layer starts empty, so ReplaceValue adds each key.
                layer.ReplaceValue(key, "old");
            }

            // The eight colon-separated fields map by position: [0] 碳钢 gives Material, [2] 1.5
            // gives JetSize, [3] 3000 gives LaserPower, which the layer lacked, and [7] gives
            // UserDefine. The "x" in field [5] leaves MaterialThickness at "old". The second
            // argument gives Remark.
            var single = layer.ToSingleLayerParams("碳钢:0:1.5:3000:1:x:2:自定义", "备注");

            Assert.Equal("备注", single["Remark"].Value);
            Assert.Equal("碳钢", single["TechnicRemarks.Material"].Value);
            Assert.Equal("1.5", single["TechnicRemarks.JetSize"].Value);
            Assert.Equal("old", single["TechnicRemarks.MaterialThickness"].Value);
            Assert.Equal("3000", single["TechnicRemarks.LaserPower"].Value);
            Assert.Equal("自定义", single["TechnicRemarks.UserDefine"].Value);
            // The source layer keeps its values, so the result is a separate dictionary.
            Assert.Equal("old", layer["Remark"].Value);
            // A string with only seven fields gives null.
            Assert.Null(layer.ToSingleLayerParams("碳钢:0:1.5:3000:1:10:2", "备注"));
        }

        [Fact]
        public void DeepCopyIsIndependentEvenWithListeners()
        {
            var source = new Dictionary<string, LayerParamInfo> { { "Enabled", new LayerParamInfo("Enabled", "True") } };
            int changes = 0;
            source["Enabled"].PropertyChanged += (sender, e) => changes++;

            // The copy holds new LayerParamInfo objects that keep the Path, so its change neither
            // alters the source nor fires the source's listener.
            var copy = source.DeepCopy();
            copy["Enabled"].Value = "False";

            Assert.Equal("True", source["Enabled"].Value);
            Assert.Equal("Enabled", copy["Enabled"].Path);
            Assert.Equal(0, changes);
        }

        [Fact]
        public void CopyToTemplateKeepsOnlyTemplateKeys()
        {
            var template = new Dictionary<string, LayerParamInfo>();
            template.ReplaceValue("Enabled", "True");
            template.ReplaceValue("Cut.Gas", "0");
            var source = new Dictionary<string, LayerParamInfo>();
            source.ReplaceValue("Cut.Gas", "2");
            source.ReplaceValue("Obsolete.Key", "1");

            // The keys come from the template in its order, so Obsolete.Key is dropped. Cut.Gas
            // takes the source value, and the template itself is left unchanged.
            var target = source.CopyToTemplate(template);

            Assert.Equal(new[] { "Enabled", "Cut.Gas" }, target.Keys);
            Assert.Equal("2", target["Cut.Gas"].Value);
            Assert.Equal("0", template["Cut.Gas"].Value);
        }

        [Fact]
        public void UntitledTableOfNestedDictionariesRunsAsLua()
        {
            // Mixed values: the string "True" becomes Lua true, "[[X轴]]" is written as given and
            // so becomes a Lua long string, and the nested dictionaries have string, int and bool
            // contents.
            var dict = new Dictionary<string, object>
            {
                { "Speed", 1.5 },
                { "Enabled", "True" },
                { "Name", "[[X轴]]" },
                { "Axis", new Dictionary<string, object> { { "MaxSpeed", 300 }, { "Limits", new Dictionary<int, double> { { 0, -5 }, { 1, 1200 } } } } },
                { "Flags", new Dictionary<int, bool> { { 3, true } } }
            };
            using (var lua = NewLua())
            {
                // A LuaTable from the same state is also written out, which is why the lua
                // instance is passed to ToUntitledLuaTableString.
                dict["Sub"] = (LuaTable)lua.DoString("return {On=true, Mode='Fast'}")[0];
                lua.DoString("t=" + dict.ToUntitledLuaTableString(lua), "chunk");

                Assert.Equal(1.5, lua["t.Speed"]);
                Assert.Equal(true, lua["t.Enabled"]);
                Assert.Equal("X轴", lua["t.Name"]);
                Assert.Equal(300, Convert.ToInt32(lua["t.Axis.MaxSpeed"]));
                // Integer keys are read back from Lua as long, so the lookups use 1L and 3L.
                Assert.Equal(1200, Convert.ToInt32(((LuaTable)lua["t.Axis.Limits"])[1L]));
                Assert.Equal(true, ((LuaTable)lua["t.Flags"])[3L]);
                Assert.Equal(true, lua["t.Sub.On"]);
                Assert.Equal("Fast", lua["t.Sub.Mode"]);
            }
        }
    }
}
