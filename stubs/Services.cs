// Stand-in for the instrument host framework: its service provider and the message service
// (error queue, advisory line and status line).
using System;
using System.Collections.Generic;
using Keysight.Ccl.Api;

namespace Agilent.SA.InstInterfaces
{
    public interface IMessageService
    {
        void PostErrorMsg(ScpiStatusNumber status, string message);
        void PostErrorMsgGuiOnly(ScpiStatusNumber status, string message);
        void PostAdvisoryMsg(string message);
        void ClearAdvisoryMsg(string message);
        void GetStatusLineItems(out object[] items);
        event EventHandler MessageLineChanged;
        event EventHandler StatusLineChanged;
    }

    /// <summary>
    /// The host's services by interface. The host registers them at start; a test may register
    /// its own.
    /// </summary>
    public static class InstrumentServiceProvider
    {
        static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        static InstrumentServiceProvider()
        {
            Register<IMessageService>(new MessageService());
        }

        public static void Register<T>(T service) where T : class
        {
            lock (_services)
                _services[typeof(T)] = service;
        }

        public static T GetService<T>() where T : class
        {
            object service;
            lock (_services)
                _services.TryGetValue(typeof(T), out service);
            return service as T;
        }
    }

    /// <summary>
    /// Errors go to the SCPI error queue and the message line; an advisory goes to the message
    /// line only. The status line holds the conditions the host reports.
    /// </summary>
    public class MessageService : IMessageService
    {
        readonly Queue<KeyValuePair<int, string>> _errors = new Queue<KeyValuePair<int, string>>();
        readonly List<object> _statusItems = new List<object>();

        public string MessageLine { get; private set; }
        public event EventHandler MessageLineChanged;
        public event EventHandler StatusLineChanged;

        public void PostErrorMsg(ScpiStatusNumber status, string message)
        {
            lock (_errors)
                _errors.Enqueue(new KeyValuePair<int, string>((int)status, message));
            SetMessageLine(message);
        }

        public void PostErrorMsgGuiOnly(ScpiStatusNumber status, string message)
        {
            SetMessageLine(message);
        }

        public void PostAdvisoryMsg(string message)
        {
            SetMessageLine(message);
        }

        public void ClearAdvisoryMsg(string message)
        {
            if (MessageLine == message)
                SetMessageLine(null);
        }

        /// <summary>The oldest error as SCPI answers it, "0,\"No error\"" when there is none.</summary>
        public string NextError()
        {
            lock (_errors)
            {
                if (_errors.Count == 0)
                    return "+0,\"No error\"";
                KeyValuePair<int, string> e = _errors.Dequeue();
                return e.Key + ",\"" + e.Value + "\"";
            }
        }

        public void ClearErrors()
        {
            lock (_errors)
                _errors.Clear();
        }

        public void GetStatusLineItems(out object[] items)
        {
            lock (_statusItems)
                items = _statusItems.ToArray();
        }

        /// <summary>Adds a condition to the status line, or removes it.</summary>
        public void SetStatusItem(object item, bool present)
        {
            lock (_statusItems)
            {
                _statusItems.Remove(item);
                if (present)
                    _statusItems.Add(item);
            }
            if (StatusLineChanged != null)
                StatusLineChanged(this, EventArgs.Empty);
        }

        void SetMessageLine(string message)
        {
            MessageLine = message;
            if (MessageLineChanged != null)
                MessageLineChanged(this, EventArgs.Empty);
        }
    }
}

namespace Agilent.SA.InstInterfaces
{
    using System.IO;
    using System.Linq;
    using Agilent.SA.GPSA;
    using Keysight.SA.Data;

    public interface IStateManager
    {
        void Preset(PresetType type);
        void SaveState(int register, string extension);
        bool RecallState(int register, string extension);
        void SaveLastState();
    }

    /// <summary>
    /// Presets, saves and recalls the dictionaries the host registered with it. A state is one
    /// file per register, "State&lt;n&gt;&lt;extension&gt;" in the state folder, holding a
    /// "key=value" line for each parameter value (array elements as "key[i]=value").
    /// </summary>
    public class StateManager : IStateManager
    {
        readonly List<DataDictionary> _dictionaries = new List<DataDictionary>();

        public StateManager(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; private set; }

        public void AddDictionary(DataDictionary dictionary)
        {
            _dictionaries.Add(dictionary);
        }

        /// <summary>The running application's preset, which the host sets at start.</summary>
        public Action<PresetType> PresetHandler { get; set; }

        public void Preset(PresetType type)
        {
            if (PresetHandler != null)
                PresetHandler(type);
            else
                PresetDictionaries();
        }

        /// <summary>Puts every parameter of the registered dictionaries back to its default.</summary>
        public void PresetDictionaries()
        {
            foreach (DataDictionary d in _dictionaries)
                d.Preset();
        }

        public void SaveState(int register, string extension)
        {
            Directory.CreateDirectory(Folder);
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, IParameter> p in Parameters())
                lines.Add(p.Key + "=" + Convert.ToString(p.Value.Value, System.Globalization.CultureInfo.InvariantCulture));
            File.WriteAllLines(FileName(register, extension), lines);
        }

        public bool RecallState(int register, string extension)
        {
            string file = FileName(register, extension);
            if (!File.Exists(file))
                return false;
            Dictionary<string, IParameter> parameters = Parameters().GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value);
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                IParameter p;
                if (eq > 0 && parameters.TryGetValue(line.Substring(0, eq), out p) && !(p.Value is Keysight.Ccl.Api.UI.ListValue))
                {
                    try
                    {
                        p.Value = line.Substring(eq + 1);
                    }
                    catch (Exception)
                    {
                        // A value the parameter no longer takes keeps the present one.
                    }
                }
            }
            return true;
        }

        /// <summary>Saves the present state as the one the instrument powers on with.</summary>
        public void SaveLastState()
        {
            SaveState(0, ".laststate");
        }

        string FileName(int register, string extension)
        {
            return Path.Combine(Folder, "State" + register + extension);
        }

        IEnumerable<KeyValuePair<string, IParameter>> Parameters()
        {
            foreach (DataDictionary d in _dictionaries)
            {
                foreach (KeyValuePair<string, object> entry in d)
                {
                    IParameter p = entry.Value as IParameter;
                    if (p != null)
                        yield return new KeyValuePair<string, IParameter>(entry.Key, p);
                    IParameterArray a = entry.Value as IParameterArray;
                    if (a != null)
                        for (int i = 0; i < a.Size; i++)
                            yield return new KeyValuePair<string, IParameter>(entry.Key + "[" + i + "]", a[i]);
                }
            }
        }
    }
}

namespace Agilent.SA.Application
{
    public interface IApplicationInfo
    {
        int ApplicationID { get; }
        string ScpiName { get; }
    }
}

namespace Agilent.SA.InstInterfaces
{
    using System.Collections;
    using Agilent.SA.Application;
    using Agilent.SA.Types;

    public class ApplicationInfo : IApplicationInfo
    {
        public ApplicationInfo(int id, string name, string scpiName)
        {
            ApplicationID = id;
            Name = name;
            ScpiName = scpiName;
        }

        public int ApplicationID { get; private set; }
        public string Name { get; private set; }
        public string ScpiName { get; private set; }
    }

    public interface IApplicationContainer
    {
        IDictionary Catalog { get; }
        object CurrentApplication { get; }
        IApplicationInfo CurrentApplicationInfo { get; }
        string GetApplicationName(string scpiName);
        void LoadApplication(string name);
    }

    /// <summary>
    /// The applications (modes) the host has, by name, and the one running: the host's own swept
    /// analyzer mode SA and the applications started on it. Loading another one stops the
    /// running mode and starts that one; a name the catalog lacks posts an error.
    /// </summary>
    public class ApplicationContainer : IApplicationContainer
    {
        readonly Hashtable _catalog = new Hashtable();
        readonly Hashtable _instances = new Hashtable();
        string _current;

        public ApplicationContainer()
        {
            _catalog["SA"] = new ApplicationInfo(1, "SA", "SA");
        }

        public IDictionary Catalog { get { return _catalog; } }
        public object CurrentApplication { get { return _current == null ? null : _instances[_current]; } }
        public IApplicationInfo CurrentApplicationInfo { get { return _current == null ? null : (IApplicationInfo)_catalog[_current]; } }

        public void Register(ApplicationInfo info, object application)
        {
            _catalog[info.Name] = info;
            _instances[info.Name] = application;
            if (_current == null)
                _current = info.Name;
        }

        public string GetApplicationName(string scpiName)
        {
            foreach (ApplicationInfo info in _catalog.Values)
                if (string.Equals(info.ScpiName, scpiName, StringComparison.OrdinalIgnoreCase))
                    return info.Name;
            return null;
        }

        public void LoadApplication(string name)
        {
            if (!_catalog.ContainsKey(name))
                InstrumentServiceProvider.GetService<IMessageService>().PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.ExecutionError, "No such mode: " + name);
            else if (name != _current)
            {
                Agilent.SA.GPSA.GPSAApplication leaving = CurrentApplication as Agilent.SA.GPSA.GPSAApplication;
                _current = name;
                if (leaving != null)
                    leaving.Stop();
                Agilent.SA.GPSA.GPSAApplication entering = CurrentApplication as Agilent.SA.GPSA.GPSAApplication;
                if (entering != null)
                    entering.Start();
            }
        }
    }

    public interface IGpibService
    {
        bool Is8560CompatibilityMode { get; set; }
    }

    /// <summary>The GPIB settings of the instrument.</summary>
    public class GpibService : IGpibService
    {
        public bool Is8560CompatibilityMode { get; set; }
    }

    /// <summary>A condition on the status line.</summary>
    public class MessageOrStatusItem
    {
        public MessageOrStatusItem(Enum id, StatusEntryType severity)
        {
            Id = id;
            Severity = severity;
        }

        public Enum Id { get; private set; }
        public StatusEntryType Severity { get; private set; }
    }
}
