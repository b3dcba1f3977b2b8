namespace CausticsGeneratorGUI
{
	/// <summary>
	/// Image type.
	/// </summary>
	public enum ImageType : byte
	{
		/// <summary>
		/// No image data on disk.
		/// </summary>
		NO_IMAGE_DATA = 0,

		/// <summary>
		/// Uncompressed, color mapped image.
		/// </summary>
		UNCOMPRESSED_COLOR_MAPPED = 1,

		/// <summary>
		/// Uncompressed, true color image.
		/// </summary>
		UNCOMPRESSED_TRUE_COLOR = 2,
		
		/// <summary>
		/// Uncompressed, black and white image.
		/// </summary>
		UNCOMPRESSED_BLACK_AND_WHITE = 3,

		/// <summary>
		/// Compressed, color mapped image.
		/// </summary>
		RUN_LENGTH_ENCODED_COLOR_MAPPED = 9,
		
		/// <summary>
		/// Compressed, true color image.
		/// </summary>
		RUN_LENGTH_ENCODED_TRUE_COLOR = 10,
		
		/// <summary>
		/// Compressed, black and white image.
		/// </summary>
		RUN_LENGTH_ENCODED_BLACK_AND_WHITE = 11
	}

	/// <summary>
	/// Color map type
	/// </summary>
	public enum ColorMapType : byte
	{
		/// <summary>
		/// No color map.
		/// </summary>
		NO_COLOR_MAP      = 0,
		
		/// <summary>
		/// Includes colour map.
		/// </summary>
		COLOR_MAP_INCLUDED     = 1
	}

	/// <summary>
	/// RLE packet type
	/// </summary>
	public enum RLEPacketType
	{
		/// <summary>
		/// Raw packet.
		/// </summary>
		RAW = 0,

		/// <summary>
		/// Run length encoded packet.
		/// </summary>
		RUN_LENGTH = 1
	}

	/// <summary>
	/// TGA Format
	/// </summary>
	public enum TGAFormat
	{
		/// <summary>
		/// Unknown
		/// </summary>
		UNKNOWN = 0,

		/// <summary>
		/// Original TGA format.
		/// </summary>
		ORIGINAL_TGA = 100,

		/// <summary>
		/// New TGA format (TGA 2)
		/// </summary>
		NEW_TGA = 200
	}

	/// <summary>
	/// Horizontal transfer order.
	/// </summary>
	public enum HorizontalTransferOrder
	{
		/// <summary>
		/// Undefined order.
		/// </summary>
		UNKNOWN = -1,

		/// <summary>
		/// Left to right.
		/// </summary>
		RIGHT = 0,

		/// <summary>
		/// Right to left.
		/// </summary>
		LEFT = 1
	}

	/// <summary>
	/// Vertical transfer order.
	/// </summary>
	public enum VerticalTransferOrder
	{
		/// <summary>
		/// Undefined order.
		/// </summary>
		UNKNOWN = -1,

		/// <summary>
		/// Bottom to top.
		/// </summary>
		BOTTOM = 0,

		/// <summary>
		/// Top to bottom.
		/// </summary>
		TOP = 1
	}

	/// <summary>
	/// Position of the first pixel.
	/// </summary>
	public enum FirstPixelDestination
	{
		/// <summary>
		/// Unknown
		/// </summary>
		UNKNOWN = 0,

		/// <summary>
		/// Upper left.
		/// </summary>
		TOP_LEFT = 1,

		/// <summary>
		/// Upper right.
		/// </summary>
		TOP_RIGHT = 2,

		/// <summary>
		/// Lower left.
		/// </summary>
		BOTTOM_LEFT = 3,

		/// <summary>
		/// Lower right.
		/// </summary>
		BOTTOM_RIGHT = 4
	}
}
