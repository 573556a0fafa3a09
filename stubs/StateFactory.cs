// Stand-in for the instrument host framework: the state factories that create a mode's
// parameters, and the manager that registers them in a data dictionary.
using System;
using System.Collections.Generic;
using System.Reflection;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    /// <summary>
    /// A factory keeps its parameters in its own fields; the manager finds them there.
    /// </summary>
    public abstract class StateFactoryBase
    {
        static readonly List<KeyValuePair<string, IDataObject>> _scpiCommands = new List<KeyValuePair<string, IDataObject>>();

        protected StateFactoryBase() : this("") { }

        protected StateFactoryBase(string name)
        {
            FactoryName = name;
        }

        public string FactoryName { get; private set; }

        /// <summary>
        /// The SCPI headers bound to parameters, in the order they were bound; the SCPI
        /// dispatcher serves them.
        /// </summary>
        public static IList<KeyValuePair<string, IDataObject>> ScpiCommands { get { return _scpiCommands; } }

        protected void SetScpiCommand(IDataObject parameter, string scpiCommand)
        {
            lock (_scpiCommands)
            {
                _scpiCommands.RemoveAll(b => b.Key == scpiCommand);
                _scpiCommands.Add(new KeyValuePair<string, IDataObject>(scpiCommand, parameter));
            }
        }
    }

    /// <summary>
    /// Registers in a dictionary every data object that a factory holds in its fields (of its
    /// own class and its bases, public or not), under the object's Key.
    /// </summary>
    public class StateFactoryManager : IDisposable
    {
        readonly IDataDictionary _dictionary;

        public StateFactoryManager(IDataDictionary dictionary) : this(dictionary, null) { }

        public StateFactoryManager(IDataDictionary dictionary, object scpiExtender)
        {
            _dictionary = dictionary;
        }

        /// <summary>
        /// With replace set, a key already in the dictionary takes the factory's object;
        /// otherwise the object already there stays.
        /// </summary>
        public void Add(StateFactoryBase factory, bool replace)
        {
            for (Type t = factory.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    IDataObject data = f.GetValue(factory) as IDataObject;
                    if (data == null || string.IsNullOrEmpty(data.Key))
                        continue;
                    if (replace || !_dictionary.Contains(data.Key))
                        _dictionary.Add(data.Key, data);
                }
            }
        }

        public void Dispose() { }
    }
}
