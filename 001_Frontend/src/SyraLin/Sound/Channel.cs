/*
 * Wraps one FMOD Studio bus, given by a GUID string, so that its mute state and fader level can be
 * set. The bus handle is looked up from the Studio system on first use and then kept.
 */
using System;
using FMOD.Studio;
using SyraLin.Math;

namespace SyraLin.Sound
{
	public class Channel : IChannel
	{
		private Bus m_Bus;

		private FMOD.Studio.System m_System;

		private Guid m_Id;

		private Bus Bus
		{
			get
			{
				Bus result;
				if (this.m_Bus != null)
				{
					result = this.m_Bus;
				}
				else
				{
					// A failed lookup throws. A bad or unknown id therefore shows up at the first
					// Mute or Volume set, not in the constructor.
					if (!Manager.IsResultOk(this.m_System.getBusByID(this.m_Id, out this.m_Bus)))
					{
						throw new Exception("Couldn't find FMOD bus");
					}
					result = this.m_Bus;
				}
				return result;
			}
		}

		public bool Mute
		{
			set
			{
				this.Bus.setMute(value);
			}
		}

		public float Volume
		{
			set
			{
				// The fader level is clamped to 0..1, so a value of 1.5 sets full level.
				this.Bus.setFaderLevel(MathTools.Clamp(value, 0f, 1f));
			}
		}

		public Channel(FMOD.Studio.System _system, string _sId)
		{
			this.m_System = _system;
			this.m_Id = new Guid(_sId);
		}
	}
}
