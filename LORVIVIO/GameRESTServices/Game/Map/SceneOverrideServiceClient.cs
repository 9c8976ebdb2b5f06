/*
 * Polls a game's HTTP scene endpoint on a background thread and mirrors each XML response to a
 * local file. It then parses that file into LOD overrides, entity delete items and attribute
 * overrides, and raises events for entries that are new or changed since the previous poll.
 * Connect starts the polling thread and Disconnect asks it to stop. Each cycle runs Save, then
 * Load, then the three Process methods, then swaps the fresh lists into the cached fields. The
 * cached lists are shared between the polling thread and callers of the Get and Clear methods
 * through cacheLock_. All events are raised on the polling thread, so handlers run there rather
 * than on the caller's thread.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using LORVIVIO.Model.Map.SceneOverride;

namespace LORVIVIO.GameRESTServices.Game.Map
{
    public class SceneOverrideServiceClient
    {
        #region Events

        /// <summary>
        /// Raised once per poll for each LOD override whose IMAPName, Guid and Hash triple was not
        /// in the previous poll's list.
        /// </summary>
        public event Action<RuntimeLODOverride> OnLODOverrideAdded;

        /// <summary>
        /// Raised for a matched LOD override whose Distance, ChildDistance or position differs from
        /// the previous poll's value; a change in model name alone raises nothing.
        /// </summary>
        public event Action<RuntimeLODOverride> OnLODOverrideUpdated;

        /// <summary>
        /// Raised for delete items not in the previous poll; there is no event for changed or
        /// vanished delete items.
        /// </summary>
        public event Action<RuntimeEntityDeleteItem> OnDeleteItemAdded;

        /// <summary>
        /// Raised for each attribute override whose IMAPName, Guid and Hash triple was not in the
        /// previous poll's list.
        /// </summary>
        public event Action<RuntimeAttributeOverride> OnAttributeOverrideAdded;

        /// <summary>
        /// Raised when a matched attribute override differs in any of its nine flags, its priority
        /// or its position.
        /// </summary>
        public event Action<RuntimeAttributeOverride> OnAttributeOverrideUpdated;

        /// <summary>
        /// Raised only on the transition from a successful poll to a failed one, so a run of
        /// failures after a loss raises it once.
        /// </summary>
        public event Action OnConnectionLost;

        #endregion

        #region Member Data

        private readonly string gameIPAddress_;

        /// <summary>
        /// Local file the response XML is written to and then read back from; it is overwritten on
        /// each successful poll.
        /// </summary>
        private readonly string sceneOverridesPathname_;

        private Thread updateThread_;

        /// <summary>
        /// Volatile so the polling thread sees a value written by Disconnect or Connect on another
        /// thread.
        /// </summary>
        private volatile bool updateShutdownTriggered_;

        /// <summary>
        /// True after a successful Save; read and written only by the polling thread to raise
        /// OnConnectionLost once per outage.
        /// </summary>
        private bool connectionEstablished_;

        /// <summary>
        /// The three previous lists start as empty arrays, are replaced by fresh List instances
        /// under cacheLock_ after each successful poll, and are the baseline the next poll diffs
        /// against.
        /// </summary>
        private IEnumerable<RuntimeLODOverride> previousLODOverrides_;

        private IEnumerable<RuntimeEntityDeleteItem> previousEntityDeleteItems_;

        private IEnumerable<RuntimeAttributeOverride> previousAttributeOverrides_;

        /// <summary>
        /// Guards the reference swaps of the three cached lists and the snapshot copies taken by
        /// the Get methods.
        /// </summary>
        private readonly object cacheLock_ = new object();

        #endregion

        #region Static Members

        /// <summary>
        /// The two markers GetMapSectionNameFromIMAPName cuts at; everything from the marker
        /// onwards is dropped.
        /// </summary>
        private static readonly string streamingImapSuffix_ = "_strm_";

        private static readonly string streamingLongImapSuffix_ = "_long_";

        #endregion
        #region Constructors

        /// <summary>
        /// Only stores settings; no network call or thread starts until Connect.
        /// </summary>
        public SceneOverrideServiceClient(String gameIPAddress, String sceneOverridesPathname)
        {
            gameIPAddress_ = gameIPAddress;
            sceneOverridesPathname_ = sceneOverridesPathname;

            updateThread_ = null;
            updateShutdownTriggered_ = false;

            // Empty arrays mean the first successful poll reports every entry as added.
            previousLODOverrides_ = new RuntimeLODOverride[0];
            previousEntityDeleteItems_ = new RuntimeEntityDeleteItem[0];
            previousAttributeOverrides_ = new RuntimeAttributeOverride[0];
        }

        #endregion

        #region Properties

        public String GameIPAddress
        {
            get { return gameIPAddress_; }
        }
        
        /// <summary>
        /// Performs a blocking GET against the same endpoint the polling thread uses, with a
        /// five-second timeout, and discards the body. Any exception, including a timeout or an
        /// HTTP error status, is written to the console and yields false. Each read of the property
        /// makes a fresh request.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                try
                {
                    String uri = String.Format("http://{0}/Scene/OutgoingChanges", gameIPAddress_);
                    WebRequest request = WebRequest.Create(uri);
                    request.Timeout = 5000;
                    using (WebResponse response = request.GetResponse())
                    {
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                return false;
            }
        }
        #endregion

        #region Controller Methods

        /// <summary>
        /// Clears the shutdown flag before starting so an earlier Disconnect does not make the new
        /// loop exit at once. Each call creates and starts a new thread running UpdateThreadMain;
        /// it is a foreground thread, so it can keep the process alive until its loop ends.
        /// </summary>
        public void Connect()
        {
            updateShutdownTriggered_ = false;
            updateThread_ = new Thread(UpdateThreadMain);
            updateThread_.Start();
        }

        /// <summary>
        /// Only sets the flag and returns without waiting; the loop notices it at the top of its
        /// next iteration, which can be after the current request and its five-second sleep.
        /// </summary>
        public void Disconnect()
        {
            updateShutdownTriggered_ = true;
        }

        /// <summary>
        /// Returns a copy of the LOD overrides most recently pulled from the game.
        /// </summary>
        public RuntimeLODOverride[] GetCachedLODOverrides()
        {
            RuntimeLODOverride[] result = null;
            lock (cacheLock_)
            {
                // ToArray copies the references into a new array, so later swaps of the cached
                // list do not change the caller's array, though the entries themselves are shared
                // objects.
                result = previousLODOverrides_.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Clears the cached LOD overrides.  Call this after all outstanding edits have been
        /// pulled from the game.
        /// </summary>
        public void ClearCachedLODOverrides()
        {
            lock (cacheLock_)
            {
                // A poll that starts after this clear diffs against an empty list, so every LOD
                // override the game still reports is raised through OnLODOverrideAdded again; for
                // example three reported overrides yield three added events.
                previousLODOverrides_ = new RuntimeLODOverride[0];
            }
        }

        /// <summary>
        /// Returns a copy of the entity delete items most recently pulled from the game.
        /// </summary>
        public RuntimeEntityDeleteItem[] GetCachedDeleteItems()
        {
            RuntimeEntityDeleteItem[] result = null;
            lock (cacheLock_)
            {
                result = previousEntityDeleteItems_.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Clears the cached entity delete items.  Call this after all outstanding edits have been
        /// pulled from the game.
        /// </summary>
        public void ClearCachedDeleteItems()
        {
            lock (cacheLock_)
            {
                // As with LOD overrides, delete items the game still reports are raised as added
                // on the next poll.
                previousEntityDeleteItems_ = new RuntimeEntityDeleteItem[0];
            }
        }

        /// <summary>
        /// Returns a copy of the attribute overrides most recently pulled from the game.
        /// </summary>
        public RuntimeAttributeOverride[] GetCachedAttributeOverrides()
        {
            RuntimeAttributeOverride[] result = null;
            lock (cacheLock_)
            {
                result = previousAttributeOverrides_.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Clears the cached attribute overrides.  Call this after all outstanding edits have been
        /// pulled from the game.
        /// </summary>
        public void ClearCachedAttributeOverrides()
        {
            lock (cacheLock_)
            {
                // As with LOD overrides, attribute overrides the game still reports are raised as
                // added on the next poll.
                previousAttributeOverrides_ = new RuntimeAttributeOverride[0];
            }
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Strips the streaming suffix from an IMAP name: "abc_strm_2" becomes "abc", and
        /// "abc_long_0" becomes "abc". The "_strm_" marker is tested first and IndexOf finds its
        /// first occurrence, so "a_long_b_strm_1" becomes "a_long_b". A name with neither marker
        /// comes back unchanged, and a null name throws.
        /// </summary>
        private static String GetMapSectionNameFromIMAPName(String imapName)
        {
            if (imapName.Contains(streamingImapSuffix_))
            {
                return imapName.Substring(0, imapName.IndexOf(streamingImapSuffix_));
            }
            else if (imapName.Contains(streamingLongImapSuffix_))
            {
                return imapName.Substring(0, imapName.IndexOf(streamingLongImapSuffix_));
            }
            else
            {
                return imapName;
            }
        }

        /// <summary>
        /// Polling loop: each pass fetches and saves the XML, parses it, raises diff events against
        /// the previous lists, then replaces those lists. It sleeps five seconds whether the fetch
        /// succeeded or failed.
        /// </summary>
        private void UpdateThreadMain()
        {
            // Starting as not connected means a failed first fetch raises no OnConnectionLost.
            connectionEstablished_ = false;

            while (!updateShutdownTriggered_)
            {
                // True means the file now holds this poll's response; only then is it parsed.
                if (Save(sceneOverridesPathname_))
                {
                    connectionEstablished_ = true;
                    List<RuntimeLODOverride> lodOverrides = new List<RuntimeLODOverride>();
                    List<RuntimeEntityDeleteItem> deleteItems = new List<RuntimeEntityDeleteItem>();
                    List<RuntimeAttributeOverride> attributeOverrides = new List<RuntimeAttributeOverride>();
                    // Load fills the three empty lists in place. If the file cannot be read or
                    // parsed it leaves them empty, which makes this cycle raise no events and
                    // empties the caches; the next good poll then reports everything as added.
                    Load(sceneOverridesPathname_, lodOverrides, deleteItems, attributeOverrides);

                    // Diffing happens before the swap so the previous field still holds last
                    // cycle's list; swapping first would compare the list with itself and raise
                    // nothing.
                    ProcessLODOverrideUpdates(previousLODOverrides_, lodOverrides);
                    lock (cacheLock_)
                    {
                        previousLODOverrides_ = lodOverrides;
                    }
                                        

                    ProcessEntityDeleteUpdates(previousEntityDeleteItems_, deleteItems);
                    lock (cacheLock_)
                    {
                        previousEntityDeleteItems_ = deleteItems;
                    }

                    ProcessAttributeOverrideUpdates(previousAttributeOverrides_, attributeOverrides);
                    lock (cacheLock_)
                    {
                        previousAttributeOverrides_ = attributeOverrides;
                    }

                    // The delay comes after the request time, so successive polls start at least
                    // five seconds apart.
                    System.Threading.Thread.Sleep(5000);
                }
                else
                {
                    // The null check skips an event with no subscribers, and
                    // connectionEstablished_ limits the call to the first failure after a success.
                    if (OnConnectionLost != null && connectionEstablished_)
                    {
                        OnConnectionLost();
                    }
                    connectionEstablished_ = false;
                    System.Threading.Thread.Sleep(5000);
                }
            }
        }

        /// <summary>
        /// Fetches the outgoing changes and writes them to pathname, returning false on any failure
        /// such as a timeout, an HTTP error, an unwritable file or malformed XML.
        /// </summary>
        private bool Save(String pathname)
        {
            try
            {
                String uri = String.Format("http://{0}/Scene/OutgoingChanges", gameIPAddress_);
                WebRequest request = WebRequest.Create(uri);
                request.Timeout = 5000;

                using (WebResponse response = request.GetResponse())
                using (MemoryStream memStream = new MemoryStream(8196))
                using (Stream responseStream = response.GetResponseStream())
                {
                    byte[] block = new byte[8196];
                    // Copies the body in blocks until Read returns zero, buffering the whole
                    // response in memory.
                    int bytesRead = responseStream.Read(block, 0, block.Length);
                    while (bytesRead > 0)
                    {
                        memStream.Write(block, 0, bytesRead);
                        bytesRead = responseStream.Read(block, 0, block.Length);
                    }

                    // Rewinds so XDocument.Load reads the buffered bytes from the start rather
                    // than from the end.
                    memStream.Seek(0, SeekOrigin.Begin);

                    // Parsing before saving means a response that is not well-formed XML throws
                    // here and the file on disk keeps its previous contents.
                    XDocument doc = XDocument.Load(memStream);
                    doc.Save(pathname);
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the saved file into the caller's lists. Each item is parsed inside its own try,
        /// so an item with a missing element or unparsable value is skipped while the rest still
        /// load. Only a failure outside the items, such as a missing or unreadable file, clears all
        /// three lists. Each of the four sections is optional, and an absent one contributes
        /// nothing.
        /// </summary>
        private void Load(String pathname, List<RuntimeLODOverride> lodOverrides, List<RuntimeEntityDeleteItem> deleteItems, List<RuntimeAttributeOverride> attributeOverrides)
        {
            try
            {
                // Keyed by guid so a childDistanceOverride item can be merged into the
                // distanceOverride item with the same guid; the guid alone decides the merge,
                // unlike the IMAPName, Guid and Hash triple used for diffing.
                Dictionary<uint, RuntimeLODOverride> distOverrideGuidMap = new Dictionary<uint, RuntimeLODOverride>();
                XDocument doc = XDocument.Load(pathname);
                
                XElement distOverrideElem = doc.Root.Element("distanceOverride");
                if (distOverrideElem != null)
                {
                    foreach (XElement distOverrideItemElem in distOverrideElem.Elements("Item"))
                    {
                        try
                        {
                            // Floats are parsed with the invariant culture so a decimal point is
                            // read the same on any machine; guid and hash use the default parse.
                            uint guid = UInt32.Parse(distOverrideItemElem.Element("guid").Attribute("value").Value);
                            uint hash = UInt32.Parse(distOverrideItemElem.Element("hash").Attribute("value").Value);
                            float px = float.Parse(distOverrideItemElem.Element("posn").Attribute("x").Value, CultureInfo.InvariantCulture);
                            float py = float.Parse(distOverrideItemElem.Element("posn").Attribute("y").Value, CultureInfo.InvariantCulture);
                            float pz = float.Parse(distOverrideItemElem.Element("posn").Attribute("z").Value, CultureInfo.InvariantCulture);
                            String imapName = distOverrideItemElem.Element("imapName").Value;
                            // Placeholder model name kept when the optional modelName element is
                            // absent; every section uses the same default.
                            String modelName = "?????";
                            if (distOverrideItemElem.Element("modelName") != null)
                            {
                                modelName = distOverrideItemElem.Element("modelName").Value;
                            }
                            float distance = float.Parse(distOverrideItemElem.Element("distance").Attribute("value").Value, CultureInfo.InvariantCulture);

                            RuntimeLODOverride lodOverride = new RuntimeLODOverride(hash, guid, px, py, pz, imapName, modelName);
                            lodOverride.Distance = distance;
                            // Dictionary.Add throws on a repeated guid, which the item's catch
                            // swallows, so the first distanceOverride item with a given guid wins
                            // and later duplicates are dropped.
                            distOverrideGuidMap.Add(guid, lodOverride);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Child distances are read after distances so they can attach to an override built
                // from the first section.
                XElement childDistOverrideElem = doc.Root.Element("childDistanceOverride");
                if (childDistOverrideElem != null)
                {
                    foreach (XElement childDistOverrideItemElem in childDistOverrideElem.Elements("Item"))
                    {
                        try
                        {
                            uint guid = UInt32.Parse(childDistOverrideItemElem.Element("guid").Attribute("value").Value);
                            float childDistance = float.Parse(childDistOverrideItemElem.Element("distance").Attribute("value").Value, CultureInfo.InvariantCulture);

                            // If our distance map doesn't have the guid, then simply construct a new one.
                            if (distOverrideGuidMap.ContainsKey(guid))
                            {
                                // A matching guid only gets its ChildDistance set; its hash,
                                // position and names stay those of the distanceOverride item. A
                                // later child item with the same guid overwrites the child
                                // distance, so the last one wins.
                                distOverrideGuidMap[guid].ChildDistance = childDistance;
                            }
                            else
                            {
                                // With no distance entry the override is built from this item
                                // alone, and Distance is not set here.
                                uint hash = UInt32.Parse(childDistOverrideItemElem.Element("hash").Attribute("value").Value);
                                float px = float.Parse(childDistOverrideItemElem.Element("posn").Attribute("x").Value, CultureInfo.InvariantCulture);
                                float py = float.Parse(childDistOverrideItemElem.Element("posn").Attribute("y").Value, CultureInfo.InvariantCulture);
                                float pz = float.Parse(childDistOverrideItemElem.Element("posn").Attribute("z").Value, CultureInfo.InvariantCulture);
                                String imapName = childDistOverrideItemElem.Element("imapName").Value;
                                String modelName = "?????";
                                if (childDistOverrideItemElem.Element("modelName") != null)
                                {
                                    modelName = childDistOverrideItemElem.Element("modelName").Value;
                                }

                                RuntimeLODOverride lodOverride = new RuntimeLODOverride(hash, guid, px, py, pz, imapName, modelName);
                                lodOverride.ChildDistance = childDistance;
                                distOverrideGuidMap.Add(guid, lodOverride);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                
                // Only now that we have the lod overrides can we fill out the list.
                lodOverrides.AddRange(distOverrideGuidMap.Values);
                
                // Delete items are not keyed by guid, so repeated entries are all added to the
                // list.
                XElement deleteElem = doc.Root.Element("mapEntityDeleteList");
                if (deleteElem != null)
                {
                    foreach (XElement deleteItemElem in deleteElem.Elements("Item"))
                    {
                        try
                        {
                            uint guid = UInt32.Parse(deleteItemElem.Element("guid").Attribute("value").Value);
                            uint hash = UInt32.Parse(deleteItemElem.Element("hash").Attribute("value").Value);
                            float px = float.Parse(deleteItemElem.Element("posn").Attribute("x").Value, CultureInfo.InvariantCulture);
                            float py = float.Parse(deleteItemElem.Element("posn").Attribute("y").Value, CultureInfo.InvariantCulture);
                            float pz = float.Parse(deleteItemElem.Element("posn").Attribute("z").Value, CultureInfo.InvariantCulture);
                            String imapName = deleteItemElem.Element("imapName").Value;
                            String modelName = "?????";
                            if (deleteItemElem.Element("modelName") != null)
                            {
                                modelName = deleteItemElem.Element("modelName").Value;
                            }

                            RuntimeEntityDeleteItem deleteItem = new RuntimeEntityDeleteItem(hash, guid, px, py, pz, imapName, modelName);
                            deleteItems.Add(deleteItem);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Attribute overrides, like delete items, go straight into the caller's list
                // without merging.
                XElement attrOverrideElem = doc.Root.Element("attributeOverride");
                if (attrOverrideElem != null)
                {
                    foreach (XElement attrOverrideItemElem in attrOverrideElem.Elements("Item"))
                    {
                        try
                        {
                            uint guid = UInt32.Parse(attrOverrideItemElem.Element("guid").Attribute("value").Value);
                            uint hash = UInt32.Parse(attrOverrideItemElem.Element("hash").Attribute("value").Value);
                            float px = float.Parse(attrOverrideItemElem.Element("posn").Attribute("x").Value, CultureInfo.InvariantCulture);
                            float py = float.Parse(attrOverrideItemElem.Element("posn").Attribute("y").Value, CultureInfo.InvariantCulture);
                            float pz = float.Parse(attrOverrideItemElem.Element("posn").Attribute("z").Value, CultureInfo.InvariantCulture);
                            String imapName = attrOverrideItemElem.Element("imapName").Value;
                            String modelName = "?????";
                            if (attrOverrideItemElem.Element("modelName") != null)
                            {
                                modelName = attrOverrideItemElem.Element("modelName").Value;
                            }

                            // All nine flags and iPriority are required; Boolean.Parse accepts
                            // true or false text, not digits, so a missing element or a value such
                            // as 1 drops the whole item.
                            bool dontCastShadows = Boolean.Parse(attrOverrideItemElem.Element("bDontCastShadows").Attribute("value").Value);
                            bool dontRenderInShadows = Boolean.Parse(attrOverrideItemElem.Element("bDontRenderInShadows").Attribute("value").Value);
                            bool dontRenderInReflections = Boolean.Parse(attrOverrideItemElem.Element("bDontRenderInReflections").Attribute("value").Value);
                            bool onlyRenderInReflections = Boolean.Parse(attrOverrideItemElem.Element("bOnlyRenderInReflections").Attribute("value").Value);
                            bool dontRenderInWaterReflections = Boolean.Parse(attrOverrideItemElem.Element("bDontRenderInWaterReflections").Attribute("value").Value);
                            bool onlyRenderInWaterReflections = Boolean.Parse(attrOverrideItemElem.Element("bOnlyRenderInWaterReflections").Attribute("value").Value);
                            bool dontRenderInMirrorReflections = Boolean.Parse(attrOverrideItemElem.Element("bDontRenderInMirrorReflections").Attribute("value").Value);
                            bool onlyRenderInMirrorReflections = Boolean.Parse(attrOverrideItemElem.Element("bOnlyRenderInMirrorReflections").Attribute("value").Value);
                            bool streamingPriorityLow = Boolean.Parse(attrOverrideItemElem.Element("bStreamingPriorityLow").Attribute("value").Value);
                            int priority = int.Parse(attrOverrideItemElem.Element("iPriority").Attribute("value").Value);
                            
                            RuntimeAttributeOverride attributeOverride = new RuntimeAttributeOverride(hash, guid, px, py, pz, imapName, modelName, dontCastShadows, dontRenderInShadows,
                                dontRenderInReflections, onlyRenderInReflections, dontRenderInWaterReflections, onlyRenderInWaterReflections,
                                dontRenderInMirrorReflections, onlyRenderInMirrorReflections, streamingPriorityLow, priority);
                            attributeOverrides.Add(attributeOverride);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Discards any entries already added, so a failure here leaves the caller with
                // three empty lists.
                lodOverrides.Clear();
                deleteItems.Clear();
                attributeOverrides.Clear();
            }
        }

        /// <summary>
        /// Look at the update list and where it contains information that doesn't exist in the previous list (and the previous list is no empty),
        /// pass those updates so they are correctly tagged add or update.
        /// </summary>
        /// <param name="previousLODOverrides"></param>
        /// <param name="lodOverrides"></param>
        private void ProcessLODOverrideUpdates(IEnumerable<RuntimeLODOverride> previousLODOverrides, IEnumerable<RuntimeLODOverride> lodOverrides)
        {
            // Entries are collected first and events raised afterwards, so all added events for
            // this poll come before all updated events.
            List<RuntimeLODOverride> addedLODOverrides = new List<RuntimeLODOverride>();
            List<RuntimeLODOverride> updatedLODOverrides = new List<RuntimeLODOverride>();

            foreach (var lodOverride in lodOverrides)
            {
                // Matching is a linear search per entry, so with 200 entries in each list a poll
                // makes up to 40,000 comparisons. Only the first previous entry with the same
                // IMAPName, Guid and Hash is used.
                RuntimeLODOverride prev = previousLODOverrides.FirstOrDefault(lo => lodOverride.IMAPName == lo.IMAPName && lodOverride.Guid == lo.Guid && lodOverride.Hash == lo.Hash);
                if (prev == null)
                {
                    addedLODOverrides.Add(lodOverride);
                }
                else if (lodOverride.ChildDistance != prev.ChildDistance || lodOverride.Distance != prev.Distance ||
                    lodOverride.PosX != prev.PosX || lodOverride.PosY != prev.PosY || lodOverride.PosZ != prev.PosZ)
                {
                    // Floats are compared exactly, so a distance moving from 100 to 100.0001
                    // counts as an update. Entries in the previous list that are now absent raise
                    // no event.
                    updatedLODOverrides.Add(lodOverride);
                }
            }

            // Handlers run synchronously on the polling thread, so a slow handler delays the cache
            // swap and the next poll.
            if (OnLODOverrideAdded != null)
            {
                foreach (var lodOverride in addedLODOverrides)
                {
                    OnLODOverrideAdded(lodOverride);
                }
            }

            if (OnLODOverrideUpdated != null)
            {
                foreach (var lodOverride in updatedLODOverrides)
                {
                    OnLODOverrideUpdated(lodOverride);
                }
            }
        }

        /// <summary>
        /// Look at the update list and where it contains information that doesn't exist in the previous list (and the previous list is no empty),
        /// pass those updates so they are correctly tagged add or update.
        /// </summary>
        /// <param name="previousDeleteItems"></param>
        /// <param name="deleteItems"></param>
        private void ProcessEntityDeleteUpdates(IEnumerable<RuntimeEntityDeleteItem> previousDeleteItems, IEnumerable<RuntimeEntityDeleteItem> deleteItems)
        {
            // Only additions are detected; a matched entry's fields are never compared, so an
            // existing delete item that moves raises nothing.
            List<RuntimeEntityDeleteItem> addedItems = new List<RuntimeEntityDeleteItem>();

            foreach (var deleteItem in deleteItems)
            {
                RuntimeEntityDeleteItem prev = previousDeleteItems.FirstOrDefault(di => deleteItem.IMAPName == di.IMAPName && deleteItem.Guid == di.Guid && deleteItem.Hash == di.Hash);
                if (prev == null)
                {
                    addedItems.Add(deleteItem);
                }
            }

            if (OnDeleteItemAdded != null)
            {
                foreach (var deleteItem in addedItems)
                {
                    OnDeleteItemAdded(deleteItem);
                }
            }
        }

        /// <summary>
        /// Look at the update list and where it contains information that doesn't exist in the previous list (and the previous list is no empty),
        /// pass those updates so they are correctly tagged add or update.
        /// </summary>
        /// <param name="previousAttributeOverrides"></param>
        /// <param name="attributeOverrides"></param>
        private void ProcessAttributeOverrideUpdates(IEnumerable<RuntimeAttributeOverride> previousAttributeOverrides, IEnumerable<RuntimeAttributeOverride> attributeOverrides)
        {
            List<RuntimeAttributeOverride> addedAttributeOverrides = new List<RuntimeAttributeOverride>();
            List<RuntimeAttributeOverride> updatedAttributeOverrides = new List<RuntimeAttributeOverride>();

            foreach (var attributeOverride in attributeOverrides)
            {
                // Uses the same triple match as the LOD diff; model name changes are ignored here
                // as well.
                RuntimeAttributeOverride prev = previousAttributeOverrides.FirstOrDefault(lo => attributeOverride.IMAPName == lo.IMAPName && attributeOverride.Guid == lo.Guid && attributeOverride.Hash == lo.Hash);
                if (prev == null)
                {
                    addedAttributeOverrides.Add(attributeOverride);
                }
                else if (attributeOverride.DontCastShadows != prev.DontCastShadows || attributeOverride.DontRenderInShadows != prev.DontRenderInShadows ||
                    attributeOverride.DontRenderInReflections != prev.DontRenderInReflections || attributeOverride.OnlyRenderInReflections != prev.OnlyRenderInReflections ||
                    attributeOverride.DontRenderInWaterReflections != prev.DontRenderInWaterReflections || attributeOverride.OnlyRenderInWaterReflections != prev.OnlyRenderInWaterReflections ||
                    attributeOverride.DontRenderInMirrorReflections != prev.DontRenderInMirrorReflections || attributeOverride.OnlyRenderInMirrorReflections != prev.OnlyRenderInMirrorReflections ||
                    attributeOverride.StreamingPriorityLow != prev.StreamingPriorityLow || attributeOverride.Priority != prev.Priority ||
                    attributeOverride.PosX != prev.PosX || attributeOverride.PosY != prev.PosY || attributeOverride.PosZ != prev.PosZ)
                {
                    updatedAttributeOverrides.Add(attributeOverride);
                }
            }

            // As with LOD overrides, all added events fire before any updated events, and removals
            // are not reported.
            if (OnAttributeOverrideAdded != null)
            {
                foreach (var attributeOverride in addedAttributeOverrides)
                {
                    OnAttributeOverrideAdded(attributeOverride);
                }
            }

            if (OnAttributeOverrideUpdated != null)
            {
                foreach (var attributeOverride in updatedAttributeOverrides)
                {
                    OnAttributeOverrideUpdated(attributeOverride);
                }
            }
        }

        #endregion
    } // LORVIVIO.GameRESTServices.Game.Map.SceneOverrideServiceClient
}
