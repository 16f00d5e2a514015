using System;

namespace GameStaticData
{
	/// <summary>
	/// Marks a string field that names an asset file.
	/// </summary>
	public class ExternalFileReferenceAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks an asset file name that the data consistency check looks up.
	/// </summary>
	public class ConsistencyCheckAssetAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a string field that holds a localisation tag.
	/// </summary>
	public class LocalizeAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a localisation tag that only the server uses.
	/// </summary>
	public class LocalizeServerOnlyAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks records that the data converter turns from XML into their loaded form.
	/// </summary>
	public interface IXmlConvertable
	{
	}

	/// <summary>
	/// A reference to another record by id, resolved once loading ends.
	/// </summary>
	public interface IReference
	{
	}
}
