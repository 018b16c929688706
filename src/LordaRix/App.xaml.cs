using LordaRix.Utilities;
using System;
using System.Windows;

namespace LordaRix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Parser parser = new Parser();
                // Parsing the command-line arguments is the only startup work done in this method.
                parser.ParseArguments(e.Args);

                //jesli bez error window to wymus wyjscie dla bezpieczenstwa
                //moze byc ze w stanie zawieszenia bedzie to wystepowalo
                if (!ErrorWindow.IsErrorWindowVisible)
                    Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // After an exception, Environment.Exit is skipped, so the process keeps running.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
