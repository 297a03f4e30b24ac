using System.IO;

namespace PriroVex
{
    class Program
    {
        /// <summary>
        /// Size of the file at url from its response headers (curl -I into iosdltmp). 0 means
        /// unknown, which fetchFromApple retries on its next run.
        /// </summary>
        public static long GetFileSize(string url)
        {
            string headerFile = Path.Combine(envClass.getInstance().ArgMap["iosdltmp"], "header.txt");
            // The old copy is deleted first so a failed fetch cannot be read as this url's headers.
            if (File.Exists(headerFile))
            {
                File.Delete(headerFile);
            }
            envClass.getInstance().save_ipsw_info(url, headerFile);
            return envClass.getInstance().getContentLengthFromHttpHeader(headerFile);
        }
    }
}
