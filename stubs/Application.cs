// Stand-in for the instrument host framework: the base of a swept-analyzer application (mode),
// its life cycle, and the host's start of an application.
using System;
using System.Collections;
using System.IO;
using Agilent.SA.GPSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.ScpiServer;
using Agilent.SA.Utils;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    public interface IApplication
    {
        IMeasurement CurrentMeasurement { get; }
    }

    /// <summary>
    /// The host's start of an application: it registers the host services, creates the
    /// application and runs its life cycle in the order the application's overrides need (mode
    /// parameters before the measurement, the measurement before its rules and events), then
    /// starts it and, where it supports legacy GPIB, initializes that.
    /// </summary>
    public static class ApplicationHost
    {
        static int _nextId = 2;

        public static TApp Create<TApp>(string name) where TApp : GPSAApplication, new()
        {
            RegisterServices();
            TApp app = new TApp();
            ApplicationInfo info = new ApplicationInfo(_nextId++, name, name);
            app.Initialize(info);
            ((ApplicationContainer)InstrumentServiceProvider.GetService<IApplicationContainer>()).Register(info, app);
            return app;
        }

        /// <summary>Starts an application that Create made.</summary>
        public static void Run(GPSAApplication app)
        {
            app.Start();
        }

        public static TApp Start<TApp>(string name) where TApp : GPSAApplication, new()
        {
            TApp app = Create<TApp>(name);
            Run(app);
            return app;
        }

        static void RegisterServices()
        {
            if (InstrumentServiceProvider.GetService<IScpiServer>() == null)
            {
                Agilent.SA.ScpiServer.ScpiServer server = new Agilent.SA.ScpiServer.ScpiServer();
                InstrumentServiceProvider.Register<IScpiServer>(server);
                server.StartSocket();
            }
            if (InstrumentServiceProvider.GetService<IApplicationContainer>() == null)
                InstrumentServiceProvider.Register<IApplicationContainer>(new ApplicationContainer());
            if (InstrumentServiceProvider.GetService<IGpibService>() == null)
                InstrumentServiceProvider.Register<IGpibService>(new GpibService());
            if (InstrumentServiceProvider.GetService<IStateManager>() == null)
                InstrumentServiceProvider.Register<IStateManager>(new StateManager(Path.Combine(SaveRecallHelper.GetPersonalFolder(), "InstrumentHost", "state")));
        }
    }
}

namespace Agilent.SA.GPSA
{
    using Agilent.SA.Application;

    /// <summary>
    /// A swept-analyzer application: its own data dictionary (the parent of its measurement's),
    /// the host's capabilities in m_db, and one GPSA measurement.
    /// </summary>
    public class GPSAApplication : IApplication, IDisposable
    {
        readonly DataDictionary _dictionary = new DataDictionary(null);
        protected Type[] m_measList;
        protected GPSAMeasurement m_GPSAMeasurement;
        protected Hashtable m_db = new Hashtable();
        protected object _scpiExtender;
        string _ponFile;

        public GPSAApplication()
        {
            // The RF input of the stand-in instrument takes both couplings.
            m_db["RFInputDCCoupling"] = true;
            m_db["RFInputACCoupling"] = true;
        }

        public string ApplicationName { get; set; }
        public int HelpContext { get; set; }
        public IApplicationInfo ApplicationInfo { get; private set; }
        public IDataDictionary DataDictionary { get { return _dictionary; } }
        public IMeasurement CurrentMeasurement { get { return m_GPSAMeasurement; } }
        public virtual bool SupportsLegacyGPIB { get { return false; } }

        /// <summary>The life cycle up to a running measurement, in the order its steps build on each other.</summary>
        internal void Initialize(IApplicationInfo info)
        {
            GetPlatformInformation();
            InitializeGlobalParameters();
            InitializeModeSetup();
            Initialize(info, "SA");
            InitializeEvents();
            LoadPonPersistents();
            RecallPonPersistents();
        }

        internal void Start()
        {
            DoStart();
            if (SupportsLegacyGPIB)
                LegacyGPIBInitialize();
        }

        /// <summary>Leaves the mode: legacy GPIB first, then the mode's stop; then the GPIB port serves SCPI again.</summary>
        internal void Stop()
        {
            if (SupportsLegacyGPIB)
                LegacyGPIBUninitialize();
            DoStop();
            if (SupportsLegacyGPIB)
                InstrumentServiceProvider.GetService<IScpiServer>().GpibHook.Disable();
        }

        protected virtual bool SupportsNfe()
        {
            return true;
        }

        protected virtual void GetPlatformInformation()
        {
            _dictionary.Add("PlatformDatabase", GPSAMeasurement.CreatePlatformDatabase());
        }

        protected virtual void InitializeGlobalParameters() { }

        protected virtual void InitializeModeSetup() { }

        /// <summary>Creates the measurement, registers its state and its SCPI, and lets the application change its rules.</summary>
        public virtual void Initialize(IApplicationInfo appInfo, string measName)
        {
            ApplicationInfo = appInfo;
            AddGpsaMeasurement(false);
            StateManager states = InstrumentServiceProvider.GetService<IStateManager>() as StateManager;
            if (states != null)
            {
                states.AddDictionary(_dictionary);
                states.AddDictionary((DataDictionary)m_GPSAMeasurement.DataDictionary);
                states.PresetHandler = t => Preset(true);
            }
            Agilent.SA.ScpiServer.ScpiServer scpi = InstrumentServiceProvider.GetService<IScpiServer>() as Agilent.SA.ScpiServer.ScpiServer;
            if (scpi != null)
                scpi.Attach(m_GPSAMeasurement);
            OnCustomizeDeps(this, EventArgs.Empty);
        }

        protected virtual void AddGpsaMeasurement(bool xScaleEnabled)
        {
            m_GPSAMeasurement = new GPSAMeasurement(_dictionary);
        }

        protected virtual void OnCustomizeDeps(object sender, EventArgs e) { }

        protected virtual void InitializeEvents() { }

        /// <summary>Notes the power-on file of the mode, if one was saved.</summary>
        public virtual void LoadPonPersistents()
        {
            string file = Path.Combine(SaveRecallHelper.GetStateDefaultDirectory(ApplicationInfo.ScpiName), SaveRecallHelper.PonPersistentFile);
            _ponFile = File.Exists(file) ? file : null;
        }

        /// <summary>Takes the persistent settings back from the power-on file.</summary>
        protected virtual void RecallPonPersistents()
        {
            if (_ponFile == null)
                return;
            foreach (string line in File.ReadAllLines(_ponFile))
            {
                int eq = line.IndexOf('=');
                IParameter p = eq > 0 ? _dictionary.SafeGet<IParameter>(line.Substring(0, eq)) : null;
                if (p != null && (p.SaveRecallType & Keysight.SA.Data.SaveRecallType.Persistent) != 0)
                    p.Value = line.Substring(eq + 1);
            }
        }

        /// <summary>Starts measuring.</summary>
        protected virtual void DoStart()
        {
            m_GPSAMeasurement.InitiateMeasurement();
        }

        protected virtual void DoStop()
        {
            m_GPSAMeasurement.Abort();
        }

        /// <summary>Puts the application's and the measurement's parameters back to their defaults.</summary>
        public virtual void Preset(bool ieee)
        {
            StateManager states = InstrumentServiceProvider.GetService<IStateManager>() as StateManager;
            if (states != null)
                states.PresetDictionaries();
            else
            {
                _dictionary.Preset();
                ((DataDictionary)m_GPSAMeasurement.DataDictionary).Preset();
            }
        }

        public virtual void LegacyGPIBInitialize() { }

        public virtual void LegacyGPIBUninitialize() { }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && m_GPSAMeasurement != null)
                m_GPSAMeasurement.Abort();
        }
    }
}
