/*
 * Spawns up to ten billboard sprites at a world point and flies each one along a curve to a point
 * that follows the camera, fading them in and out. As each sprite lands, it triggers the matching
 * UI collect effect. The constructor maps the resource type; Init builds the items and subscribes
 * to camera moves; OnNextFrame animates and retires items by timer time. When no items remain, the
 * effect disposes itself and calls the finished callback, and Dispose unsubscribes and removes any
 * nodes still in the scene.
 */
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
    public class CollectEffect<T> : ViewEffect<T> where T : View
    {
        /// <summary>
        /// The list is nulled after its nodes are removed, so a later call skips the node removal.
        /// </summary>
        public override void Dispose ()
        {
            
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

        /// <summary>
        /// Keeps the flight goal at the same offset from the camera as at the start, so landing
        /// items follow a panning camera.
        /// </summary>
        private void OnCameraPositionChanged ()
        {
			m_EndPosition = (View.Camera as VisCamera).Position + m_CameraDelta;
        }

        public override void OnNextFrame (float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);

            float currentTime = View.Scene.Timer.Time - m_StartTime;

            // Runs backwards so that RemoveAt does not shift items that have not been visited yet.
            for (int i = m_Items.Count - 1; i >= 0; i--) {
                Item item = m_Items [i];
                // Clamped to 1, so the exact comparison below is reached once the item's time is
                // up.
                float relTime = Math.Min (1f, currentTime/item.Duration);

                // Curve point for relTime, from the start position through the item's middle point
                // to the current end point.
                Vector3 position = MathTools.CalculateCubicPoint (relTime, m_StartPosition, item.Middle, m_EndPosition);

                item.Node.SetWorldCoordinates (new CoordinateSystem (Matrix.FromTranslation (position)));

                float fFadeInFactor = 1.0f;

                float alpha = fFadeInFactor;
                // Fades in over the first 10% of the flight: relTime 0.05 gives alpha 0.5.
                if (relTime <= 0.1f) {
                    alpha = relTime / 0.1f;
                }

                // Fades down after 95% by (relTime - 0.95) / 0.95: relTime 0.975 gives an alpha of
                // about 0.974.
                if (relTime >= 0.95f) {
                    alpha = 1f - (relTime - 0.95f) / 0.95f;
                }

                item.Billboard.Color = new Vector4 (1f, 1f, 1f, alpha);

                if (relTime == 1.0f) { // is the animation finished?

                    // Each landed item triggers one UI collect effect, so the UI plays once per
                    // item; TWResource goes to the combat view's UI instead of the main UI.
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

            // Also reached on the first frame when no items were created (an amount of 0 or less),
            // which ends the effect at once.
            if (m_Items.Count == 0) {
                Dispose ();

                if (m_FinishedCallback != null) {
                    m_FinishedCallback ();
                }
            }
        }

        public CollectEffect (T _view, int _amount, GameStaticData.EResourceType _type, Vector3 _startPosition, System.Action _finishedCallback) : base (_view)
        {
            // Maps the resource type to the effect's own type, which picks the texture and the UI
            // effect played on landing; this must happen before Init, which reads m_Type.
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
            // The end point mirrors the start through the camera: start (0,0,0) and camera
            // (10,20,0) give end (20,40,0).
            m_CameraDelta = View.Camera.Position - _startPosition;
            m_StartPosition = _startPosition;
            m_EndPosition = View.Camera.Position + m_CameraDelta;
            m_FinishedCallback = _finishedCallback;

			string sTexture = "";

			// The sprite sheets are the ones the 2D collect effect shows.
			switch (m_Type)
			{
				case ECollectEffectType.GrindResource:
				{
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectGrindingResourceSheet;
					break;
				}
				case ECollectEffectType.ProgressResource:
				{
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectProgressionResourceSheet;
					break;
				}
				case ECollectEffectType.XP:
				{
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectXPResourceSheet;
					break;
				}
				case ECollectEffectType.SpeedupResource:
				{
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectSpeedupResourcesSheet;
					break;
				}
				case ECollectEffectType.Premium:
				{
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectPremiumCurrencySheet;
					break;
				}
				case ECollectEffectType.TWResource:
				{
					sTexture = GameStaticData.MDMain.Instance.Base.Icons.CollectTacticalWeaponSheet;
					break;
				}
			}

            (View.Camera as VisCamera).PositionChanged += OnCameraPositionChanged;

            // Caps the sprite count at ten, whatever amount is collected.
            _amount = System.Math.Min (_amount, 10);

            // The index starts at 1 so that every item gets at least one extra duration step, and
            // later items land one after another.
            for (int i = 1; i <= _amount; i++) {
                Item item = new Item ();
                item.Node = new SyraLin.Draw.Node (View.Scene);
                item.Node.SetWorldCoordinates (new CoordinateSystem (Matrix.FromTranslation (_startPosition)));
                // Item 1 takes 0.55 s and item 10 takes 1.0 s.
                item.Duration = COLLECT_EFFECT_DURATION + (COLLECT_EFFECT_DURATION_ART_RANGE * i);
                // The middle point lies 0.15 to 0.3 grid cells along X from the start and is
                // randomised per item, so the paths spread apart.
                item.Middle = _startPosition + new Vector3 (View.GridResolution.X * (0.15f + (float)s_Random.NextDouble() * 0.15f), 0f, 0f);

                item.Billboard = new SyraLin.Draw.Components.Billboard (View.Scene, new DefaultNodeLink (item.Node));
                item.Billboard.BillboardAlignMode = SyraLin.Draw.Components.Billboard.AlignMode.Camera;
                // Starts fully transparent; OnNextFrame fades it in.
                item.Billboard.Color = new Vector4 (1f, 1f, 1f, 0f);
                // The sheets hold 8x8 sprites (as ResourceLootEffect and CollectEffect2D read
                // them); with no animation only the first, top-left sprite is shown.
                item.Billboard.SpriteColumns = 8;
                item.Billboard.SpriteRows = 8;
                item.Billboard.SetTexture ("DATA:" + sTexture);

                m_Items.Add (item);
            }
        }

        /// <summary>
        /// Flight time in seconds of the first item; each further item takes one step longer. The
        /// ten items at most land between 0.5 and 1 second, the range ResourceLootEffect gives its
        /// items from the same sheets.
        /// </summary>
        private const float COLLECT_EFFECT_DURATION = 0.5f;
        private const float COLLECT_EFFECT_DURATION_ART_RANGE = 0.05f;
        private static readonly Random s_Random = new Random ();

        /// <summary>
        /// Duration is the item's flight time in seconds, Middle is the middle point passed to the
        /// curve, and Node and Billboard are the scene objects removed when the item lands.
        /// </summary>
        public class Item
        {
            public float Duration;
            public Vector3 Middle;
            public SyraLin.Draw.Node Node;
            public SyraLin.Draw.Components.Billboard Billboard;
        }

        private ECollectEffectType m_Type;

        private List<Item> m_Items = new List<Item> ();
        private float m_StartTime;
        /// <summary>
        /// Camera position minus the start position, fixed at Init; OnCameraPositionChanged adds it
        /// to the camera to get the end point.
        /// </summary>
        private Vector3 m_CameraDelta;
        private Vector3 m_StartPosition;
        private Vector3 m_EndPosition;
        private Action m_FinishedCallback;
    }
}
