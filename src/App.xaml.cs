/*
 * Keeps the first command-line argument in application property "archivo", empty when absent.
 */
using System.Windows;

namespace Esquemas2{
    public partial class App : Application {

        private void Application_Startup(object sender, StartupEventArgs e){
            try{ this.Properties["archivo"] = e.Args[0];}
            catch { this.Properties["archivo"] = ""; }
        }
    }
}
