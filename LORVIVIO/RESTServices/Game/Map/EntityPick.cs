using System;
using System.Xml.Linq;

namespace LORVIVIO.RESTServices.Game.Map
{
/// <summary>
/// Class to encapsulate an "entity selected" event for the game.
/// </summary>
public class EntityPick
{

#region Constructor(s)

	/// <summary>
	/// EntityPick constructor.
	/// </summary>
	/// <param name="guid">Runtime guid (hashed string) for the selected entity.</param>
	/// <param name="mapSectionName">Map section name string for the selected entity.</param>
	/// <param name="archetypeName">Archetype name string for the selected entity.</param>
	public EntityPick( UInt32 guid,
						String mapSectionName,
						String archetypeName )
	{
		// Arguments are stored unchecked. A null map section or archetype name is accepted here
		// and comes out as an empty element in ToXElement.
		guid_ = guid;
		mapSectionName_ = mapSectionName;
		archetypeName_ = archetypeName;
	}

#endregion // Constructor(s)

#region Public Methods

	/// <summary>
	/// Returns an XElement with this object's data.
	/// </summary>
	public XElement ToXElement()
	{
		// The archetype name is written under "modelName" and the guid as a "value" attribute
		// rather than element text. Renaming the fields or properties does not change this XML
		// shape.
		XElement xml = new XElement( "CEntityPickEvent",
									new XElement( "guid",
												new XAttribute( "value", this.guid_ ) ),
									new XElement( "mapSectionName", this.mapSectionName_ ),
									new XElement( "modelName", this.archetypeName_ ) );
		return xml;
	}

#endregion // Public Methods

#region Private Data Members

	/// <summary>
	/// Runtime guid (hashed string) for the selected entity.
	/// </summary>
	private readonly UInt32 guid_;

	/// <summary>
	/// Map section name string for the selected entity.
	/// </summary>
	private readonly String mapSectionName_;

	/// <summary>
	/// Archetype name string for the selected entity.
	/// </summary>
	private readonly String archetypeName_;

#endregion // Private Data Members

} // EntityPick

} // LORVIVIO.RESTServices.Game.Map
