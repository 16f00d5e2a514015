/*
 * Collects UI nodes during a frame and draws them through one UIRender batch. Nodes queue
 * themselves with AddNode from their own Draw. The system's Draw then sorts the queue by
 * SubSortOrder and reads the world-to-clip matrix and view size from the view instance data. It
 * calls SubmitNode on each node between renderer Begin and End, then empties the queue. DrawNode
 * runs the same setup for a single node without the queue. The system also caches font settings
 * per name and hands out image brushes and the translate function.
 */
using System;
using System.Collections.Generic;
using SyraLin.Scene;
using SyraLin.Draw.Deferred;
using SyraLin.UI;
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Math.Base;

namespace SyraLin.Draw.UI
{
    public class UISystem : Node, IDrawable
    {
        internal static void VersionChangeReset()
        {
            // No static state to put back.
        }

        internal static void VersionChangeRestart()
        {
            // No static state to put back.
        }

        internal static void VersionChangeInit()
        {
            // No static state to put back.
        }

        public UISystem(Scene scene, UIRender uiRenderer, bool finalConstructor = true)
            : base(scene)
        {
            m_uiRenderer = uiRenderer;

            ForceUpdate = true;
            ForceDraw = true;

            if (finalConstructor) UpdatePositionAndVolume();
        }

        // helpers              -------------------------------------------------------------------

        internal FontInfo GetFont(string name, int outline, float spacing)
        {
            FontInfo font;

            // The cache key is the name alone. The outline and spacing given on a later call are
            // ignored once an entry exists.
            if (m_Fonts.TryGetValue(name, out font)) return font;

            font = new FontInfo(outline, spacing);
            m_Fonts.Add(name, font);

            return font;
        }

        public Scene DrawScene
        {
            get { return (Scene)this.Scene; }
        }

        internal void AddNode(UINode node)
        {
            m_Nodes.Add(node);
        }

        protected override void CollectNodeDrawables(NodeList list, int contextId)
        {
            // UI is almost always the last thing in a ScreenSpace List
            // so it needs to be forward rendered
            list.AddDrawable(this, this, contextId, m_SortOrder);
            // The system adds itself first, then lets the base collect its child nodes.
            base.CollectNodeDrawables(list, contextId);
        }

        void IDrawable.Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, SyraLin.Math.CoordinateSystem position)
        {
            // With nothing queued, Begin and End are never called.
            if (m_Nodes.Count == 0) return;

            // List.Sort is not stable, so nodes with equal SubSortOrder may be submitted in any
            // order.
            m_Nodes.Sort((a, b) => a.SubSortOrder.CompareTo(b.SubSortOrder));

            // find world to clip matrix
            int slotIndex = instanceData[(int)ShaderInstanceDataSlot.View].GetSlotByTag(s_WorldToClipTag);
            // The slot is found by tag, using the CRC32 of the name.
            Matrix worldToClip = (Matrix)instanceData[(int)ShaderInstanceDataSlot.View].GetValue(slotIndex);

            // find view size
            slotIndex = instanceData[(int)ShaderInstanceDataSlot.View].GetSlotByTag(s_ViewSizeTag);
            Vector2 viewSize = (Vector2)instanceData[(int)ShaderInstanceDataSlot.View].GetValue(slotIndex);

            // The renderer gets the view size truncated to integer pixels.
            m_uiRenderer.Begin((int)viewSize.X, (int)viewSize.Y);

            // Half the size is taken before Y is negated, so the offset stays positive while the
            // scale flips Y. Clip-space up then becomes pixel-space down.
            Vector2 viewSizeHalf = viewSize / 2.0f;

            // convert to our coordination
            viewSize *= new Vector2(1.0f, -1.0f);

            // submit every node
            foreach (UINode node in m_Nodes)
            {
                node.SubmitNode(ref worldToClip, ref viewSize, ref viewSizeHalf);
            }
            

            m_uiRenderer.End();

            // Clearing the list means each node must queue itself again on every frame to appear.
            m_Nodes.Clear();
        }


        /// <summary>
        /// Does the same setup as Draw for a single node, with its own Begin and End. The queue is
        /// neither read nor cleared.
        /// </summary>
        internal void DrawNode(UINode node, IInstanceData[] instanceData)
        {
            // find world to clip matrix
            int slotIndex = instanceData[(int)ShaderInstanceDataSlot.View].GetSlotByTag(s_WorldToClipTag);
            Matrix worldToClip = (Matrix)instanceData[(int)ShaderInstanceDataSlot.View].GetValue(slotIndex);

            // find view size
            slotIndex = instanceData[(int)ShaderInstanceDataSlot.View].GetSlotByTag(s_ViewSizeTag);
            Vector2 viewSize = (Vector2)instanceData[(int)ShaderInstanceDataSlot.View].GetValue(slotIndex);

            m_uiRenderer.Begin((int)viewSize.X, (int)viewSize.Y);

            Vector2 viewSizeHalf = viewSize / 2.0f;

            // convert to our coordination
            viewSize *= new Vector2(1.0f, -1.0f);

            node.SubmitNode(ref worldToClip, ref viewSize, ref viewSizeHalf);

            m_uiRenderer.End();
        }

        BoundingBox IDrawable.BoundingBox
        {
            get { return BoundingBox.Empty; }
        }

        internal IBrush GetBrush(string path)
        {
            // Each call asks the renderer for a brush. The nodes keep the result themselves so
            // they call this once per name.
            return m_uiRenderer.CreateImageBrush(path);
        }

        internal UIRender Renderer
        {
            get
            {
                return m_uiRenderer;
            }
        }


        /// <summary>
        /// The translate function can be set publicly but is read only inside this assembly, by
        /// text nodes when they localize.
        /// </summary>
        public Func<string, string> TranslateFunc
        {
            internal get;
            set;
        }

        // variables            -------------------------------------------------------------------

        protected List<UINode> m_Nodes = new List<UINode>();

        /// <summary>
        /// Holds one font effect, plus the fonts created for it keyed by integer pixel size. A null
        /// value marks a size whose creation has been requested but not yet delivered.
        /// </summary>
        internal class FontInfo
        {
            public FontInfo(int outline, float spacing)
            {
                m_FontEffect.Outline = outline;
                m_FontEffect.Spacing = spacing;
            }

            public FontEffect m_FontEffect;

            public Dictionary<int, Font> m_Fonts = new Dictionary<int, Font>();
        }

        private Dictionary<string, FontInfo> m_Fonts = new Dictionary<string, FontInfo>();

        protected static readonly uint s_WorldToClipTag = Crc32.FromString("WorldToClip");
        protected static readonly uint s_ViewSizeTag = Crc32.FromString("ViewSize");

        private UIRender m_uiRenderer;
    }
}
