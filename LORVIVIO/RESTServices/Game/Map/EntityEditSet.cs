using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;

using LORVIVIO.Base.Math;

namespace LORVIVIO.RESTServices.Game.Map
{
/// <summary>
/// Class to encapsulate a new entity for the game.
/// </summary>
public class EntityAdd
{
	/// <summary>
	/// EntityAdd constructor.
	/// </summary>
	/// <param name="archetypeName">Archetype of the new entity.</param>
	/// <param name="guid">Runtime guid given to the new entity.</param>
	public EntityAdd( String archetypeName, UInt32 guid )
	{
		archetypeName_ = archetypeName;
		guid_ = guid;
	}

	/// <summary>
	/// Returns an XElement with this object's data.
	/// </summary>
	internal XElement ToXElement()
	{
		// The archetype name is written under the modelName tag. Only guid and name go here, so
		// position and LOD reach the game through a separate EntityEdit with the same guid.
		return new XElement( "CEntityAdd",
							new XElement( "guid", new XAttribute( "value", guid_ ) ),
							new XElement( "modelName", archetypeName_ ) );
	}

	private readonly String archetypeName_;
	private readonly UInt32 guid_;

} // EntityAdd

/// <summary>
/// Class to encapsulate an entity's transform and LOD distance edit for the game.
/// </summary>
public class EntityEdit
{
	/// <summary>
	/// EntityEdit constructor.
	/// </summary>
	/// <param name="guid">Runtime guid.</param>
	/// <param name="position">Position.</param>
	/// <param name="rotation">Rotation.</param>
	/// <param name="scaleXY">Scale in X and Y.</param>
	/// <param name="scaleZ">Scale in Z.</param>
	/// <param name="lodDistance">LOD distance.</param>
	/// <param name="childLodDistance">Child LOD distance.</param>
	/// <param name="useFullMatrix">True to use the full matrix.</param>
	public EntityEdit( UInt32 guid, Vector3f position, Quaternionf rotation, float scaleXY, float scaleZ,
						float lodDistance, float childLodDistance, bool useFullMatrix )
	{
		this.Guid = guid;
		position_ = position;
		rotation_ = rotation;
		scaleXY_ = scaleXY;
		scaleZ_ = scaleZ;
		lodDistance_ = lodDistance;
		childLodDistance_ = childLodDistance;
		useFullMatrix_ = useFullMatrix;
	}

	/// <summary>
	/// Runtime guid.
	/// </summary>
	public UInt32 Guid { get; private set; }

	/// <summary>
	/// Returns an XElement with this object's data.
	/// </summary>
	internal XElement ToXElement()
	{
		// XAttribute writes values through XmlConvert, so floats use invariant formatting and the
		// bool reads true or false in lower case.
		return new XElement( "CEntityEdit",
							new XElement( "guid", new XAttribute( "value", this.Guid ) ),
							new XElement( "vPos",
										new XAttribute( "x", position_.X ),
										new XAttribute( "y", position_.Y ),
										new XAttribute( "z", position_.Z ) ),
							new XElement( "qRot",
										new XAttribute( "x", rotation_.X ),
										new XAttribute( "y", rotation_.Y ),
										new XAttribute( "z", rotation_.Z ),
										new XAttribute( "w", rotation_.W ) ),
							new XElement( "scaleXY", new XAttribute( "value", scaleXY_ ) ),
							new XElement( "scaleZ", new XAttribute( "value", scaleZ_ ) ),
							new XElement( "lodDistance", new XAttribute( "value", lodDistance_ ) ),
							new XElement( "childLodDistance", new XAttribute( "value", childLodDistance_ ) ),
							new XElement( "bUseFullMatrix", new XAttribute( "value", useFullMatrix_ ) ) );
	}

	private readonly Vector3f position_;
	private readonly Quaternionf rotation_;
	private readonly float scaleXY_;
	private readonly float scaleZ_;
	private readonly float lodDistance_;
	private readonly float childLodDistance_;
	private readonly bool useFullMatrix_;

} // EntityEdit

/// <summary>
/// Class to encapsulate an entity delete for the game.
/// </summary>
public class EntityDelete
{
	/// <summary>
	/// EntityDelete constructor.
	/// </summary>
	/// <param name="guid">Runtime guid.</param>
	public EntityDelete( UInt32 guid )
	{
		guid_ = guid;
	}

	/// <summary>
	/// Returns an XElement with this object's data.
	/// </summary>
	internal XElement ToXElement()
	{
		return new XElement( "CEntityDelete", new XElement( "guid", new XAttribute( "value", guid_ ) ) );
	}

	private readonly UInt32 guid_;

} // EntityDelete

/// <summary>
/// Class to encapsulate an entity's render flag change for the game.
/// </summary>
public class EntityFlagChange
{
	/// <summary>
	/// EntityFlagChange constructor.
	/// </summary>
	public EntityFlagChange( UInt32 guid, bool dontRenderInShadows, bool onlyRenderInShadows,
							bool dontRenderInReflections, bool onlyRenderInReflections,
							bool dontRenderInWaterReflections, bool onlyRenderInWaterReflections )
	{
		guid_ = guid;
		// The order must match flagNames_ position by position, because ToXElement pairs the two
		// arrays by index.
		flags_ = new bool[] { dontRenderInShadows, onlyRenderInShadows, dontRenderInReflections, onlyRenderInReflections,
								dontRenderInWaterReflections, onlyRenderInWaterReflections };
	}

	/// <summary>
	/// Returns an XElement with this object's data.
	/// </summary>
	internal XElement ToXElement()
	{
		XElement xml = new XElement( "CEntityFlagChange", new XElement( "guid", new XAttribute( "value", guid_ ) ) );
		// flags_ and flagNames_ must stay the same length, or indexing flagNames_ throws.
		for ( int i = 0; i < flags_.Length; ++i )
		{
			xml.Add( new XElement( flagNames_[i], new XAttribute( "value", flags_[i] ) ) );
		}
		return xml;
	}

	private static readonly String[] flagNames_ = { "bDontRenderInShadows", "bOnlyRenderInShadows", "bDontRenderInReflections",
													"bOnlyRenderInReflections", "bDontRenderInWaterReflections", "bOnlyRenderInWaterReflections" };
	private readonly UInt32 guid_;
	private readonly bool[] flags_;

} // EntityFlagChange

/// <summary>
/// The adds, edits, deletes and flag changes of one map section.
/// </summary>
public class EntityEditSet
{
	public void AddEntityAdd( EntityAdd entityAdd )
	{
		adds_.Add( entityAdd );
	}

	public void AddEntityEdit( EntityEdit entityEdit )
	{
		edits_.Add( entityEdit );
	}

	public bool HasEntityEdit( UInt32 guid )
	{
		// This is a linear scan. LiveMapEditingService.AddEntityEdit uses it to keep at most one
		// edit per guid.
		return edits_.Any( edit => edit.Guid == guid );
	}

	/// <summary>
	/// Replaces the edit of an entity with a newer one.
	/// </summary>
	public void UpdateEntityEdit( UInt32 guid, EntityEdit entityEdit )
	{
		// Precondition: an edit with this guid already exists. Otherwise FindIndex returns -1 and
		// the list indexer throws ArgumentOutOfRangeException.
		edits_[edits_.FindIndex( edit => edit.Guid == guid )] = entityEdit;
	}

	public void AddEntityDelete( EntityDelete entityDelete )
	{
		deletes_.Add( entityDelete );
	}

	public void AddEntityFlagChange( EntityFlagChange entityFlagChange )
	{
		flagChanges_.Add( entityFlagChange );
	}

	/// <summary>
	/// Returns an XElement with this edit set's data for a map section.
	/// </summary>
	/// <param name="mapSectionName">Map section name.</param>
	public XElement ToXElement( String mapSectionName )
	{
		// Empty lists still produce empty container elements. The four groups always appear in
		// this order: adds, edits, deletes, flag changes.
		return new XElement( "CEntityEditSet",
							new XElement( "mapSectionName", mapSectionName ),
							new XElement( "entityAdds", adds_.Select( add => add.ToXElement() ) ),
							new XElement( "entityEdits", edits_.Select( edit => edit.ToXElement() ) ),
							new XElement( "entityDeletes", deletes_.Select( delete => delete.ToXElement() ) ),
							new XElement( "entityFlagChanges", flagChanges_.Select( change => change.ToXElement() ) ) );
	}

	private readonly List<EntityAdd> adds_ = new List<EntityAdd>();
	private readonly List<EntityEdit> edits_ = new List<EntityEdit>();
	private readonly List<EntityDelete> deletes_ = new List<EntityDelete>();
	private readonly List<EntityFlagChange> flagChanges_ = new List<EntityFlagChange>();

} // EntityEditSet

/// <summary>
/// Helpers for requests to the game's REST service.
/// </summary>
public static class WebRequestHelper
{
	/// <summary>
	/// Sends text with an HTTP PUT; false when the request fails.
	/// </summary>
	public static bool PutText( String uri, String text )
	{
		try
		{
			// A new client is created for each call, and the 5 second timeout bounds each PUT.
			using ( HttpClient client = new HttpClient() )
			{
				client.Timeout = TimeSpan.FromSeconds( 5 );
				// .Result blocks the calling thread until the PUT completes or times out. A
				// timeout or connection failure surfaces as an exception and is reported as false,
				// the same as a non-success status code.
				using ( HttpResponseMessage response = client.PutAsync( uri, new StringContent( text, Encoding.UTF8, "text/xml" ) ).Result )
				{
					return response.IsSuccessStatusCode;
				}
			}
		}
		catch ( Exception )
		{
			return false;
		}
	}

} // WebRequestHelper

} // LORVIVIO.RESTServices.Game.Map
