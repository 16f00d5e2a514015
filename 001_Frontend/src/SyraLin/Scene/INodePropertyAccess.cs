/*
 * Looks up a get/set delegate, typed as object, by a 32-bit property tag.
 */
using System;

namespace SyraLin.Scene
{
	public interface INodePropertyAccess
	{
		object GetSetDelegate(UInt32 tag);
	}
}
