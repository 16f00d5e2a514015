/*
 * Shows one item point icon by switching its status group and optionally playing a flash. The last
 * applied state is cached, so repeating a state sends no UI update and plays no flash. The alias
 * names share values with the Disabled and Enabled states, so they select the same groups.
 */
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Math;
using GameStaticData;

namespace Frontend.UI.Windows.Inventory
{
	public class ItemUseCountIcon
	{
		public enum EUseCountIconState
		{
			None = 0,
			Disabled,
			EnabledGreen,
			EnabledPurple,

			// Names of the item point bar: a common point is green, an epic one purple.
			Inactive = Disabled,
			Active = EnabledGreen,
			ActiveEpic = EnabledPurple,
		}

		private string m_sNodePath = null;
		private EUseCountIconState? m_eUseCountIconState = null;

		public ItemUseCountIcon( string _sNodePath )
		{
			m_sNodePath = _sNodePath;
		}

		public void SetState( EUseCountIconState _eUseCountIconState, bool _bAnimate )
		{
			// The cache starts as null, so the first call always applies its state.
			if( m_eUseCountIconState != null && m_eUseCountIconState.Value == _eUseCountIconState )
			{
				return;
			}
			m_eUseCountIconState = _eUseCountIconState;

			string sSwtChildName = null;
			// For example, SetState(Active, true) equals EnabledGreen, selects grpEnabledGreen and
			// starts the flash track.
			switch( m_eUseCountIconState )
			{
				case EUseCountIconState.Disabled:
				{
					sSwtChildName = "grpDisabled";
					break;
				}
				case EUseCountIconState.EnabledGreen:
				{
					sSwtChildName = "grpEnabledGreen";
					break;
				}
				case EUseCountIconState.EnabledPurple:
				{
					sSwtChildName = "grpEnabledPurple";
					break;
				}
			}

			// None has no group, so nothing is sent, but it is still cached, and a repeated None
			// is skipped as well.
			if( string.IsNullOrEmpty( sSwtChildName ) == false )
			{
				NuiManager.Instance.SendUpdate( factory =>
					{
						SwitchProxy swtStatus = factory.Create<SwitchProxy>( string.Format( "{0}@swtStatus", m_sNodePath ) );
						swtStatus.SetCurrentIndexByChildName( sSwtChildName );
						if( _bAnimate == true )
						{
							AnimationProxy aniFlash = factory.Create<AnimationProxy>( string.Format( "{0}@aniFlash", m_sNodePath ) );
							aniFlash.CurrentState = new AnimationProxy.State()
							{
								StartTrack = EAnimationTrack.None,
								NextTrack = EAnimationTrack.Custom0Begin,
							};
						}
					} );
			}
		}
	}
}
