using System;

namespace LORVIVIO.RESTServices.Game.Map
{
/// <summary>
/// Identifies an entity node of the DCC scene.
/// </summary>
public class DCCEntityKey
{
	/// <summary>
	/// The DCC node handle.
	/// </summary>
	public int NodeHandle { get; set; }

	/// <summary>
	/// Map section name.
	/// </summary>
	public String MapSectionName { get; set; }

	/// <summary>
	/// Map content name.
	/// </summary>
	public String MapContentName { get; set; }

	/// <summary>
	/// Container attribute guid.
	/// </summary>
	public String ContainerAttributeGuid { get; set; }

	/// <summary>
	/// Node attribute guid.
	/// </summary>
	public String NodeAttributeGuid { get; set; }

} // DCCEntityKey

/// <summary>
/// An entity deleted in the DCC scene.
/// </summary>
public class DCCEntityDelete : DCCEntityKey
{
} // DCCEntityDelete

/// <summary>
/// An entity selected in the DCC scene.
/// </summary>
public class DCCEntityPick : DCCEntityKey
{
	/// <summary>
	/// Archetype name.
	/// </summary>
	public String ArchetypeName { get; set; }

} // DCCEntityPick

/// <summary>
/// An entity whose render flags changed in the DCC scene.
/// </summary>
public class DCCEntityFlagChange : DCCEntityKey
{
	/// <summary>
	/// These six flags are passed on in the same order that EntityFlagChange serializes them. A
	/// flag added here needs a matching name in EntityFlagChange's name list.
	/// </summary>
	public bool DontRenderInShadows { get; set; }
	public bool OnlyRenderInShadows { get; set; }
	public bool DontRenderInReflections { get; set; }
	public bool OnlyRenderInReflections { get; set; }
	public bool DontRenderInWaterReflections { get; set; }
	public bool OnlyRenderInWaterReflections { get; set; }

} // DCCEntityFlagChange

/// <summary>
/// An entity whose transform or LOD distances changed in the DCC scene.
/// </summary>
public class DCCEntityEdit : DCCEntityKey
{
	public float PositionX { get; set; }
	public float PositionY { get; set; }
	public float PositionZ { get; set; }
	public float RotationX { get; set; }
	public float RotationY { get; set; }
	public float RotationZ { get; set; }
	public float RotationW { get; set; }
	public float ScaleX { get; set; }
	/// <summary>
	/// There is no ScaleY. ScaleX is sent to the game as the combined XY scale.
	/// </summary>
	public float ScaleZ { get; set; }
	/// <summary>
	/// Both LOD distances go to the game unchanged, and no range check is made before they are
	/// sent.
	/// </summary>
	public float LODDistance { get; set; }
	public float ChildLODDistance { get; set; }
	public bool UseFullMatrix { get; set; }

} // DCCEntityEdit

/// <summary>
/// An entity added in the DCC scene.
/// </summary>
public class DCCEntityAdd : DCCEntityEdit
{
	/// <summary>
	/// Archetype name.
	/// </summary>
	public String ArchetypeName { get; set; }

} // DCCEntityAdd

} // LORVIVIO.RESTServices.Game.Map
