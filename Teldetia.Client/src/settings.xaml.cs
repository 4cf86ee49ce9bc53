/*
 * Backs the settings window. The constructor makes sure a default library path and an AppData
 * TeldeTia folder exist. It then loads TeldeTiaSettings from a DES-encrypted XML file named by
 * Properties.Settings.Default.AppSettings, or starts fresh settings if that fails. Button_Click3
 * writes plain values to Properties.Settings and the credential object back to the same file,
 * using the same key and IV so the constructor can read it again. Other handlers pick a folder or
 * image, open MainWindow, or exit the process when the window closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;
using Teldetia.Client.Server;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Forms;

namespace Teldetia.Client
{
    /// <summary>
    /// Interaction logic for settings.xaml
    /// </summary>

    public partial class TeldeTiaSetting
    {
        private static object _locker = new object();

        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.OpenFileDialog fileBrowserDialog1;
        private TeldeTiaSettings _appsettings;
        /// <summary>
        /// Used as the DES key by both load and save. Changing it makes an existing file
        /// undecryptable, which the constructor treats as having no saved settings.
        /// </summary>
        public static string word = "KEY_HERE";
        public TeldeTiaSetting()
        {
            try
            {

                // Creates the txt controls filled below, so it must run first.
                InitializeComponent();

                folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
                fileBrowserDialog1 = new System.Windows.Forms.OpenFileDialog();
                // Limits the picker to BMP, JPG and GIF. The chosen path goes into
                // txtSplashscreen.
                fileBrowserDialog1.Filter = "Image Files(*.BMP;*.JPG;*.GIF)|*.BMP;*.JPG;*.GIF";

                // An empty LibraryPath gets a default folder under the user's Personal folder. It
                // is saved at once but not created on disk here.
                if (Teldetia.Client.Properties.Settings.Default.LibraryPath == "")
                {

                    Teldetia.Client.Properties.Settings.Default.LibraryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\TeldeTia Library";
                    Teldetia.Client.Properties.Settings.Default.Save();
                }

                // Creating the folder here lets the FileMode.Create call in Button_Click3 succeed,
                // since that call does not create missing directories.
                if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TeldeTia"))
                {
                    System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TeldeTia");

                }
                if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TeldeTia\" + Teldetia.Client.Properties.Settings.Default.AppSettings))
                {
                    try
                    {
                        // Data flows from the file through DES decryption into XmlSerializer.
                        using (FileStream fStream = File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TeldeTia\" + Teldetia.Client.Properties.Settings.Default.AppSettings, FileMode.Open))
                        {
                            // Read in the encrypted source file and a key

                            // Create a DES decryptor from the DES instance. 
                            DESCryptoServiceProvider desDecrypt = new DESCryptoServiceProvider();
                            // Create crypto stream set to read and do a 
                            // DES decryption transform on incoming bytes.
                            using (CryptoStream cStreamw = new CryptoStream(fStream, desDecrypt.CreateDecryptor(Encoding.ASCII.GetBytes(word),
                        Encoding.ASCII.GetBytes("InitVector")), CryptoStreamMode.Read))
                            {

                                // Create a serializer and Deserialize the object from the crypto stream.  
                                XmlSerializer deserializer = new XmlSerializer(typeof(TeldeTiaSettings));
                                _appsettings = (TeldeTiaSettings)deserializer.Deserialize(cStreamw);
                            }
                        }
                    }
                    catch { _appsettings = new TeldeTiaSettings { hashkey = CreatePassword(8), HardwareKey = "", AuthorizationCode = "" }; }
                }
                else
                {

                    _appsettings = new TeldeTiaSettings { hashkey = CreatePassword(8), HardwareKey = "", AuthorizationCode = "" };

                }
                    txtAuthKey.Text = _appsettings.AuthorizationCode;


               txtFolderPath.Text = Teldetia.Client.Properties.Settings.Default.LibraryPath;
                txtServerAdress.Text = Teldetia.Client.Properties.Settings.Default.ClientServer;
                txtUserName.Text = _appsettings.userName;

                txtSplashscreen.Text = Teldetia.Client.Properties.Settings.Default.SplashOverride;

                txtPassword.Text = _appsettings.password;
                // Shows the current result of Helper.getUniqueID rather than the stored
                // HardwareKey.
                txtHardwareKey.Text = Helper.getUniqueID(string.Empty);

            }
            catch (Exception ex)
            {
                // Failures are only traced, so the window stays open with whatever fields were
                // filled before the error.
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Appends one character per iteration, chosen by a cryptographic random 32-bit value
        /// modulo the 77-character alphabet. For example, a value of 100 gives 100 % 77 = 23, which
        /// picks 'u'. A length of zero or less returns "".
        /// </summary>
        static string CreatePassword(int length)
        {
            const string valid = "abcdefghijk=lmnop+q)rstu(vwxy{}<>zABCDEFGHIJKLMNO*PQR&STU^%VW$XY@Z1*234567890";
            StringBuilder res = new StringBuilder();
            using (RandomNumberGenerator rnd = RandomNumberGenerator.Create())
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

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult result2 = folderBrowserDialog1.ShowDialog();
            if (result2 == System.Windows.Forms.DialogResult.OK)
            {
                txtFolderPath.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            DialogResult result2 = fileBrowserDialog1.ShowDialog();
            if (result2 == System.Windows.Forms.DialogResult.OK)
            {
                txtSplashscreen.Text = fileBrowserDialog1.FileName;
            }
        }
        /// <summary>
        /// Ends the whole process with exit code 1 whenever this window closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) //WPF
        {
            Environment.Exit(1);
        }
        private void Button_Click3(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stored without trailing backslashes, so C:\Lib\ is saved as C:\Lib.
                Teldetia.Client.Properties.Settings.Default.LibraryPath = txtFolderPath.Text.TrimEnd('\\');
                Teldetia.Client.Properties.Settings.Default.ClientServer = txtServerAdress.Text;
                Teldetia.Client.Properties.Settings.Default.SplashOverride = txtSplashscreen.Text;
                Teldetia.Client.Properties.Settings.Default.Save();
                _appsettings.userName = txtUserName.Text;
                _appsettings.password = txtPassword.Text;
                // Recomputed at save time, so edits typed into txtHardwareKey are never stored.
                _appsettings.HardwareKey = Helper.getUniqueID(string.Empty);
                _appsettings.AuthorizationCode = txtAuthKey.Text;
                _appsettings.TeamViewerID=txtTeamViewerID.Text;
                _appsettings.TeamViewerPassword=txtTeamViewerPassword.Text;
                // FileMode.Create overwrites any existing file. The nested usings dispose the
                // CryptoStream first, which writes the final padded block before the file closes.
                using (FileStream fStream = File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TeldeTia\" + Teldetia.Client.Properties.Settings.Default.AppSettings, FileMode.Create))
                {
                    // Create a DES encryptor from the DES instance. 
                    DESCryptoServiceProvider desEncrypt = new DESCryptoServiceProvider();
                    // Create crypto stream set to write and do a 
                    // DES encryption transform on outgoing bytes.
                    using (CryptoStream cStreamw = new CryptoStream(fStream, desEncrypt.CreateEncryptor(Encoding.ASCII.GetBytes(word),
                        Encoding.ASCII.GetBytes("InitVector")), CryptoStreamMode.Write))
                    {


                        // Create a serializer and Serialize the object to the crypto stream.  
                        XmlSerializer serializerw = new XmlSerializer(typeof(TeldeTiaSettings));
                        serializerw.Serialize(cStreamw, _appsettings);
                    }
                }

            }
            catch (Exception ex)
            {
                // Properties.Settings may already be saved at this point even if writing the
                // encrypted file failed.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Packs the two text boxes and a JSON snapshot of Helper.GetSystemInfo into a PlayerInfo.
        /// It passes that, with the given credentials, to PlayerSystemInfoService.
        /// </summary>
        private void SaveSystemInfoToServer(string hardwarekey, string authcode, string username, string password)
        {
            PlayerInfo player=new PlayerInfo();

            player.TeamViewerID = txtTeamViewerID.Text; ;
            player.TeamVierPassword = txtTeamViewerPassword.Text;
            player.PlayerSystemInfo = JsonConvert.SerializeObject(Helper.GetSystemInfo());

            PlayerSystemInfoService playerSystemInfo=new PlayerSystemInfoService();
            playerSystemInfo.SavePlayerSystemInfo(hardwarekey,authcode, username, password, player);

        }

        private void Button_Click4(object sender, RoutedEventArgs e)
        {

            // Hide does not raise Closing, so Window_Closing does not exit the process while
            // MainWindow is shown.
            this.Hide();
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
        } 
    }

    public class PlayerInfo
    {
        public string TeamViewerID { get; set; }
        public string TeamVierPassword { get; set; }
        public string PlayerSystemInfo { get; set; }
    }

    /// <summary>
    /// Serialized to XML through its public read/write properties. The settings window persists it,
    /// and ChangeTrackerAgent reads credentials from it and updates token through UpdateToken.
    /// </summary>
    public class TeldeTiaSettings
    {
        private string _authorizationCode;
        private string _HardwareKey;
        private string _TeamViewerID;
        private string _TeamViewerPassword;
        private string _hashkey;
        private string _userName;
        private string _password;
        private string _token;
        private string _licenseKey;
        private string _playerKey;
        private bool _isActive;
        public string AuthorizationCode
        {
            get { return _authorizationCode; }
            set { _authorizationCode = value; }
        }
        public string HardwareKey
        {
            get { return _HardwareKey; }
            set { _HardwareKey = value; }
        }
        public string TeamViewerID
        {
            get { return _TeamViewerID; }
            set { _TeamViewerID = value; }
        }
        public string TeamViewerPassword
        {
            get { return _TeamViewerPassword; }
            set { _TeamViewerPassword = value; }
        }
        public string hashkey
        {
            get { return _hashkey; }
            set { _hashkey = value; }
        }
        public string userName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }
        public string token
        {
            get { return _token; }
            set { _token = value; }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set { _licenseKey = value; }
        }
        public string PlayerKey
        {
            get { return _playerKey; }
            set { _playerKey = value; }
        }
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Only writes through this method take the lock. Direct reads and assignments of token do
        /// not.
        /// </summary>
        public void UpdateToken(string Token)
        {
            lock (_locker)
            {
                token = Token;
            }
        }
        /// <summary>
        /// Static, so one lock is shared by every TeldeTiaSettings instance.
        /// </summary>
        public static object _locker = new object();
    }
}
