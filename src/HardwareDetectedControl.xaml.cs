/*
 * Shows the hardware-detected instruction and lets the user pick content provider packages. Each
 * chosen file is moved into the content providers folder under its own file name, replacing any
 * file already there with that name.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Empower.Hub.AppResources;
using Brimeto.Empower.Hub.DataObjects;
using UIFramework.WinDesk.Windows;
using Brimeto.Empower.Hub.Util;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// UserControl shown when hardware has been detected, allowing content providers to be installed.
    /// </summary>
    public partial class HardwareDetectedControl : UserControlBase
    {
        #region constructor

        public HardwareDetectedControl() { }

        protected override void InitializeControls()
        {
            InitializeComponent();
        }

        protected override void SetDataContext()
        {
            DataContext = this;
        }

        #endregion

        //--QA Accessor

        public String HardwareDetectedInstruction
        {
            // Formatted with the app name on every read. A resize re-raises it so the binding
            // picks it up.
            get { return String.Format(Strings.HardwareDetectedInstruction, App.AppName); }
        }

        public Boolean InstallProviderButtonVisible
        {
            // Always false, so any element bound to it stays hidden.
            get { return false; }
        }

        //--Event Handling
        protected void FileBrowserButtonClick()
        {
            // Several packages can be chosen at once. A cancelled dialog moves nothing.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = String.Format(Strings.ContentProviderFilter, App.AppName);
            dlg.FilterIndex = 1;
            dlg.Multiselect = true;

            Nullable<Boolean> result = dlg.ShowDialog();
            if (result != null && result == true)
            {
                foreach (String filePath in dlg.FileNames)
                {
                    // The target keeps only the last backslash-separated segment: picking
                    // D:\in\pack.zip moves it to pack.zip inside the content providers folder.
                    String[] filenameElements = filePath.Split('\\');
                    String newFilePath = String.Format("{0}\\{1}", ContentProviderManager.ContentProvidersFolder, filenameElements[filenameElements.Length - 1]);

                    // A package picked from the content providers folder is already in place;
                    // deleting the target would delete the package itself.
                    if (String.Equals(Path.GetFullPath(filePath), Path.GetFullPath(newFilePath), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // An existing file with the same name is deleted so the move can take its
                    // place. If the delete fails, the move below fails too and is logged.
                    if (File.Exists(newFilePath))
                    {
                        try
                        {
                            File.Delete(newFilePath);
                        }
                        catch (IOException ioEx)
                        {
                            Log.ErrorFormat("Unable to delete existing file.\r\n{0}", ioEx);
                        }
                    }

                    try
                    {
                        // Moving the zip from where it was selected to the content providers folder for install.
                        File.Move(filePath, newFilePath);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged per file, and the loop continues with the next
                        // selection.
                        Log.ErrorFormat("Failed to move Content Provider Zip to install location.\r\n{0}", ex);
                    }
                }
            }
        }


        //--Methods

        public override void OnControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnControlSizeChanged(sender, e);
            OnPropertyChanged(nameof(HardwareDetectedInstruction));
        }

    }

}
