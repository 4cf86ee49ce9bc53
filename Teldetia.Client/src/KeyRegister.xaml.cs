/*
 * A registration window that prepares the local folders, loads saved settings from a DES-encrypted
 * XML file if one exists, and shows the machine's unique ID. It then polls the token service on a
 * separate thread, every ten seconds, until the ID is reported active. Once it is, the window
 * writes the returned license and player keys back to the encrypted file, marks the app as
 * registered in user settings, sends system info to the server and shuts the application down ten
 * seconds later. Status text reaches the UI only through UpdateStatus, which hands it to the
 * dispatcher so the polling thread can report progress.
 */
using System;
using System.Text;
using System.Windows;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Teldetia.Client.Server;
using System.IO;
using Newtonsoft.Json;
using System.Threading;

namespace Teldetia.Client
{
	/// <summary>
	/// Interaction logic for KeyRegister.xaml
	/// </summary>
	public partial class KeyRegister : Window
	{
		/// <summary>
		/// Assigned on every path through the constructor, then updated by SaveToLocal on the
		/// polling thread.
		/// </summary>
		private TeldeTiaSettings _appsettings;
		Teldetia.Client.LogManger.ILogger logger = new Teldetia.Client.LogManger.Logger(typeof(KeyRegister));
		/// <summary>
		/// Provides the DES key bytes for both reading and writing the settings file. Changing it
		/// makes existing files unreadable, which the constructor then treats as empty settings.
		/// </summary>
		public static string word = "KEY_HERE";
		public KeyRegister()
		{
			InitializeComponent();
			logger.LogError("Checking library path");
			// An empty LibraryPath is replaced by a TeldeTia Library path under the user's
			// Documents and saved. Only the setting is written here; the folder itself is not
			// created.
			if (Properties.Settings.Default.LibraryPath == "")
			{
				logger.LogError("Creating library path");
				Properties.Settings.Default.LibraryPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TeldeTia Library";
				Properties.Settings.Default.Save();
			}
			logger.LogError("Checking application path");
			// SaveToLocal writes into this AppData folder, and File.Open with FileMode.Create
			// would throw DirectoryNotFoundException if the folder were missing.
			if (!Directory.Exists((Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia")))
			{
				logger.LogError("Creating application path");
				Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia");
			}
			if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Properties.Settings.Default.AppSettings))
			{
				try
				{
					logger.LogError("Creating application files");
					using (FileStream fs = File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Properties.Settings.Default.AppSettings, FileMode.Open))
					{
						DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
						// Decrypts with the same key and IV bytes that SaveToLocal encrypts with,
						// then deserializes the XML. Any failure, including a corrupt file, falls
						// back to empty HardwareKey and AuthorizationCode.
						using (CryptoStream cs = new CryptoStream(fs, DES.CreateDecryptor(System.Text.Encoding.ASCII.GetBytes(word), System.Text.Encoding.ASCII.GetBytes("InitVector")), CryptoStreamMode.Read))
						{
							XmlSerializer serializer = new XmlSerializer(typeof(TeldeTiaSettings));
							_appsettings = (TeldeTiaSettings)serializer.Deserialize(cs);
						}
					}
				}
				catch
				{
					_appsettings = new TeldeTiaSettings { HardwareKey = "", AuthorizationCode = "" };
				}
			}
			else
			{
				_appsettings = new TeldeTiaSettings { HardwareKey = "", AuthorizationCode = "" };
			}
			// playerKeyCheck repeats this call with the same argument, so the displayed ID and the
			// confirmed ID come from identical input.
			var ret = Helper.getUniqueID(string.Empty);
			this.UpdateStatus(ret);
			// Polling runs off the UI thread so the waits and blocking service calls don't freeze
			// the window. As a foreground thread, it keeps the process alive until it ends.
			Thread thr = new Thread(playerKeyCheck);
			thr.Start();
		}

		/// <summary>
		/// Waits ten seconds and asks KeyConfirmation about the ID. While the token is inactive, it
		/// retries by calling itself, one nested call per attempt. On success it saves the keys,
		/// reports, sends system info and starts the delayed shutdown.
		/// </summary>
		public void playerKeyCheck()
		{
			Thread.Sleep(10000);
			var ret = Helper.getUniqueID(string.Empty);
			var service = new TokenService();
			var token = service.KeyConfirmation(ret);
			if (!token.IsActive)
			{
				playerKeyCheck();
				return;
			}
			else
			{
                SaveToLocal(token);

            }
            // This line is reached only through the active branch, because the inactive branch
            // returns right after its nested call.
            this.UpdateStatus("Successfuly Connected");
			// _appsettings already holds the player and license keys that SaveToLocal just copied
			// from the token.
			SaveSystemInfoToServer(_appsettings.PlayerKey, _appsettings.LicenseKey);
			Thread thr = new Thread(playerappkill);
			thr.Start();
		}
		public void playerappkill()
		{
			// Leaves ten seconds for the final status text to be seen before the application shuts
			// down.
			Thread.Sleep(10000);
            App.Current.Shutdown();
        }


        /// <summary>
        /// Copies the keys and active flag from the token into _appsettings, then overwrites the
        /// settings file with the encrypted XML; FileMode.Create truncates any existing file. Also
        /// records registration and the primary screen size in user settings.
        /// </summary>
        public void SaveToLocal(CreateReturnDTO token)
        {
            logger.LogError("start file writig in local mechine");
            _appsettings.LicenseKey = token.LicenseKey;
            _appsettings.PlayerKey = token.PlayerKey;
            _appsettings.IsActive = token.IsActive;
            using (FileStream fs = File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Properties.Settings.Default.AppSettings, FileMode.Create))
            {
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                using (CryptoStream cs = new CryptoStream(fs, DES.CreateEncryptor(System.Text.Encoding.ASCII.GetBytes(word), System.Text.Encoding.ASCII.GetBytes("InitVector")), CryptoStreamMode.Write))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(TeldeTiaSettings));
                    serializer.Serialize(cs, _appsettings);
                    Properties.Settings.Default.isRegistred = true;
                    // Reads the primary screen size from SystemParameters in device-independent
                    // units.
                    Properties.Settings.Default.ScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                    Properties.Settings.Default.ScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
                    Properties.Settings.Default.Save();
                }
                logger.LogError("license details saved in loca mechine");
            }
        }

        /// <summary>
        /// Builds a PlayerInfo from the stored TeamViewer fields and a JSON snapshot of
        /// Helper.GetSystemInfo. It passes this, with the two keys and the stored user name and
        /// password, to SavePlayerSystemInfo, updating the status text around each step.
        /// </summary>
        private void SaveSystemInfoToServer(string hardwarekey, string authcode)
		{
			this.UpdateStatus("Getting system details");
			PlayerInfo playerInfo = new PlayerInfo();
			playerInfo.TeamViewerID = _appsettings.TeamViewerID;
			playerInfo.TeamVierPassword = _appsettings.TeamViewerPassword;
			playerInfo.PlayerSystemInfo = JsonConvert.SerializeObject(Helper.GetSystemInfo());
			this.UpdateStatus("updating system info to server");
			PlayerSystemInfoService playerSystemService = new PlayerSystemInfoService();
			playerSystemService.SavePlayerSystemInfo(hardwarekey, authcode, _appsettings.userName, _appsettings.password, playerInfo);
			this.UpdateStatus("system info updated");
		}

		public void SetRegistrationStatus(string status)
		{
			this.PlayerKey.Text = status;
		}

		/// <summary>
		/// Queues SetRegistrationStatus on the text box's dispatcher at Background priority, so any
		/// thread can call it, and it returns without waiting for the text to change.
		/// </summary>
		void UpdateStatus(string text)
		{
			this.PlayerKey.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => SetRegistrationStatus(text)));
		}
	}
}
