/*
 * Trap visual that clears its skeleton blend tree on init, then plays the Up animation when the
 * entity starts steamroller damage and Down when it stops.
 */
using SyraLin.Math;
using SimulationShared.Combat;

namespace Frontend.View.Combat.VisEntities
{
	internal class VisUnitTrap : VisUnit
	{
		public VisUnitTrap(CombatView _view, SimulationShared.Combat.CombatEntity _combatEntity) : base(_view, _combatEntity, Vector3.Zero, false)
		{
			_combatEntity.DoingSteamrollerDamageChanged += new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnDoingSteamrollerDamageChanged);
		}

		public override void InitVisuals()
		{
			base.InitVisuals();
			if (this.SkeletonAnimationAction != null)
			{
				this.SkeletonAnimationAction.SetBlendTree(null);
			}
		}

		private void OnDoingSteamrollerDamageChanged(SimulationShared.Combat.CombatEntity _entity)
		{
			// Each change of the steamroller flag plays exactly one of the two one-shot
			// animations.
			if (_entity.IsDoingSteamrollerDamage)
			{
				this.PlayAnimationOnce(CRCs.Animation.Up, 0f, null, float.MinValue);
			}
			else
			{
				this.PlayAnimationOnce(CRCs.Animation.Down, 0f, null, float.MinValue);
			}
		}
	}
}
