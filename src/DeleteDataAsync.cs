/*
 * Deletes one file under a base folder chosen by mountPoint and reports completion through
 * Finished. The whole deletion runs inside the DeleteDataAsyncFileIO constructor, so Finished
 * returns true as soon as construction returns.
 */
using System.IO;
using UnityEngine;

public class DeleteDataAsync
{
    public DeleteDataAsync(mountPoint mountPoint, int userId, string dir, string filename)
    {
        // saveData and any unhandled value resolve to Resources under Application.dataPath;
        // downloadData uses persistentDataPath, and tempData uses temporaryCachePath.
        switch (mountPoint)
        {
            case mountPoint.saveData:
                m_DeleteDataAsyncImpl = new DeleteDataAsyncFileIO(userId, Path.Combine(Path.Combine(Application.dataPath, "Resources"), dir), filename);
                break;
            case mountPoint.downloadData:
                m_DeleteDataAsyncImpl = new DeleteDataAsyncFileIO(userId, Path.Combine(Application.persistentDataPath, dir), filename);
                break;
            case mountPoint.tempData:
                m_DeleteDataAsyncImpl = new DeleteDataAsyncFileIO(userId, Path.Combine(Application.temporaryCachePath, dir), filename);
                break;
            default:
                Debug.LogErrorFormat( "DeleteDataAsync.constructor - unhandled mountPoint '{0}' - treating as DeleteDataAsyncFileIO", mountPoint.ToString() );
                m_DeleteDataAsyncImpl = new DeleteDataAsyncFileIO(userId, Path.Combine(Path.Combine(Application.dataPath, "Resources"), dir), filename);
                break;
        }
    }

    internal bool Finished()
    {
        return m_DeleteDataAsyncImpl.Finished();
    }

    /// <summary>
    /// Implementation behind the public wrapper; the file IO variant is its one subclass here.
    /// </summary>
    private abstract class DeleteDataAsyncImpl
    {
        public abstract bool Finished();
    }

    private class DeleteDataAsyncFileIO : DeleteDataAsyncImpl
    {
        private bool m_finished = false;

        public DeleteDataAsyncFileIO(int userId, string dir, string filename)
        {
            // The file name goes through Helpers.GetSafeFilename and is joined to dir with a
            // backslash; a missing file is skipped without error.
            string pathFilename = string.Format("{0}\\{1}", dir, Helpers.GetSafeFilename(filename));
            if (File.Exists(pathFilename))
            {
                File.Delete(pathFilename);
            }
            // Set even when no file existed, so Finished does not tell a deletion apart from an
            // absent file.
            m_finished = true;
        }

        public override bool Finished()
        {
            return m_finished;
        }
    }
    
    private DeleteDataAsyncImpl m_DeleteDataAsyncImpl = null;
}
