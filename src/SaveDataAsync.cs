/*
 * Mirror of LoadDataAsync: the constructor starts writing text, Finished is polled, and success
 * reports the outcome once finished. Mount routing matches the loader. The Steam path strips
 * whitespace and stores base-64 text, which the loader decodes. The file path creates the
 * directory and writes the text as ASCII bytes. SaveDataClearSteam deletes a fixed file under the
 * given directory and finishes inside its constructor.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Steamworks;

public class SaveDataAsync
{
    private SaveDataAsyncImpl       m_SaveDataAsyncImpl;

    public SaveDataAsync(mountPoint mountPoint, int userId, string dir,
                         string filename, string data)
    {
        switch (mountPoint)
        {
        case mountPoint.saveData:
            m_SaveDataAsyncImpl = new SaveDataAsyncSteam(userId, dir, filename, data);
            break;
        case mountPoint.downloadData:
            dir = Path.Combine(Application.persistentDataPath, dir);
            m_SaveDataAsyncImpl = new SaveDataAsyncFileIO(userId, dir, filename, data);
            break;
        case mountPoint.tempData:
            dir = Path.Combine(Application.temporaryCachePath, dir);
            m_SaveDataAsyncImpl = new SaveDataAsyncFileIO(userId, dir, filename, data);
            break;
        default:
            Debug.LogErrorFormat("SaveDataAsync.constructor - unhandled mountPoint '{0}' - treating as SaveDataAsyncFileIO", mountPoint);
            dir = Path.Combine(Path.Combine(Application.dataPath, "Resources"), dir);
            m_SaveDataAsyncImpl = new SaveDataAsyncFileIO(userId, dir, filename, data);
            break;
        }
    }

    public bool success
    {
        get
        {
            return m_SaveDataAsyncImpl.success;
        }
    }

    public bool Finished()
    {
        return m_SaveDataAsyncImpl.Finished();
    }

    private abstract class SaveDataAsyncImpl
    {
        protected byte[] m_bytes;
        public bool success { get; protected set; }

        public abstract bool Finished();

    }

    private class SaveDataAsyncFileIO : SaveDataAsyncImpl
    {
        private FileStream m_fileStream;
        private bool m_finished = false;

        public SaveDataAsyncFileIO(int userId, string dir, string filename, string data)
        {
            // CreateDirectory does nothing if the folder exists. It ensures the FileStream below
            // can be opened.
            System.IO.Directory.CreateDirectory(dir);

            string filePath = string.Format( "{0}\\{1}", dir, Helpers.GetSafeFilename( filename ));

            // FileMode.Create truncates any existing file, and FileShare.None blocks other opens
            // until the stream closes.
            m_fileStream = new FileStream(filePath, FileMode.Create,
                                            FileAccess.Write, FileShare.None,
                                            1024, true);

            if (m_fileStream != null)
            {
                // ASCII encoding turns any non-ASCII character into '?'.
                m_bytes = Encoding.ASCII.GetBytes(data);
                m_fileStream.BeginWrite(m_bytes, 0, m_bytes.Length, new AsyncCallback(writeCallback), this);
            }

        }

        private void writeCallback(IAsyncResult asyncResult)
        {
            SaveDataAsyncFileIO myself = (SaveDataAsyncFileIO)asyncResult.AsyncState;
            Stream myFileStream = myself.m_fileStream;

            // An exception from EndWrite or Close is swallowed and reported as success false.
            // Finished is still set afterwards.
            try
            {
                myFileStream.EndWrite(asyncResult);
                myFileStream.Close();
                this.success = true;
            }
            catch (Exception)
            {
                this.success = false;
            }

            myself.m_finished = true;
        }

        public override bool Finished()
        {
            return m_finished;
        }

    }

    private class SaveDataAsyncSteam : SaveDataAsyncImpl
    {
        private CallResult<RemoteStorageFileWriteAsyncComplete_t>
                            m_remoteStorageFileWriteAsyncComplete;
        private bool m_finished = false;

        public SaveDataAsyncSteam(int userId, string dir, string filename,
                                  string data)
        {
            if (SteamManager.Initialized == true)
            {
                m_remoteStorageFileWriteAsyncComplete =
                        CallResult<RemoteStorageFileWriteAsyncComplete_t>.Create(
                            OnRemoteStorageFileWriteAsyncComplete);

                string filePath = string.Format( "{0}\\{1}", dir, Helpers.GetSafeFilename( filename ));

                // encode it to base-64
                data = string.Join(string.Empty, data.Split((string[])null, StringSplitOptions.RemoveEmptyEntries));
                byte[] bytes = Encoding.ASCII.GetBytes(data);
                // The text is base-64 encoded and then sent as ASCII bytes;
                // OnRemoteStorageFileReadAsyncComplete in LoadDataAsync reverses both steps.
                data = Convert.ToBase64String(bytes);

                bytes = Encoding.ASCII.GetBytes(data);
                SteamAPICall_t remoteStorageFileWriteAsync = SteamRemoteStorage.FileWriteAsync(filePath, bytes, (uint)bytes.Length);
                // An invalid handle finishes at once with success still false.
                if (remoteStorageFileWriteAsync != SteamAPICall_t.Invalid)
                {
                    m_remoteStorageFileWriteAsyncComplete.Set(remoteStorageFileWriteAsync);
                }
                else
                {
                    Debug.LogErrorFormat( "Steam Async Save returned invalid handle from remote storage call.");
                    m_finished = true;
                }
            }
            else
            {
                // Without Steam initialised, nothing is written and success stays false.
                m_finished = true;
            }
        }

        private void OnRemoteStorageFileWriteAsyncComplete(
            RemoteStorageFileWriteAsyncComplete_t callback, bool ioFailure)
        {
            if (ioFailure == false && callback.m_eResult == EResult.k_EResultOK)
            {
                this.success = true;
            }
            else
            {
                this.success = false;
                Debug.LogErrorFormat( "Steam Async Save failed. Errorcode: {0}",
                                            callback.m_eResult.ToString() );
            }

            m_finished = true;
        }

        public override bool Finished()
        {
            return m_finished;
        }
    }

    /// <summary>
    /// Deletes Player1.json under dir whatever filename is passed, and ignores data. Finished is
    /// true once the constructor returns, and success is never set, so it stays false.
    /// </summary>
    private class SaveDataClearSteam : SaveDataAsyncImpl
    {
        private bool m_finished = false;

        public SaveDataClearSteam(int userId, string dir, string filename,
                                  string data)
        {
            if (SteamManager.Initialized == true)
            {
                string filePath = string.Format( "{0}\\{1}", dir, Helpers.GetSafeFilename( "Player1.json" ));

                SteamRemoteStorage.FileDelete(filePath);
            }

            m_finished = true;
        }

        public override bool Finished()
        {
            return m_finished;
        }

    }

}
