/*
 * Entry point that exits early when RunningInstance returns false, initializes shared resources,
 * runs the WPF App until it shuts down and then releases those resources.
 */
using System;
using System.Configuration.Install;
using System.Windows;

namespace ValvoLio
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                if (!Ralsario.ProcessMessage.RunningInstance("Braratia Display"))
                {
                    return;
                }
                Exception ex = GlobalObject.InitResources();
                if (ex != null)
                {
                    // InitResources reports failure as a returned exception; rethrowing routes it
                    // to the catch below, which shows its message unless it is exactly "Service
                    // error".
                    throw ex;
                }

                App app = new App();
                app.InitializeComponent();
                app.Run();
                GlobalObject.ReleaseResources();                
            }
            catch(Exception exp)
            {
                if(exp.Message!= "Service error")
                MessageBox.Show(exp.Message);
            }            
        }
    }
}
