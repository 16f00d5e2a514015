using System;
using System.Collections.Generic;
using Frontend.View.Camera;
using SyraLin.Draw;
using SyraLin.Draw.Components;
using SyraLin.Math;
using SyraLin.Scene;
using Magma.Math;

namespace Frontend.View.ViewEffects
{
    /// <summary>
    /// 3D collect effect: up to ten billboards fly on cubic curves from a world position to a point
    /// that stays fixed relative to the camera. Each one flashes its counter when it arrives.
    /// </summary>
    public class CollectEffect<T> : ViewEffect<T> where T : View
    {
        public override void Dispose ()
        {
            
            // Unsubscribes from the camera so that a disposed effect no longer moves
            // m_EndPosition.
            if (View != null) {
                (View.Camera as VisCamera).PositionChanged -= OnCameraPositionChanged;
            }
            if (m_Items != null) {
                foreach (Item item in m_Items) {
                    item.Node.RemoveFromScene ();
                }
                m_Items = null;
            }

            base.Dispose ();
        }

        private void OnCameraPositionChanged ()
        {
			// Keeps the end point at the same offset from the camera, so particles still reach
			// their screen target while the camera scrolls.
			m_EndPosition = (View.Camera as VisCamera).Position + m_CameraDelta;
        }

        /// <summary>
        /// Items are created by frame-tick behaviours. If this runs before any of them, the list is
        /// empty and the effect disposes itself at once.
        /// </summary>
        public override void OnNextFrame (float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);

            float currentTime = View.Scene.Timer.Time - m_StartTime;

            // Iterates backwards because finished items are removed during the loop.
            for (int i = m_Items.Count - 1; i >= 0; i--) {
                Item item = m_Items [i];
                // Later items have a longer Duration, so they land one after another.
                float relTime = Math.Min (1f, currentTime/item.Duration);

                Vector3 position = MathTools.CalculateCubicPoint (relTime, m_StartPosition, item.Middle, m_EndPosition);

                item.Node.SetWorldCoordinates (new CoordinateSystem (Matrix.FromTranslation (position)));

                float fFadeInFactor = 1.0f;

                float alpha = fFadeInFactor;
                // Fades in over the first 10% of the flight.
                if (relTime <= 0.1f) {
                    alpha = relTime / 0.1f;
                }

                if (relTime >= 0.95f) {
                    // The fade-out divides by 0.95, not 0.05, so at relTime 1 alpha is still about
                    // 0.95. The item is then removed at that point.
                    alpha = 1f - (relTime - 0.95f) / 0.95f;
                }

                item.Billboard.Color = new Vector4 (1f, 1f, 1f, alpha);

                // An exact equality check is reliable here because Math.Min returns exactly 1f
                // once the duration has passed.
                if (relTime == 1.0f) { // is the animation finished?

                    // Coolant has no case here, so it never flashes a counter and only counts as
                    // finished. TWResource flashes the combat view's counter instead of the main
                    // UI.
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
							Application.Instance.MainUI.PlayResourceCollectEffect(GameStaticData.EResourceType.XP);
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
                    case ECollectEffectType.TWResource:
                        {
                            Application.Instance.CombatView.UI.PlayTacticalWeaponResourceCollectEffect();
                            break;
                        }
                    }

                    item.Node.RemoveFromScene ();
                    m_Items.RemoveAt (i);
                }
            }

            // Dispose sets m_Items to null. This check must stay last in the method, and a later
            // frame would fail on the null list.
            if (m_Items.Count == 0) {
                Dispose ();

                if (m_FinishedCallback != null) {
                    m_FinishedCallback ();
                }
            }
        }

        public CollectEffect (T _view, int _amount, GameStaticData.EResourceType _type, Vector3 _startPosition, System.Action _finishedCallback) : base (_view)
        {
            // Coolant has no case here, so it keeps the default enum value.
            switch (_type) {
            case GameStaticData.EResourceType.GrindResource:
                {
                    m_Type = ECollectEffectType.GrindResource;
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
            case GameStaticData.EResourceType.Premium:
                {
                    m_Type = ECollectEffectType.Premium;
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
			
			Init (_amount, _startPosition, _finishedCallback);
        }

        private void Init (int _amount, Vector3 _startPosition, System.Action _finishedCallback)
        {
            m_StartTime = View.Scene.Timer.Time;
            // The offset from the start position to the camera is mirrored past the camera, and
            // OnCameraPositionChanged keeps that offset current.
            m_CameraDelta = View.Camera.Position - _startPosition;
            m_StartPosition = _startPosition;
            m_EndPosition = View.Camera.Position + m_CameraDelta;
            m_FinishedCallback = _finishedCallback;

			string sTexture = "";

			switch (m_Type)
			{
				case ECollectEffectType.GrindResource:
				{
					sTexture = Application.Instance.MDMasterDataProvider.MDMainData.GUI.GrindingResourceCollectEffectSpriteSheet;
					break;
				}
				case ECollectEffectType.ProgressResource:
				{
					sTexture = Application.Instance.MDMasterDataProvider.MDMainData.GUI.ProgressionResourceCollectEffectSpriteSheet;
					break;
				}
				case ECollectEffectType.XP:
				{
					sTexture = Application.Instance.MDMasterDataProvider.MDMainData.GUI.XPCollectEffectSpriteSheet;
					break;
				}
				case ECollectEffectType.SpeedupResource:
				{
					sTexture = Application.Instance.MDMasterDataProvider.MDMainData.GUI.SpeedupResourceCollectEffectSpriteSheet;
					break;
				}
				case ECollectEffectType.Premium:
				{
					sTexture = Application.Instance.MDMasterDataProvider.MDMainData.GUI.PremiumCurrencyCollectEffectSpriteSheet;
					break;
				}
				case ECollectEffectType.TWResource:
				{
					sTexture = Application.Instance.MDMasterDataProvider.MDMainData.GUI.TacticalWeaponResourceCollectEffectSpriteSheet;
					break;
				}
			}
				
            Material material = View.MaterialManager.GetMaterial ("base/resource_collect");
            Texture2D texture = View.Scene.ResourceManager.GetResource<Texture2D> (sTexture);
            // The item count is capped at 10, whatever the amount.
            _amount = System.Math.Min (_amount, 10);

            // The index starts at 1 so that every item gets at least one extra duration step. Item
            // i is created on a later frame tick, and the lambda captures i from the loop.
            for (int i = 1; i <= _amount; i++) {
                SingleBehaviour behaviour = new SingleBehaviour (View.TimerManager, ECooperativeSchedule.FrameTick);
                behaviour.Add (delegate(SingleBehaviour _behaviour) {
                    Item item = new Item ();
                    item.Node = View.Scene.CreateNode (View.Node);
					item.Node.SetCoordinateSystem (Matrix.FromScaling(new Vector3(50f, 50f, 50f)), ECoordSpaceRef.Local);
                    item.Duration = View.MDCamera.COLLECT_EFFECT_DURATION + (View.MDCamera.COLLECT_EFFECT_DURATION_ART_RANGE * i);
                    // The curve's middle point is pushed right by 15–30% of a grid field width,
                    // chosen at random, so the paths spread out.
                    item.Middle = _startPosition + new Vector3 (Application.Instance.MDMasterDataProvider.MDMainData.GameConstants.GridFieldWidthInMeter * (0.15f + (float)Global.Random.NextDouble() * 0.15f), 0f, 0f);

                    item.Billboard = new Billboard (item.Node, Vector3.Forward, Vector3.Up, 1000f, 1000f);
                    item.Billboard.Is3D = false;
                    item.Billboard.CreateMaterial (material);
                    
                    item.Billboard.Texture = texture;
                    // Only the top-left 96×96 region of the sheet is shown.
                    item.Billboard.SetRegion (0, 0, 96, 96);

                    m_Items.Add (item);
                });
            }
        }

        public class Item
        {
            public float Duration;
            public Vector3 Middle;
            public SyraLin.Draw.Node Node;
            public Billboard Billboard;
        }

        private ECollectEffectType m_Type;

        private List<Item> m_Items = new List<Item> ();
        private float m_StartTime;
        private Vector3 m_CameraDelta;
        private Vector3 m_StartPosition;
        private Vector3 m_EndPosition;
        private Action m_FinishedCallback;
    }
}
