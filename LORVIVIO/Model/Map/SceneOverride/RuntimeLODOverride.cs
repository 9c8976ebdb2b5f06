/*
 * Holds map entities as the game reports them. A shared abstract base sets each entity's identity
 * once, in its constructor: hash, guid, position, IMAP name and model name. Three kinds derive
 * from it. The LOD override's two distances can still be set after construction. The delete
 * carries nothing beyond the identity. The attribute override's flags and priority are fixed once
 * its constructor sets them.
 */
using System;

namespace LORVIVIO.Model.Map.SceneOverride
{
    /// <summary>
    /// An entity of a map section that the game reports: its hash, guid, position, IMAP and model.
    /// </summary>
    public abstract class RuntimeEntityItem
    {
        /// <summary>
        /// Every derived constructor passes its first seven arguments here unchanged. Because the
        /// setters are private, these values can't be changed after construction, even by the
        /// derived classes.
        /// </summary>
        protected RuntimeEntityItem(uint hash, uint guid, float posX, float posY, float posZ, String imapName, String modelName)
        {
            Hash = hash;
            Guid = guid;
            PosX = posX;
            PosY = posY;
            PosZ = posZ;
            IMAPName = imapName;
            ModelName = modelName;
        }

        /// <summary>
        /// No value is checked: a null IMAP or model name, or a zero hash or guid, is stored
        /// exactly as given.
        /// </summary>
        public uint Hash { get; private set; }
        public uint Guid { get; private set; }
        public float PosX { get; private set; }
        public float PosY { get; private set; }
        public float PosZ { get; private set; }
        public String IMAPName { get; private set; }
        public String ModelName { get; private set; }
    }

    /// <summary>
    /// An entity's LOD distance and child LOD distance overridden in the game.
    /// </summary>
    public class RuntimeLODOverride : RuntimeEntityItem
    {
        public RuntimeLODOverride(uint hash, uint guid, float posX, float posY, float posZ, String imapName, String modelName)
            : base(hash, guid, posX, posY, posZ, imapName, modelName)
        {
        }

        /// <summary>
        /// Unlike the identity properties, the two distances aren't constructor arguments. They
        /// start at 0 until a caller sets them, and they may be changed again later.
        /// </summary>
        public float Distance { get; set; }
        public float ChildDistance { get; set; }
    }

    /// <summary>
    /// An entity deleted in the game.
    /// </summary>
    public class RuntimeEntityDeleteItem : RuntimeEntityItem
    {
        /// <summary>
        /// Adds no state: the deleted entity is known only by the identity it hands to the base.
        /// </summary>
        public RuntimeEntityDeleteItem(uint hash, uint guid, float posX, float posY, float posZ, String imapName, String modelName)
            : base(hash, guid, posX, posY, posZ, imapName, modelName)
        {
        }
    }

    /// <summary>
    /// An entity's render and streaming attributes overridden in the game.
    /// </summary>
    public class RuntimeAttributeOverride : RuntimeEntityItem
    {
        /// <summary>
        /// The ten attribute arguments follow the seven identity ones, in the same order as the
        /// properties below. All but the last are bool, so only their position tells them apart.
        /// </summary>
        public RuntimeAttributeOverride(uint hash, uint guid, float posX, float posY, float posZ, String imapName, String modelName,
            bool dontCastShadows, bool dontRenderInShadows, bool dontRenderInReflections, bool onlyRenderInReflections,
            bool dontRenderInWaterReflections, bool onlyRenderInWaterReflections, bool dontRenderInMirrorReflections,
            bool onlyRenderInMirrorReflections, bool streamingPriorityLow, int priority)
            : base(hash, guid, posX, posY, posZ, imapName, modelName)
        {
            DontCastShadows = dontCastShadows;
            DontRenderInShadows = dontRenderInShadows;
            DontRenderInReflections = dontRenderInReflections;
            OnlyRenderInReflections = onlyRenderInReflections;
            DontRenderInWaterReflections = dontRenderInWaterReflections;
            OnlyRenderInWaterReflections = onlyRenderInWaterReflections;
            DontRenderInMirrorReflections = dontRenderInMirrorReflections;
            OnlyRenderInMirrorReflections = onlyRenderInMirrorReflections;
            StreamingPriorityLow = streamingPriorityLow;
            Priority = priority;
        }

        /// <summary>
        /// Each Dont and Only pair is kept as two separate values, stored as given with no check
        /// between them.
        /// </summary>
        public bool DontCastShadows { get; private set; }
        public bool DontRenderInShadows { get; private set; }
        public bool DontRenderInReflections { get; private set; }
        public bool OnlyRenderInReflections { get; private set; }
        public bool DontRenderInWaterReflections { get; private set; }
        public bool OnlyRenderInWaterReflections { get; private set; }
        public bool DontRenderInMirrorReflections { get; private set; }
        public bool OnlyRenderInMirrorReflections { get; private set; }
        public bool StreamingPriorityLow { get; private set; }
        /// <summary>
        /// Priority is stored as given next to StreamingPriorityLow, with no range enforced.
        /// </summary>
        public int Priority { get; private set; }
    }
}
