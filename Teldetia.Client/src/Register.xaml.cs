/*
 * Runs a WPF window that registers this machine with the server and keeps local player settings.
 * On load it reads a DES-encrypted XML settings file from the user's application-data folder, or
 * builds new settings if the file is missing or unreadable, and fills the text boxes from it. The
 * registration and TeamViewer buttons copy their inputs on the UI thread and then do the network
 * call and the encrypted file rewrite on a BackgroundWorker. Progress text is posted back to the
 * window's labels through the Dispatcher. _appsettings is the in-memory state that every save
 * serializes.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Teldetia.Client.Server;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Windows.Controls;

namespace Teldetia.Client
{
    public partial class Register : Window
    {
        public delegate void UpdateStatusFile();
        public delegate void StatusDelegate(string status);
        /// <summary>
        /// Each dialog is created once in the constructor and reused, so reopening it starts from
        /// the previous selection.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.OpenFileDialog fileBrowserDialog1;
        public Register()
        {
            try
            {
                InitializeComponent();
                folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
                fileBrowserDialog1 = new System.Windows.Forms.OpenFileDialog();
                fileBrowserDialog1.Filter = "Image Files(*.BMP;*.JPG;*.GIF)|*.BMP;*.JPG;*.GIF";
                // An empty LibraryPath falls back to a "TeldeTia Library" folder under the user's
                // Documents and is saved at once.
                if (Properties.Settings.Default.LibraryPath == "")
                {
                    Properties.Settings.Default.LibraryPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TeldeTia Library";
                    Properties.Settings.Default.Save();
                }
                // The folder has to exist before the registration or TeamViewer handlers open the
                // settings file with FileMode.Create.
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia"))
                {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia");
                }
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Properties.Settings.Default.AppSettings))
                {

                    try
                    {
                        // The file is read through a DES decryptor whose key is the ASCII bytes of
                        // word and whose IV is the ASCII bytes of a fixed literal, then
                        // deserialized as XML; the writers use the same key and IV.
                        using (Stream fStream = File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Properties.Settings.Default.AppSettings, FileMode.Open))
                        {
                            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                            using (CryptoStream cStream = new CryptoStream(fStream, des.CreateDecryptor(Encoding.ASCII.GetBytes(word), Encoding.ASCII.GetBytes("InitVector")), CryptoStreamMode.Read))
                            {
                                XmlSerializer x = new XmlSerializer(typeof(TeldeTiaSettings));
                                _appsettings = (TeldeTiaSettings)x.Deserialize(cStream);
                            }
                        }
                    }
                    catch
                    {
                        // Any failure in opening, decrypting or deserializing lands here with
                        // fresh settings and a new 8-character hashkey; nothing is written back
                        // until a later save.
                        _appsettings = new TeldeTiaSettings()
                        {

                            hashkey = CreatePassword(8),
                            HardwareKey = "",
                            AuthorizationCode = ""
                        };
                    }
                }
                else
                {
                    _appsettings = new TeldeTiaSettings()
                    {

                        hashkey = CreatePassword(8),
                        HardwareKey = "",
                        AuthorizationCode = ""
                    };
                }
                // The text boxes show whatever settings were loaded, so a fresh install shows
                // empty fields apart from the library path.
                txtFolderPath.Text = Properties.Settings.Default.LibraryPath;
                txtTeamViewer.Text = _appsettings.TeamViewerID;
                txtTeampassword.Text = _appsettings.TeamViewerPassword;
                txtusername.Text = _appsettings.userName;
                txtpasswrd.Text = _appsettings.password;
                txtLicKey.Text = _appsettings.AuthorizationCode;
        
                // Once the isRegistred flag has been saved, the register button stays hidden on
                // every later opening of the window.
                if (Properties.Settings.Default.isRegistred)
                    btnRegister.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Settings shared by the constructor, both save paths and SaveSystemInfoToServer; each
        /// save serializes this whole object.
        /// </summary>
        TeldeTiaSettings _appsettings;
        public static string word = "CHANGEME";
        /// <summary>
        /// Each character is drawn by reducing a 4-byte random unsigned value modulo the length of
        /// the character set. For example, a random value of 5 gives index 5, which is 'f'.
        /// </summary>
        private string CreatePassword(int length)
        {
            const string valid = "abcdefghijk=lmnop+q)rstu(vwxy{}<>zABCDEFGHIJKLMNO*PQR&STU^%VW$XY@Z1*234567890";
            StringBuilder res = new StringBuilder();
            using (RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];
                while (0 < length--)
                {
                    rnd.GetBytes(buffer);
                    res.Append(valid[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)valid.Length)]);
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// The lock object is static, so it serializes settings-file writes across all Register
        /// windows, not just this one.
        /// </summary>
        private static object _locker = new object();


        /// <summary>
        /// Text box values are read here on the UI thread, because the worker thread cannot touch
        /// WPF controls.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string lic = txtLicKey.Text;
            string username = txtusername.Text;
            string pasww = txtpasswrd.Text;
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (obj, e1) => RegisterPlayer(lic, username, pasww);
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. The settings and the file change only when the server reports
        /// IsRegistred; otherwise only the server's status text is shown.
        /// </summary>
        private void RegisterPlayer(string licenseKey, string userName, string password)
        {
           
            string hardwareKey = Helper.getUniqueID(string.Empty);
            UpdateStatus("Registering on network");
            PlayerSystemInfoService service = new PlayerSystemInfoService();

            RegistrationStatus registrationStatus = service.RegisterPlayer(hardwareKey, licenseKey, userName, password);

            if (registrationStatus.IsRegistred)
            {
                UpdateStatus("Player registered on network");
                _appsettings.userName = userName;
                _appsettings.password = password;
                _appsettings.HardwareKey = hardwareKey;
                _appsettings.AuthorizationCode = licenseKey;
                // The lock covers only the file rewrite, not the registration call above it.
                // FileMode.Create replaces the previous contents.
                lock (_locker)
                using (Stream fStream = File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Properties.Settings.Default.AppSettings, FileMode.Create))
                {
                    DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                    using (CryptoStream cStream = new CryptoStream(fStream, des.CreateEncryptor(Encoding.ASCII.GetBytes(word), Encoding.ASCII.GetBytes("InitVector")), CryptoStreamMode.Write))
                    {
                        XmlSerializer x = new XmlSerializer(typeof(TeldeTiaSettings));
                        x.Serialize(cStream, _appsettings);

                        Properties.Settings.Default.isRegistred = true;
                        Properties.Settings.Default.Save();
                        // The system-info upload runs while the encrypted file is still open, so
                        // the lock is held across that network call.
                        SaveSystemInfoToServer(hardwareKey, licenseKey, userName, password);
                    }
                }
                UpdateStatus("Registrion Completed");

                
            }
            else
            {
                UpdateStatus(registrationStatus.Status);
            }
          
        }

        /// <summary>
        /// The whole update runs under _locker, so it cannot overlap the registration write. Its
        /// own messages go to the TeamViewer label, but SaveSystemInfoToServer reports through the
        /// registration label.
        /// </summary>
        private void SaveTeamViewer(string teamVier, string password)
        {
            lock (_locker)
            {
                UpdateSTeamViertatus("Updating TeamViewer Info on network");

                _appsettings.TeamViewerID = teamVier;
                _appsettings.TeamViewerPassword = password;
                using (Stream fStream = File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Properties.Settings.Default.AppSettings, FileMode.Create))
                {
                    DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                    using (CryptoStream cStream = new CryptoStream(fStream, des.CreateEncryptor(Encoding.ASCII.GetBytes(word), Encoding.ASCII.GetBytes("InitVector")), CryptoStreamMode.Write))
                    {
                        XmlSerializer x = new XmlSerializer(typeof(TeldeTiaSettings));
                        x.Serialize(cStream, _appsettings);

                        // The upload reuses the credentials and keys stored by a previous
                        // registration, not values typed into the form.
                        SaveSystemInfoToServer(_appsettings.HardwareKey, _appsettings.AuthorizationCode, _appsettings.userName, _appsettings.password);
                    }
                }
                UpdateSTeamViertatus("TeamViewer info updated");
            }
        }

        /// <summary>
        /// The hardware key and credentials come from the parameters, but the TeamViewer fields are
        /// read from _appsettings. Callers must therefore update those fields first.
        /// </summary>
        private void SaveSystemInfoToServer(string hardwarekey, string authcode, string username, string password)
        {

            {
                UpdateStatus("Getting system info");
                PlayerInfo player = new PlayerInfo();
                player.TeamViewerID = _appsettings.TeamViewerID;
                player.TeamVierPassword = _appsettings.TeamViewerPassword;
                // The system information travels as one JSON string inside PlayerInfo.
                player.PlayerSystemInfo = JsonConvert.SerializeObject(Helper.GetSystemInfo());
                UpdateStatus("updating system info to server");

                PlayerSystemInfoService service = new PlayerSystemInfoService();
                service.SavePlayerSystemInfo(hardwarekey, authcode, username, password, player);

                UpdateStatus("system info updated");

            }
        }

        public void SetRegistrationStatus(string status)
        {
            registarionStatus.Text = status;
        }

        public void SetTeamvierStatus(string status)
        {
            teamviewerStatus.Text = status;
        }

        /// <summary>
        /// BeginInvoke queues the label update at Background priority and returns at once, so the
        /// worker never waits for the UI.
        /// </summary>
        private void UpdateStatus(string text)
        {

            registarionStatus.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => SetRegistrationStatus(text)));
        }

        private void UpdateSTeamViertatus(string text)
        {

            teamviewerStatus.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => SetTeamvierStatus(text)));
        }

        /// <summary>
        /// Like the register button, it captures the inputs on the UI thread before handing the
        /// work to a background worker.
        /// </summary>
        private void Button_Click2(object sender, RoutedEventArgs e)
        {
            string teamViewer = txtTeamViewer.Text;
            string teamViewPaswrd = txtTeampassword.Text;
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (obj, e1) => SaveTeamViewer(teamViewer, teamViewPaswrd);
            bgWorker.RunWorkerAsync();

        }

        /// <summary>
        /// It only fills the text box; the path is persisted when Button_Click5 runs.
        /// </summary>
        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.DialogResult folderResult = folderBrowserDialog1.ShowDialog();

            if (folderResult == System.Windows.Forms.DialogResult.OK)
            {
                txtFolderPath.Text = folderBrowserDialog1.SelectedPath;
            }
        }
        private void Button4_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.DialogResult folderResult = fileBrowserDialog1.ShowDialog();

            if (folderResult == System.Windows.Forms.DialogResult.OK)
            {
                txtSplashscreen.Text = fileBrowserDialog1.FileName;

            }
        }

        private void Button_Click5(object sender, RoutedEventArgs e)
        {
            // A trailing backslash is trimmed, so "C:\Lib\" is stored as "C:\Lib".
            Properties.Settings.Default.LibraryPath = txtFolderPath.Text.TrimEnd('\\');
            Properties.Settings.Default.SplashOverride = txtSplashscreen.Text;
            Properties.Settings.Default.Save();
        }
    }
}
