/*
 * Pulls the transform overrides that the game runtime reports and maps them back to DCC node
 * handles. RegisterMaxNode must be called first for each node, storing its handle with the entity
 * key built from it. GetUpdates then fetches an XML document over HTTP through GetRuntimeUpdates,
 * matches each reported item to a registered key by guid and map section, and parses its matrix
 * text with CreateMatrixFromText. Items that match no registered key, or whose text lacks exactly
 * twelve values, are left out, and a failed request yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

using LORVIVIO.Base.Math;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.RESTServices.Game.Map
{
/// <summary>
/// Client class for the LiveMapEditingRestService service.
/// </summary>
public class GameToMaxLiveEditingServiceClient
{

#region Constructor(s)

	/// <summary>
	/// GameToMaxLiveEditingServiceClient constructor.
	/// </summary>
	/// <param name="gameIPAddress">Game IP address.</param>
	public GameToMaxLiveEditingServiceClient( String gameIPAddress )
	{
		this.gameIPAddress_ = gameIPAddress;
		this.nodeHandleKeyMap_ = new Dictionary<int, EntityKey>();
	}

#endregion // Constructor(s)

#region Public Methods

	/// <summary>
	/// Register the entity node.
	/// </summary>
	/// <param name="dccEntityKey">DCC entity key.</param>
	/// <param name="contentNode">Content node.</param>
	public void RegisterMaxNode( DCCEntityKey dccEntityKey,
									IContentNode contentNode )
	{
		// A handle that is already registered keeps its first key, so a later call for the same
		// handle is ignored.
		if ( !this.nodeHandleKeyMap_.ContainsKey( dccEntityKey.NodeHandle ) )
		{
			EntityKey entityKey = MaxGameKeyTranslator.DCCEntityKeyToEntityKey( dccEntityKey, contentNode );
			this.nodeHandleKeyMap_.Add( dccEntityKey.NodeHandle, entityKey );
		}
	}

	/// <summary>
	/// Retrieves entity local to world transform overrides from the game runtime.
	/// </summary>
	/// <returns>The transform overrides for registered entities.</returns>
	public EntityLocalToWorldTransformOverride[] GetUpdates()
	{
		List<EntityLocalToWorldTransformOverride> updates = new List<EntityLocalToWorldTransformOverride>();

		XDocument runtimeUpdates = GetRuntimeUpdates();
		if ( runtimeUpdates != null )
		{
			// The root element's name is not checked; only its entityMatrixOverride child is read.
			XElement entityMatrixOverride = runtimeUpdates.Root.Element( "entityMatrixOverride" );
			if ( entityMatrixOverride != null )
			{
				foreach ( XElement matrixItem in entityMatrixOverride.Elements( "Item" ) )
				{
					UInt32 guid = UInt32.Parse( matrixItem.Element( "guid" ).Attribute( "value" ).Value );
					String imapName = matrixItem.Element( "imapName" ).Value;
					// A key matches when its guid is equal and the reported imapName begins with
					// its map section name, so "section_01_a" matches a key with section
					// "section_01"; if several match, the first one enumerated wins.
					EntityKey entityKey = this.nodeHandleKeyMap_.Values.FirstOrDefault( ek =>
									(ek.Guid == guid) && imapName.StartsWith( ek.MapSectionName ) );
					if ( entityKey != null )
					{
						// The handle is recovered by searching the map again for the matched key,
						// which walks every entry once per reported item.
						int nodeHandle = this.nodeHandleKeyMap_.First( kvp => kvp.Value == entityKey ).Key;
						String transformText = matrixItem.Element( "matrix" ).Value;

						Matrix34f localToWorldTransform;
						bool result = CreateMatrixFromText( transformText, out localToWorldTransform );
						if ( result )
						{
							EntityLocalToWorldTransformOverride newLocalToWorldTransform =
								new EntityLocalToWorldTransformOverride( nodeHandle, localToWorldTransform );
							updates.Add( newLocalToWorldTransform );
						}
					}
				}
			}
		}

		return updates.ToArray();
	}

#endregion // Public Methods

#region Private Methods

	/// <summary>
	/// Builds a matrix from twelve whitespace separated values.
	/// </summary>
	private static bool CreateMatrixFromText( String text,
												out Matrix34f matrix )
	{
		matrix = new Matrix34f();

		String[] allTokens = text.Trim().Split( new char[] { ' ', '\t', '\n', '\r' } );
		// Splitting on single whitespace characters leaves empty tokens between runs such as "1
		// 0", so these are dropped before the values are counted.
		String[] tokens = allTokens.Where( token => (token.Length > 0) ).ToArray();
		if ( tokens.Length != 12 )
		{
			return false;
		}

		// The text holds three rows of four values, and each vector takes one column: "1 0 0 5 0 1
		// 0 6 0 0 1 7" gives (1,0,0), (0,1,0), (0,0,1) and (5,6,7). Invariant culture keeps "1.5"
		// parsing the same on any locale.
		matrix = new Matrix34f(
			new Vector3f( float.Parse( tokens[0], CultureInfo.InvariantCulture ), float.Parse( tokens[4], CultureInfo.InvariantCulture ), float.Parse( tokens[8], CultureInfo.InvariantCulture ) ),
			new Vector3f( float.Parse( tokens[1], CultureInfo.InvariantCulture ), float.Parse( tokens[5], CultureInfo.InvariantCulture ), float.Parse( tokens[9], CultureInfo.InvariantCulture ) ),
			new Vector3f( float.Parse( tokens[2], CultureInfo.InvariantCulture ), float.Parse( tokens[6], CultureInfo.InvariantCulture ), float.Parse( tokens[10], CultureInfo.InvariantCulture ) ),
			new Vector3f( float.Parse( tokens[3], CultureInfo.InvariantCulture ), float.Parse( tokens[7], CultureInfo.InvariantCulture ), float.Parse( tokens[11], CultureInfo.InvariantCulture ) ) );
		return true;
	}

	/// <summary>
	/// Gets runtime updates from the game.
	/// </summary>
	/// <returns>The updates document, or null on failure.</returns>
	private XDocument GetRuntimeUpdates()
	{
		try
		{
			String uri = String.Format( "http://{0}/Scene/OutgoingChanges", this.gameIPAddress_ );
			WebRequest request = WebRequest.Create( uri );
			// Timeout is in milliseconds, so the request gives up after five seconds.
			request.Timeout = 5000;
			using ( WebResponse response = request.GetResponse() )
			{
				using ( MemoryStream responseStream = new MemoryStream( 8196 ) )
				{
					using ( Stream stream = response.GetResponseStream() )
					{
						// The whole body is copied into memory before any XML parsing starts.
						byte[] buffer = new byte[8196];
						int size = stream.Read( buffer, 0, buffer.Length );
						while ( size > 0 )
						{
							responseStream.Write( buffer, 0, size );
							size = stream.Read( buffer, 0, buffer.Length );
						}
						responseStream.Seek( 0, SeekOrigin.Begin );
						XmlReaderSettings settings = new XmlReaderSettings();
						// With DTDs prohibited and no resolver, a document carrying a DTD throws
						// and ends in the null return.
						settings.DtdProcessing = DtdProcessing.Prohibit;
						settings.XmlResolver = null;
						using ( XmlReader reader = XmlReader.Create( responseStream, settings ) )
						{
							XDocument runtimeUpdates = XDocument.Load( reader );
							return runtimeUpdates;
						}
					}
				}
			}
		}
		catch ( Exception )
		{
			// Network, timeout and parse failures all land here, which GetUpdates turns into an
			// empty result.
			return null;
		}
	}

#endregion // Private Methods

#region Private Data Members

	/// <summary>
	/// Game IP address.
	/// </summary>
	private String gameIPAddress_;

	/// <summary>
	/// Map of node handles to entity keys.
	/// </summary>
	private Dictionary<int, EntityKey> nodeHandleKeyMap_;

#endregion // Private Data Members

} // GameToMaxLiveEditingServiceClient

} // LORVIVIO.RESTServices.Game.Map
