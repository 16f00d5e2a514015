namespace Magma.NUI
{
	/// <summary>
	/// Types of frame visibility.
	/// </summary>
	public enum ShowFrameType
	{
		/// <summary>
		/// None draws no frames, All draws every frame, and the other two are limited to the
		/// selected element, optionally with its subelements.
		/// </summary>
		None,
		All,
		SelectedElementOnly,
		SelectedElementAndSubelements
	};
}
