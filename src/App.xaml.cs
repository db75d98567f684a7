/*
 * Chooses how the program starts. With the single argument "-internal" it shows the internal
 * planning dialog, and otherwise the welcome dialog. On confirmation it copies that dialog's
 * choices into local values and opens the main window with them. Cancelling either dialog, or a
 * welcome dialog that reports it is exiting, ends the program with exit code -1, and the shutdown
 * mode stays explicit until the main window exists.
 */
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
                  // With WPF's default mode, closing the first dialog would end the application
                  // before the main window opens; explicit mode keeps it alive until Shutdown is
                  // called.
                  ShutdownMode = ShutdownMode.OnExplicitShutdown;

                  // Both starts end here once their dialog is confirmed.
                  void showMainWindow()
                  {
                        // From here on, closing the main window ends the program.
                        ShutdownMode = ShutdownMode.OnMainWindowClose;
                        // The welcome path passes fromDesigner, numberOfChannels and
                        // loadedEMapFilename with their initial values; "-internal" sets them.
                        MainWindow mainWindow = new MainWindow(isNewMap, isNewServer, mapUID, fromDesigner, numberOfChannels, loadedEMapFilename, isModified);
                        Current.MainWindow = mainWindow;
                        mainWindow.Show();
                  }

                  // "-internal" opens the internal planning dialog instead of the welcome dialog:
                  // a new map with a chosen number of channels, or a saved E-map file.
                  if (e.Args.Length == 1 && e.Args[0] == "-internal")
                  {
                        // Built the same way InternalPlanning builds its saved folder, so both
                        // refer to one directory.
                        Utilities.SavedDataFilePath = System.Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.EMAP_MAIN_FOLDER + Utilities.SAVEDFILE_DIRECTORY + "\\";
                        InternalPlanning internalPlanning = new InternalPlanning();
                        if (internalPlanning.ShowDialog() == true)
                        {
                              fromDesigner = true;
                              isNewMap = internalPlanning.IsNewMap;
                              numberOfChannels = internalPlanning.NumberOfChannels;
                              loadedEMapFilename = internalPlanning.LoadedEMapFilePath;
                              showMainWindow();
                        }
                        else
                        {
                              Shutdown(-1);
                        }
                        // Returning here keeps the welcome dialog from also being created after
                        // the internal path.
                        return;
                  }

                  WelcomeDialogBox welcomeDialog = new WelcomeDialogBox();

                  if (welcomeDialog != null)
                  {
                        // IsEmapExiting is read before ShowDialog; when it is set, the dialog is
                        // never shown and the program exits.
                        if (!welcomeDialog.IsEmapExiting)
                        {
                              if (welcomeDialog.ShowDialog() == true)
                              {
                                    isNewMap = welcomeDialog.IsNewMap;
                                    isNewServer = welcomeDialog.IsNewServer;
                                    mapUID = welcomeDialog.MapUID;
                                    isModified = welcomeDialog.HasServerInfoChanged;
                                    showMainWindow();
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
