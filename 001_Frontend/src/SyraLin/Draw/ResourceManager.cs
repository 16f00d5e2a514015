/*
 * Caches resources of several kinds by path and tracks how many loads are still pending. Each Load
 * method normalizes the path, creates one resource object on the first request, raises that kind's
 * request counter, and attaches the caller's callback. The resource later calls the matching
 * ...ResourceDone method to lower the counter. Textures have no counter: they are tagged with
 * resource-set bits, and their readiness comes from IsReady for the sets in
 * m_ActiveResourceSetMask. Deferred work is queued through AddResourceUpdateJob and runs in
 * ExecuteUpdates, and device resets tear down and rebuild buffers and textures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SyraLin.Display;
using SyraLin.Storage;
using SyraLin.Draw.FX;

namespace SyraLin.Draw
{
	public class ResourceManager
	{
		public delegate void TextureLoaded(ITexture texture, object context);

		public delegate void MeshLoaded(IMesh Material, object context);

		public delegate void BufferLoaded(IBuffer buffer, object context);

		public delegate void EffectLoaded(Effect effect, object context);

		internal delegate void TextureResourceLoaded(TextureResource texture, object context);

		internal delegate void MaterialResourceLoaded(MaterialResource Material, object context);

		public delegate void CameraLoaded(byte[] data, object context);

		public delegate void EffectSetLoaded(SyraLin.Draw.FX.EffectSetData data, object context);

		public delegate void AnimationLoaded(SyraLin.Skeletalanimation.AnimationData data, object context);

		public delegate void TextureRegistered(string path, ITexture texture);

		public interface IResourceUpdateJob
		{
			void Execute(SyraLin.Display.IDevice device);
		}

		public enum ETextureFormat
		{
			Default,
			Compressed,
			Raw,
			Dxt,
			Etc1,
			Pvr1
		}

		public event TextureRegistered OnTextureRegistered;

		/// <summary>
		/// Both AddResourceUpdateJob and ExecuteUpdates lock on this queue itself, so jobs can be
		/// added while it is being drained.
		/// </summary>
		protected Queue<IResourceUpdateJob> m_UpdateJobs = new Queue<IResourceUpdateJob>();

		protected SyraLin.Display.IDevice m_Device;

		/// <summary>
		/// Holds the file suffixes in preference order: dxt, then etc1, then pvr1, each only if the
		/// device supports it, and raw last in every case.
		/// </summary>
		protected List<string> m_TextureFormats = new List<string>();
		private readonly string m_defaultTextureFormat = "raw";

		protected int m_iSkipMipmaps;

		/// <summary>
		/// Each counter is raised once per new path and lowered by its ...ResourceDone call.
		/// ResourceReady treats any nonzero sum as still loading.
		/// </summary>
		protected int m_iBufferRequests;

		protected int m_iMaterialRequests;

		protected int m_iMeshRequests;

		protected int m_iEffectRequests;

		protected int m_iCameraRequests;

		protected int m_iSoundEventRequests;

		protected int m_iEffectSetRequests;

		protected int m_iAnimationRequests;

		/// <summary>
		/// Every dictionary is keyed by the normalized path, so repeated requests for one path
		/// share one resource object.
		/// </summary>
		internal Dictionary<string, BufferResource> m_Buffers = new Dictionary<string, BufferResource>();

		internal Dictionary<string, TextureResource> m_Textures = new Dictionary<string, TextureResource>();

		internal Dictionary<string, MaterialResource> m_Materials = new Dictionary<string, MaterialResource>();

		internal Dictionary<string, MeshResource> m_Meshes = new Dictionary<string, MeshResource>();

		internal Dictionary<string, EffectResource> m_Effects = new Dictionary<string, EffectResource>();

		internal Dictionary<string, CameraResource> m_Cameras = new Dictionary<string, CameraResource>();

		internal Dictionary<string, EffectSetResource> m_EffectSets = new Dictionary<string, EffectSetResource>();

		internal Dictionary<string, AnimationResource> m_Animations = new Dictionary<string, AnimationResource>();

		private List<ResourceSet> m_ActiveResourceSets = new List<ResourceSet>();

		protected bool m_bRecolorMipMaps;

		protected ResourceSet m_DefaultResourceSet;

		private int m_NextResourceSet;

		/// <summary>
		/// Holds one bit per resource set that is active now. A texture counts toward readiness and
		/// progress only if its ResourceSets share a bit with this mask.
		/// </summary>
		private ulong m_ActiveResourceSetMask = 0;

		/// <summary>
		/// Starts with every bit set, so the first time any set is activated, its textures that are
		/// not ready get reloaded.
		/// </summary>
		private ulong m_PurgedResourceSetsMask = ulong.MaxValue;

		public bool ResourceReady
		{
			get
			{
				// For example, one pending mesh and one pending animation give 2, which returns
				// false without looking at the textures.
				int outstandingRequests = m_iBufferRequests + m_iMaterialRequests + m_iMeshRequests
					+ m_iEffectRequests + m_iCameraRequests + m_iSoundEventRequests + m_iEffectSetRequests + m_iAnimationRequests;

				if (outstandingRequests > 0) 
				{
					return false;	
				}

				// Textures that belong only to inactive sets are ignored here, even if they are
				// not ready.
				foreach (TextureResource res in m_Textures.Values)
				{
					if ((res.ResourceSets & m_ActiveResourceSetMask) != 0 && !res.IsReady)
					{
						return false;
					}
				}

				return true;
			}
		}

		public void DiagResourceReady()
		{
		if (ResourceReady)
		{
			System.Console.WriteLine("All resources loaded");
		}
		else
		{
		System.Console.WriteLine("Open Requests {0} {1} {2} {3} {4} {5} {6} {7}", m_iBufferRequests
				, m_iMaterialRequests, m_iMeshRequests, m_iEffectRequests, m_iCameraRequests, m_iSoundEventRequests, m_iEffectSetRequests, m_iAnimationRequests);

			foreach (TextureResource res in m_Textures.Values)
			{
				if ((res.ResourceSets & m_ActiveResourceSetMask) != 0 && !res.IsReady)
				{
					System.Console.WriteLine("Missing Texture {0}", res.Texture);
				}
			}
		}
		}
		
		/// <summary>
		/// Returns false in all cases, so AnimationResource discards its stored callbacks once
		/// loading finishes.
		/// </summary>
		public bool DevelopMode
		{
			get { return false; }
		}
		
		public bool RecolorMipMaps
		{
			get { return m_bRecolorMipMaps; }
			set
			{
				// Calls ReloadTextures only when the value really changes.
				if (m_bRecolorMipMaps == value)
				{
					return;
				}

				m_bRecolorMipMaps = value;

				ReloadTextures();
			}
		}

		public ulong PurgedResourceSetsMask
		{
			get { return m_PurgedResourceSetsMask; }
		}

		public ResourceManager(SyraLin.Display.IDevice device)
		{
			m_Device = device;

			// Textures, meshes and effects requested without an explicit set use the bit mask of
			// this set.
			m_DefaultResourceSet = new ResourceSet(this, true);

			if (m_Device.IsCompressionSupported("dxt"))
			{
				m_TextureFormats.Add(".dxt" + ".texture");
			}
			
			if (m_Device.IsCompressionSupported("etc1"))
			{
				m_TextureFormats.Add(".etc1" + ".texture");
			}
			
			if (m_Device.IsCompressionSupported("pvr1"))
			{
				m_TextureFormats.Add(".pvr1" + ".texture");
			}

			
			// Raw is always added, so the list is never empty and index 0 exists. For example, a
			// device that supports only etc1 gives [".etc1.texture", ".raw.texture"] with
			// ".etc1.texture" as the default.
			m_TextureFormats.Add(".raw" + ".texture");
			m_defaultTextureFormat = m_TextureFormats[0];

			// Dispose removes these handlers again, after Reset.
			m_Device.OnBeforeReset += BeforeDeviceReset;
			m_Device.OnAfterReset += AfterDeviceReset;
		}

		public void Dispose()
		{
			Reset();
			m_Device.OnBeforeReset -= BeforeDeviceReset;
			m_Device.OnAfterReset -= AfterDeviceReset;
			m_Device = null;
		}

		/// <summary>
		/// Only the caches are emptied. The request counters and the resource-set masks keep their
		/// values.
		/// </summary>
		public void Reset()
		{
			m_Buffers.Clear();

			m_Textures.Clear();

			m_Materials.Clear();

			m_Meshes.Clear();

			m_Effects.Clear();

			m_Cameras.Clear();

			m_EffectSets.Clear();
			
			m_Animations.Clear();
		}
		
		public void Purge()
		{
			foreach (TextureResource res in m_Textures.Values)
			{
				// Only textures that share no bit with any active set are purged.
				if ((res.ResourceSets & m_ActiveResourceSetMask) == 0)
				{
					res.Purge();
				}
			}

			// Marks every inactive set as purged, so the next AddActiveResourceSet call for one of
			// them reloads its textures.
			m_PurgedResourceSetsMask = ~m_ActiveResourceSetMask;
		}

		public float GetLoadProgress()
		{
			int readyCount = 0;
			int totalCount = 0;

			foreach (TextureResource res in m_Textures.Values)
			{
				if ((res.ResourceSets & m_ActiveResourceSetMask) != 0)
				{
					totalCount++;
					if (res.IsReady)
					{
						readyCount++;
					}
				}
			}

			// Returns 1 when no texture belongs to an active set. Otherwise, for example, 3 ready
			// out of 4 gives 0.75.
			if (totalCount == 0)
			{
				return 1.0f;
			}

			return (float)readyCount / (float)totalCount;
		}

		public bool LoadBuffer(string path, BufferLoaded loaded, object context = null)
		{
			path = Manager.Normalize(path);

			BufferResource res;
			if (!m_Buffers.TryGetValue(path, out res))
			{
				// The counter rises only on the first request for a path. Later callers just add a
				// callback to the existing resource.
				m_iBufferRequests++;
				res = new BufferResource(path, this);

				m_Buffers.Add(path, res);
			}

			res.AddUser(loaded, context);

			return true;
		}

		public bool LoadTexture(string path, TextureLoaded loaded, object context = null, ResourceSet resourceSet = null, ETextureFormat _appendTextureFormat = ETextureFormat.Default)
		{
			if (resourceSet == null)
			{
				resourceSet = this.m_DefaultResourceSet;
			}

			return LoadTexture(path, loaded, context, resourceSet.ResourceSetMask, _appendTextureFormat);
		}

		/// <summary>
		/// Loads the texture.
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="loaded">Loaded callback.</param>
		/// <param name="context">Context.</param>
		/// <param name="resourceSet">Resource set.</param>
		/// <param name="_appendTextureFormat">Texture format to append</param>
		public bool LoadTexture(string path, TextureLoaded loaded, object context, ulong resourceSet, ETextureFormat _appendTextureFormat)
		{
			// Wraps the caller's callback so that it receives the ITexture, or null when the
			// resource is null. A null callback is accepted and ignored.
			return LoadTextureResource(path, delegate(TextureResource t, object c)
			{
				if (loaded != null)
				{
					if (t != null)
					{
						loaded(t.Texture, c);
					}
					else
					{
						loaded(null, c);
					}
				}
			}, context, resourceSet, _appendTextureFormat);
		}

		internal bool LoadTextureResource(string path, TextureResourceLoaded loaded, object context, ulong resourceSet, ETextureFormat _appendTextureFormat)
		{
			// A null or empty path is rejected before path[0] is read.
			if (String.IsNullOrEmpty(path))
			{
				return false;
			}

			// A path starting with '@' is neither normalized nor given a format suffix.
			if (path[0] != '@')
				path = Manager.Normalize(path);

			TextureResource res;
			bool created = false;
			if (!m_Textures.TryGetValue(path, out res))
			{
				created = true;
				string newpath = path;
				// For example, "ui/logo" on a dxt-capable device with the Default format becomes
				// "ui/logo.dxt.texture".
				if (newpath[0] != '@' && !newpath.EndsWith(".texture")) {
					newpath += GetTextureFormat(_appendTextureFormat);
				}
				
				res = new TextureResource(newpath, this);

				// The key is the path before the suffix is added, so later requests with another
				// format still find this same resource.
				m_Textures.Add(path, res);
			}

			// Adds the caller's set bits to the texture, so one texture can belong to several
			// sets.
			res.AddResourceSets(resourceSet);
			res.AddUser(loaded, context);
			// A texture created while its set is marked purged gets a placeholder instead of
			// loading normally.
			if (created && res.IsPurged)
			{
				res.CreatePlaceholder();
			}
			return true;
		}

		public void RegisterTexture(string path, ITexture texture)
		{
			TextureResource res;
			// An existing entry just gets its texture replaced and keeps the resource-set bits it
			// already had.
			if (m_Textures.TryGetValue(path, out res))
			{
				res.SetTexture(texture);
			}
			else
			{
				res = new TextureResource(texture, this);
				res.AddResourceSets(m_DefaultResourceSet.ResourceSetMask); // suppose dynamically created textures are directly needed
				m_Textures.Add(path, res);
			}

			if (OnTextureRegistered != null)
			{
				OnTextureRegistered(path, texture);
			}
		}

		internal bool LoadMaterialResource(string path, MaterialResourceLoaded loaded, object context, ulong resourceSet)
		{
			path = Manager.Normalize(path);

			MaterialResource res;
			if (!m_Materials.TryGetValue(path, out res))
			{
				m_iMaterialRequests++;

				res = new MaterialResource(path, this);

				m_Materials.Add(path, res);
			}

			res.AddResourceSets(resourceSet);
			res.AddUser(loaded, context);
			return true;
		}

		public bool LoadMesh(string path, MeshLoaded loaded, object context = null, ResourceSet resourceSet = null)
		{
			if (resourceSet == null)
			{
				resourceSet = m_DefaultResourceSet;
			}

			return LoadMesh(path, loaded, context, resourceSet.ResourceSetMask);
		}

		public bool LoadMesh(string path, MeshLoaded loaded, object context, ulong resourceSet)
		{
			path = Manager.Normalize(path);

			MeshResource res;
			if (!m_Meshes.TryGetValue(path, out res))
			{
				m_iMeshRequests++;
				res = new MeshResource(path, this);

				m_Meshes.Add(path, res);
			}

			res.AddUser(loaded, context);
			res.AddResourceSet(resourceSet);
			return true;
		}

		public bool LoadEffect(string path, EffectLoaded loaded, object context = null, ResourceSet resourceSet = null)
		{
			if (resourceSet == null)
			{
				resourceSet = this.m_DefaultResourceSet;
			}

			return LoadEffect(path, loaded, context, resourceSet.ResourceSetMask);
		}

		public bool LoadEffect(string path, EffectLoaded loaded, object context, ulong resourceSet)
		{
			path = Manager.Normalize(path);
			EffectResource res;
			if (!m_Effects.TryGetValue(path, out res))
			{
				m_iEffectRequests++;
				res = new EffectResource(path, this);
				m_Effects.Add(path, res);
			}

			res.AddUser(loaded, context);

			return true;
		}

		public bool LoadCamera(string path, CameraLoaded loaded, object context = null)
		{
			path = Manager.Normalize(path);
			CameraResource res;
			if (!m_Cameras.TryGetValue(path, out res))
			{
				m_iCameraRequests++;
				res = new CameraResource(path, this);
				m_Cameras.Add(path, res);
			}

			res.AddUser(loaded, context);

			return true;
		}

		public bool LoadSoundEvent(SyraLin.Sound.Identifier _id)
		{
			// Returns false without touching the counter when no event provider exists.
			if (SyraLin.Sound.Manager.Instance.EventProvider == null)
			{
				return false;
			}

			var handle = SyraLin.Sound.Manager.Instance.EventProvider.Load(_id,
				delegate(bool _success)
				{
					// The completion callback decrements the counter whether or not loading
					// succeeded, using Interlocked for the update.
					Interlocked.Decrement(ref this.m_iSoundEventRequests);
				}
				);

			// The counter is incremented only when the provider reports that the load was
			// accepted.
			if ((bool)handle)
			{
				Interlocked.Increment(ref this.m_iSoundEventRequests);
			}

			return (bool)handle;
		}

		public bool LoadEffectSet(string _sPath, EffectSetLoaded _loaded, object _context = null)
		{
			_sPath = Manager.Normalize(_sPath);
			EffectSetResource res;
			if (!m_EffectSets.TryGetValue(_sPath, out res))
			{
				m_iEffectSetRequests++;
				res = new EffectSetResource(_sPath, this);
				m_EffectSets.Add(_sPath, res);
			}

			res.AddUser(_loaded, _context);

			return true;
		}

		public bool LoadAnimation(string _sPath, AnimationLoaded _loaded, object _context = null)
		{
			_sPath = Manager.Normalize(_sPath);
			AnimationResource res;
			if (!m_Animations.TryGetValue(_sPath, out res))
			{
				m_iAnimationRequests++;
				res = new AnimationResource(_sPath, this);
				m_Animations.Add(_sPath, res);
			}
			res.AddUser(_loaded, _context);

			return true;
		}

		public void ExecuteUpdates(int maxTime = 50)
		{
			// The clock starts after the first job finishes, so the first job is never timed.
			// After that, draining stops once more than maxTime milliseconds have passed since
			// that point, measured after each job.
			int startTime = 0;
						
			while (true)
			{
				IResourceUpdateJob job = null;

				lock (m_UpdateJobs)
				{
					if (m_UpdateJobs.Count > 0)
					{
						job = m_UpdateJobs.Dequeue();
					}
				}

				if (job == null)
				{
					// Returns as soon as the queue is empty.
					return;
				}

				job.Execute(m_Device);

				int curTime = Environment.TickCount;

				if (startTime == 0)
				{
					startTime = curTime;
				}
				else
				{
					// one update operation shouldn't take forever, but stop if its done
					int executionTime = curTime - startTime;
					if (executionTime > maxTime)
					{
						break;
					}
				}
			}
		}

		public SyraLin.Display.IDevice Device
		{
			get { return m_Device; }
		}

		/// <summary>
		/// The number of mipmap layers to skip.
		/// </summary>
		public int SkipTextureMipmaps
		{
			internal get { return m_iSkipMipmaps; }

			set
			{
				if (m_iSkipMipmaps == value)
				{
					return;
				}
				m_iSkipMipmaps = value;
			}
		}

		protected void BeforeDeviceReset(SyraLin.Display.IDevice device)
		{
			// Marks every set as purged and resets every buffer and texture before the device goes
			// away.
			m_PurgedResourceSetsMask = ulong.MaxValue;
			
			foreach (BufferResource buffer in m_Buffers.Values)
			{
				buffer.Reset();
			}
			
			foreach (TextureResource texture in m_Textures.Values)
			{
				texture.Reset();
			}
		}

		protected void AfterDeviceReset(SyraLin.Display.IDevice device)
		{
			// Buffers are always reloaded, using their dictionary key. Textures are reloaded only
			// if they belong to an active set and are not ready.
			foreach (var pair in m_Buffers)
			{
				pair.Value.Reload(pair.Key);
			}

			foreach (TextureResource texture in m_Textures.Values)
			{
				if ((texture.ResourceSets & m_ActiveResourceSetMask) != 0 && !texture.IsReady)
				{
					texture.Reload();
				}
			}
			
			// Inactive sets stay marked as purged, so their textures reload later when those sets
			// are activated.
			m_PurgedResourceSetsMask &= (~m_ActiveResourceSetMask);
		}

		internal void AddActiveResourceSet(ResourceSet resSet)
		{
			m_ActiveResourceSets.Add(resSet);

			ulong resMask = resSet.ResourceSetMask;

			m_ActiveResourceSetMask |= resMask;
			
			// Reloading happens only if this set was marked purged. The set's bits are then
			// cleared, so activating it again does not reload its textures again.
			if ((m_PurgedResourceSetsMask & resMask) != 0)
			{
				foreach (TextureResource texture in m_Textures.Values)
				{
					if ((texture.ResourceSets & resMask) != 0 && !texture.IsReady)
					{
						texture.Reload();
					}
				}
				
				// after restarting, remove flag
				m_PurgedResourceSetsMask &= ~resMask;
			}
		}

		internal void RemoveActiveResourceSet(ResourceSet resSet)
		{
			m_ActiveResourceSets.Remove(resSet);
			// Removing a set clears all of its bits, even if another active set in the list has
			// the same mask.
			m_ActiveResourceSetMask &= ~resSet.ResourceSetMask;
		}

		internal ulong GetNextResourceSetMask(ResourceSet resSet)
		{
			// Gives each call the next single bit: the first call returns 1, the second 2, the
			// third 4.
			ulong mask = (ulong)1 << m_NextResourceSet;
			++m_NextResourceSet;

			return mask;
		}
		
		private string GetTextureFormat(ETextureFormat _format)
		{
			string format = String.Empty;
			switch(_format)
			{
			case ETextureFormat.Default:
			case ETextureFormat.Compressed:
				format = m_defaultTextureFormat;
				break;
			case ETextureFormat.Raw:
				// An explicit format that is not in m_TextureFormats yields null here.
				format = m_TextureFormats.IndexOf(".raw" + ".texture") ==-1? null:".raw" + ".texture";
				break;
			case ETextureFormat.Dxt:
				format = m_TextureFormats.IndexOf(".dxt" + ".texture") ==-1? null:".dxt" + ".texture";
				break;
			case ETextureFormat.Etc1:
				format = m_TextureFormats.IndexOf(".etc1" + ".texture") ==-1? null:".etc1" + ".texture";
				break;
			case ETextureFormat.Pvr1:
				format = m_TextureFormats.IndexOf(".pvr1" + ".texture") ==-1 ? null:".pvr1" + ".texture";
				break;
			default:
				throw new ArgumentOutOfRangeException(typeof (ETextureFormat).Name);
			}
			
			// A null format falls back to the default. For example, on an etc1-only device, asking
			// for Pvr1 returns ".etc1.texture".
			if (String.IsNullOrEmpty(format))
				return m_defaultTextureFormat;
			
			return format;
		}
		
		internal void AddResourceUpdateJob(IResourceUpdateJob job)
		{
			lock (m_UpdateJobs)
			{
				m_UpdateJobs.Enqueue(job);
			}
		}
		
		/// <summary>
		/// Expects path to end with the suffix at formatSelection - 1 and swaps it for the next
		/// one. With [".dxt.texture", ".raw.texture"], "a.dxt.texture" and selection 1 give
		/// "a.raw.texture", and selection 2 gives null.
		/// </summary>
		internal string GetNextFormat(string path, int formatSelection)
		{
			if (formatSelection >= m_TextureFormats.Count)
			{
				return null;
			}
			string p = path.Substring(0, path.Length - m_TextureFormats[formatSelection - 1].Length);
			return p + m_TextureFormats[formatSelection];
		}

		internal void MeshResourceDone()
		{
			m_iMeshRequests--;
		}

		internal void BufferResourceDone()
		{
			m_iBufferRequests--;
		}

		internal void MaterialResourceDone()
		{
			m_iMaterialRequests--;
		}

		internal void EffectResourceDone()
		{
			m_iEffectRequests--;
		}

		internal void CameraResourceDone()
		{
			m_iCameraRequests--;
		}
		
		internal void EffectSetResourceDone()
		{
			m_iEffectSetRequests--;
		}

		internal void AnimationResourceDone()
		{
			m_iAnimationRequests--;
		}
		
		internal void ReloadTextures()
		{
			foreach (TextureResource texture in m_Textures.Values)
			{
			}
		}
	}
}
