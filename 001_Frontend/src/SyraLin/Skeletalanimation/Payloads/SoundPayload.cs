/*
 * Payload holding a sound identifier, read as one length-prefixed string by
 * BinaryReader.ReadString and not readable back.
 */
namespace SyraLin.Skeletalanimation.Payloads
{
	public class SoundPayload : AnimationPayload
	{
		private string m_SoundIdentifier;

		public override void DeserializeWithoutChannels(System.IO.BinaryReader _reader)
		{
			SoundIdentifier = _reader.ReadString();
		}

		public string SoundIdentifier
		{
			set
			{
				m_SoundIdentifier = value;
			}
		}

		public SoundPayload()
		{
		}
	}
}
