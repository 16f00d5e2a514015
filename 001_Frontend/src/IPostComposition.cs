/*
 * Write-only post composition inputs, a source texture and a blur texture, with no getters.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IPostComposition : IPipelineConfiguration
{
	// Properties
	ITexture SourceMap { set; }
	ITexture BlurMap { set; }
}
