/*
 * Base for animation payloads: subclasses read their fields from a BinaryReader; NameHash is
 * write-only.
 */
namespace SyraLin.Skeletalanimation.Payloads
{
	public abstract class AnimationPayload
	{
		private uint m_NameHash;

		public abstract void DeserializeWithoutChannels(System.IO.BinaryReader _reader);

		public uint NameHash
		{
			set
			{
				m_NameHash = value;
			}
		}

		protected AnimationPayload()
		{
		}
	}
}
