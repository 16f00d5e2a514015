/*
 * Builds a news-room backdrop effect inside a view's scene and moves a map marker on it. The
 * constructor picks a background-effect record for the viewport's aspect ratio, pulls the view's
 * camera back until that effect's quad fits, and creates the effect on a new scene node. Init
 * plays the effect's prepare phase, SetNewsImage pushes one texture path into the effect, and
 * MarkGridPosOnMap creates, moves or removes a marker effect parented to the background node.
 * Init, SetNewsImage and MarkGridPosOnMap read the background effect, its node and record without
 * null checks, so they rely on the constructor having found a record. Dispose releases both
 * effects and both nodes.
 */
using System;
using System.Collections.Generic;

using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Draw;
using SyraLin.Scene;

using Node = SyraLin.Draw.Node;

namespace Frontend.View.News
{
    public class NewsRoom
    {
        private VisEffect                   m_Effect;
        private VisEffect                   m_MarkerEffect;
        private Node                        m_EffectNode;
        private Node                        m_EffectMarkerNode;
        private View                        m_View;
        private GameStaticData.MDNewsRoomBackgroundEffect m_MDBackgroundEffect;
        private GameStaticData.MDNewsRoom   m_MDNewsRoom;        

        public NewsRoom(View _view, GameStaticData.MDNewsRoom _mdNewsRoom)
        {
            m_View = _view;
            
            // Width over height; the news room record uses it to choose which background-effect
            // variant fits this screen.
            float aspectRatio = Application.Instance.ViewportWidth / Application.Instance.ViewportHeight;
            m_MDNewsRoom = _mdNewsRoom;
            m_MDBackgroundEffect = m_MDNewsRoom.GetBackgroundEffect(aspectRatio);
            if (m_MDBackgroundEffect != null)
            {   
                string backgroundEffect = m_MDBackgroundEffect.Effect;
                Vector2 quadSize = new Vector2(m_MDBackgroundEffect.AspectRatioWidth, m_MDBackgroundEffect.AspectRatioHeight);

                Vector2 halfSize = quadSize / 2;

                float fovy = m_View.Camera.GetFOVy(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight);
                // Distance at which half of the quad's first component fills half of the vertical
                // angle from GetFOVy; e.g. a 16x9 quad gives halfSize (8, 4.5), and with fovy =
                // π/2 this is 8 / tan(π/4) = 8.
                float height = halfSize.X / (float)Math.Tan(fovy / 2);
                // Same idea for the quad's second component against the camera's FOV; with FOV =
                // π/2 this gives 4.5 / 1 = 4.5.
                float width = halfSize.Y / (float)Math.Tan(_view.Camera.FOV / 2);
                // The smaller of the two wins, 4.5 in the example, so the camera sits at the
                // nearer distance.
                float distance = (float)Math.Min(height, width);

                // This moves the view's own camera, so everything else the view renders is seen
                // from x = y = 0 and z = -distance.
                m_View.Camera.Position = new Vector3(0, 0, -distance);

                m_EffectNode = new Node(m_View.Scene);
                m_Effect = new VisEffect(m_View.Scene, m_View.SoundScene, backgroundEffect, new List<SyraLin.Scene.Node>() { m_EffectNode }, 0);
            }            
        }

        public void Init()
        {
            m_Effect.PlayPhase(CRCs.Effect.PhasePrepare, 0.0f, 0.0f);
        }

        /// <summary>
        /// Effects are disposed before their nodes leave the scene, and every field is nulled, so a
        /// second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Effect != null)
            {
                m_Effect.Dispose();
                m_Effect = null;
            }

            if (m_MarkerEffect != null)
            {
                m_MarkerEffect.Dispose();
                m_MarkerEffect = null;
            }

            if (m_EffectNode != null)
            {
                m_EffectNode.RemoveFromScene();
                m_EffectNode = null;
            }

            if (m_EffectMarkerNode != null)
            {
                m_EffectMarkerNode.RemoveFromScene();
                m_EffectMarkerNode = null;
            }
        }        

        public void SetNewsImage(string _sTexture)
        {
            // The same DATA:-prefixed path goes to three image slots of the background effect, so
            // all three show the one texture.
            m_Effect.SetEffectParameter(Crc32.FromString("NewsImage"), Crc32.FromString("TexturePath"), VisEffect.EParameterType.String, "DATA:" + _sTexture);
            m_Effect.SetEffectParameter(Crc32.FromString("NewsImage1"), Crc32.FromString("TexturePath"), VisEffect.EParameterType.String, "DATA:" + _sTexture);
            m_Effect.SetEffectParameter(Crc32.FromString("NewsImage2"), Crc32.FromString("TexturePath"), VisEffect.EParameterType.String, "DATA:" + _sTexture);
        }        

        /// <summary>
        /// A value creates the marker on first use and then only moves it; null disposes the marker
        /// and its node, so the next value rebuilds both.
        /// </summary>
        public void MarkGridPosOnMap(IntVector2? _gridPos)
        {
            if (_gridPos.HasValue)
            {
                if (m_MarkerEffect == null)
                {
                    // Linking to the background effect node makes the translation set below local
                    // to that node.
                    m_EffectMarkerNode = new Node(m_View.Scene, new DefaultNodeLink(m_EffectNode));
                    m_MarkerEffect = new VisEffect(m_View.Scene, m_View.SoundScene, m_MDNewsRoom.MapMarkerEffect, new List<SyraLin.Scene.Node>() { m_EffectMarkerNode }, 50);
                    // The marker's prepare phase is scheduled rather than played at once, unlike
                    // Init for the background effect.
                    m_MarkerEffect.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0.0f, 0.0f);
                }
                
                Vector2 screenPosition = ConvertGridPositionToScreenPosition(_gridPos.Value, m_MDBackgroundEffect.BillboardWidth);
                // The converted Y is negated before it becomes a translation, and z stays 0 so the
                // marker lies in the background node's plane.
                m_EffectMarkerNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(new Vector3(screenPosition.X, -screenPosition.Y, 0f))));
            }
            else
            {
                if (m_MarkerEffect != null)
                {
                    m_MarkerEffect.Dispose();
                    m_MarkerEffect = null;
                }
                
                if (m_EffectMarkerNode != null)
                {
                    m_EffectMarkerNode.RemoveFromScene();
                    m_EffectMarkerNode = null;
                }
            }
        }



        /// <summary>
        /// Centers the grid on the origin and scales it by one tile width on both axes; e.g. a
        /// 100x50 map and billboard width 20 give tileWidth 0.2, and cell (75, 10) flips to Y 40,
        /// then becomes ((75 - 50) * 0.2, (40 - 25) * 0.2) = (5, 3).
        /// </summary>
        private Vector2 ConvertGridPositionToScreenPosition( IntVector2 _gridPosition, float _billboardWidth )
        {   
            Vector2 gridMapSize = new Vector2(Frontend.Data.DataManager.StaticWorldMap.Width, Frontend.Data.DataManager.StaticWorldMap.Height);
            float tileWidth = _billboardWidth / gridMapSize.X;

            // IntVector2 is a value type (it is used as IntVector2?), so this flip changes only
            // the local copy and not the caller's position.
            _gridPosition.Y = (int)gridMapSize.Y - _gridPosition.Y;

            return new Vector2((_gridPosition.X - gridMapSize.X / 2f) * tileWidth,
                               (_gridPosition.Y - gridMapSize.Y / 2f) * tileWidth);
        }
    }
}
