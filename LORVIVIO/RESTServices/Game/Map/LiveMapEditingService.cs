using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using LORVIVIO.Base.Math;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.RESTServices.Game.Map
{
/// <summary>
/// Class to encapsulate all info needed to update the game runtime.
/// </summary>
public class LiveMapEditingService
{

#region Constructor(s)

	/// <summary>
	/// LiveMapEditingService constructor.
	/// </summary>		
	/// <param name="gameIPAddress">Game IP address.</param>
	public LiveMapEditingService( string gameIPAddress )
	{
		this.gameIPAddress_ = gameIPAddress;
		this.addEntitiesEditSet_ = null;
		this.addedEntitiesGuidMap_ = new Dictionary<string, UInt32>();
		this.mapSectionEntityEditSetMap_ = new Dictionary<String, EntityEditSet>();
		this.freeCamAdjust_ = null;
		this.entityPicks_ = new List<EntityPick>();
	}

#endregion // Constructor(s)

#region Public Methods

	/// <summary>
	/// Adds an entity add.
	/// </summary>
	/// <param name="dccEntityAdd">New entity data from DCC.</param>
	public void AddEntityAdd( DCCEntityAdd dccEntityAdd )
	{
		// A repeated add for the same node attribute guid is ignored, so it never creates a second
		// entity or takes a new guid.
		if ( !this.addedEntitiesGuidMap_.ContainsKey( dccEntityAdd.NodeAttributeGuid ) )
		{
			// This post-increments a static counter. The first added entity gets guid 1, and guids
			// are unique across every service instance in the process, not only this one.
			uint guid = nextAvailableGuid_++;
			this.addedEntitiesGuidMap_.Add( dccEntityAdd.NodeAttributeGuid, guid );

			// For the added entity list.
			if ( this.addEntitiesEditSet_ == null )
			{
				this.addEntitiesEditSet_ = new EntityEditSet();
			}

			// For the added entity list edit set.
			EntityAdd entityAdd = new EntityAdd( dccEntityAdd.ArchetypeName, guid );
			this.addEntitiesEditSet_.AddEntityAdd( entityAdd );

			// We add an entry to the map section entity edit set so we can get the correct transform and other edit data.
			if ( !this.mapSectionEntityEditSetMap_.ContainsKey( addedEntityMapSectionName_ ) )
			{
				this.mapSectionEntityEditSetMap_.Add( addedEntityMapSectionName_, new EntityEditSet() );
			}
			// Added entities reuse the edit path. The EntityAdd carries only archetype and guid,
			// while this edit in the liveedit section carries the transform and LOD distances.
			EntityEdit entityEdit = new EntityEdit( guid,
													new Vector3f( dccEntityAdd.PositionX,
																	dccEntityAdd.PositionY,
																	dccEntityAdd.PositionZ ),
													new Quaternionf( dccEntityAdd.RotationX,
																	dccEntityAdd.RotationY,
																	dccEntityAdd.RotationZ,
																	dccEntityAdd.RotationW ),
													dccEntityAdd.ScaleX,
													dccEntityAdd.ScaleZ,
													dccEntityAdd.LODDistance,
													dccEntityAdd.ChildLODDistance,
													dccEntityAdd.UseFullMatrix );
			this.mapSectionEntityEditSetMap_[addedEntityMapSectionName_].AddEntityEdit( entityEdit );
		}
	}

	/// <summary>
	/// Adds an entity delete.
	/// </summary>
	/// <param name="dccEntityDelete">Deleted entity data from DCC.</param>
	/// <param name="contentNode">The content node for the entity.</param>
	public void AddEntityDelete( DCCEntityDelete dccEntityDelete,
		IContentNode contentNode )
	{
		uint guid;
		String mapSectionName = dccEntityDelete.MapSectionName;
		// The guid must be resolved before the added-entity entry is removed below. For a
		// live-added node this yields its assigned guid and the liveedit section.
		this.GetGuidAndMapSectionName(
			contentNode, dccEntityDelete.MapContentName, ref mapSectionName,
			dccEntityDelete.ContainerAttributeGuid, dccEntityDelete.NodeAttributeGuid,
			out guid );
			
		if ( !this.mapSectionEntityEditSetMap_.ContainsKey( mapSectionName ) )
		{
			this.mapSectionEntityEditSetMap_.Add( mapSectionName, new EntityEditSet() );
		}

		EntityDelete entityDelete = new EntityDelete( guid );

		EntityEditSet entityEditSet = this.mapSectionEntityEditSetMap_[mapSectionName];
		entityEditSet.AddEntityDelete( entityDelete );

		// Remove it from the added entity map, if it exists.
		if ( this.addedEntitiesGuidMap_.ContainsKey( dccEntityDelete.NodeAttributeGuid ) )
		{
			// The entry is removed only after the delete is recorded, because removal changes how
			// GetGuidAndMapSectionName resolves this node. Later events for the node then get a
			// guid hashed from its names.
			this.addedEntitiesGuidMap_.Remove( dccEntityDelete.NodeAttributeGuid );
		}
	}

	/// <summary>
	/// Adds an entity edit.
	/// </summary>
	/// <param name="dccEntityEdit">Edited entity data from DCC.</param>
	/// <param name="contentNode">The content node for the entity.</param>
	public void AddEntityEdit( DCCEntityEdit dccEntityEdit,
		IContentNode contentNode )
	{
		uint guid;
		String mapSectionName = dccEntityEdit.MapSectionName;
		this.GetGuidAndMapSectionName(
			contentNode, dccEntityEdit.MapContentName, ref mapSectionName,
			dccEntityEdit.ContainerAttributeGuid, dccEntityEdit.NodeAttributeGuid,
			out guid );

		if ( !this.mapSectionEntityEditSetMap_.ContainsKey( mapSectionName ) )
		{
			this.mapSectionEntityEditSetMap_.Add( mapSectionName, new EntityEditSet() );
		}

		EntityEdit entityEdit = this.CreateEntityEdit( guid, dccEntityEdit );
		EntityEditSet entityEditSet = this.mapSectionEntityEditSetMap_[mapSectionName];
		// Only one edit per guid per section is kept. The newest transform replaces the earlier
		// one instead of both being queued.
		if ( !entityEditSet.HasEntityEdit( guid ) )
		{
			entityEditSet.AddEntityEdit( entityEdit );
		}
		else
		{
			entityEditSet.UpdateEntityEdit( guid, entityEdit );
		}
	}

	/// <summary>
	/// Adds an entity flag change.
	/// </summary>
	/// <param name="dccEntityFlagChange">Edited entity flag change data from DCC.</param>
	/// <param name="contentNode">The content node for the entity.</param>
	public void AddEntityFlagChange( DCCEntityFlagChange dccEntityFlagChange,
		IContentNode contentNode )
	{
		uint guid;
		String mapSectionName = dccEntityFlagChange.MapSectionName;
		this.GetGuidAndMapSectionName(
			contentNode, dccEntityFlagChange.MapContentName, ref mapSectionName,
			dccEntityFlagChange.ContainerAttributeGuid, dccEntityFlagChange.NodeAttributeGuid,
			out guid );

		if ( !this.mapSectionEntityEditSetMap_.ContainsKey( mapSectionName ) )
		{
			this.mapSectionEntityEditSetMap_.Add( mapSectionName, new EntityEditSet() );
		}
		EntityFlagChange entityFlagChange = this.CreateEntityFlagChange( guid, dccEntityFlagChange );
		EntityEditSet entityEditSet = this.mapSectionEntityEditSetMap_[mapSectionName];
		// Flag changes are not merged; every change is queued and all are sent in the order
		// received.
		entityEditSet.AddEntityFlagChange( entityFlagChange );
	}

	/// <summary>
	/// Adds a free cam adjust.
	/// </summary>
	/// <param name="freeCamAdjust">Free camera adjust.</param>
	public void AddFreeCamAdjust( FreeCamAdjust freeCamAdjust )
	{
		// Only the latest camera adjust is kept until the next send.
		this.freeCamAdjust_ = freeCamAdjust;
	}

	/// <summary>
	/// Adds an entity pick.
	/// </summary>
	/// <param name="dccEntityPick">Entity pick data from DCC.</param>
	/// <param name="contentNode">The content node for the entity.</param>
	public void AddEntityPick( DCCEntityPick dccEntityPick,
								IContentNode contentNode )
	{
		uint guid;
		String mapSectionName = dccEntityPick.MapSectionName;
		this.GetGuidAndMapSectionName(
			contentNode, dccEntityPick.MapContentName, ref mapSectionName,
			dccEntityPick.ContainerAttributeGuid, dccEntityPick.NodeAttributeGuid,
			out guid );
			
		// Picks are sent outside the edit sets, so no section entry is created for them.
		EntityPick entityPick = this.CreateEntityPick( guid, mapSectionName, dccEntityPick );
		this.entityPicks_.Add( entityPick );
	}

	/// <summary>
	/// Sends updates to the game.
	/// </summary>
	/// <returns>True if there was nothing to send or the send succeeded.</returns>
	public bool SendUpdates()
	{
		// When nothing is pending, no PUT is made and the result is true.
		if ( this.addEntitiesEditSet_ == null && this.mapSectionEntityEditSetMap_.Count == 0 && this.freeCamAdjust_ == null &&
			this.entityPicks_.Count == 0 )
		{
			return true;
		}

		// Create the xml document.
		XDocument doc = new XDocument( new XElement( "MapLiveEditRestInterface" ) );

		// Add add/delete/edit data for the runtime starting with the added entities.
		if ( this.addEntitiesEditSet_ != null || this.mapSectionEntityEditSetMap_.Count > 0 )
		{
			// This element is created only when edit-set data exists, so the Element lookups below
			// return non-null inside their own checks.
			doc.Root.Add( new XElement( "incomingEditSets" ) );
		}

		if ( this.addEntitiesEditSet_ != null )
		{
			// The added-entity set goes first so the game receives each EntityAdd before the
			// liveedit edit carrying its transform. The liveedit section name can therefore appear
			// in two edit sets.
			doc.Root.Element( "incomingEditSets" ).Add( this.addEntitiesEditSet_.ToXElement( addedEntityMapSectionName_ ) );
			// Pending data is cleared as it is serialized, before the PUT. A failed send therefore
			// does not requeue it.
			this.addEntitiesEditSet_ = null;
		}

		// Followed by the deletes and edits.
		if ( this.mapSectionEntityEditSetMap_.Count > 0 )
		{
			doc.Root.Element( "incomingEditSets" ).Add( this.mapSectionEntityEditSetMap_
				.Select( sectionPair => sectionPair.Value.ToXElement( sectionPair.Key ) ) );
			this.mapSectionEntityEditSetMap_.Clear();
		}

		// Add free cam adjust data.
		if ( this.freeCamAdjust_ != null )
		{
			doc.Root.Add( new XElement( "incomingCameraChanges", this.freeCamAdjust_.ToXElement() ) );
			this.freeCamAdjust_ = null;
		}

		// Add entity picker data.
		if ( this.entityPicks_.Count > 0 )
		{
			doc.Root.Add( new XElement( "incomingPickerSelect",
										(from entityPick in this.entityPicks_
										select entityPick.ToXElement())
									) );
			this.entityPicks_.Clear();
		}

		// For debugging purposes.
		String path = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), "test.xml" );
		doc.Save( path );

		// Send to game.
		String uri = String.Format( "http://{0}/Scene/MapLiveEdit", this.gameIPAddress_ );
		// PutText returns false on timeout, connection failure or a non-success status, and the
		// queues cleared above stay cleared.
		return WebRequestHelper.PutText( uri, doc.ToString() );
	}

#endregion // Public Methods

#region Private Methods

	/// <summary>
	/// Construct a game entity edit from the dcc entity edit.
	/// </summary>
	/// <param name="guid">Runtime guid.</param>
	/// <param name="dccEntityEdit">Edited entity data from DCC.</param>
	/// <returns>An entity edit to send to the game.</returns>
	private EntityEdit CreateEntityEdit( uint guid,
		DCCEntityEdit dccEntityEdit )
	{
		EntityEdit entityEdit = new EntityEdit( guid,
			new Vector3f( dccEntityEdit.PositionX,
				dccEntityEdit.PositionY,
				dccEntityEdit.PositionZ ),
			new Quaternionf( dccEntityEdit.RotationX,
				dccEntityEdit.RotationY,
				dccEntityEdit.RotationZ,
				dccEntityEdit.RotationW ),
			dccEntityEdit.ScaleX,
			dccEntityEdit.ScaleZ,
			dccEntityEdit.LODDistance,
			dccEntityEdit.ChildLODDistance,
			dccEntityEdit.UseFullMatrix );
		return entityEdit;
	}

	/// <summary>
	/// Construct a game entity flag change from the dcc entity flag change.
	/// </summary>
	/// <param name="guid">Runtime guid.</param>
	/// <param name="dccEntityFlagChange">Edited entity flag change data from DCC.</param>
	/// <returns>An entity flag change to send to the game.</returns>
	private EntityFlagChange CreateEntityFlagChange( uint guid,
													DCCEntityFlagChange dccEntityFlagChange )
	{
		EntityFlagChange entityFlagChange = new EntityFlagChange( guid,
									dccEntityFlagChange.DontRenderInShadows,
									dccEntityFlagChange.OnlyRenderInShadows,
									dccEntityFlagChange.DontRenderInReflections,
									dccEntityFlagChange.OnlyRenderInReflections,
									dccEntityFlagChange.DontRenderInWaterReflections,
									dccEntityFlagChange.OnlyRenderInWaterReflections );
		return entityFlagChange;
	}

	/// <summary>
	/// Construct a game entity pick from the dcc entity pick.
	/// </summary>
	/// <param name="guid">Runtime guid.</param>
	/// <param name="mapSectionName">Map section name, as resolved for the entity.</param>
	/// <param name="dccEntityPick">Entity pick data from DCC.</param>
	/// <returns>An entity pick to send to the game.</returns>
	private EntityPick CreateEntityPick( uint guid,
										string mapSectionName,
										DCCEntityPick dccEntityPick )
	{
		EntityPick entityPick = new EntityPick( guid,
														mapSectionName,
														dccEntityPick.ArchetypeName );
		return entityPick;
	}

	/// <summary>
	/// Gets the runtime guid and map section name of an entity.
	/// </summary>
	/// <param name="contentNode">The content node for the entity.</param>
	/// <param name="mapContentName">Map content name.</param>
	/// <param name="mapSectionName">Map section name; replaced for added entities.</param>
	/// <param name="containerAttributeGuid">Container attribute guid.</param>
	/// <param name="nodeAttributeGuid">Node attribute guid.</param>
	/// <param name="runtimeGuid">Resulting runtime guid.</param>
	private void GetGuidAndMapSectionName( IContentNode contentNode,
											string mapContentName,
											ref string mapSectionName,
											string containerAttributeGuid,
											string nodeAttributeGuid,
											out uint runtimeGuid )
	{
		// Don't check mapSectionName, they are all the same and gets built at the very beginning of this process.
		if ( !this.addedEntitiesGuidMap_.ContainsKey( nodeAttributeGuid ) )
		{
			// For a node not added live, the guid is the hash of its names and the caller's
			// section name is kept.
			runtimeGuid = MaxGameKeyTranslator.BuildRuntimeGuid( contentNode,
				mapContentName, containerAttributeGuid, nodeAttributeGuid );
		}
		else
		{
			runtimeGuid = this.addedEntitiesGuidMap_[nodeAttributeGuid];
			// Live-added nodes are always placed in the liveedit section, whatever section the DCC
			// reported.
			mapSectionName = LiveMapEditingService.addedEntityMapSectionName_;
		}
	}

#endregion // Private Methods

#region Constants

	/// <summary>
	/// Map section name for added entities.
	/// </summary>
	private static readonly string addedEntityMapSectionName_ = "liveedit";

#endregion // Constants

#region Private Static Data Members

	/// <summary>
	/// The next available guid for new entities.
	/// </summary>
	private static UInt32 nextAvailableGuid_ = 1;

#endregion // Private Static Data Members

#region Private Data Members

	/// <summary>
	/// Game IP address.
	/// </summary>
	private String gameIPAddress_;

	/// <summary>
	/// EntityEditSet for adding new entity node.
	/// </summary>
	private EntityEditSet addEntitiesEditSet_;

	/// <summary>
	/// Map of Max scene entity node attribute guids mapped to runtime guids.
	/// </summary>
	private Dictionary<String, UInt32> addedEntitiesGuidMap_;

	/// <summary>
	/// Map of map section names to their entity edit sets.
	/// </summary>
	private Dictionary<String, EntityEditSet> mapSectionEntityEditSetMap_;

	/// <summary>
	/// Pending free camera adjust.
	/// </summary>
	private FreeCamAdjust freeCamAdjust_;

	/// <summary>
	/// Pending entity picks.
	/// </summary>
	private List<EntityPick> entityPicks_;

#endregion // Private Data Members

} // LiveMapEditingService

} // LORVIVIO.RESTServices.Game.Map
