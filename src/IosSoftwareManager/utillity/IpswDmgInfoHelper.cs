/*
 * Looks up and records, in a remote JSON data store, the two DMG names tied to an IPSW key.
 * getExtractedDmgs sends a GET whose query filters on "uuid" and reads "dmg" and "dmg2" from the
 * first matching document. uploadIpswInfo runs that lookup first and POSTs a new document only
 * when it reports no match. A failed lookup also reports no match, so a document can be posted
 * again. Both methods use ui_utillity's GET and POST helpers with the same bucket and credentials.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace IosSoftwareManager.utillity
{
    public class IpswDmgInfoHelper
    {
        private static readonly string SERVER_USERNAME = "YOUR_USERNAME";
        private static readonly string SERVER_PASSWORD = "YOUR_PASSWORD";
        private static string _bucketName = "IOSSoftwareManagerIPSWInfo";

        /// <summary>
        /// Returns (false, "", "") when nothing matches or any step throws. Errors are logged,
        /// never rethrown. Example: ipsw "X" builds the filter {"uuid":"X"}, which is escaped into
        /// the query string.
        /// </summary>
        public static (bool bExist, string dmg, string dmg2) getExtractedDmgs(string ipsw)
        {
            bool bExist = false;
            string dmg = string.Empty;
            string dmg2 = string.Empty;

            try
            {
                JObject filter = new JObject(
                    new JProperty("uuid",ipsw)
                    );

                string sFilter = JsonConvert.SerializeObject(filter, Formatting.None);

                // The filter is compact JSON, URL-encoded into the query string. An empty response
                // makes JObject.Parse throw, which lands in the catch as "not found".
                string result = ui_utillity.fetchDataFromUrl(string.Format("https://data.example/cmc/{0}?filter={1}", _bucketName, Uri.EscapeDataString(sFilter)), SERVER_USERNAME, SERVER_PASSWORD);
                JObject job = JObject.Parse(result);

                int count = job.Value<int>("_returned");
                // A document is read only when the store reports at least one returned match and
                // an embedded doc list with entries.
                if (count > 0)
                {
                    JToken token = job["_embedded"]?["doc"];
                    if (token != null && token.HasValues)
                    {
                        // When several documents match, only the first one is used.
                        JToken firstToken = token.First;

                        bExist = true;
                        dmg = firstToken.Value<string>("dmg");
                        dmg2 = firstToken.Value<string>("dmg2");
                    }
                }
            }
            catch (Exception ex)
            {
                ui_utillity.logIt(string.Format("getExtractedDmgs {0}", ex));
            }

            return (bExist, dmg,dmg2);
        }


        public static void uploadIpswInfo(string ipsw, string dmg,string dmg2)
        {
            // Only the exists flag matters here; the stored DMG names are ignored, so an existing
            // document is never overwritten.
            var (bExist, strOutDmg, strOutDmg2) = IpswDmgInfoHelper.getExtractedDmgs(ipsw);
            if (bExist == false)
            {
                JObject info = new JObject(
                    new JProperty("uuid", ipsw),
                    new JProperty("dmg",dmg),
                    new JProperty("dmg2",dmg2)
                    );

                ui_utillity.HttpPostRequest(string.Format("https://data.example/cmc/{0}", _bucketName), JsonConvert.SerializeObject(info, Formatting.None), SERVER_USERNAME, SERVER_PASSWORD);
            }
        }

    }
}
