using System;
using SyraLin.Display;
using SyraLin.Math;

namespace Magma.NUI
{
	/// <summary>
	/// Abstraction the UI layer draws through. Colors are Vector4 with an additive color applied
	/// alongside the multiplying one, and every draw call takes a Matrix placing the local x, y,
	/// width and height.
	/// </summary>
	public interface IDrawContext
	{
	    IBrush CreateImageBrush(string imagePath);
        IBrush CreateSubImageBrush(IBrush brush, float x, float y, float width, float height);

	    /// <summary>
	    /// The font is handed back through onComplete rather than returned, so callers must not
	    /// assume it exists when this call returns.
	    /// </summary>
	    void CreateFont(bool systemFont, string path, float size, FontEffect effect, Action<IFont> onComplete);

        IMesh CreateMesh(string _sMeshPath, string _sSkeletonPath, string _sAnimationName, string _sEffectSetPath);

        IEffect CreateEffect(string effectPath);

	    ITextLayouter CreateTextLayouter();

        void DrawRectangle(IBrush brush, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y, float width, float height, bool _bFlipX, bool _bFlipY);
        void DrawPie(IBrush brush, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y, float width, float height, float startAngle, float endAngle );
        /// <summary>
        /// The four int edges and four nullable sizes describe a nine-slice bevel. A null size is
        /// passed as null rather than a number.
        /// </summary>
        void DrawBevel(IBrush brush, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y, float width, float height, int top, int left, int right, int bottom, float? leftSize, float? rightSize, float? topSize, float? bottomSize);
        void DrawText(ILayoutedText text, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y);
	    void DrawMesh(MeshJob mesh);
        void DrawEffect(EffectJob effect);

        /// <summary>
        /// Draws issued after this call go to the given layer until the next switch.
        /// </summary>
        void SwitchToLayer(int _iLayer);
        void SetClipRect(Matrix _clipRectMatrix, BoundingRect _rect);


        void LoadFont(string path, Action<bool> onComplete); // Loads font or does nothing if already loaded. Callback is notified about the success of the operation
        void LoadSystemFont(string path, Action<bool> onComplete); // Loads font or does nothing if already loaded. Callback is notified about the success of the operation
        bool IsFontLoaded(IFont font);
	}
}
