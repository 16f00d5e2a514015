/*
 * Places a context menu just above a base being moved on the region map and reports confirm or
 * cancel through a callback. Open stores the view object, the callback and two optional checks,
 * positions the menu and subscribes to the object's PositionWorldChanged; Close unsubscribes. The
 * menu is repositioned on object moves, camera moves and zoom changes, and each reposition also
 * refreshes the distance to Washington shown by the UI's MoveBaseInformationWindow. When
 * Version.UseOldVersion is true, Open, Close and clicks go through oldOpen, oldClose and
 * oldOnControlClicked instead.
 */
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.Sound;
using Frontend.UI.Util;
using Frontend.View;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Sound;
using System;
using SyraLin.Util;
using SyraLin.Scene;

namespace Frontend.UI.Windows.Region
{
	public class MoveBaseContextMenuWindow : Window<RegionUI>, IBtnBackBehaviour
	{
		/// <summary>
		/// Object the menu follows. It is set in Open and read on every reposition.
		/// </summary>
		private VisObject m_VisObject;
		private Action<bool> m_Callback;
		/// <summary>
		/// These checks are optional. m_CheckOk decides whether btnOk is enabled, and
		/// m_CheckResource decides the colour of the cost label on each UI tick. A null check skips
		/// that update.
		/// </summary>
		private Func<bool> m_CheckOk;
		private Func<bool> m_CheckResource;
		/// <summary>
		/// Washington's grid position from static data, captured in Open and passed along on each
		/// reposition for the distance label.
		/// </summary>
		private IntVector2 m_WashingtonGridPosition;

		public MoveBaseContextMenuWindow(RegionUI _UI)
			: base(_UI, "GUI/Region/MoveBaseContextMenuWindow.raw.nui", EWindowLayer.GameOverlay)
		{
			EventHandlers[EventType.ControlClicked] = OnControlClicked;
			EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClicked;
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Region/MoveBaseContextMenuWindow.raw.nui");
		}

		public void Open(VisObject _visObject, Action<bool> _callback, Func<bool> _checkOk = null, Func<bool> _checkResource = null)
		{
			if (Version.UseOldVersion)
			{
				oldOpen(_visObject, _callback, _checkOk, _checkResource);
				return;
			}

			m_VisObject = _visObject;
			m_Callback = _callback;
			m_CheckOk = _checkOk;
			m_CheckResource = _checkResource;

			var washingtonSMD = GameStaticData.MDMain.Instance.Washington;
			m_WashingtonGridPosition = new IntVector2(washingtonSMD.X, washingtonSMD.Y);

			// Positions the menu once before subscribing, so it appears in place even if the
			// object never moves.
			OnPositionWorldChanged();
			m_VisObject.PositionWorldChanged += OnPositionWorldChanged;

			NuiManager.Instance.SendUpdate(_factory =>
				{
					var swtMoveInfo = _factory.Create<SwitchProxy>(Name + "@swtMoveInfo");
					// Index 1 matches what UpdateLabels picks for zero move costs; index 0 is
					// chosen only when costs are above zero.
					swtMoveInfo.CurrentIndex = 1;
				});

			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			Open(false);
		}

		public void Close()
		{
			if (Version.UseOldVersion)
			{
				oldClose();
				return;
			}

			if (m_VisObject != null)
			{
				m_VisObject.PositionWorldChanged -= OnPositionWorldChanged;
			}

			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			Close(false);
		}

		public override void OnUIUpdateTick()
		{
			if (m_CheckResource != null)
			{
				NuiManager.Instance.SendUpdate(factory =>
					{
						var lblMoveCosts = factory.Create<LabelProxy>(Name + "@lblMoveCosts");
						// This is re-evaluated every UI tick, so the colour follows resource
						// changes made after UpdateLabels last ran.
						lblMoveCosts.TextColor = m_CheckResource() ? "CodeWhite" : "CodeNoResWithDiamonds";
					});
			}
		}

		public override void OnCameraZoomFactorChanged()
		{
			base.OnCameraZoomFactorChanged();
			UpdatePosition();
		}

		public override void OnCameraPositionChanged()
		{
			base.OnCameraPositionChanged();
			UpdatePosition();
		}

		public void UpdateLabels(double _moveCosts, long _cooldownTime, bool _canAffordSpeedup, bool _canAffordCooldown, float _iX, float _iY)
		{
			NuiManager.Instance.SendUpdate(factory =>
				{
					var swtMoveInfo = factory.Create<SwitchProxy>(Name + "@swtMoveInfo");
					// For example, _moveCosts 0.0 selects index 1, while 12.3 selects index 0 and
					// shows 13 because the label rounds up.
					swtMoveInfo.CurrentIndex = (_moveCosts > 0.0) ? 0 : 1;

					var lblMoveCosts = factory.Create<LabelProxy>(Name + "@lblMoveCosts");
					lblMoveCosts.Text = Numbers.Format(_moveCosts, Numbers.ERoundingMode.Ceiling);
					lblMoveCosts.TextColor = _canAffordSpeedup ? "CodeWhite" : "CodeNoResWithDiamonds";

					bool bHasMoveCooldown = Frontend.Data.DataManager.OwnPlayer.GetRemainingMoveCooldownInSeconds() > 0;

					var swtCooldownTime = factory.Create<SwitchProxy>(Name + "@swtCooldownTime");
					// The cooldown row shows only when this move has a cooldown and none is
					// running yet. For example, _cooldownTime 3600 with 0 seconds remaining shows
					// it, and with 120 seconds remaining hides it. The timer text below is still
					// filled whenever _cooldownTime is positive.
					swtCooldownTime.CurrentIndex = (_cooldownTime > 0 && !bHasMoveCooldown) ? 0 : 1;

					if (_cooldownTime > 0)
					{
						var lblCooldownTimer = factory.Create<LabelProxy>(Name + "@lblCooldownTimer");
						lblCooldownTimer.Text = Localization.TranslateFormat("MoveBaseBlocksNextLongMoveFor", Time.FormatSeconds((int)_cooldownTime));
						lblCooldownTimer.TextColor = _canAffordCooldown ? "CodeWhite" : "CodeRed";
					}

					if (m_CheckOk != null)
					{
						var btnOk = factory.Create<ButtonProxy>(Name + ".btnOk@");
						btnOk.Enabled = m_CheckOk();
					}
				});
		}

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Application.Instance.PlaySoundOnce(AudioEvents.ui_cancel);
			m_Callback(false);
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			Close(true);
		}

		private void OnControlClicked(EventProperties _eventProperties)
		{
			if (Version.UseOldVersion)
			{
				oldOnControlClicked(_eventProperties);
				return;
			}

			switch (_eventProperties.SourceName)
			{
				// btnOk leaves the menu open: the callback runs first, then the button's enabled
				// state is set from m_CheckOk.
				case "btnOk":
					m_Callback(true);
					NuiManager.Instance.SendUpdate(
						factory =>
							{
								if (m_CheckOk != null)
								{
									var btnOk = factory.Create<ButtonProxy>(Name + ".btnOk@");
									btnOk.Enabled = m_CheckOk();
								}
							});
					break;

				case "btnCancel":
					Application.Instance.PlaySoundOnce(AudioEvents.ui_cancel);
					m_Callback(false);
					BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
					Close(true);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// A click on the disabled btnOk still calls the callback with true; the menu stays open
		/// and the button state is not checked again.
		/// </summary>
		private void OnControlDisabledClicked(EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
				case "btnOk":
					m_Callback(true);
					break;

				default:
					break;
			}
		}

		private void OnPositionWorldChanged()
		{
			UpdatePosition();
		}

		private void UpdatePosition()
		{
			// add half a grid to the world position, to move the context menu just above the base
			Vector2 screen = Application.Instance.CurrentView.ConvertWorldToScreen(m_VisObject.PositionWorld + new Vector3(0.0f, Application.Instance.CurrentView.GridResolution.Y / 2.0f, 0.0f));

			NuiManager.Instance.SendUpdate(
				_factory =>
					{
						var grpPinItemPopup = _factory.Create<GroupProxy>(String.Format("{0}.grpMoveBaseContextMenuWindow@", Name));
						// The screen point becomes a pixel translation of the menu group, so the
						// menu follows the object as the camera pans or zooms.
						grpPinItemPopup.TranslationX = new Magma.NUI.Measure()
						{
							Count = screen.X,
							Unit = Magma.NUI.Unit.Pixel
						};

						grpPinItemPopup.TranslationY = new Magma.NUI.Measure()
						{
							Count = screen.Y,
							Unit = Magma.NUI.Unit.Pixel
						};

						// calculate the distance to washington and update the information window
						UI.MoveBaseInformationWindow.UpdatePosition(_factory, m_VisObject.PositionWorld, m_WashingtonGridPosition);
					});
		}

		#region legacy
		/// <summary>
		/// Does the same setup as Open, except that it does not register with BtnBackController.
		/// </summary>
		public void oldOpen(VisObject _visObject, Action<bool> _callback, Func<bool> _checkOk = null, Func<bool> _checkResource = null)
		{
			m_VisObject = _visObject;
			m_Callback = _callback;
			m_CheckOk = _checkOk;
			m_CheckResource = _checkResource;

			var washingtonSMD = GameStaticData.MDMain.Instance.Washington;
			m_WashingtonGridPosition = new IntVector2(washingtonSMD.X, washingtonSMD.Y);

			OnPositionWorldChanged();
			m_VisObject.PositionWorldChanged += OnPositionWorldChanged;

			NuiManager.Instance.SendUpdate(_factory =>
			{
				var swtMoveInfo = _factory.Create<SwitchProxy>(Name + "@swtMoveInfo");
				swtMoveInfo.CurrentIndex = 1;
			});

			Open(false);
		}

		public void oldClose()
		{
			if (m_VisObject != null)
			{
				m_VisObject.PositionWorldChanged -= OnPositionWorldChanged;
			}

			Close(false);
		}

		private void oldOnControlClicked(EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
				case "btnOk":
					m_Callback(true);
					NuiManager.Instance.SendUpdate(
						factory =>
						{
							if (m_CheckOk != null)
							{
								var btnOk = factory.Create<ButtonProxy>(Name + ".btnOk@");
								btnOk.Enabled = m_CheckOk();
							}
						});
					break;

				case "btnCancel":
					Application.Instance.PlaySoundOnce(AudioEvents.ui_cancel);
					m_Callback(false);
					Close(true);
					break;

				default:
					break;
			}
		}

		#endregion
	}
}
