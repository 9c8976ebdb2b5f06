using System.Xml.Linq;

namespace LORVIVIO.RESTServices.Game.Map
{
/// <summary>
/// Class to encapsulate a free cam adjust.
/// </summary>
public class FreeCamAdjust
{

#region Properties

	/// <summary>
	/// Position X.
	/// </summary>
	public float PositionX { get; private set; }

	/// <summary>
	/// Position Y.
	/// </summary>
	public float PositionY { get; private set; }

	/// <summary>
	/// Position Z.
	/// </summary>
	public float PositionZ { get; private set; }

	/// <summary>
	/// Front X.
	/// </summary>
	public float FrontX { get; private set; }

	/// <summary>
	/// Front Y.
	/// </summary>
	public float FrontY { get; private set; }

	/// <summary>
	/// Front Z.
	/// </summary>
	public float FrontZ { get; private set; }

	/// <summary>
	/// Up X.
	/// </summary>
	public float UpX { get; private set; }

	/// <summary>
	/// Up Y.
	/// </summary>
	public float UpY { get; private set; }

	/// <summary>
	/// Up Z.
	/// </summary>
	public float UpZ { get; private set; }

#endregion // Properties

#region Constructor(s)

	/// <summary>
	/// FreeCamAdjust constructor.
	/// </summary>
	/// <param name="positionX">Position X.</param>
	/// <param name="positionY">Position Y.</param>
	/// <param name="positionZ">Position Z.</param>
	/// <param name="frontX">Front X.</param>
	/// <param name="frontY">Front Y.</param>
	/// <param name="frontZ">Front Z.</param>
	/// <param name="upX">Up X.</param>
	/// <param name="upY">Up Y.</param>
	/// <param name="upZ">Up Z.</param>
	public FreeCamAdjust( float positionX,
							float positionY,
							float positionZ,
							float frontX,
							float frontY,
							float frontZ,
							float upX,
							float upY,
							float upZ )
	{
		// Values are stored as given. Nothing normalises the front or up vectors or checks that
		// they are perpendicular, so a caller must pass a usable camera basis.
		this.PositionX = positionX;
		this.PositionY = positionY;
		this.PositionZ = positionZ;
		this.FrontX = frontX;
		this.FrontY = frontY;
		this.FrontZ = frontZ;
		this.UpX = upX;
		this.UpY = upY;
		this.UpZ = upZ;
	}

#endregion // Constructor(s)

#region Internal Methods

	/// <summary>
	/// Returns an XElement with this object's data.
	/// </summary>
	internal XElement ToXElement()
	{
		// LINQ to XML formats float attributes with XmlConvert, so the decimal separator is always
		// '.' whatever the machine's culture. For example, a position of (1.5, 0, -2) becomes
		// <vPos x="1.5" y="0" z="-2" />. The children are always written in the order vPos,
		// vFront, vUp.
		XElement xml = new XElement( "CFreeCamAdjust",
									new XElement( "vPos",
												new XAttribute( "x", this.PositionX ),
												new XAttribute( "y", this.PositionY ),
												new XAttribute( "z", this.PositionZ ) ),
									new XElement( "vFront",
												new XAttribute( "x", this.FrontX ),
												new XAttribute( "y", this.FrontY ),
												new XAttribute( "z", this.FrontZ ) ),
									new XElement( "vUp",
												new XAttribute( "x", this.UpX ),
												new XAttribute( "y", this.UpY ),
												new XAttribute( "z", this.UpZ ) ) );
		return xml;
	}

#endregion // Internal Methods

} // FreeCamAdjust

} // LORVIVIO.RESTServices.Game.Map
