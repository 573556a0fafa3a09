using System;

using Agilent.SA.GPSA;
using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.SA.InstInterfaces;
using Agilent.Sa.SystemBase;

namespace Agilent.SA.Rlbc
{
    class RlbcMainForm : ApplicationFormBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public RlbcMainForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Starts the RLBCApplication under the name "RLC" only after the base load has
            // finished.
            this.Start<RLBCApplication>("RLC");
        }
        /// <summary>
        /// Create application code. 
        /// Use type specific constructors.
        /// </summary>
        protected override void CreateView()
        {
            // Create theAppView using type-specific constructors.
            _theAppView = new RLBCApplicationDisplay(InstrumentStyle.Parallel, _theApp);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "RlbcMainForm";
        }
        #endregion
    }
    
    class RlbcAppMain : ApplicationMainBase
    {
        /// <summary>
        /// Windows Forms needs a single threaded apartment on the main thread for clipboard, drag
        /// and drop and COM based controls.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Startup is handed to the shared base with this entry type and form type;
            // RlbcMainForm.OnLoad then starts the application.
            DoMain<RlbcAppMain, RlbcMainForm>(args);
        }
    }
}
