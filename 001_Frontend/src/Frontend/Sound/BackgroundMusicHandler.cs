/*
 * Drives the background music and ambient sound layers of one sound scene from frontend state.
 * Callers set the view type, base setting, package-loaded flags, music quality and region
 * parameters, and most setters act only when the value changes, calling update methods that push
 * parameters such as "Music_Switch", "Zoom", "Setting" and "cameraZoom" into nodes that are
 * created on first access. All node work goes through Do, which runs an action at once on a loaded
 * node or queues it on the node's OnLoaded event, so updates issued before loading finishes still
 * apply. When Version.UseOldVersion is set, each path forwards to its _Legacy counterpart.
 */
using System;

using Magma.Math;

using SyraLin.Base;
using SyraLin.Math;
using SyraLin.Sound;

using Node = SyraLin.Sound.Node;
using Scene = SyraLin.Sound.Scene;

namespace Frontend.Sound
{
	public class BackgroundMusicHandler : IDisposable
	{
		/// <summary>
		/// Disposes only the scene the nodes were created on; the nodes themselves are not disposed
		/// individually here.
		/// </summary>
		public void Dispose()
		{
			m_SoundScene.Dispose();
		}

		#region Music
		/// <summary>
		/// Created on first read with KeyOff stop mode and Release stopped behaviour; the
		/// constructor never touches the music nodes, so they come into existence only through the
		/// package setters or their callbacks.
		/// </summary>
		private Node BackgroundMusicIntro
		{
			get { return m_BackgroundMusicIntro ?? (m_BackgroundMusicIntro = new Node(m_SoundScene, null, Node.EStopMode.KeyOff, Node.EStoppedBehavior.Release)); }
		}
		private Node BackgroundMusic1
		{
			get { return m_BackgroundMusic1 ?? (m_BackgroundMusic1 = new Node(m_SoundScene, null, Node.EStopMode.KeyOff, Node.EStoppedBehavior.Release)); }
		}
		private Node BackgroundMusic2
		{
			get { return m_BackgroundMusic2 ?? (m_BackgroundMusic2 = new Node(m_SoundScene, null, Node.EStopMode.KeyOff, Node.EStoppedBehavior.Release)); }
		}
		private Node m_BackgroundMusicIntro;
		private Node m_BackgroundMusic1;
		private Node m_BackgroundMusic2;
		/// <summary>
		/// Created first in the constructor, because every lazy node property passes it to the Node
		/// constructor.
		/// </summary>
		private Scene m_SoundScene;

		public enum EMusicQuality
		{
			Undefined,
			Low,
			High
		}
		/// <summary>
		/// Read at the moment a package flag turns true, so changing it afterwards does not reload
		/// any music node; with Undefined, package 1 loads only the intro and package 2 loads
		/// nothing.
		/// </summary>
		public EMusicQuality MusicQuality
		{
			get;
			set;
		}
		public bool IsPackage1Loaded
		{
			get { return m_bIsPackage1Loaded; }
			// Acts only on a change; on false to true it loads the intro, which starts itself when
			// loaded, and loads BackgroundMusic1 only for Low quality; on true to false only the
			// flag changes and no node is stopped.
			set
			{
				if (Version.UseOldVersion)
				{
					IsPackage1Loaded_Legacy = value;
					return;
				}
				if (value != m_bIsPackage1Loaded)
				{
					m_bIsPackage1Loaded = value;
					if (m_bIsPackage1Loaded)
					{
						BackgroundMusicIntro.Load(AudioEvents.package1_music_intro, n => n.Start(Node.EStartMode.RestartIfStarted), Node.ELoadBehavior.Replace);
						if (MusicQuality == EMusicQuality.Low)
						{
							BackgroundMusic1.Load(AudioEvents.package1_music_l, OnPackage1NodeLoaded, Node.ELoadBehavior.Replace);
						}
						UpdateMusic(); // update play state
					}
				}
			}
		}

		/// <summary>
		/// Write-only; the getter of IsPackage1Loaded reads the same field. It differs in starting
		/// BackgroundMusic1 directly on load instead of going through OnPackage1NodeLoaded.
		/// </summary>
		public bool IsPackage1Loaded_Legacy
		{
			set
			{
				if (value != m_bIsPackage1Loaded)
				{
					m_bIsPackage1Loaded = value;
					if (m_bIsPackage1Loaded)
					{
						BackgroundMusicIntro.Load(AudioEvents.package1_music_intro, n => n.Start(Node.EStartMode.RestartIfStarted), Node.ELoadBehavior.Replace);
						if (MusicQuality == EMusicQuality.Low)
						{
							BackgroundMusic1.Load(AudioEvents.package1_music_l, _node => _node.Start(Node.EStartMode.RestartIfStarted), Node.ELoadBehavior.Replace);
						}
						UpdateMusic();
					}
				}
			}
		}

		public bool IsPackage2Loaded
		{
			get { return m_bIsPackage2Loaded; }
			// Picks the high or low track by MusicQuality and calls no UpdateMusic here; the
			// refresh happens in OnPackage2NodeLoaded once the node has loaded.
			set
			{
				if (Version.UseOldVersion)
				{
					IsPackage2Loaded_Legacy = value;
					return;
				}
				if (value != m_bIsPackage2Loaded)
				{
					m_bIsPackage2Loaded = value;
					if (m_bIsPackage2Loaded)
					{
						if (MusicQuality == EMusicQuality.High)
						{
							BackgroundMusic2.Load(AudioEvents.package2_music_h, OnPackage2NodeLoaded, Node.ELoadBehavior.Replace);
						}
						else if (MusicQuality == EMusicQuality.Low)
						{
							BackgroundMusic2.Load(AudioEvents.package2_music_l, OnPackage2NodeLoaded, Node.ELoadBehavior.Replace);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same choice of track, but the node starts itself on load and UpdateMusic runs
		/// immediately, its actions being queued by Do until loading ends.
		/// </summary>
		public bool IsPackage2Loaded_Legacy
		{
			set
			{
				if (value != m_bIsPackage2Loaded)
				{
					m_bIsPackage2Loaded = value;
					if (m_bIsPackage2Loaded)
					{
						if (MusicQuality == EMusicQuality.High)
						{
							BackgroundMusic2.Load(AudioEvents.package2_music_h, _node => _node.Start(Node.EStartMode.RestartIfStarted), Node.ELoadBehavior.Replace);
						}
						else if (MusicQuality == EMusicQuality.Low)
						{
							BackgroundMusic2.Load(AudioEvents.package2_music_l, _node => _node.Start(Node.EStartMode.RestartIfStarted), Node.ELoadBehavior.Replace);
						}
						UpdateMusic();
					}
				}
			}
		}

		/// <summary>
		/// Returns early when BackgroundMusic2 is already loaded, so a package 1 track that
		/// finishes loading later does not restart over package 2's music; otherwise starts track
		/// 1, stops track 2 and reapplies the view's parameters.
		/// </summary>
		private void OnPackage1NodeLoaded(Node _node)
		{
			if (BackgroundMusic2.IsLoaded)
			{
				return;
			}
			BackgroundMusic1.Start(Node.EStartMode.RestartIfStarted);
			BackgroundMusic2.Stop();
			UpdateMusic();
		}

		/// <summary>
		/// High quality restarts BackgroundMusic1 alongside track 2; Low quality stops it so the
		/// package 2 track replaces package 1's low track. Track 2 is then started and the view's
		/// parameters reapplied.
		/// </summary>
		private void OnPackage2NodeLoaded(Node _node)
		{
			if (MusicQuality == EMusicQuality.High)
			{
				BackgroundMusic1.Start(Node.EStartMode.RestartIfStarted);
			}
			else if (MusicQuality == EMusicQuality.Low)
			{
				BackgroundMusic1.Stop();
			}
			BackgroundMusic2.Start(Node.EStartMode.RestartIfStarted);
			UpdateMusic();
		}

		private bool m_bIsPackage1Loaded;
		private bool m_bIsPackage2Loaded;

		#endregion

		#region View

		/// <summary>
		/// Write-only; on change, music is refreshed first, then the base setting, then the region
		/// ambience.
		/// </summary>
		public EViewType ViewType
		{
			set
			{
				if (value != m_eViewType)
				{
					m_eViewType = value;
					UpdateMusic();
					UpdateBaseSetting();
					UpdateRegionAmbience();
				}
			}
		}
		/// <summary>
		/// SuperWeapon and None have no music case, so they get Music_Switch 0 and leave Zoom at
		/// its last value.
		/// </summary>
		public enum EViewType
		{
			None,
			Intro,
			Base,
			Region,
			Combat,
			SuperWeapon,
			News,
		}
		private EViewType m_eViewType;

		#endregion

		#region Base Settings

		/// <summary>
		/// Refreshes only the setting node; the chosen value is heard only in the Base and Combat
		/// views.
		/// </summary>
		public ESetting BaseSetting
		{
			set
			{
				if (value != m_eSetting)
				{
					m_eSetting = value;
					UpdateBaseSetting();
				}
			}
		}
		public enum ESetting
		{
			None,
			Desert,
			Wood,
		}
		private ESetting m_eSetting;

		private Node BackgroundSetting
		{
			get { return m_BackgroundSetting ?? (m_BackgroundSetting = new Node(m_SoundScene, null, Node.EStopMode.KeyOff, Node.EStoppedBehavior.Release)); }
		}
		private Node m_BackgroundSetting;

		#endregion

		#region Regions

		#region Parameters

		public RegionParameterClass RegionParameters { get; private set; }

		/// <summary>
		/// Smooths the per-frame terrain factors through one-second lowpass filters and pushes the
		/// results to the owning handler.
		/// </summary>
		public class RegionParameterClass
		{
			private LowpassFilter m_LowpassWater;
			private LowpassFilter m_LowpassCity;
			private LowpassFilter m_LowpassForest;

			public RegionParameterClass(BackgroundMusicHandler _owner)
			{
				Handler = _owner;
				// Starting zoom; it is not filtered and reaches the nodes only on the next
				// UpdateRegionParameters, because setting CameraZoom pushes nothing by itself.
				CameraZoom = 0.5f;
				m_LowpassWater = new LowpassFilter(TimeSpan.FromSeconds(1));
				m_LowpassCity = new LowpassFilter(TimeSpan.FromSeconds(1));
				m_LowpassForest = new LowpassFilter(TimeSpan.FromSeconds(1));
			}

			public float WaterAmount
			{
				// Read afresh each time the handler pushes parameters, so it follows the filtered
				// value rather than the last raw factor.
				get { return m_LowpassWater.Sample(); }
			}
			public float ForestAmount
			{
				get { return m_LowpassForest.Sample(); }
			}
			public float CameraZoom { get; set; }

			/// <summary>
			/// Feeds all three filters before the push; the handler acts only in the Region view,
			/// so calls in other views just advance the filters.
			/// </summary>
			public void Update(float _fWaterFactor, float _fUrbanFactor, float _fForestFactor)
			{
				m_LowpassWater.Feed(_fWaterFactor);
				m_LowpassCity.Feed(_fUrbanFactor);
				m_LowpassForest.Feed(_fForestFactor);
				Handler.UpdateRegionParameters();
			}

			public BackgroundMusicHandler Handler { get; set; }
		}

		#endregion

		/// <summary>
		/// Ambience nodes use AllowFadeout and DoNothing, unlike the KeyOff and Release music
		/// nodes.
		/// </summary>
		private Node HeightNoise
		{
			get { return m_HeightNoise ?? (m_HeightNoise = new Node(m_SoundScene, null, Node.EStopMode.AllowFadeout, Node.EStoppedBehavior.DoNothing)); }
		}
		private Node RegionWater
		{
			get { return m_RegionWater ?? (m_RegionWater = new Node(m_SoundScene, null, Node.EStopMode.AllowFadeout, Node.EStoppedBehavior.DoNothing)); }
		}
		private Node RegionForest
		{
			get { return m_RegionForest ?? (m_RegionForest = new Node(m_SoundScene, null, Node.EStopMode.AllowFadeout, Node.EStoppedBehavior.DoNothing)); }
		}
		private Node m_HeightNoise;
		private Node m_RegionWater;
		private Node m_RegionForest;

		#endregion

		/// <summary>
		/// RegionParameters must exist before any path can reach UpdateRegionParameters, which
		/// reads it.
		/// </summary>
		public BackgroundMusicHandler()
		{
			m_SoundScene = new Scene(new BoundingBox(), 6);

			RegionParameters = new RegionParameterClass(this);
			
			// Equals the field's default None, so the setter sees no change and runs no update.
			ViewType = EViewType.None;

			// Loaded with no callback; actions queued by Do before loading ends are applied when
			// it does.
			BackgroundSetting.Load(AudioEvents.env_setting, null, Node.ELoadBehavior.Replace);
			HeightNoise.Load(AudioEvents.env_height_noise, null, Node.ELoadBehavior.Replace);
			RegionWater.Load(AudioEvents.env_water, null, Node.ELoadBehavior.Replace);
			RegionForest.Load(AudioEvents.env_forest, null, Node.ELoadBehavior.Replace);
		}

		#region Background Music Switch

		/// <summary>
		/// Applies one action to the music nodes of each loaded package: the intro and, for Low
		/// quality, track 1 for package 1, and track 2 for package 2. Checking the flags first
		/// keeps nodes of unloaded packages from being created.
		/// </summary>
		private void UpdateMusic(Node.NodeCallback _action)
		{
			if (IsPackage1Loaded)
			{
				Do(BackgroundMusicIntro, _action);

				if (MusicQuality == EMusicQuality.Low)
				{
					Do(BackgroundMusic1, _action);
				}
			}
			if (IsPackage2Loaded)
			{
				Do(BackgroundMusic2, _action);
			}
		}

		/// <summary>
		/// Example: Region sends Music_Switch 2 with Zoom 0, while Base sends the same switch with
		/// Zoom 1.
		/// </summary>
		private void UpdateMusic()
		{
			if (Version.UseOldVersion)
			{
				UpdateMusic_Legacy();
				return;
			}
			switch (m_eViewType)
			{
				case EViewType.Intro:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)1); _n.SetParameter("Zoom", (float)1); }); break;
				case EViewType.Base:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)2); _n.SetParameter("Zoom", (float)1); }); break;
				case EViewType.Region:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)2); _n.SetParameter("Zoom", (float)0); }); break;
				case EViewType.Combat:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)3); _n.SetParameter("Zoom", (float)1); }); break;
				case EViewType.News:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)4); _n.SetParameter("Zoom", (float)1); }); break;
				default:				UpdateMusic(_n => _n.SetParameter("Music_Switch", (float)0)); break;
			}
		}

		/// <summary>
		/// Same mapping as UpdateMusic; it calls the overload taking an action, so it does not loop
		/// back through the version check.
		/// </summary>
		private void UpdateMusic_Legacy()
		{
			switch (m_eViewType)
			{
				case EViewType.Intro:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)1); _n.SetParameter("Zoom", (float)1); }); break;
				case EViewType.Base:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)2); _n.SetParameter("Zoom", (float)1); }); break;
				case EViewType.Region:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)2); _n.SetParameter("Zoom", (float)0); }); break;
				case EViewType.Combat:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)3); _n.SetParameter("Zoom", (float)1); }); break;
				case EViewType.News:	UpdateMusic(_n => { _n.SetParameter("Music_Switch", (float)4); _n.SetParameter("Zoom", (float)1); }); break;
				default:				UpdateMusic(_n => _n.SetParameter("Music_Switch", (float)0)); break;
			}
		}

		#endregion

		#region Range Ambience Switch

		/// <summary>
		/// Region starts and updates the layers; SuperWeapon reaches UpdateRegionParameters, which
		/// returns at once outside Region, so the layers keep their previous state; every other
		/// view stops all three.
		/// </summary>
		private void UpdateRegionAmbience()
		{
			if (Version.UseOldVersion) { UpdateRegionAmbience_Legacy(); return; }

			switch (m_eViewType)
			{
				case EViewType.Region:
				case EViewType.SuperWeapon:
					UpdateRegionParameters();
					break;

				default:
					Do(HeightNoise, _n => _n.Stop());
					Do(RegionWater, _n => _n.Stop());
					Do(RegionForest, _n => _n.Stop());
					break;
			}
		}

		private void UpdateRegionAmbience_Legacy()
		{
			switch (m_eViewType)
			{
				case EViewType.Region:
				case EViewType.SuperWeapon:
					UpdateRegionParameters();
					break;

				default:
					Do(HeightNoise, _n => _n.Stop());
					Do(RegionWater, _n => _n.Stop());
					Do(RegionForest, _n => _n.Stop());
					break;
			}
		}

		/// <summary>
		/// DoNothingIfStarted lets this run on every region update while only refreshing parameters
		/// on nodes already playing.
		/// </summary>
		private void UpdateRegionParameters()
		{
			if (Version.UseOldVersion) { UpdateRegionParameters_Legacy(); return; }

			if (m_eViewType != EViewType.Region) { return; }

			Do(HeightNoise, _n =>
			{
				_n.Start(Node.EStartMode.DoNothingIfStarted);
				_n.SetParameter("cameraZoom", RegionParameters.CameraZoom);
			});
			Do(RegionWater, _n =>
			{
				_n.Start(Node.EStartMode.DoNothingIfStarted);
				_n.SetParameter("cameraZoom", RegionParameters.CameraZoom);
				_n.SetParameter("waterAmount", RegionParameters.WaterAmount);
			});
			Do(RegionForest, _n =>
			{
				_n.Start(Node.EStartMode.DoNothingIfStarted);
				_n.SetParameter("cameraZoom", RegionParameters.CameraZoom);
				_n.SetParameter("forestAmount", RegionParameters.ForestAmount);
			});
		}

		private void UpdateRegionParameters_Legacy()
		{
			if (m_eViewType != EViewType.Region) { return; }

			Do(HeightNoise, _n =>
			{
				_n.Start(Node.EStartMode.DoNothingIfStarted);
				_n.SetParameter("cameraZoom", RegionParameters.CameraZoom);
			});
			Do(RegionWater, _n =>
			{
				_n.Start(Node.EStartMode.DoNothingIfStarted);
				_n.SetParameter("cameraZoom", RegionParameters.CameraZoom);
				_n.SetParameter("waterAmount", RegionParameters.WaterAmount);
			});
			Do(RegionForest, _n =>
			{
				_n.Start(Node.EStartMode.DoNothingIfStarted);
				_n.SetParameter("cameraZoom", RegionParameters.CameraZoom);
				_n.SetParameter("forestAmount", RegionParameters.ForestAmount);
			});
		}

		#endregion

		#region Base Setting Switch

		/// <summary>
		/// Base and Combat send the enum's ordinal (Desert 1, Wood 2); other views send None's 0.
		/// Start comes after the parameter so a newly started node begins with the right value, and
		/// the node keeps running in all views.
		/// </summary>
		private void UpdateBaseSetting()
		{
			if (Version.UseOldVersion) { UpdateBaseSetting_Legacy(); return; }

			Do(BackgroundSetting, _n =>
			{
				switch (m_eViewType)
				{
					case EViewType.Base:
					case EViewType.Combat:
						_n.SetParameter("Setting", (int)m_eSetting);
						break;
					default:
						_n.SetParameter("Setting", (float)(int)ESetting.None);
						break;
				}
				_n.Start(Node.EStartMode.DoNothingIfStarted);
			});
		}

		private void UpdateBaseSetting_Legacy()
		{
			Do(BackgroundSetting, _n =>
			{
				switch (m_eViewType)
				{
					case EViewType.Base:
					case EViewType.Combat:
						_n.SetParameter("Setting", (int)m_eSetting);
						break;
					default:
						_n.SetParameter("Setting", (float)(int)ESetting.None);
						break;
				}
				_n.Start(Node.EStartMode.DoNothingIfStarted);
			});
		}

		#endregion

		/// <summary>
		/// On an unloaded node each call adds another handler to OnLoaded, so several queued
		/// actions all run in subscription order when the node invokes it.
		/// </summary>
		private void Do(Node _node, Node.NodeCallback _action)
		{
			if (_node.IsLoaded == false)
			{
				_node.OnLoaded += _action;
				return;
			}
			_action(_node);
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
