/*
 * Starts a UI mesh particle effect that flies resource sprites from a source UI node to the
 * matching resource bar, and schedules the bar's collect feedback at fixed times. Init builds the
 * impact keyframes and sends the effect setup through the NUI manager. OnNextFrame advances time
 * and plays the feedback at each keyframe, and OnUIUpdateTick fires the finished callback once all
 * keyframes are done, so the owner has to drive both tick methods.
 */
using System;
using System.Collections.Generic;
using Frontend.Sound;
using SyraLin.Draw.Components;
using SyraLin.Math;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Scene;

namespace Frontend.View.ViewEffects
{
	public class CollectEffect2D
	{
		public void OnNextFrame (float _deltaTime)
		{
			m_fTimePassed += _deltaTime;

			// At most one keyframe plays per frame, so keyframe times that are already past are
			// caught up on later frames.
			if (m_iCurrentKeyFrame < m_fImpactKeyFramesArr.Length &&
			    m_fTimePassed > m_fImpactKeyFramesArr [m_iCurrentKeyFrame]) {
				PlayEffect ();
				m_iCurrentKeyFrame++;
			} else if (m_iCurrentKeyFrame >= m_fImpactKeyFramesArr.Length) {
				m_iKillDelay = 2; 				// we come to the last keyframe so we know about 
				//	the last one played so let's wait until this end
			}
		}

		public void OnUIUpdateTick ()
		{
			// -1 marks a running effect; while the delay is positive, each UI tick invokes
			// EffectFinished and counts the delay down.
			if (m_iKillDelay > 0) {
				if (EffectFinished != null) {
					EffectFinished ();
				}
				m_iKillDelay--;
			}
		}

		private void Init (string _sourcePath, int _iCount, string _sWindowName, System.Action _finishedCallback)
		{
			m_iKillDelay = -1;
			EffectFinished = _finishedCallback;
			m_fTimePassed = 0.0f;
			m_sWindowName = _sWindowName;

			float fStartValue = 1.1f;
			List<float> fImpactKeysList = new List<float> ();

			// Keyframes start at 1.1 s, about 0.1 s apart, and stop after six: a count of 3 gives
			// 1.1, 1.2 and 1.3, and any count of 6 or more gives 1.1 to 1.6.
			for (int iIndex = 0; iIndex < _iCount; iIndex++) {
				fImpactKeysList.Add (fStartValue);
				fStartValue += 0.1f;

				if (iIndex >= 5) // we don't have to wait until all success animation went through
				{
					break;
				}
			}

			m_fImpactKeyFramesArr = fImpactKeysList.ToArray ();

			string sTargetLabel = "FillingBarLabelResourceCurrency";
			// default for premium currency
			string sTexture = "resource_currency_sheet";
			// Unlike the keyframes, the particle count is capped only at 1000.
			_iCount = System.Math.Min (_iCount, 1000);
			// Sprite sheets are square with this many sprites per side; the coolant texture holds
			// a single sprite.
			int iSpriteSheetWidth = 8;


			// Types without a case here, such as TWResource, keep the default label and texture.
			switch (m_Type) {
			case ECollectEffectType.GrindResource:
				{
					sTargetLabel = "FillingBarLabelResourceGrinding.aniResourceEffect";
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectGrindingResourceSheet;
					break;
				}
			case ECollectEffectType.ProgressResource:
				{
					sTargetLabel = "FillingBarLabelResourceProgression.aniResourceEffect";
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectProgressionResourceSheet;
					break;
				}
			case ECollectEffectType.XP:
				{
					sTargetLabel = "wndPlayerBarLevel";
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectXPResourceSheet;
					break;
				}
			case ECollectEffectType.SpeedupResource:
				{
					sTargetLabel = "FillingBarLabelResourceSpeedUp.aniResourceEffect";
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectSpeedupResourcesSheet;
					break;
				}
			case ECollectEffectType.Premium:
				{
					sTargetLabel = "FillingBarLabelResourceCurrency.aniResourceEffect";
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectPremiumCurrencySheet;
					break;
				}
			case ECollectEffectType.Coolant:
				{
					iSpriteSheetWidth = 1;
					sTargetLabel = "FillingBarLabelResourceCoolant.aniResourceEffect";
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectCoolantResource;
					break;
				}
			}


			// The setup runs as a delegate through SendUpdate: it names the effect after the
			// window, takes its sprites from the source node, and aims them at the label inside
			// MainWindow.
			NuiManager.Instance.SendUpdate (delegate(ProxyFactory factory) {
				MeshProxy meshEffect = factory.Create<MeshProxy> (m_sWindowName + "@effect");
				meshEffect.SchedulePhase = "Prepare";
				meshEffect.SourceNode = _sourcePath + "@";
				meshEffect.TargetNode = "MainWindow@" + sTargetLabel;

				meshEffect.SetEffectProperty<int> ("Resources", "ParticleCount", _iCount);
				meshEffect.SetEffectProperty<int> ("Resources", "SpriteColumns", iSpriteSheetWidth);
				meshEffect.SetEffectProperty<int> ("Resources", "SpriteRows", iSpriteSheetWidth);
				meshEffect.SetEffectProperty<string> ("Resources", "Texture", string.Format ("DATA:{0}", sTexture));
			});

			// Only the progression resource also gets the main window's overglow.
			if (m_Type == ECollectEffectType.ProgressResource) {
				Application.Instance.MainUI.MainWindow.PlayCollectResourceOverglow (GameStaticData.EResourceType.ProgressResource);
			}

			Application.Instance.PlaySoundOnce (AudioEvents.ui_resource_collect_start, null, null, null);
		}

		/// <summary>
		/// Plays the main UI collect feedback for this effect's type, once per keyframe.
		/// </summary>
		private void PlayEffect ()
		{
			switch (m_Type) {
			case ECollectEffectType.GrindResource:
				{
					
					Application.Instance.MainUI.PlayResourceCollectEffect (GameStaticData.EResourceType.GrindResource);
					break;
				}
			case ECollectEffectType.ProgressResource:
				{
					
					Application.Instance.MainUI.PlayResourceCollectEffect (GameStaticData.EResourceType.ProgressResource);
					break;
				}
			case ECollectEffectType.XP:
				{
					Application.Instance.MainUI.PlayResourceCollectEffect (GameStaticData.EResourceType.XP);
					break;
				}
			case ECollectEffectType.SpeedupResource:
				{
					Application.Instance.MainUI.PlayResourceCollectEffect (GameStaticData.EResourceType.SpeedupResource);
					break;
				}
			case ECollectEffectType.Premium:
				{
					Application.Instance.MainUI.PlayResourceCollectEffect (GameStaticData.EResourceType.Premium);
					break;
				}
			case ECollectEffectType.Coolant:
				{
					Application.Instance.MainUI.PlayResourceCollectEffect (GameStaticData.EResourceType.Coolant);
					break;
				}
			case ECollectEffectType.TWResource:
				{
					Application.Instance.MainUI.PlayResourceCollectEffect (GameStaticData.EResourceType.TWResource);
					break;
				}
			}
		}

		public CollectEffect2D (GameStaticData.EResourceType _type, string _sWindowName, string _sourcePath, int _iCount, Action _finishedCallback)
		{
			// Maps the resource type first, because Init reads m_Type to pick the label, the
			// texture and the sprite sheet size.
			switch (_type) {
			case GameStaticData.EResourceType.Coolant:
				{
					m_Type = ECollectEffectType.Coolant;
					break;
				}
			case GameStaticData.EResourceType.GrindResource:
				{
					m_Type = ECollectEffectType.GrindResource;
					break;
				}
			case GameStaticData.EResourceType.Premium:
				{
					m_Type = ECollectEffectType.Premium;
					break;
				}
			case GameStaticData.EResourceType.ProgressResource:
				{
					m_Type = ECollectEffectType.ProgressResource;
					break;
				}
			case GameStaticData.EResourceType.SpeedupResource:
				{
					m_Type = ECollectEffectType.SpeedupResource;
					break;
				}
			case GameStaticData.EResourceType.TWResource:
				{
					m_Type = ECollectEffectType.TWResource;
					break;
				}
			case GameStaticData.EResourceType.XP:
				{
					m_Type = ECollectEffectType.XP;
					break;
				}
			}
			Init (_sourcePath, _iCount, _sWindowName, _finishedCallback);
		}

		private float[] m_fImpactKeyFramesArr;
		private float m_fTimePassed;
		private int m_iCurrentKeyFrame = 0;
		private ECollectEffectType m_Type;
		private string m_sWindowName = "";
		public Action EffectFinished;
		private int m_iKillDelay = -1;
	}
}
