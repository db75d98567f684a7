using System.Windows;

namespace EMapCamCoverage
{
      /// <summary>
      /// Interaction logic for App.xaml
      /// </summary>
      public partial class App : Application
      {
            private void Application_Startup(object sender, StartupEventArgs e)
            {
                  bool fromDesigner = false;
                  int numberOfChannels = 0;
                  string loadedEMapFilename = string.Empty;
                  bool isNewMap = false;
                  bool isNewServer = false;
                  string mapUID = string.Empty;
                  bool isModified = false;

                  Utilities.RestoreBackupAttempted = false;
                  // The window count is not used for exit during the welcome dialog, so closing it
                  // does not end the app; exit is by explicit Shutdown until the main window
                  // exists.
                  ShutdownMode = ShutdownMode.OnExplicitShutdown;

                  WelcomeDialogBox welcomeDialog = new WelcomeDialogBox();

                  if (welcomeDialog != null)
                  {
                        if (!welcomeDialog.IsEmapExiting)
                        {
                              if (welcomeDialog.ShowDialog() == true)
                              {
                                    isNewMap = welcomeDialog.IsNewMap;
                                    isNewServer = welcomeDialog.IsNewServer;
                                    mapUID = welcomeDialog.MapUID;
                                    isModified = welcomeDialog.HasServerInfoChanged;
                                    // From here closing the main window ends the application.
                                    ShutdownMode = ShutdownMode.OnMainWindowClose;
                                    // fromDesigner, numberOfChannels and loadedEMapFilename are
                                    // passed with their initial values.
                                    MainWindow mainWindow = new MainWindow(isNewMap, isNewServer, mapUID, fromDesigner, numberOfChannels, loadedEMapFilename, isModified);
                                    Current.MainWindow = mainWindow;
                                    mainWindow.Show();
                              }
                              else
                              {
                                    Shutdown(-1);
                              }
                        }
                        else
                        {
                              Shutdown(-1);
                        }
                  }
            }
      }
}
