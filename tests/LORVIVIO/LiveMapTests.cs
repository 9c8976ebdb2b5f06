using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using FrontEnd.Tests.rag;
using LORVIVIO.GameRESTServices.Game.Map;
using LORVIVIO.Model.Map.SceneOverride;
using LORVIVIO.RESTServices.Game.Map;
using Xunit;

namespace FrontEnd.Tests.LORVIVIO
{
    [Collection("game stand-in")]
    public class LiveMapTests
    {
        private static readonly string Outgoing = Path.Combine(cutsceneFrameCapture.CaptureTests.Repo, "examples", "Examples", "outgoingChanges.xml");

        /// <summary>
        /// Fills the shared map section, map, container and node fields on any key-derived object
        /// in place and returns that same instance, which is why each caller can cast the result
        /// back to its concrete type.
        /// </summary>
        private static DCCEntityKey Key(DCCEntityKey key, string node)
        {
            key.MapSectionName = "mapsection_a";
            key.MapContentName = "map_a";
            key.ContainerAttributeGuid = "c1";
            key.NodeAttributeGuid = node;
            return key;
        }

        [Fact]
        public void SendUpdatesPutsOneDocument()
        {
            using (StandIn game = new StandIn())
            {
                string address = "127.0.0.1:" + game.RestPort;
                LiveMapEditingService service = new LiveMapEditingService(address);
                // Nothing is queued yet, and the call still reports success against a reachable
                // game.
                Assert.True(service.SendUpdates());

                // The add carries no section or container fields; pick, edit and delete below name
                // the same node "n-new", and the assertions show all of them land in the
                // "liveedit" section under the guid created for the add.
                service.AddEntityAdd(new DCCEntityAdd { NodeAttributeGuid = "n-new", ArchetypeName = "prop_barrel", PositionX = 5 });
                service.AddEntityPick((DCCEntityPick)Key(new DCCEntityPick { ArchetypeName = "prop_barrel" }, "n-new"), null);
                service.AddEntityEdit((DCCEntityEdit)Key(new DCCEntityEdit { PositionX = 7 }, "n-new"), null);
                // Two edits for the same node n1: the assertions on sets[2] find a single edit
                // whose x is 2, so the later edit replaces the earlier one.
                service.AddEntityEdit((DCCEntityEdit)Key(new DCCEntityEdit { PositionX = 1 }, "n1"), null);
                service.AddEntityEdit((DCCEntityEdit)Key(new DCCEntityEdit { PositionX = 2 }, "n1"), null);
                service.AddEntityDelete((DCCEntityDelete)Key(new DCCEntityDelete(), "n-new"), null);
                service.AddEntityFlagChange((DCCEntityFlagChange)Key(new DCCEntityFlagChange { OnlyRenderInShadows = true }, "n2"), null);
                // The third constructor argument is the one read back later as vPos z ("3").
                service.AddFreeCamAdjust(new FreeCamAdjust(1, 2, 3, 0, 1, 0, 0, 0, 1));
                service.AddEntityPick((DCCEntityPick)Key(new DCCEntityPick { ArchetypeName = "prop_crate" }, "n1"), null);
                // The output must hold exactly one PUT line, so neither the empty send above nor
                // this repeat send after the flush may put anything.
                Assert.True(service.SendUpdates());
                Assert.True(service.SendUpdates());

                game.WaitFor("END PUT");
                string output = game.Output;
                Assert.Single(output.Split('\n'), line => line == "PUT /Scene/MapLiveEdit");
                // The body runs from the root element's opening tag up to the "END PUT" marker.
                int start = output.IndexOf("<MapLiveEditRestInterface>");
                XElement root = XElement.Parse(output.Substring(start, output.IndexOf("END PUT") - start));
                XElement[] sets = root.Element("incomingEditSets").Elements("CEntityEditSet").ToArray();
                // Every item carries its identifier as the value attribute of a guid child
                // element.
                Func<XElement, string> guid = e => e.Element("guid").Attribute("value").Value;

                // sets[0] holds the add and sets[1] the later edits and the delete of that same
                // new node; both report "liveedit" even though the keys were filled with
                // mapsection_a.
                string added = guid(sets[0].Element("entityAdds").Element("CEntityAdd"));
                Assert.Equal("liveedit", sets[0].Element("mapSectionName").Value);
                Assert.Equal("liveedit", sets[1].Element("mapSectionName").Value);
                Assert.Equal(added, guid(sets[1].Element("entityEdits").Elements("CEntityEdit").First()));
                Assert.Equal("7", sets[1].Element("entityEdits").Elements("CEntityEdit").Last().Element("vPos").Attribute("x").Value);
                Assert.Equal(added, guid(sets[1].Element("entityDeletes").Element("CEntityDelete")));

                // The expected runtime guid for n1 is built from the map content, container and
                // node names, with null as the first argument, and must equal what the service
                // wrote.
                string n1 = MaxGameKeyTranslator.BuildRuntimeGuid(null, "map_a", "c1", "n1").ToString();
                Assert.Equal("mapsection_a", sets[2].Element("mapSectionName").Value);
                XElement edit = Assert.Single(sets[2].Element("entityEdits").Elements());
                Assert.Equal(new[] { n1, "2" }, new[] { guid(edit), edit.Element("vPos").Attribute("x").Value });
                // The flag change for n2 lands in the same set as n1's edit, since both keys share
                // section, map and container.
                XElement flags = sets[2].Element("entityFlagChanges").Element("CEntityFlagChange");
                Assert.Equal("true", flags.Element("bOnlyRenderInShadows").Attribute("value").Value);
                Assert.Equal("3", root.Element("incomingCameraChanges").Element("CFreeCamAdjust").Element("vPos").Attribute("z").Value);
                // Picks keep their queued order: the new node's pick resolves to the add's guid
                // and "liveedit", and n1's pick to its runtime guid and mapsection_a.
                XElement[] picks = root.Element("incomingPickerSelect").Elements("CEntityPickEvent").ToArray();
                Assert.Equal(new[] { added, "liveedit" }, new[] { guid(picks[0]), picks[0].Element("mapSectionName").Value });
                Assert.Equal(new[] { n1, "mapsection_a" }, new[] { guid(picks[1]), picks[1].Element("mapSectionName").Value });
            }
        }

        [Fact]
        public void NoGameGivesFalseAndNothing()
        {
            // A free port with no listener stands for a game that is not running.
            string address = "127.0.0.1:" + StandIn.FreePort();
            LiveMapEditingService service = new LiveMapEditingService(address);
            service.AddFreeCamAdjust(new FreeCamAdjust(1, 2, 3, 0, 1, 0, 0, 0, 1));
            // All three clients report the absent game without throwing: false from SendUpdates,
            // an empty update list, and IsAvailable false.
            Assert.False(service.SendUpdates());
            Assert.Empty(new GameToMaxLiveEditingServiceClient(address).GetUpdates());
            Assert.False(new SceneOverrideServiceClient(address, Path.GetTempFileName()).IsAvailable);
        }

        [Fact]
        public void GetUpdatesMatchesRegisteredNodesOnly()
        {
            // German formatting uses a comma as decimal separator, so reading 10.5 below only
            // works if the client parses numbers independently of the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // async-local: this test only
            using (StandIn game = new StandIn(0, Outgoing))
            {
                GameToMaxLiveEditingServiceClient client = new GameToMaxLiveEditingServiceClient("127.0.0.1:" + game.RestPort);
                // Handles 1 and 2 are registered for n1 and n2; only one override comes back, and
                // it carries handle 1 with translation row D equal to (10.5, 20, 30).
                client.RegisterMaxNode(Key(new DCCEntityKey { NodeHandle = 1 }, "n1"), null);
                client.RegisterMaxNode(Key(new DCCEntityKey { NodeHandle = 2 }, "n2"), null);
                EntityLocalToWorldTransformOverride update = Assert.Single(client.GetUpdates());
                Assert.Equal(1, update.NodeHandle);
                Assert.Equal(new[] { 10.5f, 20f, 30f }, new[] { update.LocalToWorldTransform.D.X, update.LocalToWorldTransform.D.Y, update.LocalToWorldTransform.D.Z });
            }
        }

        [Fact]
        public void SceneOverridesReportAddedThenUpdatedItems()
        {
            // The test rewrites the served file later, so it works on a temp copy and leaves the
            // shared sample untouched.
            string outgoing = Path.GetTempFileName();
            File.Copy(Outgoing, outgoing, true);
            using (StandIn game = new StandIn(0, outgoing))
            {
                SceneOverrideServiceClient client = new SceneOverrideServiceClient("127.0.0.1:" + game.RestPort, Path.GetTempFileName());
                Assert.True(client.IsAvailable);
                List<string> events = new List<string>();
                // Events are raised on the client's own thread, so the list is only touched under
                // a lock.
                Action<string, RuntimeEntityItem> log = (name, item) => { lock (events) events.Add(name + " " + item.Guid); };
                client.OnLODOverrideAdded += o => log("lod+", o);
                client.OnLODOverrideUpdated += o => log("lod~", o);
                client.OnDeleteItemAdded += o => log("delete+", o);
                client.OnAttributeOverrideAdded += o => log("attr+", o);
                client.OnAttributeOverrideUpdated += o => log("attr~", o);
                ManualResetEventSlim lost = new ManualResetEventSlim();
                int lostCount = 0;
                // Counted with Interlocked for the same reason; the count shows the event fires
                // only once.
                client.OnConnectionLost += () => { Interlocked.Increment(ref lostCount); lost.Set(); };

                CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // async-local: this test and the client's thread
                client.Connect();
                Func<int, string[]> waitFor = count =>
                {
                    // Polls at most 150 times 50 ms (7.5 s) until enough events have arrived, then
                    // returns a snapshot; on timeout it returns whatever arrived, so the assertion
                    // shows the partial list.
                    for (int i = 0; i < 150 && events.Count < count; i++) Thread.Sleep(50);
                    lock (events) return events.ToArray();
                };
                Assert.Equal(new[] { "lod+ 101175897", "lod+ 4232167117", "delete+ 555", "attr+ 101175897" }, waitFor(4));
                Assert.Equal(150.5f, client.GetCachedLODOverrides()[0].Distance);
                Assert.Single(client.GetCachedDeleteItems());

                // Changing the distance 150.5 to 200 and the priority 2 to 3 keeps their guids, so
                // the LOD and attribute entries are reported as updated; changing guid 555 to 556
                // makes the client report a new delete item.
                File.WriteAllText(outgoing, File.ReadAllText(Outgoing).Replace("<distance value=\"150.5\" />", "<distance value=\"200\" />")
                    .Replace("<iPriority value=\"2\" />", "<iPriority value=\"3\" />").Replace("<guid value=\"555\" />", "<guid value=\"556\" />"));
                Assert.Equal(new[] { "lod~ 101175897", "delete+ 556", "attr~ 101175897" }, waitFor(7).Skip(4));
                // Priority 3 shows the cache holds the updated attribute entry, not the first one.
                Assert.Equal(3, client.GetCachedAttributeOverrides()[0].Priority);

                client.ClearCachedLODOverrides();
                client.ClearCachedDeleteItems();
                client.ClearCachedAttributeOverrides();
                Assert.Empty(client.GetCachedLODOverrides());
                Assert.Empty(client.GetCachedDeleteItems());
                Assert.Empty(client.GetCachedAttributeOverrides());

                game.Kill();
                Assert.True(lost.Wait(8000));
                Thread.Sleep(1000);
                client.Disconnect();
                Assert.Equal(1, lostCount);
            }
        }
    }
}
