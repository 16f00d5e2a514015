namespace Magma.NUI
{
    /// <summary>
    /// Texture unit rames odcowolna dla textur pixel rovna se pixelu na texture percento utvar 0-100
    /// </summary>
    public enum TextureUnit
    {
		/// <summary>
		/// Pixel is one texture pixel. Percent runs from 0 to 100.
		/// </summary>
		Pixel,
		Percent
    }
}
