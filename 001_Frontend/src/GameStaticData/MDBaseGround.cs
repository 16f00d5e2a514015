/*
 * Defines the XML shapes for base areas, ground variants with their per-type visuals, start units
 * and background decoration objects. Most of it is plain data. The one computed value is
 * MDBaseArea.Height, which reads the current base configuration through MDMain.Instance instead of
 * stored data.
 */
using GameStaticData.Util;

namespace GameStaticData
{
	/// <summary>
	/// Id and IdString are written as XML attributes, so subclasses such as MDBaseArea carry them
	/// on their element's start tag.
	/// </summary>
	public class MDIntCollectionItem
	{
		[System.Xml.Serialization.XmlAttribute]
		public int Id;
		[System.Xml.Serialization.XmlAttribute]
		public string IdString;
	}

	[System.Xml.Serialization.XmlType("BaseArea")]
	public class MDBaseArea : MDIntCollectionItem
	{
		[System.Xml.Serialization.XmlAttribute]
		public int X1;
		[System.Xml.Serialization.XmlAttribute]
		public int Y1;
		[System.Xml.Serialization.XmlAttribute]
		public int Width;
		/// <summary>
		/// Height has only a getter, so XmlSerializer skips it. It is derived on each read as
		/// BaseSizeY minus Y1: with BaseSizeY 40 and Y1 12 it is 28, and it follows any change to
		/// Base.
		/// </summary>
		public int Height
		{
			get
			{
				return MDMain.Instance.Base.BaseSizeY - Y1;
			}
		}

		/// <summary>
		/// These three counts, like the 2x2 and spawn hatch counts below, are child elements, not
		/// attributes as the coordinates are.
		/// </summary>
		public int AmountFieldsResourceGrind;
		public int AmountFieldsResourceProgress;
		public int AmountFieldsResourceSpeedup;

		[System.Xml.Serialization.XmlAttribute]
		public int RubbleAreaLeft;
		[System.Xml.Serialization.XmlAttribute]
		public int RubbleAreaTop;

		public int TwoByTwoAreas;
		public int SpawnHatches1;
		public int SpawnHatches2;

		[ExternalFileReferenceAttribute]
		public string ExpansionCameraTrack;
	}

	[System.Xml.Serialization.XmlType("BaseGround")]
	public class MDBaseGround
	{
		public int BaseWidth;
		public int BaseHeight;
		public int GroundWidth;
		public int GroundHeight;

		public MDVector2 TextureTopLeft;
		public MDVector2 TextureBottomRight;

		public float MovementBorderExtensionTop;
		public float MovementBorderExtensionLeft;
		public float MovementBorderExtensionBottom;
		public float MovementBorderExtensionRight;

		public MDCollection<EBaseGroundType, MDBaseGroundVisuals> Visuals;
	}

	[System.Xml.Serialization.XmlType("BaseGroundVisuals")]
	public class MDBaseGroundVisuals : MDCollectionItem<EBaseGroundType>
	{
		public MDAssetReferenceSimple Asset;
		public MDAssetReferenceSimple AssetBackgroundPart1;
		public MDAssetReferenceSimple AssetBackgroundPart2;
		public MDAssetReferenceSimple AssetSky;
		public MDAssetReferenceSimple AssetRubbleTop;
		public MDAssetReferenceSimple AssetRubbleSide;

		[ExternalFileReference]
		public string GroundColorTexture;
		[ExternalFileReference]
		public string MainGroundLightTexture;
		[ExternalFileReference]
		public string CloudTexture;
		[ExternalFileReference]
		public string FogTexture;
		[ExternalFileReference]
		public string SkyTexture;
		[ExternalFileReference]
		public string ShadowTexture;
		public MDVector2 ShadowTextureGridSize;

		public MDBoundingRect ShadowRubbleTopTexture;
		public MDBoundingRect ShadowRubbleSideTexturePart1;
		public MDBoundingRect ShadowRubbleSideTexturePart2;

		/// <summary>
		/// XmlArrayItem names each list entry DecoObject inside a wrapper element named after the
		/// list field; the second list works the same way.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItem("DecoObject")]
		public System.Collections.Generic.List<MDBackgroundDecoObject> BackgroundDecoObjects;
		[System.Xml.Serialization.XmlArrayItem("DecoObject")]
		public System.Collections.Generic.List<MDBackgroundDecoObject> BackgroundPart1DecoObjects;
	}

	[System.Xml.Serialization.XmlType("StartUnit")]
	public class MDStartUnit
	{
		[System.Xml.Serialization.XmlAttribute]
		public EUnitType Id;
		[System.Xml.Serialization.XmlAttribute]
		public int Slot;
		[System.Xml.Serialization.XmlAttribute]
		public int Amount;
	}

	[System.Xml.Serialization.XmlType("BackgroundDecoObject")]
	public class MDBackgroundDecoObject : MDAssetReferenceSimple
	{
		[System.ComponentModel.DefaultValue(EBackgroundDecoShape.Square_1x1)]
		public EBackgroundDecoShape Shape;
	}
}
