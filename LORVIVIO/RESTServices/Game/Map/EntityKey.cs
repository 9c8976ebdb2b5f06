using System;

namespace LORVIVIO.RESTServices.Game.Map
{
/// <summary>
/// Identifies an entity in the game: its runtime guid and map section.
/// </summary>
public class EntityKey
{

#region Properties

	/// <summary>
	/// Runtime guid (hashed string).
	/// </summary>
	public UInt32 Guid { get; private set; }

	/// <summary>
	/// Map section name.
	/// </summary>
	public String MapSectionName { get; private set; }

#endregion // Properties

#region Constructor(s)

	/// <summary>
	/// EntityKey constructor.
	/// </summary>
	/// <param name="guid">Runtime guid.</param>
	/// <param name="mapSectionName">Map section name.</param>
	public EntityKey( UInt32 guid, String mapSectionName )
	{
		this.Guid = guid;
		this.MapSectionName = mapSectionName;
	}

#endregion // Constructor(s)

} // EntityKey

/// <summary>
/// Translates DCC entity identities into the game's.
/// </summary>
public static class MaxGameKeyTranslator
{
	/// <summary>
	/// The runtime guid of an entity: a 32-bit hash of its map content name, container and node attribute guids.
	/// </summary>
	public static UInt32 BuildRuntimeGuid( LORVIVIO.Pipeline.Core.IContentNode contentNode,
											String mapContentName,
											String containerAttributeGuid,
											String nodeAttributeGuid )
	{
		// Example: content "A", container "b" and node "c" hash the text "A/b/c". Because
		// HashString lowercases it, "a/b/c" yields the same guid.
		return HashString( String.Format( "{0}/{1}/{2}", mapContentName, containerAttributeGuid, nodeAttributeGuid ) );
	}

	/// <summary>
	/// The game's key for a DCC entity key.
	/// </summary>
	public static EntityKey DCCEntityKeyToEntityKey( DCCEntityKey dccEntityKey,
													LORVIVIO.Pipeline.Core.IContentNode contentNode )
	{
		UInt32 guid = BuildRuntimeGuid( contentNode, dccEntityKey.MapContentName,
										dccEntityKey.ContainerAttributeGuid, dccEntityKey.NodeAttributeGuid );
		return new EntityKey( guid, dccEntityKey.MapSectionName );
	}

	/// <summary>
	/// One-at-a-time hash of the lower case string.
	/// </summary>
	private static UInt32 HashString( String text )
	{
		UInt32 hash = 0;
		// Only the low byte of each lowercased char is added. The uint arithmetic relies on
		// wrapping, so this must not run in a checked context.
		foreach ( char c in text.ToLowerInvariant() )
		{
			hash += (byte)c;
			hash += hash << 10;
			hash ^= hash >> 6;
		}
		// These final mixing steps run once, after all characters have been added.
		hash += hash << 3;
		hash ^= hash >> 11;
		hash += hash << 15;
		return hash;
	}

} // MaxGameKeyTranslator

} // LORVIVIO.RESTServices.Game.Map
