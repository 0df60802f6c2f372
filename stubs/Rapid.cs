// Stand-in for the controller's RAPID program interface: symbol search and data access over the
// shared controller model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Dcl.Data;

namespace DRAVEVIO.Robotics.Dcl.Data
{
    public struct SearchPropertiesLimited
    {
        public Rapid.SymbolSearchMethod Method;
        public int Line;
        public int Column;
        public int StackFrame;
        public bool Recursive;
        public bool OnlyUsed;
        public bool AliasEqualToBase;
        public bool EqualInReferenceContext;
        public bool ReadOnly;
        public bool ReadWrite;
        public bool LoopVariable;
        public bool Builtin;
        public bool Installed;
        public bool LocalVisibility;
        public bool GlobalVisibility;
        public SymbolSearchOutput Output;
        public SymbolType Types;
    }

    [Flags]
    public enum SymbolType
    {
        DECL_MODULE = 1,
        DECL_RECORD = 2
    }

    [Flags]
    public enum SymbolSearchOutput
    {
        NAME = 1,
        BUILTIN = 2,
        URL = 4,
        SCOPE = 8
    }
}

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public enum SymbolSearchMethod
    {
        Simple,
        PATTERN_MATCH
    }

    public class TaskInfo
    {
        public TaskInfo(string name)
        {
            Name = name;
            Url = DclBase.ControllerUrl + "/RAPID/" + name;
            Modules = new List<RapidModule>();
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public List<RapidModule> Modules { get; private set; }
    }

    public class RobSymbolDynamic
    {
        public RobSymbolDynamic(string name, string url, SymbolType type)
        {
            Name = name;
            Url = url;
            Type = type;
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public SymbolType Type { get; private set; }
    }

    /// <summary>
    /// A connection to the program interface; unusable once disposed.
    /// </summary>
    public class Rapid : IDisposable
    {
        private bool _disposed;

        public TaskInfo[] Tasks
        {
            get { return ControllerModel.Tasks.ToArray(); }
        }

        /// <summary>
        /// Gets the modules and records inside the block whose type is in Types: only its direct
        /// children unless Recursive. An empty name matches any symbol.
        /// </summary>
        public RobSymbolDynamic[] SearchSymbolsAndGetProperties(
            SearchPropertiesLimited properties, string dataType, string name, string blockUrl)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Rapid");
            }
            List<RobSymbolDynamic> symbols = new List<RobSymbolDynamic>();
            foreach (RapidModule module in ControllerModel.Tasks.SelectMany(t => t.Modules))
            {
                symbols.Add(new RobSymbolDynamic(module.Name, module.Url, SymbolType.DECL_MODULE));
                symbols.AddRange(module.Records.Select(
                    r => new RobSymbolDynamic(r, module.Url + "/" + r, SymbolType.DECL_RECORD)));
            }
            return symbols.FindAll(s =>
                (properties.Types & s.Type) != 0 &&
                (properties.Recursive ?
                    s.Url.StartsWith(blockUrl + "/") :
                    s.Url.Substring(0, s.Url.LastIndexOf('/')) == blockUrl) &&
                (name.Length == 0 ||
                    (properties.Method == SymbolSearchMethod.Simple ?
                        s.Name == name :
                        Regex.IsMatch(s.Name, name)))).ToArray();
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl.Rapid.Logical
{
    public class SymbolInfo
    {
        public SymbolInfo(string name, string url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
    }

    /// <summary>
    /// One data declaration of the controller model; Value is null when it was declared without one.
    /// </summary>
    public class RapidDataInfo
    {
        public RapidDataInfo(string name, string type, string moduleName, bool isArray, string value)
        {
            Name = name;
            Type = type;
            ModuleName = moduleName;
            IsArray = isArray;
            Value = value;
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public string ModuleName { get; private set; }
        public bool IsArray { get; private set; }
        public string Value { get; set; }

        /// <summary>
        /// The top-level items of the value [a,b,...].
        /// </summary>
        public string[] Elements()
        {
            List<string> items = new List<string>();
            int depth = 0;
            int start = 1;
            bool quoted = false;
            for (int i = 1; i < Value.Length - 1; i++)
            {
                char c = Value[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '[')
                {
                    depth++;
                }
                else if (!quoted && c == ']')
                {
                    depth--;
                }
                else if (!quoted && depth == 0 && c == ',')
                {
                    items.Add(Value.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            items.Add(Value.Substring(start, Value.Length - 1 - start).Trim());
            return items.ToArray();
        }

        public void SetElement(int index, string value)
        {
            string[] items = Elements();
            items[index] = value;
            Value = "[" + string.Join(",", items) + "]";
        }
    }

    public class RapidDataInfoCollection : ArrayList
    {
    }

    public class RapidDataBrowser : IDisposable
    {
        /// <summary>
        /// Gets the data declared in the module whose type is type.Name.
        /// </summary>
        public RapidDataInfoCollection GetRapidData(
            string moduleUrl, SymbolInfo type, bool recursive, SymbolSearchMethod method)
        {
            RapidDataInfoCollection data = new RapidDataInfoCollection();
            foreach (RapidModule module in ControllerModel.Tasks.SelectMany(t => t.Modules))
            {
                if (module.Url == moduleUrl)
                {
                    data.AddRange(module.Data.FindAll(d => d.Type == type.Name));
                }
            }
            return data;
        }

        public string ReadCurrentValue(RapidDataInfo data)
        {
            if (data.Value == null)
            {
                throw new GeneralException(data.Name + " has no value");
            }
            return data.Value;
        }

        public void Dispose()
        {
        }
    }
}
