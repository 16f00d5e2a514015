/*
 * Drives one resource display in the NUI interface: it reads the own player's resource info, moves
 * a shown amount and shown storage toward the real values a few units per frame, and pushes label,
 * slider and switch state through NuiManager. The constructor takes a first snapshot, draws it
 * once, picks the collect sound and subscribes to player changes. OnNextFrame does the animation
 * and redraws only when something changed, and OnUIUpdateTick raises ProducingChanged when
 * production starts or stops. While an attack combat view is open, the target amount is the value
 * at the step where combat began plus a fake amount from the combat view, and m_Info is not
 * refreshed.
 */
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Sound;
using Frontend.View;
using Magma.NUI;
using SyraLin.Math;
using SyraLin.Sound;
using System;

namespace Frontend.UI.Util
{
	public class ResourceContainer
	{
		/// <summary>
		/// Server step at which the current attack combat was first seen; cleared outside attack
		/// combat so the next attack records a fresh start.
		/// </summary>
		protected long? m_CombatStartStep;

		protected SimulationShared.ResourceInfo m_Info;

		protected string m_Name;

		protected GameStaticData.EResourceType m_Type;

		/// <summary>
		/// Amount currently shown, which trails the target and is moved by m_DisplayAmountToChange
		/// each frame.
		/// </summary>
		protected double m_DisplayAmount;

		/// <summary>
		/// Signed per-frame step for m_DisplayAmount; 0 once shown and target amounts match.
		/// </summary>
		protected double m_DisplayAmountToChange;

		protected double m_DisplayStorage;

		protected double m_DisplayStorageToChange;

		/// <summary>
		/// Last max storage and intermediate value pushed to the UI, kept only to detect when a
		/// redraw is needed.
		/// </summary>
		protected double m_DisplayMaxStorage;

		protected double m_fDisplayIntermediateValue;

		/// <summary>
		/// Last producing state seen, compared in OnUIUpdateTick so the event fires only on a
		/// transition.
		/// </summary>
		protected bool m_bIsProducing;

		/// <summary>
		/// Collect sound chosen in the constructor; SupportPoints leaves it at its default.
		/// </summary>
		private Identifier m_SoundIdentifier;

		public event Changed<ResourceContainer> ProducingChanged;

		public double Value
		{
			get
			{
				// Real amount at the current server step, shifted by ValueDelta.
				return (double)this.m_Info.GetValue(DataManager.GetCurrentServerStep()) + this.ValueDelta;
			}
		}

		public double MaxStorage
		{
			get
			{
				double result;
				// Support and command points take their cap from the player, every other type uses
				// the storage figure from m_Info.
				if (this.m_Type == GameStaticData.EResourceType.SupportPoints)
				{
					result = DataManager.OwnPlayer.SupportPointResourceMaxStorage;
				}
				else
				{
					if (this.m_Type == GameStaticData.EResourceType.CommandPoints)
					{
						result = DataManager.OwnPlayer.CommandPointResourceMaxStorage;
					}
					else
					{
						result = this.m_Info.Storage;
					}
				}
				return result;
			}
		}

		public double Storage
		{
			get
			{
				return this.m_Info.Storage + this.StorageDelta;
			}
		}

		public double IntermediateValue
		{
			get;
			set;
		}

		public SimulationShared.ResourceInfo Info
		{
			get
			{
				return this.m_Info;
			}
		}

		/// <summary>
		/// When false, a falling amount or storage jumps to its target in one frame instead of
		/// ticking down.
		/// </summary>
		public bool TickingDownEnabled
		{
			get;
			set;
		}

		public double ValueDelta
		{
			get;
			set;
		}

		public double StorageDelta
		{
			get;
			set;
		}

		public string Name
		{
			get
			{
				return this.m_Name;
			}
		}

		public GameStaticData.EResourceType Type
		{
			get
			{
				return this.m_Type;
			}
		}

		public ResourceContainer(string _name, GameStaticData.EResourceType _type)
		{
			this.m_Name = _name;
			this.m_Type = _type;
			this.m_Info = PlayerExtensions.GetResourceInfo(DataManager.OwnPlayer, _type).Value;
			long currentServerStep = DataManager.GetCurrentServerStep();
			this.m_DisplayAmount = (double)this.m_Info.GetValue(currentServerStep);
			this.m_bIsProducing = this.m_Info.IsProducing(currentServerStep);
			this.m_DisplayStorage = (double)this.m_Info.Storage;
			this.m_DisplayAmountToChange = 0.0;
			this.TickingDownEnabled = true;
			// Draws the snapshot taken just above so the widgets are filled before the first
			// frame.
			this.Update(false, false);
			// Types not listed here throw, so each resource type shown needs a case.
			switch (this.m_Type)
			{
			case GameStaticData.EResourceType.SupportPoints:
				break;
			case GameStaticData.EResourceType.GrindResource:
				this.m_SoundIdentifier = AudioEvents.ui_resource_collect_metal;
				break;
			case GameStaticData.EResourceType.ProgressResource:
				this.m_SoundIdentifier = AudioEvents.ui_resource_collect_energy;
				break;
			case GameStaticData.EResourceType.SpeedupResource:
				this.m_SoundIdentifier = AudioEvents.ui_resource_collect_fuel;
				break;
			case GameStaticData.EResourceType.Premium:
				this.m_SoundIdentifier = AudioEvents.ui_resource_collect_diamonds;
				break;
			case GameStaticData.EResourceType.Coolant:
				this.m_SoundIdentifier = AudioEvents.ui_resource_coolant;
				break;
			case GameStaticData.EResourceType.XP:
				this.m_SoundIdentifier = AudioEvents.ui_resource_collect_xp;
				break;
			case GameStaticData.EResourceType.CommandPoints:
				this.m_SoundIdentifier = AudioEvents.ui_resource_collect_army;
				break;
			case GameStaticData.EResourceType.TWResource:
				this.m_SoundIdentifier = AudioEvents.ui_resource_collect_tactical_weapon;
				break;
			default:
				throw new NotImplementedException("Needs sound design");
			}
			// Refreshes m_Info whenever the own player changes, except during attack combat.
			DataManager.OwnPlayer.OnChange += (_reason) => this.OnOwnPlayerChanged();
		}

		public virtual void OnNextFrame(float _deltaTime)
		{
			double amount = 0.0;
			double fakeAmount;
			if (Application.Instance.CurrentViewType == EViewType.Combat && Application.Instance.CombatView.CombatMode == ECombatMode.Attack)
			{
				// Only the first frame of an attack records the start step, so the amount stays
				// anchored to it.
				if (!this.m_CombatStartStep.HasValue)
				{
					this.m_CombatStartStep = new long?(DataManager.GetCurrentServerStep());
				}
				fakeAmount = Application.Instance.CombatView.GetFakeResourceAmount(this.m_Type);
				amount = (double)this.m_Info.GetValue(this.m_CombatStartStep.Value);
				if (this.m_Type == GameStaticData.EResourceType.CommandPoints)
				{
					amount += fakeAmount;
				}
				else
				{
					// Non-command resources are capped: with amount 800, fake 300 and max 1000 the
					// target becomes 1000; if amount is already 1200, above max, it stays 1200 and
					// the fake amount is dropped.
					if (amount + fakeAmount <= this.MaxStorage)
					{
						amount += fakeAmount;
					}
					else
					{
						if (amount <= this.MaxStorage)
						{
							amount = this.MaxStorage;
						}
					}
				}
			}
			else
			{
				// Outside attack combat, m_Info is re-read every frame so the target follows the
				// live player data.
				this.m_CombatStartStep = default(long?);
				this.m_Info = PlayerExtensions.GetResourceInfo(DataManager.OwnPlayer, this.m_Type).Value;
				amount = this.Value;
			}
			if (!MathTools.FloatEqual(amount, this.m_DisplayAmount))
			{
				double amountDiff = amount - this.m_DisplayAmount;
				if (amountDiff < 0.0)
				{
					if (this.TickingDownEnabled)
					{
						// Step is the gap divided by 1000 times the frame time, rounded up: a gap
						// of 500 at 0.016 s gives 500 / 16 = 31.25, so 32 per frame.
						double amountDecreaseStep = System.Math.Sign(amountDiff) * System.Math.Ceiling(System.Math.Abs(amountDiff) / (1000.0 * (double)_deltaTime));
						// A step replaces the current one only if it is larger, so the speed set
						// when a change begins does not shrink as the gap closes.
						if (System.Math.Abs(amountDecreaseStep) > System.Math.Abs(this.m_DisplayAmountToChange) || (this.m_DisplayAmountToChange < 0.0 && amountDecreaseStep > 0.0))
						{
							this.m_DisplayAmountToChange = amountDecreaseStep;
						}
					}
					else
					{
						// With ticking down off, the whole drop is applied in this frame.
						this.m_DisplayAmountToChange = amountDiff;
					}
				}
				else
				{
					if (amountDiff > 0.0)
					{
						double amountIncreaseStep = System.Math.Sign(amountDiff) * System.Math.Ceiling(System.Math.Abs(amountDiff) / (1000.0 * (double)_deltaTime));
						if (System.Math.Abs(amountIncreaseStep) > System.Math.Abs(this.m_DisplayAmountToChange) || (this.m_DisplayAmountToChange < 0.0 && amountIncreaseStep > 0.0))
						{
							this.m_DisplayAmountToChange = amountIncreaseStep;
						}
					}
				}
			}
			else
			{
				// Amounts already match, so the amount animation stops.
				this.m_DisplayAmountToChange = 0.0;
			}
			// Storage uses the same stepping rules as the amount above.
			if (!MathTools.FloatEqual(this.Storage, this.m_DisplayStorage))
			{
				double storageDiff = this.Storage - this.m_DisplayStorage;
				if (storageDiff < 0.0)
				{
					if (this.TickingDownEnabled)
					{
						double storageDecreaseStep = System.Math.Sign(storageDiff) * System.Math.Ceiling(System.Math.Abs(storageDiff) / (1000.0 * (double)_deltaTime));
						if (System.Math.Abs(storageDecreaseStep) > System.Math.Abs(this.m_DisplayStorageToChange) || (this.m_DisplayStorageToChange < 0.0 && storageDecreaseStep > 0.0))
						{
							this.m_DisplayStorageToChange = storageDecreaseStep;
						}
					}
					else
					{
						this.m_DisplayStorageToChange = storageDiff;
					}
				}
				else
				{
					if (storageDiff > 0.0)
					{
						double storageIncreaseStep = System.Math.Sign(storageDiff) * System.Math.Ceiling(System.Math.Abs(storageDiff) / (1000.0 * (double)_deltaTime));
						if (System.Math.Abs(storageIncreaseStep) > System.Math.Abs(this.m_DisplayStorageToChange) || (this.m_DisplayStorageToChange < 0.0 && storageIncreaseStep > 0.0))
						{
							this.m_DisplayStorageToChange = storageIncreaseStep;
						}
					}
				}
			}
			else
			{
				this.m_DisplayStorageToChange = 0.0;
			}
			this.m_DisplayAmount += this.m_DisplayAmountToChange;
			this.m_DisplayStorage += this.m_DisplayStorageToChange;
			// Redraws only when a value moved or the cap or intermediate value differs from what
			// was last drawn.
			if (this.m_DisplayAmountToChange != 0.0 || this.m_DisplayStorageToChange != 0.0 || this.m_DisplayMaxStorage != this.MaxStorage || this.m_fDisplayIntermediateValue != this.IntermediateValue)
			{
				this.m_DisplayMaxStorage = this.MaxStorage;
				this.m_fDisplayIntermediateValue = this.IntermediateValue;
				// Clamps overshoot from the rounded-up step: shown 990, step 32, target 1000 gives
				// 1022, cut back to 1000.
				this.m_DisplayStorage = ((this.m_DisplayStorageToChange > 0.0) ? System.Math.Min(this.m_DisplayStorage, this.Storage) : System.Math.Max(this.m_DisplayStorage, this.Storage));
				this.m_DisplayAmount = ((this.m_DisplayAmountToChange > 0.0) ? System.Math.Min(this.m_DisplayAmount, amount) : System.Math.Max(this.m_DisplayAmount, amount));
				this.Update(false, false);
			}
		}

		public virtual void OnUIUpdateTick()
		{
			// Polled from the UI tick; listeners see only changes, not every poll.
			bool isProducing = this.m_Info.IsProducing(DataManager.GetCurrentServerStep());
			if (isProducing != this.m_bIsProducing)
			{
				this.m_bIsProducing = isProducing;
				if (this.ProducingChanged != null)
				{
					this.ProducingChanged(this);
				}
			}
		}

		public void PlayCollectEffect()
		{
			Application.Instance.PlaySoundOnce(this.m_SoundIdentifier, null, null, null);
			NuiManager.Instance.SendUpdate(delegate(Magma.NUI.Proxy.ProxyFactory factory)
			{
				// Restarts the resource's effect animation from no track into Custom0Begin.
				Magma.NUI.Proxy.AnimationProxy animationProxy = factory.Create<Magma.NUI.Proxy.AnimationProxy>(this.m_Name + "@aniResourceEffect");
				animationProxy.CurrentState = new Magma.NUI.Proxy.AnimationProxy.State
				{
					StartTrack = new Magma.NUI.Proxy.EAnimationTrack?(Magma.NUI.Proxy.EAnimationTrack.None),
					NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin
				};
			});
		}

		public virtual void Update(bool bForceValues = false, bool bPlayFullAnimation = false)
		{
			// Forcing snaps the shown values to the real ones and cancels the running amount step.
			if (bForceValues)
			{
				long currentServerStep = DataManager.GetCurrentServerStep();
				this.m_DisplayAmount = (double)this.m_Info.GetValue(currentServerStep);
				this.m_bIsProducing = this.m_Info.IsProducing(currentServerStep);
				this.m_DisplayStorage = (double)this.m_Info.Storage;
				this.m_DisplayAmountToChange = 0.0;
			}
			NuiManager.Instance.SendUpdate(delegate(Magma.NUI.Proxy.ProxyFactory factory)
			{
				// Widget names are built from m_Name, so the name must match the NUI layout's
				// prefix.
				Magma.NUI.Proxy.LabelProxy labelProxy = factory.Create<Magma.NUI.Proxy.LabelProxy>(string.Format("{0}@lblText", this.m_Name));
				labelProxy.Text = Numbers.Format(this.m_DisplayAmount, Numbers.ERoundingMode.Floor);
				// A zero or negative cap skips the bars, which also avoids dividing by zero.
				if (this.MaxStorage > 0.0)
				{
					Magma.NUI.Proxy.SliderProxy sliderProxy = factory.Create<Magma.NUI.Proxy.SliderProxy>(string.Format("{0}@FillingBarSlider", this.m_Name));
					// Fill as a whole percent capped at 100: 750 of 1000 gives 75.
					sliderProxy.Value = System.Math.Min((int)(this.m_DisplayAmount * 100.0 / this.MaxStorage), 100);
					sliderProxy = factory.Create<Magma.NUI.Proxy.SliderProxy>(string.Format("{0}@FillingBarSliderSecond", this.m_Name));
					// The second bar shows storage and is emptied when storage equals the cap.
					sliderProxy.Value = (MathTools.FloatEqual(this.Storage, this.MaxStorage) ? 0 : System.Math.Min((int)(this.m_DisplayStorage * 100.0 / this.MaxStorage), 100));
					Magma.NUI.Proxy.SwitchProxy switchProxy = factory.Create<Magma.NUI.Proxy.SwitchProxy>(string.Format("{0}@swtSliderBackground", this.m_Name));
					// Index 1 selects the full-bar background once the shown amount reaches the
					// cap.
					switchProxy.CurrentIndex = ((this.m_DisplayAmount >= this.MaxStorage) ? 1 : 0);
				}
			});
		}

		private void OnOwnPlayerChanged()
		{
			// During an attack, m_Info stays as it was so the combat display keeps its anchored
			// values.
			if (Application.Instance.CurrentViewType == EViewType.Combat && Application.Instance.CombatView.CombatMode == ECombatMode.Attack)
			{
				return;
			}
			this.m_Info = PlayerExtensions.GetResourceInfo(DataManager.OwnPlayer, this.m_Type).Value;
		}
	}
}
