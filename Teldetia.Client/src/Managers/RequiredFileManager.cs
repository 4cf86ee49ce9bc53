/*
 * Tracks which library files the player needs and whether each one on disk is complete, keyed by
 * content ID plus content type. Setting TempRequiredFiles merges a new list from the server into
 * RequiredFileList: stale entries are dropped, and new or changed ones are added and checked
 * against the file on disk. Content files are checked by an MD5 of their bytes; layout files are
 * checked by the PlayerTimeStamp read from their JSON. The Mark methods update entries as
 * downloads progress, and IsValidLayout checks a layout and every library file it refers to. The
 * list is saved to and loaded from an XML file under application data. Every public method shares
 * the static _locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teldetia.Client.LogManger;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using Teldetia.Client.Models;
using Newtonsoft.Json;

namespace Teldetia.Client.Managers
{
    public class RequiredFileManager
    {
        /// <summary>
        /// Static, so one lock covers every instance. The public methods nest calls to each other
        /// under it, which works because Monitor locks are re-entrant.
        /// </summary>
        private static readonly object _locker = new object();
        public static string word = "<placeholder-word>";

        /// <summary>
        /// A public field, so XmlSerializer writes and reads it. Each entry is unique by the pair
        /// ContentID and Type, because SetRequiredFiles replaces entries instead of adding
        /// duplicates.
        /// </summary>
        public List<RequiredFile> RequiredFileList;
        /// <summary>
        /// Holds the raw list last assigned through TempRequiredFiles, which only SetRequiredFiles
        /// reads.
        /// </summary>
        private List<RequiredFile> _requiredFiles;

        /// <summary>
        /// Get-only, so it is not serialized. Example: with one entry downloading, one complete and
        /// one in neither state, this returns 1.
        /// </summary>
        public int FilesDownloading
        {
            get
            {
                lock (_locker)
                {
                    int value = 0;
                    foreach (RequiredFile rf in RequiredFileList)
                    {
                        if (rf.Downloading)
                            value++;
                    }
                    return value;
                }
            }
        }

        /// <summary>
        /// Counts entries that are neither downloading nor complete. For the same three entries it
        /// also returns 1.
        /// </summary>
        public int FilesPendingDownloads
        {
            get
            {
                lock (_locker)
                {
                    int value = 0;
                    foreach (RequiredFile rf in RequiredFileList)
                    {
                        if ((!rf.Downloading) && (!rf.Complete))
                            value++;
                    }
                    return value;
                }
            }
        }

        private ILogger logger = new Logger(typeof(RequiredFileManager));
        public RequiredFileManager()
        {
            RequiredFileList = new List<RequiredFile>();
        }

        /// <summary>
        /// Re-checks every entry against the library folder. A matching file becomes complete. A
        /// missing file becomes incomplete and downloadable. A mismatched file becomes incomplete
        /// and downloadable and is also deleted. Each Mark call takes the lock itself, while the
        /// loop runs without it. The Mark calls change only entry fields, not the list, so the
        /// enumeration stays valid.
        /// </summary>
        public void Regenerate()
        {
            foreach (RequiredFile rf in RequiredFileList)
            {
                if (File.Exists(Properties.Settings.Default.LibraryPath + "\\" + rf.SavedAs))
                {
                    // get its md5
                    string RealMd5 = "";
                    // Playlist entries are compared with CalcLayoutMD5, which returns the layout's
                    // timestamp rather than a hash, so their MD5 field is expected to hold that
                    // timestamp.
                    if (rf.Type == PlaylistContentType.Content)
                        RealMd5 = CalcMD5(rf.SavedAs);
                    else
                        RealMd5 = CalcLayoutMD5(rf.SavedAs);

                    if (rf.MD5 != RealMd5)
                    {
                        MarkIncompleteMakeDowlaodble(rf.ContentID, rf.Type);
                        try
                        {
                            // Any failure to delete is ignored. The entry has already been made
                            // downloadable, so a later download replaces the file.
                            File.Delete(Properties.Settings.Default.LibraryPath + "\\" + rf.SavedAs);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        MarkComplete(rf.ContentID, rf.Type, RealMd5);
                    }
                }
                else
                {
                    MarkIncompleteMakeDowlaodble(rf.ContentID, rf.Type);
                }
            }
        }

        //When a new RequiredFile list is set, we compare it to the current one
        //Entries no longer required are removed from the internal list
        //New or changed entries are added, marked complete if the file on disk matches
        private void SetRequiredFiles()
        {
            //Remove entries that are no longer required
            foreach (RequiredFile file in RequiredFileList.ToList())
            {
               // The loop works over a ToList copy, because removing items from a List while
               // enumerating it with foreach throws InvalidOperationException.
               if ( !_requiredFiles.Where(existingRf => existingRf.ContentID == file.ContentID && existingRf.Type == file.Type).Any())
                {
                    //No longer required, remove from internal list
                    RequiredFileList.Remove(file);
                }
            }

            //Now add new ones
            foreach ( RequiredFile rfFromTemp in _requiredFiles )
            {
                // A new object is built instead of reusing the incoming one, so the download state
                // always starts as not downloading and not complete.
                RequiredFile rfO = new RequiredFile();
                rfO.Type = rfFromTemp.Type;
                rfO.IsActive = rfFromTemp.IsActive;

                rfO.Downloading = false;
                rfO.Complete = false;
                rfO.LastChecked = DateTime.Now;

                if (rfO.Type == PlaylistContentType.Content)
                {
                    // For content, the server path is kept in location and only its file name
                    // becomes SavedAs, so every library lookup uses the bare name.
                    rfO.ContentID = rfFromTemp.ContentID;
                    rfO.location = rfFromTemp.SavedAs;
                    rfO.SavedAs = Path.GetFileName(rfFromTemp.SavedAs);
                }
                else if (rfO.Type == PlaylistContentType.Playlist)
                {
                    // Playlists are stored under their ID, so ContentID 42 becomes "42.xlf".
                    // Entries of any other type are skipped.
                    rfO.ContentID = rfFromTemp.ContentID;
                    rfO.location = rfFromTemp.ContentID + ".xlf";
                    rfO.SavedAs = rfFromTemp.ContentID + ".xlf";
                }
                else
                    continue;

                rfO.MD5 = rfFromTemp.MD5;
                rfO.Size = rfFromTemp.Size;

                logger.LogInfoMessage("RequiredFiles - SetRequiredFiles--Building required file node for " + rfO.ContentID.ToString());

                //See if which already exists in our list
                bool isDuplicate = false;
                // If the incoming list repeats an ID and type, the later item is matched against
                // the one added earlier in this same loop.
                if (RequiredFileList.Where(existingRf => existingRf.ContentID == rfO.ContentID && existingRf.Type == rfO.Type).Any())
                {
                    RequiredFile existingRF = RequiredFileList.Where(existingRf => existingRf.ContentID == rfO.ContentID && existingRf.Type == rfO.Type).FirstOrDefault();
                    //It exists, but is it the same?
                    if (existingRF.MD5 == rfO.MD5 || existingRF.Downloading)
                        isDuplicate = true;
                    else
                        RequiredFileList.Remove(existingRF);
                }

                if (isDuplicate)
                {
                    logger.LogInfoMessage("RequiredFiles - SetRequiredFiles--Duplicate file detected, ignoring. FileId = " + rfO.ContentID);
                }
                else
                {
                    //Confirm if the file exists in the folder and has the correct MD5 value
                    if (File.Exists(Properties.Settings.Default.LibraryPath + "\\" + rfO.SavedAs))
                    {
                        // get its md5
                        string RealMd5 = "";
                        if (rfO.Type == PlaylistContentType.Content)
                            RealMd5 = CalcMD5(rfO.SavedAs);
                        else
                            RealMd5 = CalcLayoutMD5(rfO.SavedAs);

                        // A mismatch leaves Complete false, so the entry counts in
                        // FilesPendingDownloads.
                        if (rfO.MD5 != RealMd5)
                        {
                            logger.LogInfoMessage("RequiredFiles - SetRequiredFiles--MD5 different for existing file: " + rfO.SavedAs);
                        }
                        else
                        {
                            //The file must exist and the MD5 matches, so this file is complete
                            rfO.Complete = true;
                        }
                    }

                    //Add it to our required files (RequiredFileList) - New / Updated
                    RequiredFileList.Add(rfO);
                }
            }
        }

        public List<RequiredFile> TempRequiredFiles
        {
      
            // Set-only, so it is not serialized. The value must not be null, because the merge
            // loop enumerates it.
            set
            {
                lock (_locker)
                {
                    _requiredFiles = value;
                    SetRequiredFiles();       
                }
            }
        }

        /// <summary>
        /// Returns the first entry matching both ID and type, and throws FileNotFoundException when
        /// there is none instead of returning null.
        /// </summary>
        public RequiredFile GetRequiredFile(int id, PlaylistContentType fileType)
        {
            lock (_locker)
            {
                foreach (RequiredFile rf in RequiredFileList)
                {
                    if ((rf.ContentID == id) && (rf.Type == fileType))
                        return rf;
                }
                throw new FileNotFoundException("No required file found with ID: " + id + " and type" + fileType);
            }
        }

        /// <summary>
        /// location must equal SavedAs exactly, with case counted, so a full path does not match a
        /// content entry.
        /// </summary>
        public RequiredFile GetRequiredFile(string location)
        {
            lock (_locker)
            {
                foreach (RequiredFile rf in RequiredFileList)
                {
                    if (rf.SavedAs == location)
                        return rf;
                }
                throw new FileNotFoundException("No required file found with Path: " + location);
            }
        }

        /// <summary>
        /// Sets only the first matching entry. Clearing Downloading moves it out of
        /// FilesDownloading. An unknown ID does nothing.
        /// </summary>
        public void MarkComplete(int id, PlaylistContentType fileType, string md5)
        {
            lock (_locker)
            {
                for (int i = 0; i < RequiredFileList.Count; i++)
                {
                    if ((RequiredFileList[i].ContentID == id) && (RequiredFileList[i].Type == fileType))
                    {
                        RequiredFileList[i].Complete = true;
                        RequiredFileList[i].Downloading = false;
                        RequiredFileList[i].MD5 = md5;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves Downloading as it is, so an entry whose download is running still counts as
        /// downloading and not as pending.
        /// </summary>
        public void MarkIncomplete(int id, PlaylistContentType fileType)
        {
            lock (_locker)
            {
                for (int i = 0; i < RequiredFileList.Count; i++)
                {
                    if ((RequiredFileList[i].ContentID == id) && (RequiredFileList[i].Type == fileType))
                    {
                        RequiredFileList[i].Complete = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears both flags, so the entry counts in FilesPendingDownloads and becomes eligible for
        /// download again.
        /// </summary>
        public void MarkIncompleteMakeDowlaodble(int id, PlaylistContentType fileType)
        {
            lock (_locker)
            {
                for (int i = 0; i < RequiredFileList.Count; i++)
                {
                    if ((RequiredFileList[i].ContentID == id) && (RequiredFileList[i].Type == fileType))
                    {
                        RequiredFileList[i].Complete = false;
                        RequiredFileList[i].Downloading = false;
                        break;
                    }
                }
            }
        }

        //Save our current required files to disk
        public void WriteRequiredFiles()
        {
            lock (_locker)
            {
                try
                {
                    // StreamWriter overwrites any earlier file. A missing folder or any serializer
                    // error is logged, not thrown.
                    using (StreamWriter writer = new StreamWriter
                        (System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\TeldeTia\" + Properties.Settings.Default.RequiredFilesFile))
                    {
                        var serializer = new XmlSerializer(typeof(RequiredFileManager));
                        serializer.Serialize(writer, this);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogException(
                    "RequiredFiles - WriteRequiredFiles-Unable to write RequiredFiles to disk because" + ex.Message,  ex);
                }
            }
        }

        //Loads our saved required files from disk
        public static RequiredFileManager LoadFromDisk()
        {
            lock (_locker)
            {         
                using (FileStream stream = File.Open(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\TeldeTia\" + Properties.Settings.Default.RequiredFilesFile, FileMode.Open))
                {
                    // With DTDs prohibited, a document that contains one makes the reader throw an
                    // XmlException, and no external resources are resolved.
                    XmlReaderSettings readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(stream, readerSettings))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(RequiredFileManager));
                        return (RequiredFileManager)serializer.Deserialize(xmlReader);
                    }
                }
            }
        }

        //This function will calculate the MD5 of a file
        public string CalcMD5(string path)
        {
            lock (_locker)
            {
                try
                {
                    using (var stream = new FileStream(Properties.Settings.Default.LibraryPath + "\\" + path, FileMode.Open, FileAccess.Read))
                    {
                        return Hashes.MD5(stream);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogException("CalcMD5 -Unable to calc the MD5 because: " + ex.Message, ex);
                    return "0";
                }
            }
        }

        //This function reads the player timestamp of a layout file, used as its checksum
        public string CalcLayoutMD5(string path)
        {
            lock (_locker)
            {
                String jsonLayout = "";
                try
                {
                    using (StreamReader inputProperties = new StreamReader(Properties.Settings.Default.LibraryPath + "\\" + path))
                    {
                        using (JsonReader reader = new JsonTextReader(inputProperties))
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            jsonLayout = serializer.Deserialize<PlaylistTemplateDTO>(reader).PlayerTimeStamp.ToString();
                            reader.Close();
                        }
                        inputProperties.Close();
                        inputProperties.Dispose();
                    }
                    return jsonLayout;
                }
                catch (Exception ex)
                {
                    logger.LogException("CalcLayoutMD5 -Unable to calc the MD5 because: " + ex.Message, ex);
                    return jsonLayout;
                }
            }
        }
        //This function will check the file exists in the path given and has the required MD5
        public bool IsValidPath(string path)
        {
            lock (_locker)
            {
                // Only the file name counts, so "C:\\lib\\a.mp4" is looked up as "a.mp4". A path
                // that ends in a separator gives an empty name and returns false.
                path = Path.GetFileName(path);

                if (string.IsNullOrEmpty(path)) return false;

                foreach (RequiredFile rf in RequiredFileList)
                {
                    // The first entry with this SavedAs decides the result. A name with no entry
                    // returns false without any Mark call.
                    if (rf.SavedAs == path)
                    {
                        try
                        {
                            if (!File.Exists(Properties.Settings.Default.LibraryPath + "\\" + path))
                            {
                                MarkIncomplete(rf.ContentID, rf.Type);
                                return false;
                            }
                            else
                            {
                                // get its md5
                                string RealMd5 = CalcMD5(path);
                                string RequiredMd5 = rf.MD5;

                                // Compared without regard to case, so the casing of the hex digits
                                // in the stored MD5 does not matter. A mismatch also marks the
                                // entry incomplete, so a later Regenerate or download replaces it.
                                if (!RealMd5.Equals(RequiredMd5, StringComparison.OrdinalIgnoreCase))
                                {
                                    MarkIncomplete(rf.ContentID, rf.Type);
                                    return false;
                                }

                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.LogException("IsValid-Unable to determine if the file is valid. Assuming not valid: " + ex.Message, ex);
                            MarkIncomplete(rf.ContentID, rf.Type);
                            return false;
                        }
                    }
                }

                return false;
            }
        }

        //This function will check the file exists in the path given
        public bool IsValidLayoutPath(string path)
        {
            lock (_locker)
            {
                path = Path.GetFileName(path);
                if (string.IsNullOrEmpty(path)) return false;

                foreach (RequiredFile rf in RequiredFileList)
                {
                    if (rf.SavedAs == path)
                    {
                        try
                        {
                            if (!File.Exists(Properties.Settings.Default.LibraryPath + "\\" + path))
                            {
                                MarkIncomplete(rf.ContentID, rf.Type);
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.LogException("IsValidLayoutPath-Unable to determine if the file is valid. Assuming not valid: " + ex.Message, ex);
                            MarkIncomplete(rf.ContentID, rf.Type);
                            return false;
                        }
                    }
                }

                return false;
            }
        }

        public bool IsValidLayout(string layoutFile)
        {
            lock (_locker)
            {


                // The existence check uses the bare file name, but the read below appends
                // layoutFile unchanged to LibraryPath.
                if (!IsValidLayoutPath(layoutFile)) return false;

                PlaylistTemplateDTO playlistTemplateDTO = new PlaylistTemplateDTO();

                //Read the layout file
                using (StreamReader inputProperties = new StreamReader(Properties.Settings.Default.LibraryPath + "\\" + layoutFile))
                {
                    using (JsonReader reader = new JsonTextReader(inputProperties))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        playlistTemplateDTO = serializer.Deserialize<PlaylistTemplateDTO>(reader);
                        reader.Close();
                    }
                    inputProperties.Close();
                    inputProperties.Dispose();
                }

                //Check each Media in the layout is valid
                try
                {
                    // Returns false on the first invalid media file. A null region or content list
                    // throws, and the catch below turns that into false.
                    foreach (ContentListRegionDTO contentListRegionDTO in playlistTemplateDTO.ContentListRegions)
                    {
                        foreach (ContentListRegionContent contentListRegionContent in contentListRegionDTO.contents)
                        {
                            // URL and scrolling-text content is not stored in the library, so there
                            // is no file to check.
                            if (contentListRegionContent.contenttype == ContentTypes.Url || contentListRegionContent.contenttype == ContentTypes.TextScroll) continue;

                            //Check the media
                            if (!IsValidPath(contentListRegionContent.Path))
                            {
                                logger.LogInfoMessage("Required File Manager - IsValidLayout- Invalid Media: " + contentListRegionContent.Path);
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogException("Required File Manager - IsValidLayout-Exception checking media. " + ex.Message, ex);
                    return false;
                }

                //Check the background image
                try
                {
                    // A null or empty background means there is nothing to check.
                    if (playlistTemplateDTO.BackgroundImage != null && playlistTemplateDTO.BackgroundImage != "")
                    {
                        if (!IsValidPath(playlistTemplateDTO.BackgroundImage))
                        {
                            return false;
                        }
                    }
                }
                catch
                {
                    return true;
                }

                playlistTemplateDTO = null;
                return true;
            }
        }//end of layout
    }
}
