/*
 * Keeps the application's list of grid layouts and saves it to an XML config file. The constructor
 * loads the saved layouts and wraps each in a GridTemplateVM owned by this list. It then appends
 * one plain GridTemplateBaseVM, which stays last because every insert in this class goes at Count
 * - 1. If nothing was loaded, one default layout is created and saved at once. Layout view models
 * call SerializeGridTemplateListToXML on this list after their own changes, so the whole file is
 * rewritten from the current list each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Models;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class GridTemplateListMy : SafeObservable<GridTemplateBaseVM>
    {
        #region protected
        protected JournalList JournalList = JournalList.Instance;
        
        #endregion
        #region private

        /// <summary>
        /// Builds the full config file path through FullConfigName; loading and saving both use it
        /// with ConfigFileNameGTL.
        /// </summary>
        private ConfigPath _configPath = new ConfigPath(true);
        #endregion
        /// <summary>
        /// Plain base entry added after loading; saving keeps only GridTemplateVM entries, so this
        /// one is never written to the file.
        /// </summary>
        private GridTemplateBaseVM _tempGrid; //   выбор по клику на устройство не сбрасывался

        #region class
        public GridTemplateListMy()
        {
            // Loading must run before the trailing entry is added, since Add appends and that
            // entry has to end up last.
            DeserializeGridTemplateListFromXML();
            GridTemplate gt = new GridTemplate();

            _tempGrid = new GridTemplateBaseVM(gt);
            Add(_tempGrid);
            // Counts only GridTemplateVM entries, so a list holding just the trailing base entry
            // still counts as having no layouts.
            if (this.OfType<GridTemplateVM>().Count() == 0)
            {
                AddGridTemplate();
            }
        }
        #endregion

        public void AddGridTemplate()
        {
            // The name uses Count before the insert; with only the trailing entry present, Count
            // is 1, so the first default layout gets the suffix 1.
            GridTemplateVM item = new GridTemplateVM(new GridTemplate() { DisplayName = "Вид " + Count.ToString() }, this);
            this.Insert(Count - 1, item);
            SerializeGridTemplateListToXML();
        }

        #region публичные методы

        public void AddServerGridTemplate(ServerClientBaseVM serverVM)
        {
            if (serverVM == null)
            {
                Log.Warn("(serverVM == null)");
                return;
            }
            Lock();
            try
            {
                // Matches on ID against every entry, not only GridTemplateVM entries. A layout
                // already stored under the server's ID is reused and relinked, and nothing is
                // written to disk on this path.
                GridTemplateBaseVM servertempl = this.FirstOrDefault(i => i.ID == serverVM.ID);
                if (servertempl != null)
                {
                    servertempl.IsServer = true;
                    servertempl.DisplayName = serverVM.DisplayName;
                    serverVM.OwnGridTemplateVM = servertempl;
                    return;
                }
            }
            finally
            {
                Unlock();
            }


            // The new layout takes the server's ID, so the next call for the same server finds it
            // in the lookup above.
            GridTemplateVM item = new GridTemplateVM(new GridTemplate() { DisplayName = serverVM.DisplayName, ID = serverVM.ID }, this);
            item.IsServer = true;
            serverVM.OwnGridTemplateVM = item;
            this.Insert(Count - 1, item);
            SerializeGridTemplateListToXML();
        }

        public GridTemplateVM GetOnID(Guid ID)
        {
            Lock();
            try
            {
                // Searches only GridTemplateVM entries, so the trailing base entry is never
                // returned; the result is null when no ID matches.
                return this.OfType<GridTemplateVM>().FirstOrDefault(i => i.ID == ID);
            }
            finally { Unlock(); }
        }

        public void SerializeGridTemplateListToXML()
        {
            try
            {
                // An empty list leaves the existing file as it is.
                if (this.Count == 0)
                {
                    return;
                }

                XmlSerializer formatter = new XmlSerializer(typeof(List<GridTemplate>));
                TextWriter w;
                w = new StreamWriter(_configPath.FullConfigName(ConfigFileNameGTL));
                List<GridTemplate> glist = new List<GridTemplate>();
                // Removed layouts and the trailing base entry are left out of the file.
                foreach (GridTemplateVM gt in this.OfType<GridTemplateVM>().Where(item => item.IsRemoved == false))
                {
                    foreach (GridTemplateItemVM gi in gt.ItemListRead)
                    {
                        // Each tile leaves full size before its model is taken, so a full-size
                        // view is not stored.
                        gi.ExitFullSize();
                    }


                    GridTemplate g = gt.GridTemplate;
                    // The model's item list is rebuilt from the current tiles in order, so the
                    // order shown is the order saved.
                    g.ItemList = new List<GridTemplateItem>(gt.ItemListRead.Select(itemvm => itemvm.GridTemplateItem));
                    glist.Add(g);
                }

     
                    formatter.Serialize(w, glist);
                w.Close();
            }
            catch (Exception err)
            {
                // Failures are logged by message only and are not rethrown; callers carry on as if
                // the save had worked.
                Log.Error(err.Message);
            }
        }

        #endregion
        #region deserialize  GridTemplateList 
        private const string ConfigFileNameGTL = "gridtemplatelist.xml";

        private void DeserializeGridTemplateListFromXML()
        {
            try
            {

                XmlSerializer formatter = new XmlSerializer(typeof(List<GridTemplate>));
                if (!File.Exists(_configPath.FullConfigName(ConfigFileNameGTL)))
                {
                    // With no file the list stays empty here, and the constructor then creates a
                    // default layout.
                    return;
                }
                List<GridTemplate> ybconfigloaded;
                using (TextReader reader = new StreamReader(_configPath.FullConfigName(ConfigFileNameGTL)))
                    ybconfigloaded = (List<GridTemplate>)formatter.Deserialize(reader);
                // Each loaded template gets this list as its owner, which GridTemplateVM requires
                // in order to save later.
                ybconfigloaded.ForEach(templ => Add(new GridTemplateVM(templ, this)));
            }
            catch (Exception err)
            {
                Log.Error(err.Message);
            }

        }

        #endregion

    }
}
