using PriroVex;

namespace IosSoftwareManager.utillity
{
    public class IniFileHelper
    {
        /// <summary>
        /// Refreshes IOSFile.ini (IOSFileSync.exe) and then ios_download.ini/.json from the vendor
        /// catalogue, which reads IOSFile.ini. The catalogue's result is returned (0 = success);
        /// IOSFileSync.exe's exit code is only logged, as it is -1 wherever the tool is absent.
        /// </summary>
        public int syncFileDownloadIni()
        {
            envClass.getInstance().prepareTempfolder();
            int ret = envClass.getInstance().fetch_info_from_ipsw();
            envClass.getInstance().logIt("INFO", string.Format("fetch_info_from_ipsw return: {0}", ret));
            // fetchFromApple replaces the model list with the catalogue's models.
            return iosDataClass.fetchFromApple(null);
        }
    }
}
