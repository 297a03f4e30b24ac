/*
 * Deletes files in the download folder Pram.DmgPath that no checked item still needs. For each
 * item whose checkbox is Yes in ipsw.ini, DoCleanUp builds a keep list from IOSFile.ini's current
 * ipsw, dmg and numbered extra dmg entries. When approved-release-only mode is off, it also keeps
 * the item's own IPSW name and the ipsw.ini dmg and dmg2 names that go with it. It keeps the
 * last_ipsw and last_dmg files too, unless only the newest should stay and the current files are
 * all present. Each kept name also keeps its .temp partner, and files whose names match no kept
 * name, ignoring case, are deleted.
 */
using IosSoftwareManager.model;
using IosSoftwareManager.viewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace IosSoftwareManager.utillity
{
    public class CleanUpOldFiles
    {
        /// <summary>
        /// Items supplied by the caller; their identifier, IpswName and Main_VM settings decide
        /// what is kept.
        /// </summary>
        private List<VM_ipswItem> _ipswItems;
        public CleanUpOldFiles(List<VM_ipswItem> ipswItems)
        {
            _ipswItems = ipswItems;
        }

        /// <summary>
        /// Returns true if at least one file was deleted. It returns false when the item list is
        /// null or empty, when ipsw.ini is missing beside the executable, or when a step throws
        /// before any deletion.
        /// </summary>
        public bool DoCleanUp(bool keepOnlyNewest)
        {
            bool file_delete = false;
            string exePath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            // ipsw.ini holds the checkbox choices, so without it nothing is deleted.
            if (_ipswItems == null || _ipswItems.Count == 0 || !File.Exists(Path.Combine(exePath, "ipsw.ini")))
                return file_delete;

            ui_utillity.logIt($"Start DoCleanUp keepOnlyNewest:{keepOnlyNewest}");
            try
            {

                // A repeated identifier overwrites the earlier entry here.
                Dictionary<string, List<string>> onsale_fileListToKeep = new Dictionary<string, List<string>>();//key is modelId(IIDN)
                List<string> localDownloadedFileList = new List<string>();

                // IOSFile.ini holds the current and previous (last_) file names for each
                // identifier; ipsw.ini holds the user's checkboxes and the original ipsw, dmg and
                // dmg2 names.
                IniFile systemIniFile = new IniFile(Path.Combine(exePath, "IOSFile.ini"));
                var All_IPSWs = systemIniFile.GetSectionValuesAsList("ipsw");
                var All_DMGs = systemIniFile.GetSectionValuesAsList("dmg");
                var All_Last_IPSWs = systemIniFile.GetSectionValuesAsList("last_ipsw");
                var All_Last_DMGs = systemIniFile.GetSectionValuesAsList("last_dmg");

                IniFile ipswIniFile = new IniFile(Path.Combine(exePath, "ipsw.ini"));
                var resetIpswToOrg = ipswIniFile.GetSectionValuesAsList("ipsw");
                var resetDMGToOrg = ipswIniFile.GetSectionValuesAsList("dmg");
                var resetDMG2ToOrg = ipswIniFile.GetSectionValuesAsList("dmg2");

                foreach (var item in _ipswItems)
                {
                    // An item whose checkbox key is missing counts as No; unchecked items add
                    // nothing, so all of their files in the folder get deleted.
                    string checkboxValue = ipswIniFile.GetString("checkbox", item.identifier, "No");
                    if (string.Compare(checkboxValue, "Yes", true) == 0)
                    {

                        List<string> keepList = new List<string>();
                        List<string> strTRBO_List = new List<string>();

                        // && binds tighter than ||, so this reads (download station and not
                        // approved-only) or (distribution station and distribution not
                        // approved-only); the flag for the current station mode decides.
                        if (item.Main_VM.OnlyDownloadFDApprovedRelease == false && item.Main_VM.DownloadStation == true ||
                            item.Main_VM.DistributionOnlyDownloadFDApprovedRelease == false && item.Main_VM.DownloadStation == false)
                        {
                            AddIfNotExists(keepList, item.IpswName);
                            AddIfNotExists(keepList, item.IpswName + ".temp");

                            //the ipsw
                            var resetIpswTo_Org = resetIpswToOrg.SingleOrDefault(kvp => string.Compare(kvp.Key, item.identifier, true) == 0);
                            // SingleOrDefault returns a default pair, with null key and value,
                            // when nothing matches, and this comparison detects it. Two keys that
                            // match ignoring case make it throw; the outer catch then ends the run
                            // before any file is deleted.
                            if (!resetIpswTo_Org.Equals(default(KeyValuePair<string, string>)))
                            {
                                // The ipsw.ini dmg and dmg2 are kept only when its ipsw entry
                                // equals the item's IpswName exactly, case included, so all three
                                // belong to the same release.
                                if (string.Compare(resetIpswTo_Org.Value, item.IpswName) == 0)
                                {
                                    //resetDMGToOrg
                                    var resetDMGTo_Org = resetDMGToOrg.SingleOrDefault(kvp => string.Compare(kvp.Key, item.identifier, true) == 0);
                                    if (!resetDMGTo_Org.Equals(default(KeyValuePair<string, string>)))
                                    {
                                        AddIfNotExists(keepList, resetDMGTo_Org.Value);
                                        AddIfNotExists(keepList, resetDMGTo_Org.Value + ".temp");
                                    }

                                    //resetDMG2ToOrg
                                    var resetDMG2To_Org = resetDMG2ToOrg.SingleOrDefault(kvp => string.Compare(kvp.Key, item.identifier, true) == 0);
                                    if (!resetDMG2To_Org.Equals(default(KeyValuePair<string, string>)))
                                    {
                                        AddIfNotExists(keepList, resetDMG2To_Org.Value);
                                        AddIfNotExists(keepList, resetDMG2To_Org.Value + ".temp");
                                    }
                                }
                            }
                        }

                        //the ipsw
                        var ipsw = All_IPSWs.SingleOrDefault(kvp => string.Compare(kvp.Key, item.identifier, true) == 0);
                        if (!ipsw.Equals(default(KeyValuePair<string, string>)))
                        {
                            AddIfNotExists(strTRBO_List, ipsw.Value);
                            AddIfNotExists(strTRBO_List, ipsw.Value + ".temp");
                        }

                        //the dmg
                        var dmg = All_DMGs.SingleOrDefault(kvp => string.Compare(kvp.Key, item.identifier, true) == 0);
                        if (!dmg.Equals(default(KeyValuePair<string, string>)))
                        {
                            AddIfNotExists(strTRBO_List, dmg.Value);
                            AddIfNotExists(strTRBO_List, dmg.Value + ".temp");
                        }

                        //the dmg extras
                        int j = 1;
                        // Extras are keyed identifier_extra_1, _extra_2 and so on, and the loop
                        // stops at the first missing number: if _extra_1, _extra_2 and _extra_4
                        // exist, _extra_4 is not kept.
                        while (true)
                        {
                            var extraDmg = All_DMGs.SingleOrDefault(kvp => string.Compare(kvp.Key, item.identifier + "_extra_" + j.ToString(), true) == 0);
                            if (extraDmg.Equals(default(KeyValuePair<string, string>)))
                                break;

                            AddIfNotExists(strTRBO_List, extraDmg.Value);
                            AddIfNotExists(strTRBO_List, extraDmg.Value + ".temp");
                            j++;
                        }

                        //keepOnlyNewest, to verify download files already available or not
                        bool allFileDownloaded = true;
                        // Only real file names are checked for presence; .temp partners and
                        // keepList names do not count.
                        var removedtempList = strTRBO_List.FindAll(p => !p.EndsWith(".temp"));
                        if (removedtempList.Count > 0)
                        {
                            foreach (string file in removedtempList)
                            {
                                try
                                {
                                    // Stops at the first missing file; if the list is empty,
                                    // allFileDownloaded stays true.
                                    if(!File.Exists(Path.Combine(Pram.DmgPath,file)))
                                    {
                                        allFileDownloaded = false;
                                        break;
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }


                        // The previous release is kept when keepOnlyNewest is off or when the
                        // current files are not all downloaded, so the older set is not deleted
                        // while the newer one is incomplete.
                        if (!keepOnlyNewest || !allFileDownloaded)
                        {
                            var last_ipsw = All_Last_IPSWs.SingleOrDefault(kvp => string.Compare(kvp.Key, item.identifier, true) == 0);
                            if (!last_ipsw.Equals(default(KeyValuePair<string, string>)))
                            {
                                AddIfNotExists(strTRBO_List, last_ipsw.Value);
                                AddIfNotExists(strTRBO_List, last_ipsw.Value + ".temp");
                            }
                            var last_dmg = All_Last_DMGs.SingleOrDefault(kvp => string.Compare(kvp.Key, item.identifier, true) == 0);
                            if (!last_dmg.Equals(default(KeyValuePair<string, string>)))
                            {
                                AddIfNotExists(strTRBO_List, last_dmg.Value);
                                AddIfNotExists(strTRBO_List, last_dmg.Value + ".temp");
                            }

                            //last_dmg extras
                            j = 1;
                            while (true)
                            {
                                var extraDmg = All_Last_DMGs.SingleOrDefault(kvp => string.Compare(kvp.Key, item.identifier + "_extra_" + j.ToString(), true) == 0);
                                if (extraDmg.Equals(default(KeyValuePair<string, string>)))
                                    break;

                                AddIfNotExists(strTRBO_List, extraDmg.Value);
                                AddIfNotExists(strTRBO_List, extraDmg.Value + ".temp");
                                j++;
                            }
                        }

                        // Union also drops names that appear in both lists.
                        onsale_fileListToKeep[item.identifier] = strTRBO_List.Union(keepList).ToList();
                    }
                }

                //from DmgPath folder
                string[] localFileList = Directory.GetFiles(Pram.DmgPath);
                // Directory.GetFiles lists only the top level of Pram.DmgPath, so subfolders are
                // not touched; a missing folder throws, and the outer catch leads to a false
                // result.
                foreach (string file in localFileList)
                {
                    localDownloadedFileList.Add(Path.GetFileName(file));
                }

                //filter out
                List<string> flatList = onsale_fileListToKeep.Values.SelectMany(x => x).ToList();
                List<string> keepFileNames = flatList.Distinct().ToList();
                localDownloadedFileList = localDownloadedFileList.Except(keepFileNames, StringComparer.OrdinalIgnoreCase).ToList();//the items in localDownloadedFileList but not in keepFileNames, by file name in any case

                // For example, if A.ipsw and A.ipsw.temp are kept and the folder holds a.IPSW,
                // A.ipsw.temp and Old.ipsw, only Old.ipsw is deleted.
                foreach (string file in localDownloadedFileList.Distinct())
                {
                    try
                    {
                        string deleteMeFilePath = Path.Combine(Pram.DmgPath, file);
                        if ( File.Exists(deleteMeFilePath))
                        {
                            ui_utillity.logIt("DoCleanUp item:" + deleteMeFilePath);
                            // A file that cannot be deleted, for example one in use, is skipped,
                            // and the remaining files are still processed.
                            File.Delete(deleteMeFilePath);
                            file_delete = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex) { ui_utillity.logIt("DoCleanUp" + ex.ToString()); }
            ui_utillity.logIt($"End DoCleanUp keepOnlyNewest:{keepOnlyNewest}");

            return file_delete;
        }

        /// <summary>
        /// Duplicate guard that is case-sensitive; names that differ only in case both stay, and
        /// the later case-insensitive Except handles that.
        /// </summary>
        private void AddIfNotExists(List<string> list, string item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }
        
    }
}
