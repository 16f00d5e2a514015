/*
 * Name-keyed lookup table from sound names to Sound objects.
 */
using System.Collections.Generic;

namespace Magma.NUI.Theme
{
	public class SoundDictionary : Dictionary<string, Sound> {}
}
