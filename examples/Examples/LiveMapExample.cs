/*
 * Drives three clients against one game address. Entity adds, edits, deletes, flag changes, a
 * free-camera adjustment and a pick are queued on LiveMapEditingService, and then SendUpdates is
 * called once and its result printed. One node key is registered with
 * GameToMaxLiveEditingServiceClient, and the transform overrides it returns are printed.
 * SceneOverrideServiceClient gets three event handlers, connects for one second and disconnects;
 * the method then returns 0 whatever was received.
 */
using System;
using System.IO;
using System.Threading;
using LORVIVIO.GameRESTServices.Game.Map;
using LORVIVIO.RESTServices.Game.Map;

namespace Examples
{
    /// <summary>
    /// livemap GAME: sends live map edits to the game's REST service and reads its overrides back.
    /// </summary>
    public static class LiveMapExample
    {
        public static int Run(string[] args)
        {
            // Exactly one argument, the game address as host:port, is accepted; any other count
            // prints usage and returns 2.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Examples livemap 127.0.0.1:PORT");
                return 2;
            }
            string game = args[0];

            LiveMapEditingService edits = new LiveMapEditingService(game);
            // The new entity names only its node guid and archetype, while the edit, delete, flag
            // change and pick below locate an existing node by section, content, container and
            // node guid.
            edits.AddEntityAdd(new DCCEntityAdd { NodeAttributeGuid = "n-new", ArchetypeName = "prop_barrel", PositionX = 1, ScaleX = 1, ScaleZ = 1, RotationW = 1, LODDistance = 100 });
            edits.AddEntityEdit(new DCCEntityEdit { MapSectionName = "mapsection_a", MapContentName = "map_a", ContainerAttributeGuid = "c1", NodeAttributeGuid = "n1", PositionX = 10, PositionY = 20, PositionZ = 30, RotationW = 1, ScaleX = 1, ScaleZ = 1, LODDistance = 150 }, null);
            edits.AddEntityDelete(new DCCEntityDelete { MapSectionName = "mapsection_b", MapContentName = "map_b", ContainerAttributeGuid = "c2", NodeAttributeGuid = "n5" }, null);
            edits.AddEntityFlagChange(new DCCEntityFlagChange { MapSectionName = "mapsection_a", MapContentName = "map_a", ContainerAttributeGuid = "c1", NodeAttributeGuid = "n2", DontRenderInShadows = true }, null);
            edits.AddFreeCamAdjust(new FreeCamAdjust(0, 0, 10, 0, 1, 0, 0, 0, 1));
            edits.AddEntityPick(new DCCEntityPick { MapSectionName = "mapsection_a", MapContentName = "map_a", ContainerAttributeGuid = "c1", NodeAttributeGuid = "n1", ArchetypeName = "prop_barrel" }, null);
            Console.WriteLine("SendUpdates: {0}", edits.SendUpdates());

            GameToMaxLiveEditingServiceClient overrides = new GameToMaxLiveEditingServiceClient(game);
            // Node n1 is registered under handle 1, and the loop below prints each returned
            // override by its NodeHandle.
            overrides.RegisterMaxNode(new DCCEntityKey { NodeHandle = 1, MapSectionName = "mapsection_a", MapContentName = "map_a", ContainerAttributeGuid = "c1", NodeAttributeGuid = "n1" }, null);
            foreach (EntityLocalToWorldTransformOverride transform in overrides.GetUpdates())
                Console.WriteLine("node {0}: {1}", transform.NodeHandle, transform.LocalToWorldTransform);

            // The second argument is a path in the temp folder, built here and handed to the
            // client unchanged.
            SceneOverrideServiceClient scene = new SceneOverrideServiceClient(game, Path.Combine(Path.GetTempPath(), "sceneOverrides.xml"));
            Console.WriteLine("scene overrides available: {0}", scene.IsAvailable);
            // The handlers are attached before Connect so that events raised once connected
            // already have listeners.
            scene.OnLODOverrideAdded += o => Console.WriteLine("LOD override added: {0} {1} distance {2} child {3}", o.IMAPName, o.Guid, o.Distance, o.ChildDistance);
            scene.OnDeleteItemAdded += d => Console.WriteLine("delete added: {0} {1} {2}", d.IMAPName, d.Guid, d.ModelName);
            scene.OnAttributeOverrideAdded += a => Console.WriteLine("attribute override added: {0} {1} no shadows {2} priority {3}", a.IMAPName, a.Guid, a.DontCastShadows, a.Priority);
            scene.Connect();
            // The one-second sleep is the only time the client stays connected, so only events
            // raised within it get printed.
            Thread.Sleep(1000);
            scene.Disconnect();
            return 0;
        }
    }
}
