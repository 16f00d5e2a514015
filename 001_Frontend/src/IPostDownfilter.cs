/*
 * Write-only post downfilter inputs: a source texture and a pixel offset.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IPostDownfilter : IPipelineConfiguration
{
	// Properties
	ITexture SourceMap { set; }
	Vector2 PixelOffset { set; }
}
