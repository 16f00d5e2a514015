/*
 * Loads a UI theme from a binary data file, creates a node template for each UI template the theme
 * lists, and reports combined node and font load progress. The constructor either hands
 * StartLoadingTheme to a preload tracker or starts loading at once. The load callback runs on the
 * app thread, where it deserializes the theme and starts node and font loads. GetThemeLoadProgress
 * also moves finished nodes into the theme, so those nodes only appear while it is polled. Apply
 * then registers the theme with ThemeManager.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Magma.NUI.Theme;
using SyraLin.Application;
using SyraLin.Storage;
using SyraLin.Util;
using System;
using System.Linq;
using Magma.NUI;
namespace SyraLin.UI
{
	public class ThemeTemplate
	{
		private string m_DataPath;
		private Magma.NUI.Theme.Theme m_Theme;
		private string m_DataBasePath;
		private PreloadTracker m_PreloadTracker;
		private bool m_ThemeLoaded;
		private List<NodeTemplate> m_NodeTemplates;
		public ThemeTemplate(PreloadTracker _tracker, string _sDataBasePath, string _sDataPath)
		{
			this.m_PreloadTracker = _tracker;
			this.m_DataBasePath = _sDataBasePath;
			this.m_DataPath = _sDataPath;
			this.m_NodeTemplates = new List<NodeTemplate>();
			// With a tracker, loading waits until the tracker begins this element and polls
			// GetThemeLoadProgress; without one, the load starts in the constructor.
			if (this.m_PreloadTracker != null)
			{
				this.m_PreloadTracker.AddElement(new BeginLoadMethod(this.StartLoadingTheme), new LoadProgressMethod(this.GetThemeLoadProgress), 1, 1f);
			}
			else
			{
				this.StartLoadingTheme();
			}
		}
		private void StartLoadingTheme()
		{
			if (Frontend.Version.UseOldVersion)
			{
				this.LoadOldVersionTheme();
				return;
			}
			Console.WriteLine("Trying to load theme " + this.m_DataPath);
			Manager.Load(this.m_DataPath, new MemoryBlockLoaded(this.OnThemeLoaded));
		}
		private void OnThemeLoaded(string _sSourcePath, IMemoryBlock _data)
		{
			// All theme mutation is marshalled to the app thread; the memory block is disposed
			// only after the reader that wraps its stream is closed.
			SyraLin.Application.Application.Current.ExecuteOnAppThread(delegate
			{
				using (BinaryReader binaryReader = new BinaryReader(_data.GetStream(), Encoding.UTF8))
				{
					this.m_Theme = new Magma.NUI.Theme.Theme();
					this.m_Theme.Deserialize(binaryReader);
					this.m_Theme.BasePath = this.m_DataBasePath;
					string templatePathPrefix = this.m_DataPath;
					// The template prefix is the data path up to its last slash:
					// "ui/skin/main.theme" with template "menu" gives "ui/skin/menu.raw.nui".
					// Without a slash, the whole data path is used as the prefix.
					int lastSlash = this.m_DataPath.LastIndexOf('/');
					if (lastSlash != -1)
					{
						templatePathPrefix = templatePathPrefix.Substring(0, lastSlash + 1);
					}
					foreach (KeyValuePair<string, string> uiTemplate in this.m_Theme.UITemplates)
					{
						NodeTemplate nodeTemplate = new NodeTemplate(this.m_PreloadTracker, templatePathPrefix + uiTemplate.Value + ".raw.nui", this.m_Theme);
						nodeTemplate.InternalPath = uiTemplate.Value;
						this.m_NodeTemplates.Add(nodeTemplate);
						nodeTemplate.LoadNode();
					}
					foreach (KeyValuePair<string, string> texturePath in this.m_Theme.TexturePaths)
					{
						// Textures are keyed by the last '/' segment, so "gfx/icons/close" becomes
						// "close", and a later path with the same last segment overwrites an
						// earlier one.
						string key = texturePath.Key.Split(new char[]
						{
							'/'
						}).Last<string>();
						this.m_Theme.TextureTemplates[key] = texturePath.Value;
					}
					foreach (Magma.NUI.Font font in this.m_Theme.Fonts.Values)
					{
						font.Load();
					}
					this.m_ThemeLoaded = true;
					this.m_PreloadTracker = null;
				}
				_data.Dispose();
			}, false);
		}
		public float GetThemeLoadProgress()
		{
			// Reports 0 until the load callback has set m_ThemeLoaded.
			if (this.m_Theme == null || !this.m_ThemeLoaded)
			{
				return 0f;
			}
			float nodeProgress = 1f;
			// Each finished template is copied into UITemplateNodes and dropped from the pending
			// list, so it is handled once. With 3 of 4 nodes done, nodeProgress is 0.75.
			if (this.m_Theme.UITemplateNodes.Count != this.m_Theme.UITemplates.Count)
			{
				List<NodeTemplate> list = new List<NodeTemplate>();
				foreach (NodeTemplate nodeTemplate in this.m_NodeTemplates)
				{
					if (nodeTemplate.GetNodeLoadProgress() == 1f)
					{
						list.Add(nodeTemplate);
						nodeTemplate.LoadedNode.HasOwnerTheme = true;
						this.m_Theme.UITemplateNodes[nodeTemplate.InternalPath] = nodeTemplate.LoadedNode;
					}
				}
				using (List<NodeTemplate>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						NodeTemplate nodeTemplate = enumerator.Current;
						this.m_NodeTemplates.Remove(nodeTemplate);
					}
				}
				nodeProgress = (float)this.m_Theme.UITemplateNodes.Count / this.m_Theme.UITemplates.Count;
			}
			float fontProgress = 1f;
			int readyFonts = 0;
			// A font counts as ready if it or any one of its fallbacks is ready.
			foreach (Magma.NUI.Font font in this.m_Theme.Fonts.Values)
			{
				if (font.IsReady)
				{
					readyFonts++;
				}
				else
				{
					foreach (FontFallback fallback in font.Fallbacks)
					{
						if (fallback.IsReady)
						{
							readyFonts++;
							break;
						}
					}
				}
			}
			// An empty font set counts as complete. For example, 0.75 node progress times 2 of 4
			// fonts ready gives 0.375.
			fontProgress = ((this.m_Theme.Fonts.Count == 0) ? 1f : ((float)readyFonts / this.m_Theme.Fonts.Count));
			return nodeProgress * fontProgress;
		}
		public void Apply()
		{
			ThemeManager.Instance.Themes.Add(this.m_Theme);
		}
		public void UnloadUnusedUITemplateNodes(IEnumerable<string> _usedUITemplates)
		{
			// Iterates a snapshot so entries can be removed from UITemplateNodes in the loop.
			// Nodes are kept by their Name, not by their dictionary key.
			KeyValuePair<string, Node>[] array = this.m_Theme.UITemplateNodes.ToArray<KeyValuePair<string, Node>>();
			for (int i = 0; i < array.Length; i++)
			{
				KeyValuePair<string, Node> keyValuePair = array[i];
				if (!_usedUITemplates.Contains(keyValuePair.Value.Name))
				{
					keyValuePair.Value.Dispose();
					this.m_Theme.UITemplateNodes.Remove(keyValuePair.Key);
				}
			}
		}
		public void LoadSounds()
		{
			foreach (Magma.NUI.Sound sound in this.m_Theme.Sounds.Values)
			{
				sound.Load(null);
			}
		}
		private void LoadOldVersionTheme()
		{
			Manager.Load(this.m_DataPath, new MemoryBlockLoaded(this.OnThemeLoaded));
		}
	}
}
