/*
 * View mode that accepts every input event and does nothing on update, tick or cancel; only its
 * mode type varies.
 */
using SyraLin.Input;

namespace Frontend.View.Combat.ViewModes
{
	public class SimpleMode : ViewMode<EModeType, CombatView>
	{
		
		#region methods
		
		public SimpleMode( EModeType _type ) : base(_type) 
		{
		}
		
		public override void Update(float _fDeltaTime)
		{
		}
		
		public override void UpdateTick()
		{
		}
		
		public override bool Up(SyraLin.Input.Event _e)
		{
			return true;
		}
		
		public override bool Down(SyraLin.Input.Event _e)
		{
			return true;
		}
		
		public override bool Move(SyraLin.Input.Event _e)
		{
			return true;
		}
		
		public override void Cancel()
		{
		}
		#endregion methods
	}
}
