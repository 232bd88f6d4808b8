/*
 * Starts reading a text file in the constructor; callers poll Finished and then read data. The
 * mount point chooses the backend: saveData uses Steam remote storage, and the other mounts read
 * from the local file system under the persistent, temporary-cache or Resources folder. data stays
 * null while pending, when the file is missing and on any failure. Steam files hold base-64 text
 * that is decoded here, while local files are decoded directly as ASCII.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Steamworks;

public class LoadDataAsync
{
    private LoadDataAsyncImpl       m_LoadDataAsyncImpl;

    public LoadDataAsync(mountPoint mountPoint, int userId, string dir,
                         string filename)
    {
        switch (mountPoint)
        {
        case mountPoint.saveData:
            m_LoadDataAsyncImpl = new LoadDataAsyncSteam(userId, dir, filename);
            break;
        case mountPoint.downloadData:
            dir = Path.Combine(Application.persistentDataPath, dir);
            m_LoadDataAsyncImpl = new LoadDataAsyncFileIO(userId, dir, filename);
            break;
        case mountPoint.tempData:
            dir = Path.Combine(Application.temporaryCachePath, dir);
            m_LoadDataAsyncImpl = new LoadDataAsyncFileIO(userId, dir, filename);
            break;
        default:
            // An unknown mount is logged and read from Resources under the data path rather than
            // failing.
            Debug.LogErrorFormat("LoadDataAsync.constructor - unhandled mountPoint '{0}' - treating as LoadDataAsyncFileIO", mountPoint);
            dir = Path.Combine(Path.Combine(Application.dataPath, "Resources"), dir);
            m_LoadDataAsyncImpl = new LoadDataAsyncFileIO(userId, dir, filename);
            break;
        }
    }

    public string data
    {
        get
        {
            return m_LoadDataAsyncImpl.data;
        }
    }

    internal bool Finished()
    {
        return m_LoadDataAsyncImpl.Finished();
    }

    private abstract class LoadDataAsyncImpl
    {
        public string data { get; protected set; }

        public abstract bool Finished();
    }

    private class LoadDataAsyncFileIO : LoadDataAsyncImpl
    {
        private FileStream m_fileStream;
        private int m_len;
        private byte[] m_bytes;
        private volatile bool m_finished = false;

        public LoadDataAsyncFileIO(int userId, string dir, string filename)
        {
            // The directory and the sanitized filename are joined with a backslash, the same form
            // SaveDataAsync writes to.
            String filePath = string.Format("{0}\\{1}", dir, Helpers.GetSafeFilename( filename ));

            // A missing file finishes at once with data left null.
            if (File.Exists(filePath))
            {
                m_fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read,
                                            1024, true);

                if (m_fileStream != null)
                {
                    m_fileStream.Flush();

                    /// get the total length
                    FileInfo fileInfo = new FileInfo(filePath);
                    m_len = (int)fileInfo.Length;

                    // create a byte array
                    m_bytes = new byte[m_len];

                    /// get the data in memory
                    m_fileStream.BeginRead(m_bytes, 0, m_len, new AsyncCallback(readCallback), this);
                }
            }
            else
            {
                m_finished = true;
            }

        }

        private void readCallback(IAsyncResult asyncResult)
        {
            LoadDataAsyncFileIO myself = (LoadDataAsyncFileIO)asyncResult.AsyncState;
            Stream myFileStream = myself.m_fileStream;

            /// end the reading.
            int read = myFileStream.EndRead(asyncResult);

            /// don't forget to call Close on the file stream.
            myFileStream.Close();

            // Only a read that fills the whole buffer sets data. A short read still finishes, but
            // with data null.
            if (read == m_len)
            {
                myself.data = Encoding.ASCII.GetString(m_bytes);
            }

            // Set last, so a caller that sees Finished true also sees data.
            myself.m_finished = true;
        }

        public override bool Finished()
        {
            return m_finished;
        }
    }

    private class LoadDataAsyncSteam : LoadDataAsyncImpl
    {
        private uint m_len;
        private byte[] m_bytes;
        private CallResult<RemoteStorageFileReadAsyncComplete_t>
                            m_remoteStorageFileReadAsyncComplete;
        private bool m_finished = false;

        public LoadDataAsyncSteam(int userId, string dir, string filename)
        {
            if (SteamManager.Initialized == true)
            {
                // The CallResult is kept in a field so its handler stays registered until Steam
                // delivers the read result.
                m_remoteStorageFileReadAsyncComplete =
                        CallResult<RemoteStorageFileReadAsyncComplete_t>.Create(
                            OnRemoteStorageFileReadAsyncComplete);

                string filePath = string.Format( "{0}\\{1}", dir, Helpers.GetSafeFilename( filename ));

                if (SteamRemoteStorage.FileExists(filePath) == true)
                {
                    m_len = (uint)SteamRemoteStorage.GetFileSize(filePath);
                    // An empty file finishes with data null and issues no read request.
                    if (m_len > 0)
                    {
                        SteamAPICall_t remoteStorageFileReadAsync = SteamRemoteStorage.FileReadAsync(filePath, 0, m_len);
                        if (remoteStorageFileReadAsync != SteamAPICall_t.Invalid)
                        {
                            m_remoteStorageFileReadAsyncComplete.Set(remoteStorageFileReadAsync);
                        }
                        else
                        {
                            Debug.LogErrorFormat( "Steam Async Read returned invalid handle from remote storage call.");
                            m_finished = true;
                        }
                    }
                    else
                    {
                        m_finished = true;
                    }
                }
                else
                {
                    m_finished = true;
                }
            }
            else
            {
                m_finished = true;
            }
        }

        private void OnRemoteStorageFileReadAsyncComplete(
            RemoteStorageFileReadAsyncComplete_t callback, bool ioFailure)
        {
            // The bytes are fetched only when there was no IO failure and the result is OK.
            if (ioFailure == false && callback.m_eResult == EResult.k_EResultOK )
            {
                // The buffer is sized from the earlier GetFileSize call, matching the length
                // requested from FileReadAsync.
                m_bytes = new byte[m_len];
                bool ok = SteamRemoteStorage.FileReadAsyncComplete(callback.m_hFileReadAsync, m_bytes, m_len);
                if ( ok )
                {
                    // convert back from our base-64 encoding
                    string b64 = Encoding.ASCII.GetString( m_bytes );
                    // The saver stores base-64 text, so this reverses that; a malformed file
                    // is logged and leaves data null.
                    try
                    {
                        m_bytes = Convert.FromBase64String( b64 );
                        data = Encoding.ASCII.GetString(m_bytes);
                    }
                    catch (FormatException)
                    {
                        Debug.LogErrorFormat( "Steam Async Read returned data that is not valid base-64.");
                    }
                }
                else
                {
                    Debug.LogErrorFormat( "Steam Async Read Complete Failed.");
                }
            }
            else
            {
                Debug.LogErrorFormat( "Steam Async Read failed. Errorcode: {0}", callback.m_eResult.ToString() );
            }

            // Finished is set on every path, including every failure.
            m_finished = true;
        }

        public override bool Finished()
        {
            return m_finished;
        }

    }
}
