/*
 * Converts layer parameters between Lua tables and flat dictionaries keyed by paths such as
 * "Cut[1].Speed", and binds those dictionaries to WPF controls. Loading runs a parameter ini file
 * through Lua and walks its OneLayerParam and GlobalParam tables with ToLayerParam, producing one
 * dictionary per layer, with the global dictionary placed last and its keys prefixed
 * "GlobalParam.". Saving goes the other way. Each dictionary is written as assignments into a Lua
 * table GP[0] after CreateEmptyTable has built the intermediate tables, and ToLuaString renders
 * that table back as text. DeepCopy, CopyToTemplate and ReplaceValue copy and edit these
 * dictionaries, and SetBinding walks a panel tree, binding each control whose Uid is a parameter
 * key.
 */
using Bravevia.Laser.CommonControlsPlane;
using NLua;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LayerParamPlane
{
    public static class ExtendMethods
    {
        /// <summary>
        /// 将当前层参数字典转成Lua的数据格式
        /// </summary>
        /// <param name="singleLayerParams"></param>
        /// <returns></returns>
        public static string ToLuaTableString(this Dictionary<string, LayerParamInfo> singleLayerParams)
        {
            // Collects one Lua assignment line per parameter; all lines run as one chunk after
            // every intermediate table exists.
            var strAllParams = new StringBuilder();
            using (Lua lua = new Lua())
            {
                // Lua strings hold UTF-8, so Chinese names and remarks survive the round trip.
                lua.State.Encoding = Encoding.UTF8;
                //类型的定义，数字类型无需额外处理，bool类型需要转成小写，字符串类型都用[[]]包裹
                lua.DoString("if GP == nil then GP = {} end", "chunk");
                // GP[0] is the root under which every parameter path is assigned; Lua accepts 0 as
                // an ordinary table key.
                lua.DoString("if GP[0] == nil then GP[0] = {} end", "chunk");
                foreach (var param in singleLayerParams)
                {
                    //首先判断Lua中有无该参数结构
                    CreateEmptyTable(lua, param.Value.Path);

                    double temp = 0;
                    bool blTemp = false;
                    string valueText = string.Empty;
                    // This key is always long-bracketed, even if its text would parse as a number
                    // or boolean, so it stays a Lua string.
                    if (param.Key == "Punch.Remark")
                    {
                        //技术资料单独处理
                        valueText = "[[" + param.Value.Value + "]]";
                    }
                    else
                    {
                        if (param.Value.Value == null)
                        {
                            // A null value becomes a one-space string, so the key is still present
                            // in the table.
                            valueText = "[[ ]]";
                        }
                        else if (!double.TryParse(param.Value.Value, out temp) && !bool.TryParse(param.Value.Value, out blTemp))
                        {
                            //若为字符串，添加[[]]
                            valueText = "[[" + param.Value.Value + "]]";
                        }
                        else
                        {
                            // Numbers and booleans are written as bare Lua literals; lower-casing
                            // turns .NET "True" into Lua true, and "1.5" stays 1.5.
                            valueText = param.Value.Value.ToLower();
                        }
                    }
                    // Example: path "Cut[1].Speed" with value "20" yields the line
                    // GP[0].Cut[1].Speed=20.
                    strAllParams.Append("GP[0]." + param.Value.Path + "=" + valueText + "\r\n");
                }
                // DoString throws if any line is not valid Lua, in which case no text is returned.
                lua.DoString(strAllParams.ToString(), "chunk");
                // Reads the assembled GP[0] back as a LuaTable for rendering.
                var tb = (LuaTable)lua.GetTable("GP")[0];
                StringBuilder sb = new StringBuilder();
                // Rendering starts at depth 1, so the text opens with a newline, a tab and "{" and
                // ends with "},".
                tb.ToLuaString(lua, sb);
                tb.Dispose();
                lua.Dispose();
                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds a Lua table constructor string from a dictionary whose values may be nested
        /// dictionaries, LuaTables or scalars, recursing for Dictionary&lt;string, object&gt;.
        /// Besides returning text, it creates the global table named by tablePath in the given Lua
        /// state.
        /// </summary>
        public static string ToUntitledLuaTableString(this Dictionary<string, object> dict, Lua lua, string tableName = "TempToLuaTable", string tablePath = "TempToLuaTable")
        {
            StringBuilder sb = new StringBuilder();
            //parent[0].TempToLuaTable是设备参数ini动态表，这儿用中间量赋值，是因为防止级联调用相同key的表
            lua.DoString("if " + tablePath + " == nil then " + tablePath + " = {} end", "chunk");
            //key值全部用引号包起来，否则当key值为数字时会出现[1,]的情况，加引号可以兼容数字与名称
            foreach (var item in dict)
            {
                // The dotted path of this entry, passed down only when the value is a nested
                // Dictionary<string, object>.
                string curTablePath = tablePath + "." + item.Key;
                // A key without '.', '[' or ']' splits into one segment, and CreateEmptyTableInner
                // then returns without creating anything.
                CreateEmptyTable(lua, item.Key, tableName);
                double numberValue = 0;
                bool boolValue = false;
                string valueString = string.Empty;
                if (item.Value == null)
                {
                    valueString = "nil,";
                }
                else if (item.Value is LuaTable)
                {
                    LuaTable subTable = (LuaTable)item.Value;
                    StringBuilder subSb = new StringBuilder("{\r\n");
                    foreach (var subItem in subTable.Keys)
                    {
                        // Keys are written as quoted strings even when the LuaTable key is
                        // numeric. Booleans are written as Lua's true/false and strings
                        // long-bracketed, as ToLuaString writes them.
                        object subValue = subTable[subItem];
                        string subText = subValue is bool ? subValue.ToString().ToLower() : subValue is string ? "[[" + subValue + "]]" : subValue.ToString();
                        subSb.Append(string.Format("[\"{0}\"]={1},\r\n", subItem, subText));
                    }
                    subSb.Append("}");
                    valueString = subSb.ToString();
                }
                else if (item.Value is Dictionary<string, object>)
                {
                    // Recurses with this key as the table name and curTablePath as its global
                    // path; the returned "{...}" text becomes this entry's value.
                    valueString = ((Dictionary<string, object>)item.Value).ToUntitledLuaTableString(lua, item.Key, curTablePath);
                }
                else if (item.Value is Dictionary<string, double>)
                {
                    StringBuilder subSb = new StringBuilder("{\r\n");
                    foreach (var subItem in (Dictionary<string, double>)item.Value)
                    {
                        subSb.Append(string.Format("[\"{0}\"]={1},\r\n", subItem.Key, subItem.Value));
                    }
                    subSb.Append("}");
                    valueString = subSb.ToString();
                }
                else if (item.Value is Dictionary<string, bool>)
                {
                    StringBuilder subSb = new StringBuilder("{\r\n");
                    foreach (var subItem in (Dictionary<string, bool>)item.Value)
                    {
                        subSb.Append("[\"" + subItem.Key + "\"]=" + subItem.Value.ToString().ToLower() + ",\r\n");
                    }
                    subSb.Append("}");
                    valueString = subSb.ToString();
                }
                else if (item.Value is Dictionary<int, bool>)
                {
                    StringBuilder subSb = new StringBuilder("{\r\n");
                    foreach (var subItem in (Dictionary<int, bool>)item.Value)
                    {
                        // Integer keys are written unquoted, so the Lua table gets numeric indices
                        // such as [1]=true.
                        subSb.Append(string.Format("[{0}]={1},\r\n", subItem.Key, subItem.Value.ToString().ToLower()));
                    }
                    subSb.Append("}");
                    valueString = subSb.ToString();
                }
                else if (item.Value is Dictionary<int, string>)
                {
                    StringBuilder subSb = new StringBuilder("{\r\n");
                    foreach (var subItem in (Dictionary<int, string>)item.Value)
                    {
                        // String values here are wrapped in double quotes rather than long
                        // brackets.
                        subSb.Append(string.Format("[{0}]=\"{1}\",\r\n", subItem.Key, subItem.Value));
                    }
                    subSb.Append("}");
                    valueString = subSb.ToString();
                }
                else if (item.Value is Dictionary<int, double>)
                {
                    StringBuilder subSb = new StringBuilder("{\r\n");
                    foreach (var subItem in (Dictionary<int, double>)item.Value)
                    {
                        subSb.Append(string.Format("[{0}]={1},\r\n", subItem.Key, subItem.Value));
                    }
                    subSb.Append("}");
                    valueString = subSb.ToString();
                }
                else if (double.TryParse(item.Value.ToString(), out numberValue))
                {
                    // A value that parses as a number is re-formatted, so a string "05" is written
                    // as 5.
                    valueString = numberValue.ToString();
                }
                else if (bool.TryParse(item.Value.ToString(), out boolValue))
                {
                    // Strings "True" and "False" become Lua true and false.
                    valueString = boolValue.ToString().ToLower();
                }
                else
                {
                    // Any other value is written as its raw ToString text, without quotes.
                    valueString = item.Value.ToString();
                }
                sb.Append("[\"" + item.Key + "\"]=" + valueString + ",\r\n");
            }

            // Example: entries a=1 and b=true give "{", then ["a"]=1, and ["b"]=true, each on its
            // own line, then "}".
            return "{\r\n" + sb.ToString() + "}";
        }

        /// <summary>
        /// 将包含所有参数的字典变成Lua形式的字符串数组
        /// </summary>
        /// <param name="allLayerParams"></param>
        /// <returns></returns>
        public static string ToLuaTableString(this List<Dictionary<string, LayerParamInfo>> allLayerParams)
        {
            // Entries are written in list order, so the [i] in the text matches the list position.
            var luaText = new StringBuilder();
            for (int i = 0; i < allLayerParams.Count; i++)
            {
                string singleParam = string.Empty;
                //遍历到最后一个加载模板
                if (i == allLayerParams.Count - 1)
                {
                    // The last entry holds the global parameters. Both its keys and each
                    // LayerParamInfo.Path lose the "GlobalParam." prefix, so Remark is written as
                    // GP[0].Remark rather than GP[0].GlobalParam.Remark.
                    var globalParam = new Dictionary<string, LayerParamInfo>();
                    foreach (var item in allLayerParams[i])
                    {
                        var k = item.Key.Replace("GlobalParam.", "");
                        // Path is changed on the LayerParamInfo objects held by the caller's list,
                        // so the stripped paths remain after this call.
                        item.Value.Path = item.Value.Path.Replace("GlobalParam.", "");
                        globalParam.Add(k, item.Value);
                    }
                    //技术资料字段未填写的时候应该导出空字符串，否则会导出-1
                    if (globalParam.ContainsKey("Remark") && globalParam["Remark"].Value == Localizer.LS("UI.UnFilled", "未填写"))
                    {
                        // This also changes the Value of the shared entry in the caller's list.
                        globalParam["Remark"].Value = string.Empty;
                    }
                    singleParam = globalParam.ToLuaTableString();
                }
                else
                {
                    singleParam = allLayerParams[i].ToLuaTableString();
                }
                // The nested text already starts on a new line and ends with "},", so each layer
                // becomes one item of a surrounding table. Example: i=0 gives "[0]=" followed by a
                // tab-indented "{ ... },".
                luaText.Append($"\r\n\t[{i}]={singleParam}");
                // "--" starts a Lua line comment that ends at the next newline, so it adds no
                // code.
                luaText.Append("--");
                luaText.Append("\r\n");
            }

            return luaText.ToString();
        }

        /// <summary>
        /// 给定lua结构的LuaTable，返回lua文件字符串
        /// </summary>
        /// <param name="luaTable"></param>
        public static void ToLuaString(this LuaTable luaTable, Lua lua, StringBuilder luaString, int deep = 1)
        {
            // One tab per depth level, and entries get one extra tab beyond their table's brace.
            StringBuilder indent = new StringBuilder();
            for (int i = 0; i < deep; i++)
            {
                indent.Append("\t");
            }
            luaString.AppendFormat("\r\n{0}{1}", indent, "{");
            // GetTableDict gives the keys and values of this one level as a .NET dictionary.
            var dic = lua.GetTableDict(luaTable);
            foreach (var item in dic)
            {
                if (item.Value.GetType() == typeof(LuaTable))
                {
                    int number = -1;
                    // Integer keys are written as [n]= so they stay numeric indices; other keys
                    // are written as bare names.
                    if (int.TryParse(item.Key.ToString(), out number))
                    {
                        luaString.Append($"\r\n\t{indent}[{item.Key.ToString()}]=");
                    }
                    else
                    {
                        luaString.Append($"\r\n\t{indent}{item.Key.ToString()}=");
                    }
                    ((LuaTable)item.Value).ToLuaString(lua, luaString, deep + 1);
                }
                else if (item.Key.ToString() == "Remark")
                {
                    // A key named Remark is always long-bracketed, so remark text that looks
                    // numeric stays a string.
                    luaString.Append($"\r\n\t{indent}{item.Key.ToString()}=[[{item.Value.ToString()}]],");
                }
                else
                {
                    double temp;
                    bool blTemp;
                    // Numeric and boolean values are written bare and lower-cased, e.g. True
                    // becomes true; everything else goes in [[ ]].
                    if (double.TryParse(item.Value.ToString(), out temp) || bool.TryParse(item.Value.ToString(), out blTemp))
                    {
                        luaString.Append($"\r\n\t{indent}{item.Key.ToString()}={item.Value.ToString().ToLower()},");
                    }
                    else
                    {
                        luaString.Append($"\r\n\t{indent}{item.Key.ToString()}=[[{item.Value.ToString()}]],");
                    }
                }
            }

            // Every table, the outermost included, closes with "}," so the result can sit as an
            // item inside another table.
            luaString.AppendFormat("\r\n{0}{1},", indent, "}");
        }

        /// <summary>
        /// 创建空表，防止lua字符串无对应结构
        /// </summary>
        /// <param name="lua"></param>
        /// <param name="path"></param>
        /// <param name="tableName"></param>
        private static void CreateEmptyTable(Lua lua, string path, string tableName = "GP[0]")
        {
            // Splits on brackets and dots and drops empty pieces, so "Cut[1].Speed" becomes Cut,
            // 1, Speed.
            var stepPathList = path.Split(new char[] { '[', ']', '.' }).ToList();
            stepPathList.RemoveAll(p => string.IsNullOrWhiteSpace(p));

            CreateEmptyTableInner(lua, tableName, stepPathList);
        }

        private static void CreateEmptyTableInner(Lua lua, string tableName, List<string> stepPathList)
        {
            // The last segment is the leaf value, so tables are created only for the segments
            // before it. Example: "Cut[1].Speed" under GP[0] creates GP[0].Cut and then
            // GP[0].Cut[1].
            if (stepPathList.Count() == 1)
            {
                return;
            }

            double number;
            // Numeric segments are indexed with brackets and others with dot syntax, which matches
            // how the paths are written in the assignment lines.
            if (double.TryParse(stepPathList[0], out number))
            {
                lua.DoString(string.Format("if {0}[{1}] == nil then {0}[{1}] = {2} end", tableName, stepPathList[0], "{}"), "chunk");
                tableName += "[" + stepPathList[0] + "]";
            }
            else
            {
                lua.DoString(string.Format("if {0}.{1} == nil then {0}.{1} = {2} end", tableName, stepPathList[0], "{}"), "chunk");
                tableName += "." + stepPathList[0];
            }
            // Each step takes off the first segment and extends tableName, so the recursion walks
            // one level deeper per call.
            stepPathList.RemoveAt(0);
            CreateEmptyTableInner(lua, tableName, stepPathList);
        }

        /// <summary>
        ///  拷贝到当前模板中
        /// </summary>
        /// <param name="source"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        public static Dictionary<string, LayerParamInfo> CopyToTemplate(this Dictionary<string, LayerParamInfo> source, Dictionary<string, LayerParamInfo> template)
        {
            // The template is copied, so it stays unchanged. Only keys that exist in the template
            // are filled, and source keys missing from it are dropped.
            var target = template.DeepCopy();//获得模板的深拷贝
            foreach (var param in source)
            {
                if (target.ContainsKey(param.Key))
                {
                    target[param.Key] = param.Value;
                }
            }
            return target;
        }

        /// <summary>
        /// 深拷贝
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Dictionary<string, LayerParamInfo> DeepCopy(this Dictionary<string, LayerParamInfo> source)
        {
            Dictionary<string, LayerParamInfo> target;
            using (MemoryStream memorystream = new MemoryStream())
            {
                BinaryFormatter binaryformatter = new BinaryFormatter();
                // The dictionary is round-tripped through BinaryFormatter, so LayerParamInfo and
                // everything it references must be serializable or Serialize throws.
                binaryformatter.Serialize(memorystream, source);
                memorystream.Seek(0, SeekOrigin.Begin);
                // The as-cast yields null if the deserialized object is not of this dictionary
                // type.
                target = binaryformatter.Deserialize(memorystream) as Dictionary<string, LayerParamInfo>;
                memorystream.Close();
            }
            return target;
        }

        /// <summary>
        /// 替换字典中参数的值
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void ReplaceValue(this Dictionary<string, LayerParamInfo> dic, string key, string value)
        {
            if (dic.ContainsKey(key))
            {
                // The whole entry is replaced by a new LayerParamInfo, so anything still holding
                // the old object does not see the new value.
                dic[key] = new LayerParamInfo(key, value);
            }
            else
            {
                dic.Add(key, new LayerParamInfo(key, value));
            }
        }

        /// <summary>
        /// 将Table表中的参数转成参数字典(注意加载顺序为倒序)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="lua"></param>
        /// <param name="dicParams"></param>
        /// <param name="path"></param>
        public static void ToLayerParam(this LuaTable table, Lua lua, Dictionary<string, LayerParamInfo> dicParams, string path = "")
        {
            // Walks one table level and recurses into sub-tables, building the same path syntax
            // that CreateEmptyTable parses: integer keys as [n], other keys joined with dots.
            foreach (var item in lua.GetTableDict(table))
            {
                LuaTable newTable = item.Value as LuaTable;
                if (newTable != null)
                {
                    //作为table的key值,如果是数字，不带.
                    string newPath = string.Empty;
                    if (path != "")
                    {
                        int keyNumber = -1;
                        if (int.TryParse(item.Key.ToString(), out keyNumber))
                        {
                            newPath = path + "[" + item.Key.ToString() + "]";
                        }
                        else
                        {
                            newPath = path + "." + item.Key.ToString();
                        }
                    }
                    else
                    {
                        int keyNumber = -1;
                        if (int.TryParse(item.Key.ToString(), out keyNumber))
                        {
                            newPath = "[" + item.Key.ToString() + "]";
                        }
                        else
                        {
                            newPath = item.Key.ToString();
                        }
                    }
                    newTable.ToLayerParam(lua, dicParams, newPath);
                    // Each sub-table handle is disposed once its contents have been read.
                    newTable.Dispose();
                }
                else
                {
                    LayerParamInfo paramModel = new LayerParamInfo();
                    //作为table的key值,如果是数字，不带.
                    int keyNumber = -1;
                    // An integer leaf key gets [n] appended directly, even at the root, where the
                    // path is just "[1]".
                    if (int.TryParse(item.Key.ToString(), out keyNumber))
                    {
                        paramModel.Path = path + "[" + item.Key.ToString() + "]";
                    }
                    else if (path != "")
                    {
                        paramModel.Path = path + "." + item.Key.ToString();
                    }
                    else
                    {
                        paramModel.Path = item.Key.ToString();
                    }

                    // The value is stored as its ToString text, so Lua booleans arrive as "True"
                    // or "False".
                    paramModel.Value = item.Value.ToString();

                    // Add throws if a path is already in dicParams, for example from an earlier
                    // call with the same dictionary.
                    dicParams.Add(paramModel.Path, paramModel);
                }
            }
        }

        /// <summary>
        /// 将单刀参数字典转成图层参数字典
        /// </summary>
        /// <param name="layerParams"></param>
        /// <param name="technicRemarks"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public static Dictionary<string, LayerParamInfo> ToSingleLayerParams(this Dictionary<string, LayerParamInfo> layerParams, string technicRemarks, string remark)
        {
            // technicRemarks is colon-separated and needs at least eight fields, read as material,
            // jet, jet size, laser power, gas, thickness, cut type and user define; with fewer
            // fields null is returned.
            var items = technicRemarks.Split(':');
            if (items.Length < 8)
            {
                return null;
            }
            var newParams = layerParams.DeepCopy();
            newParams.ReplaceValue("Remark", remark);
            newParams.ReplaceValue("TechnicRemarks.Material", items[0]);
            newParams.ReplaceValue("TechnicRemarks.Jet", items[1]);
            double jetSize;
            // Jet size and thickness are replaced only when they parse as numbers, after
            // conversion through UnitService.MetricFromSLU with "mm"; otherwise the copied values
            // stay.
            if (double.TryParse(items[2], out jetSize))
            {
                newParams.ReplaceValue("TechnicRemarks.JetSize", UnitService.MetricFromSLU(jetSize, "mm").ToString());
            }
            double thickness;
            if (double.TryParse(items[5], out thickness))
            {
                newParams.ReplaceValue("TechnicRemarks.MaterialThickness", UnitService.MetricFromSLU(thickness, "mm").ToString());
            }
            newParams.ReplaceValue("TechnicRemarks.LaserPower", items[3]);
            newParams.ReplaceValue("TechnicRemarks.Gas", items[4]);
            newParams.ReplaceValue("TechnicRemarks.CutType", items[6]);
            newParams.ReplaceValue("TechnicRemarks.UserDefine", items[7]);

            return newParams;
        }

        public static Window GetOwnerWindow(this Window window)
        {
            bool isFound = false;
            // Returns the first open window that is shown as a dialog while the thread is modal,
            // otherwise MainWindow; the window argument is used only for its dispatcher.
            var windows = Application.Current.Windows;
            // A window opened with ShowDialog keeps that state in Window's private _showingAsDialog field.
            var showingAsDialog = typeof(Window).GetField("_showingAsDialog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            foreach (Window win in windows)
            {
                // The check runs through the dispatcher's Invoke, so the other window is read on
                // the UI thread.
                window.Dispatcher.Invoke(() => isFound = System.Windows.Interop.ComponentDispatcher.IsThreadModal && (bool)showingAsDialog.GetValue(win));
                if (isFound)
                {
                    return win;
                }
            }
            // If not a modal window, return the main window
            return Application.Current.MainWindow;
        }

        /// <summary>
        /// 建立新的默认值参数表
        /// </summary>
        /// <param name="lua"></param>
        /// <param name="listLayerParamdic"></param>
        /// <param name="layerParamIniFilePath"></param>
        /// <param name="layerNames"></param>
        /// <param name="layerCount"></param>
        public static void CreateNewDefaultLayerParamTable(Lua lua, List<Dictionary<string, LayerParamInfo>> listLayerParamdic, string layerParamIniFilePath, string[] layerNames, int layerCount)
        {
            Dictionary<string, LayerParamInfo> dicParams = new Dictionary<string, LayerParamInfo>();

            if (!File.Exists(layerParamIniFilePath))
            {
                throw new FileNotFoundException("LayerParamIniFilePath does not exists.");
            }

            // Backslashes become forward slashes, so the path can sit inside a Lua string literal
            // without escapes.
            var strChunk = "ret=dofile(\"" + layerParamIniFilePath.Replace('\\', '/') + "\")";
            lua.DoString(strChunk, "chunk");
            // The file must return a table that has OneLayerParam and GlobalParam fields.
            LuaTable elementTable = lua.GetTable("ret.OneLayerParam");
            LuaTable globalTable = lua.GetTable("ret.GlobalParam");

            // Builds layerCount-1 ordinary layers from the same OneLayerParam table, named from
            // layerNames, which therefore needs at least layerCount-1 entries. Example: layerCount
            // 4 gives layers 0 to 2, and the global layer gets index 3.
            for (int i = 0; i < layerCount - 1; i++)//最后一个是全局参数
            {
                dicParams = new Dictionary<string, LayerParamInfo>();
                elementTable.ToLayerParam(lua, dicParams);
                //添加额外的信息
                dicParams.ReplaceValue("Index", i.ToString());
                dicParams.ReplaceValue("Name", layerNames[i]);
                dicParams.ReplaceValue("IsUsed", "true");
                listLayerParamdic.Add(dicParams);
            }
            //获取全局参数
            dicParams = new Dictionary<string, LayerParamInfo>();
            globalTable.ToLayerParam(lua, dicParams);
            //添加额外的信息
            dicParams.ReplaceValue("Index", (layerCount - 1).ToString());

            var globalParams = new Dictionary<string, LayerParamInfo>();
            foreach (var item in dicParams)
            {
                // 将其添加到GlobalParam字段下面
                string newKey = "GlobalParam." + item.Key;
                // Only the key gets the prefix; each LayerParamInfo.Path keeps its unprefixed
                // form.
                globalParams.Add(newKey, item.Value);
            }
            //添加额外的信息
            globalParams.ReplaceValue("GlobalParam.Name", Localizer.LS("LayerName.GlobalParams", "全局参数"));//加载新参数
            // The global dictionary is appended last, the position where the list form of
            // ToLuaTableString expects global parameters.
            listLayerParamdic.Add(globalParams);
        }

        public static string GetAppName()
        {
            return System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        }

        /// <summary>
        /// 对界面中绑定字典参数
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="layerParams"></param>
        /// <param name="backupGasIndex"></param>
        public static void SetBinding(this Panel panel, Dictionary<string, LayerParamInfo> layerParams, int backupGasIndex)
        {
            // A TabItem or GroupBox whose content is not a Panel yields null here and is skipped.
            if (panel == null)
            {
                return;
            }
            // Only the direct children are scanned here, and containers are handled by recursion.
            foreach (UIElement ui in panel.Children)
            {
                // A child is bound only when its Uid is a key; every other child is examined as a
                // possible container.
                if (layerParams.ContainsKey(ui.Uid))
                {
                    // The custom text boxes bind their SourceProperty and a plain TextBox binds
                    // Text, all two-way to the entry's Value.
                    MultiUnitTextBox multiUnitTxt = ui as MultiUnitTextBox;
                    if (multiUnitTxt != null)
                    {
                        var bind = new Binding("Value") { Source = layerParams[multiUnitTxt.Uid], Mode = BindingMode.TwoWay };
                        multiUnitTxt.SetBinding(MultiUnitTextBox.SourceProperty, bind);
                        continue;
                    }
                    LaserUnitTextBox laserUnitTxt = ui as LaserUnitTextBox;
                    if (laserUnitTxt != null)
                    {
                        var bind = new Binding("Value") { Source = layerParams[laserUnitTxt.Uid], Mode = BindingMode.TwoWay };
                        laserUnitTxt.SetBinding(LaserUnitTextBox.SourceProperty, bind);
                        continue;
                    }
                    TextBox txt = ui as TextBox;
                    if (txt != null)
                    {
                        var bind = new Binding("Value") { Source = layerParams[txt.Uid], Mode = BindingMode.TwoWay };
                        txt.SetBinding(TextBox.TextProperty, bind);
                        continue;
                    }
                    CheckBox box = ui as CheckBox;
                    if (box != null)
                    {
                        // Only the check box with Uid "Enabled" goes through a
                        // LaserControls.NegateConverter.
                        if (box.Uid == "Enabled")
                        {
                            var converter = new LaserControls.NegateConverter();
                            // No Mode is set, so the binding uses the default mode of IsChecked.
                            var bind = new Binding("Value") { Source = layerParams[box.Uid], Converter = converter };
                            box.SetBinding(CheckBox.IsCheckedProperty, bind);
                        }
                        else
                        {
                            var bind = new Binding("Value") { Source = layerParams[box.Uid] };
                            box.SetBinding(CheckBox.IsCheckedProperty, bind);
                        }
                        continue;
                    }
                    LaserComboBox combox = ui as LaserComboBox;
                    if (combox != null)
                    {
                        // Tag "1" marks a boolean combo box whose SelectedIndex binds straight to
                        // the value with no converter.
                        if (combox.Tag != null && combox.Tag.ToString() == "1")//布尔值
                        {
                            var bind = new Binding("Value") { Source = layerParams[combox.Uid] };
                            combox.SetBinding(LaserComboBox.SelectedIndexProperty, bind);
                        }
                        else
                        {
                            GasIndexConverter converter = new GasIndexConverter();
                            // If the stored index matches no GasIndex in ConfigParam.GasParams,
                            // backupGasIndex is shown instead; the stored value is not changed,
                            // and Convert.ToInt32 throws if it is not numeric.
                            string value = IsUseBackupGas(Convert.ToInt32(layerParams[combox.Uid].Value), ConfigParam.GasParams) ? backupGasIndex.ToString() : layerParams[combox.Uid].Value;
                            var bind = new Binding("Value") { Source = layerParams[combox.Uid], Converter = converter };
                            combox.SetBinding(LaserComboBox.SelectedIndexProperty, bind);
                            // The displayed index is set after binding, using the same converter
                            // on the value chosen above.
                            combox.SelectedIndex = Convert.ToInt32(converter.Convert(value, null, null, null));
                        }
                        continue;
                    }
                    TextBlock block = ui as TextBlock;
                    if (block != null)
                    {
                        if (block.Name == "TBLayerTechnicRemark" || block.Name == "TBLayerTechnicRemarkHigh")
                        {
                            // Empty or whitespace remarks are replaced by the localized "not
                            // filled" text in the parameter itself; for the global Remark, the
                            // list form of ToLuaTableString turns that text back into an empty
                            // string.
                            if (string.IsNullOrEmpty(layerParams[block.Uid].Value.Trim()))//为空
                            {
                                layerParams[block.Uid].Value = Localizer.LS("UI.UnFilled", "未填写");
                            }
                        }
                        var bind = new Binding("Value") { Source = layerParams[block.Uid], Mode = BindingMode.OneWay };
                        block.SetBinding(TextBlock.TextProperty, bind);
                        continue;
                    }
                }
                else
                {
                    var tabControl = ui as TabControl;
                    if (tabControl != null)//TabControl
                    {
                        // Each tab's content is bound only if it is a Panel.
                        foreach (TabItem tabItem in tabControl.Items)
                        {
                            var grid = tabItem.Content as Panel;
                            SetBinding(grid, layerParams, backupGasIndex);
                        }
                    }
                    else
                    {
                        var group = ui as GroupBox;
                        if (group != null)//groupbox
                        {
                            var grid = group.Content as Panel;
                            SetBinding(grid, layerParams, backupGasIndex);
                        }
                        else
                        {
                            var grid = ui as Panel;
                            if (grid != null)
                            {
                                SetBinding(grid, layerParams, backupGasIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 是否使用备用气体
        /// </summary>
        /// <param name="gasIndex"></param>
        /// <returns></returns>
        private static bool IsUseBackupGas(int gasIndex, Dictionary<int, GasParam> gasParams)
        {
            // Returns true when no configured gas has this index, and also when gasParams is
            // empty.
            bool isUseBackup = true;
            foreach (var item in gasParams.Values)
            {
                if (gasIndex == item.GasIndex)
                {
                    isUseBackup = false;
                    break;
                }
            }
            return isUseBackup;
        }
    }
}
