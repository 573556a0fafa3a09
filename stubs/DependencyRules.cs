// Stand-in for the instrument host framework: the dependency-rule resolver. Each rule watches a
// data object (or a parameter array) and names its superior rules; the resolver knows rules by
// their class's simple name.
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Common.DR
{
    public abstract class DependencyInfo
    {
        readonly List<string> _superiors;
        internal readonly List<string> Inferiors = new List<string>();
        protected internal DependencyResolver _dependencyResolver;

        protected DependencyInfo(Type[] superiors)
            : this(superiors == null ? new string[0] : superiors.Select(t => t.Name).ToArray())
        {
        }

        protected DependencyInfo(string[] superiorNames)
        {
            _superiors = new List<string>(superiorNames ?? new string[0]);
        }

        public string Name { get { return GetType().Name; } }

        /// <summary>Set once the rule has been adjusted in the current pass.</summary>
        public bool Visited { get; set; }

        internal IEnumerable<string> Superiors { get { return _superiors; } }

        /// <summary>Runs on the rule whose object changed first in a pass.</summary>
        public virtual void FirstChange() { }

        /// <summary>Runs on a rule when one of its superiors changed in the pass.</summary>
        public virtual void Adjust() { }

        internal virtual void Connect() { }
        internal virtual void Disconnect() { }

        public static Type[] GenerateMergedSuperiors(Type[] a, Type[] b)
        {
            return (a ?? new Type[0]).Concat(b ?? new Type[0]).Distinct().ToArray();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A rule that watches one data object. Its ValueChanged (and, once connected, DataTouched)
    /// starts a resolve pass with this rule as the instigator.
    /// </summary>
    public class DataObjDepInfo : DependencyInfo
    {
        protected IDataObject _externalObj;
        protected IDataDictionary _data;
        bool _touched;
        bool _connected;

        public DataObjDepInfo(IDataObject dataObject, Type[] superiors) : base(superiors)
        {
            _externalObj = dataObject;
        }

        public DataObjDepInfo(IDataObject dataObject, string[] superiorNames) : base(superiorNames)
        {
            _externalObj = dataObject;
        }

        public DataObjDepInfo(IDataObject dataObject, IDataDictionary data, Type[] superiors) : base(superiors)
        {
            _externalObj = dataObject;
            _data = data;
        }

        public DataObjDepInfo(IDataObject dataObject, IDataDictionary data, Type[] superiors, Type[] inferiors) : base(superiors)
        {
            _externalObj = dataObject;
            _data = data;
            if (inferiors != null)
                Inferiors.AddRange(inferiors.Select(t => t.Name));
        }

        public object ExternalObject { get { return _externalObj; } }

        /// <summary>Makes a write of the same value start a pass too.</summary>
        public void ConnectDataTouchedEvent()
        {
            bool connected = _connected;
            Disconnect();
            _touched = true;
            if (connected)
                Connect();
        }

        public virtual void OnChanged(object sender, EventArgs e)
        {
            if (_dependencyResolver != null)
                _dependencyResolver.ObjectChanged(this, FirstChange);
        }

        void Changed(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }

        internal override void Connect()
        {
            if (_connected || _externalObj == null)
                return;
            _connected = true;
            if (_touched)
                _externalObj.DataTouched += Changed;
            else
                _externalObj.ValueChanged += Changed;
        }

        internal override void Disconnect()
        {
            if (!_connected)
                return;
            _connected = false;
            _externalObj.ValueChanged -= Changed;
            _externalObj.DataTouched -= Changed;
        }
    }

    /// <summary>
    /// A rule that watches every element of a parameter array: ElementChanged runs for each
    /// element change, and ElementFirstChanged when that change starts a pass.
    /// </summary>
    public class ParameterArrayDepInfo : DependencyInfo
    {
        protected IParameterArray _externalObj;
        protected IDataDictionary _data;
        bool _touched;
        readonly List<KeyValuePair<IParameter, EventHandler>> _handlers = new List<KeyValuePair<IParameter, EventHandler>>();

        public ParameterArrayDepInfo(IParameterArray array) : base(new Type[0])
        {
            _externalObj = array;
        }

        public ParameterArrayDepInfo(IParameterArray array, IDataDictionary data, Type[] superiors) : base(superiors)
        {
            _externalObj = array;
            _data = data;
        }

        public IParameterArray ExternalObject { get { return _externalObj; } }

        public virtual void ElementFirstChanged(int indexThatChanged) { }

        public virtual void ElementChanged(int indexThatChanged) { }

        public void ConnectDataTouchedEvent()
        {
            bool connected = _handlers.Count > 0;
            DisconnectEvents();
            _touched = true;
            if (connected)
                Connect();
        }

        public void DisconnectEvents()
        {
            foreach (KeyValuePair<IParameter, EventHandler> h in _handlers)
            {
                h.Key.ValueChanged -= h.Value;
                h.Key.DataTouched -= h.Value;
            }
            _handlers.Clear();
        }

        void OnElement(int index)
        {
            ElementChanged(index);
            if (_dependencyResolver != null)
                _dependencyResolver.ObjectChanged(this, () => ElementFirstChanged(index));
        }

        internal override void Connect()
        {
            if (_handlers.Count > 0 || _externalObj == null)
                return;
            for (int i = 0; i < _externalObj.Size; i++)
            {
                int index = i;
                IParameter element = _externalObj[i];
                EventHandler handler = (s, e) => OnElement(index);
                if (_touched)
                    element.DataTouched += handler;
                else
                    element.ValueChanged += handler;
                _handlers.Add(new KeyValuePair<IParameter, EventHandler>(element, handler));
            }
        }

        internal override void Disconnect()
        {
            DisconnectEvents();
        }
    }

    /// <summary>
    /// Holds the rules. A change of a watched object outside a pass starts one: the rule becomes
    /// the Instigator and runs its first-change callback, then every rule with a superior that
    /// took part in the pass is adjusted, superiors first. A rule whose object changes during the
    /// pass takes part too. A rule that clears Visited in its Adjust is adjusted again in a
    /// second round.
    /// </summary>
    public class DependencyResolver
    {
        readonly List<DependencyInfo> _rules = new List<DependencyInfo>();
        HashSet<string> _changed;

        public DependencyInfo Instigator { get; private set; }

        /// <summary>
        /// Held for a whole pass, so a change from another thread waits for the pass to end; the
        /// measurement sets it to its state lock, which its sweeps hold.
        /// </summary>
        public object SyncRoot { get; set; } = new object();

        public void Add(DependencyInfo info)
        {
            lock (SyncRoot)
                _rules.Add(info);
            info._dependencyResolver = this;
            info.Connect();
        }

        public void Remove(string name)
        {
            lock (SyncRoot)
            {
                foreach (DependencyInfo info in _rules.Where(r => r.Name == name).ToList())
                {
                    info.Disconnect();
                    _rules.Remove(info);
                }
            }
        }

        public DependencyInfo GetDependencyInfo(string name)
        {
            return _rules.FirstOrDefault(r => r.Name == name);
        }

        internal void ObjectChanged(DependencyInfo rule, Action firstChange)
        {
            lock (SyncRoot)
                Resolve(rule, firstChange);
        }

        void Resolve(DependencyInfo rule, Action firstChange)
        {
            if (!_rules.Contains(rule))
                return;
            if (_changed != null)
            {
                _changed.Add(rule.Name);
                return;
            }
            _changed = new HashSet<string> { rule.Name };
            Instigator = rule;
            try
            {
                foreach (DependencyInfo r in _rules)
                    r.Visited = false;
                rule.Visited = true;
                firstChange();
                List<DependencyInfo> ordered = Ordered();
                for (int round = 0; round < 2; round++)
                {
                    foreach (DependencyInfo r in ordered)
                    {
                        if (r.Visited || !SuperiorsOf(r).Any(_changed.Contains))
                            continue;
                        r.Visited = true;
                        _changed.Add(r.Name);
                        r.Adjust();
                    }
                }
            }
            finally
            {
                Instigator = null;
                _changed = null;
            }
        }

        IEnumerable<string> SuperiorsOf(DependencyInfo rule)
        {
            return rule.Superiors.Concat(_rules.Where(r => r.Inferiors.Contains(rule.Name)).Select(r => r.Name));
        }

        /// <summary>
        /// The rules with each one after its superiors; otherwise in the order they were added.
        /// </summary>
        List<DependencyInfo> Ordered()
        {
            List<DependencyInfo> result = new List<DependencyInfo>();
            HashSet<DependencyInfo> placed = new HashSet<DependencyInfo>();
            HashSet<DependencyInfo> visiting = new HashSet<DependencyInfo>();
            foreach (DependencyInfo r in _rules)
                Place(r, result, placed, visiting);
            return result;
        }

        void Place(DependencyInfo rule, List<DependencyInfo> result, HashSet<DependencyInfo> placed, HashSet<DependencyInfo> visiting)
        {
            if (placed.Contains(rule) || !visiting.Add(rule))
                return;
            foreach (string s in SuperiorsOf(rule))
                foreach (DependencyInfo sup in _rules.Where(r => r.Name == s))
                    Place(sup, result, placed, visiting);
            placed.Add(rule);
            result.Add(rule);
        }
    }
}
