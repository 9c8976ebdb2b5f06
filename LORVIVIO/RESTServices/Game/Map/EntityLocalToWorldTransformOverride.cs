using LORVIVIO.Base.Math;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.RESTServices.Game.Map
{
/// <summary>
/// Class for encapsulating an entity's nodeHandle and
/// local to world transform override matrix.
/// </summary>
public class EntityLocalToWorldTransformOverride
{

#region Properties

	/// <summary>
	/// EntityEditor node handle used to identify the entity in game.
	/// </summary>
	public int NodeHandle { get; private set; }

	/// <summary>
	/// Entity's new local to world transform override matrix.
	/// </summary>
	public Matrix34f LocalToWorldTransform { get; private set; }

#endregion // Properties

#region Constructor(s)

	/// <summary>
	/// EntityLocalToWorldTransformOverride constructor.
	/// </summary>
	/// <param name="nodeHandle">EntityEditor node handle used to identify the entity in game.</param>
	/// <param name="localToWorldTransform">Entity's new local to world transform override matrix</param>
	internal EntityLocalToWorldTransformOverride( int nodeHandle,
													Matrix34f localToWorldTransform )
	{
		// The constructor is internal and the setters private, so only this assembly creates
		// these, and the handle and matrix do not change after construction.
		this.NodeHandle = nodeHandle;
		this.LocalToWorldTransform = localToWorldTransform;
	}

#endregion // Constructor(s)

} // EntityLocalToWorldTransformOverride

} // LORVIVIO.RESTServices.Game.Map
