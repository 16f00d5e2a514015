/*
 * Plain holder that GetAspectInformation fills with a title, description and icon texture.
 */
namespace GameStaticData{
	public class AspectInformation{
		public string DisplayTitle;
		public string DisplayDescription;
		public string IconTexture;
	}
}
