using System;
using System.Linq;
using System.Threading;
using Teldetia.Client.LogManger;
using Teldetia.Client.Managers;
using Teldetia.Client.Server;

namespace Teldetia.Client.Agents
{
    /// <summary>
    /// Downloads the required files that are neither complete nor downloading, through FileServices,
    /// at most two at a time. A finished file is checked (MD5 for content, the layout's stamp for a
    /// layout) and marked complete, or left to download again on the next round.
    /// </summary>
    public class FileDownloadAgent
    {
        public delegate void OnProgress(string status);
        public event OnProgress onProgress;

        private readonly RequiredFileManager _requiredFileManager;
        private readonly Semaphore _fileDownloadLimit = new Semaphore(2, 2);
        private ILogger logger = new Logger(typeof(FileDownloadAgent));

        public FileDownloadAgent(RequiredFileManager requiredFileManager)
        {
            _requiredFileManager = requiredFileManager;
        }

        /// <summary>
        /// Starts the downloads; it blocks while all download slots are taken.
        /// </summary>
        public void DownloadPending(TeldeTiaSettings settings)
        {
            foreach (RequiredFile rf in _requiredFileManager.RequiredFileList.ToList().Where(f => !f.Complete && !f.Downloading))
            {
                rf.Downloading = true;
                logger.LogInfoMessage("FileDownloadAgent - downloading " + rf.location);
                FileServices fileServices = new FileServices();
                fileServices.FileDownloadLimit = _fileDownloadLimit;
                fileServices.OnComplete += FileDownloaded;
                fileServices.GetFile(settings.HardwareKey, settings.AuthorizationCode, rf.ContentID, (int)rf.Type, rf.location,
                    Properties.Settings.Default.LibraryPath + "\\" + rf.SavedAs, settings.token);
            }
        }

        private void FileDownloaded(int fileId, int type, string path, FileServices fileservice)
        {
            try
            {
                RequiredFile rf = _requiredFileManager.GetRequiredFile(fileId, (PlaylistContentType)type);
                string md5 = rf.Type == PlaylistContentType.Content ? _requiredFileManager.CalcMD5(rf.SavedAs) : _requiredFileManager.CalcLayoutMD5(rf.SavedAs);
                if (string.Equals(md5, rf.MD5, StringComparison.OrdinalIgnoreCase))
                {
                    _requiredFileManager.MarkComplete(fileId, rf.Type, md5);
                }
                else
                {
                    logger.LogWarningMessage("FileDownloadAgent - " + path + " does not match its checksum, it is downloaded again");
                    _requiredFileManager.MarkIncompleteMakeDowlaodble(fileId, rf.Type);
                }
                _requiredFileManager.WriteRequiredFiles();
            }
            catch (Exception ex)
            {
                logger.LogException("FileDownloadAgent - unable to check " + path, ex);
            }
            onProgress?.Invoke(string.Format("{0} files downloading, {1} waiting", _requiredFileManager.FilesDownloading, _requiredFileManager.FilesPendingDownloads));
        }
    }
}
