/*
 * Link data tagged StoryMessage holding a NewsClip; Deserialize has no StoryMessage case, so it is
 * built directly.
 */
using SimulationShared;

namespace Frontend.Data.Story {
	public class StoryMessageLinkData : MessageLinkData
    {
        public NewsClip StoryNewsClip { get; private set; }

		public StoryMessageLinkData(NewsClip _clip)
            : base(EMessageLinkType.StoryMessage) {
            StoryNewsClip = _clip;
		}
	}
}
