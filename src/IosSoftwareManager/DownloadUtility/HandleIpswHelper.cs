using System.IO;
namespace IosSoftwareManager.DownloadUtility
{
    public class HandleIpswHelper
    {
        /// <summary>
        /// Deletes the unfinished ".temp" files at the top of the folder; finished files stay.
        /// </summary>
        public void deleteIncompleteTempFile(string directory)
        {
            foreach (string file in Directory.GetFiles(directory, "*.temp"))
            {
                File.Delete(file);
            }
        }
    }
}
