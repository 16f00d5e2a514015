/*
 * Keeps a list of URL-keyed download jobs and feeds them one at a time to the Android system
 * download service. AddFile starts a timer that runs Update every second. Each pass queries the
 * service, copies byte progress into the jobs, renames finished ".tmp" files to their targets and
 * removes finished or failed entries from the service. When no foreground job is running, it asks
 * StartNextDownload to enqueue the best remaining job. A job leaves the list once its target file
 * exists. SetActivity must be called before the first tick, because Update and StartNextDownload
 * reach the service through that activity.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Net;
using Android.OS;
using Android.Database;
using Android.Content;
using SyraLin.Network;

namespace SyraLin.Network
{
	public static class DownloadManager2
	{
		static Activity m_Activity;
		static Dictionary<string, string> m_Downloads;
		static string m_sTitleTxt;
		static string m_sDescriptionText;
		/// <summary>
		/// Raised when the chosen job would need a metered connection it has no permission for.
		/// AllowMetered clears it, and so does a later pass where the chosen job may proceed.
		/// </summary>
		static bool m_NeedMeteredAck;
		static Timer s_Timer;
		/// <summary>
		/// Update takes this with TryEnter, so a tick that fires while the previous one is still
		/// running is skipped rather than queued behind it.
		/// </summary>
		static object s_UpdateLockObj;

		private class DownloadJob
		{
			public string Url;
			public string Target;
			public int Priority;
			public bool Background;
			/// <summary>
			/// Bytes received so far, as last reported by the download service. Reset to 0 when the
			/// download fails or is restarted for metered use.
			/// </summary>
			public long Loaded;
			public bool AllowMetered;
			/// <summary>
			/// Recomputed on every Update: true only if the service's query listed a download with
			/// this URL.
			/// </summary>
			public bool InDMQueue;

			public DownloadJob(string url, string target, int priority, bool background)
			{
				Url = url;
				Target = target;
				Priority = priority;
				Background = background;
			}
		};

		static List<DownloadJob> m_Jobs;

		public static void SetActivity(Activity activity)
		{
			m_Activity = activity;
		}

		static DownloadManager2()
		{
			m_Downloads = new Dictionary<string, string>();
			m_sTitleTxt = null;
			m_sDescriptionText = null;
			m_NeedMeteredAck = false;
			s_UpdateLockObj = new Object();

			m_Jobs = new List<DownloadJob>();

			Init();
		}

		static void Init()
		{
		
		}

		public static void SetNotificationText(string title, string description)
		{
			m_sTitleTxt = title;
			m_sDescriptionText = description;
		}

		/// <summary>
		/// A URL already in the list only gets its priority and background flag changed; the target
		/// given first is kept. The timer is created once, firing first after 100 ms and then every
		/// second, and Update disposes it when nothing is left.
		/// </summary>
		public static void AddFile(string url, string target, int priority, bool background)
		{
			lock (m_Jobs)
			{
				if (FindJob(url) != -1)
				{
					UpdateFile(url, priority, background);
				}
				else
				{
					m_Jobs.Add(new DownloadJob(url, target, priority, background));
				}

				if (s_Timer == null)
				{
					s_Timer = new Timer(Update, null, 100, 1000);
				}
			}
		}
		
		public static void UpdateFile(string url, int priority, bool background)
		{
			lock (m_Jobs)
			{
				int index = FindJob(url);
				if (index == -1)
				{
					return;
				}
				
				m_Jobs[index].Priority = priority;
				m_Jobs[index].Background = background;
			}
		}

		public static void CancelFile(string url)
		{
			lock (m_Jobs)
			{
				int index = FindJob(url);
				if (index == -1)
				{
					return;
				}
			
				m_Jobs.RemoveAt(index);
			}
		}

		/// <summary>
		/// Returns -1 when the URL is not listed, which is also the case once a finished job has
		/// been dropped.
		/// </summary>
		public static long GetProgress(string url)
		{
			lock (m_Jobs)
			{
				for (int i = 0; i < m_Jobs.Count; i++)
				{
					if (m_Jobs[i].Url == url)
					{
						return m_Jobs[i].Loaded;
					}

				}
			}

			return -1;
		}

		public static bool NeedMeteredAck { get { return m_NeedMeteredAck; } }

		/// <summary>
		/// Clears the global acknowledgement flag even if other jobs still lack permission;
		/// StartNextDownload raises it again if the job it picks needs it.
		/// </summary>
		public static void AllowMetered(string url)
		{
			lock (m_Jobs)
			{
				int index = FindJob(url);
				if (index == -1)
				{
					return;
				}

				m_Jobs[index].AllowMetered = true;
				m_NeedMeteredAck = false;
			}
		}

		/// <summary>
		/// Linear search that returns the first matching index or -1. Every caller holds the lock
		/// on m_Jobs.
		/// </summary>
		static int FindJob(string url)
		{
			for (int i = 0; i < m_Jobs.Count; i++)
			{
				if (m_Jobs[i].Url == url)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns false only when the list is empty. True means the chosen job is waiting for
		/// metered permission, is already in the service's queue, or was just enqueued. Update uses
		/// this to decide whether the timer may stop.
		/// </summary>
		static bool StartNextDownload()
		{
			while (true)
			{
				DownloadJob job;
			
				lock (m_Jobs)
				{
					if (m_Jobs.Count == 0)
					{
						return false;
					}

					job = m_Jobs[0];
						
					// Foreground jobs beat background ones, and within the same kind the higher
					// priority wins, with ties keeping the earlier job. Example: [A background 5,
					// B foreground 1, C foreground 3] picks B over A, then C over B since 3 > 1.
					for (int i = 0; i < m_Jobs.Count; i++)
					{
						if (job.Background && !m_Jobs[i].Background)
						{
							job = m_Jobs[i];
						}
						else if (!job.Background && m_Jobs[i].Background)
						{
							;
						}
						else if (m_Jobs[i].Priority > job.Priority)
						{
							job = m_Jobs[i];
						}
					}

					// A finished job is recognised by its target existing. It is dropped and
					// selection runs again, so this is where completed downloads leave the list.
					if (File.Exists(job.Target))
					{
						CancelFile(job.Url);
						continue;
					
					}
				
					// The service writes to a ".tmp" sibling of the target; Update renames it once
					// the download succeeds.
					string filePath = job.Target + ".tmp";

					DownloadManager dm = (DownloadManager)m_Activity.GetSystemService(Context.DownloadService);
					if (dm == null)
					{
						throw new NotImplementedException("no download manager");
					}
				
					try
					{
						if (!job.AllowMetered && CommunicationManager.IsMetered())
						{
							m_NeedMeteredAck = true;
							return true;
						}

						m_NeedMeteredAck = false;
					
						// Keeps one request per URL: a job the service already lists is left
						// running and nothing new is enqueued.
						if (job.InDMQueue)
						{
							return true;
						}
					
						Android.App.DownloadManager.Request req = new Android.App.DownloadManager.Request(Android.Net.Uri.Parse(job.Url));
						// API level 16 added SetAllowedOverMetered. Older releases restrict by
						// network type instead, allowing mobile only when the job has permission.
						if ((int)Build.VERSION.SdkInt >= 16)
						{
							req.SetAllowedOverMetered(job.AllowMetered);
						}
						else
						{
							if (job.AllowMetered)
							{
								req.SetAllowedNetworkTypes(DownloadNetwork.Mobile | DownloadNetwork.Wifi);
							}
							else
							{
								req.SetAllowedNetworkTypes(DownloadNetwork.Wifi);
							}
						}
					
						string externalFiles = m_Activity.GetExternalFilesDir(null).AbsolutePath;
						// Only targets inside the app's external files directory get an explicit
						// destination, passed relative to it. For example, "/ext/files" with
						// "/ext/files/a/b.tmp" gives "a/b.tmp"; the +1 drops the separator.
						if (filePath.StartsWith(externalFiles))
						{
							filePath = filePath.Substring(externalFiles.Length + 1);
							req.SetDestinationInExternalFilesDir(m_Activity, null, filePath);
						}
						req.AllowScanningByMediaScanner();
						// The notification title and description are set only when both texts are
						// non-empty.
						if (!string.IsNullOrEmpty(m_sTitleTxt) && !string.IsNullOrEmpty(m_sDescriptionText))
						{
							req.SetTitle(m_sTitleTxt);
							req.SetDescription(m_sDescriptionText);
							req.SetNotificationVisibility((Android.App.DownloadVisibility)0);
						}
						req.SetVisibleInDownloadsUi(false);
						dm.Enqueue(req);					
					}
					catch (System.Exception e)
					{
						throw new System.Exception(string.Format("Failed to start download {0} => {1} ({2})", job.Url, filePath, m_Activity.GetExternalFilesDir(null).AbsolutePath), e);
					}
					return true;
				}
			}
		}

		static void Update(object o)
		{
			 if (!Monitor.TryEnter(s_UpdateLockObj))
			 {
			 	 return;
			 }
			 
			try
			{

				DownloadManager dm = (DownloadManager)m_Activity.GetSystemService(Context.DownloadService);
				if (dm == null)
				{
					throw new NotImplementedException("no download manager");
				}
			
				lock (m_Jobs)
				{
					// Cleared first so that jobs the service no longer lists count as not queued,
					// which lets StartNextDownload enqueue them again.
					for (int i = 0; i < m_Jobs.Count; i++)
					{
						m_Jobs[i].InDMQueue = false;
					}
				}
			
				DownloadManager.Query query = new DownloadManager.Query();
				ICursor cursor = dm.InvokeQuery(query);

				bool hasActiveForeground = false;
				bool isValid = false;
			
				if (cursor != null)
				{
					List<long> removeIds = new List<long>();
					List<string> removeFiles = new List<string>();

					while (cursor.MoveToNext())
					{
						isValid = true;
					
						DownloadStatus status = (DownloadStatus)cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnStatus));
						string url = cursor.GetString(cursor.GetColumnIndex (DownloadManager.ColumnUri));
					
						lock (m_Jobs)
						{
							int jobIndex = FindJob(url);
							if (jobIndex != -1)
							{
								m_Jobs[jobIndex].InDMQueue = true;
							}
						}
					
						switch (status)
						{
						// The local file name is kept for the rename below. The job itself stays
						// listed until StartNextDownload sees its target.
						case DownloadStatus.Successful:
							removeIds.Add(cursor.GetLong(cursor.GetColumnIndex(DownloadManager.ColumnId)));
							removeFiles.Add(cursor.GetString(cursor.GetColumnIndex(DownloadManager.ColumnLocalFilename)));

							{
								lock (m_Downloads)
								{
									m_Downloads.Remove(url);
								}
							}
								
							break;
						
						// The job stays listed with its progress zeroed. Once its service entry is
						// removed, a later StartNextDownload enqueues it again.
						case DownloadStatus.Failed:
							lock (m_Jobs)
							{
								int jobIndex = FindJob(url);
								if (jobIndex != -1)
								{
									m_Jobs[jobIndex].Loaded = 0;
								}
							}
						
							removeIds.Add(cursor.GetLong(cursor.GetColumnIndex(DownloadManager.ColumnId)));
							int reason = cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnReason));

							break;
						
						case DownloadStatus.Running:
						case DownloadStatus.Pending:
						case DownloadStatus.Paused:
							int loaded = cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnBytesSoFar));
														
							lock (m_Jobs)
							{
								int jobIndex = FindJob(url);
								if (jobIndex != -1)
								{
									m_Jobs[jobIndex].Loaded = loaded;
									// Only a listed foreground download sets hasActiveForeground,
									// which stops this pass from starting another job.
									if (!m_Jobs[jobIndex].Background)
									{
										hasActiveForeground = true;
										
										if (status == DownloadStatus.Paused)
										{
											DownloadPausedReason pausedReason = (DownloadPausedReason)cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnReason));

											// A foreground download paused for lack of Wi-Fi while
											// on a metered link: with permission, its service
											// entry is removed so it is re-enqueued with metered
											// use allowed; without permission, the acknowledgement
											// flag is raised.
											if (pausedReason == DownloadPausedReason.QueuedForWifi || pausedReason == DownloadPausedReason.WaitingForNetwork)
											{
								                if (CommunicationManager.IsMetered())
								                {
								                	if (m_Jobs[jobIndex].AllowMetered)
								                	{
											    		m_Jobs[jobIndex].Loaded = 0;
								                		removeIds.Add(cursor.GetLong(cursor.GetColumnIndex(DownloadManager.ColumnId)));
								                	}
								                	else
								                	{
									                	m_NeedMeteredAck = true;
								                	}
								                }
											}
								        }

									}
								}
							}
						
							break;
						
						case DownloadStatus.Unknown:
							break;
						}
					}
					cursor.Close();
				
					foreach (string removeFile in removeFiles)
					{
						try
						{
							// Strips the ".tmp" suffix added in StartNextDownload. An existing
							// target is never overwritten, and a failure on one file is ignored so
							// the rest still get renamed.
							string targetFile = removeFile.Substring(0, removeFile.Length - ".tmp".Length);
							Console.WriteLine("Rename {0} {1}", removeFile, targetFile);
							if (File.Exists(removeFile) && !File.Exists(targetFile))
							{
								FileAttributes attribs = File.GetAttributes(removeFile);
								File.Move(removeFile, targetFile);
							}
						}
						catch (System.Exception)
						{
						}
					}
				
					// Service entries are removed after the renames, since removing a download
					// also deletes the file at its recorded local name.
					if (removeIds.Count > 0)
					{
						dm.Remove(removeIds.ToArray());
					}
				}
			
				// The timer stops only when no job remains to start and the query returned no
				// rows, so downloads still known to the service keep it running.
				if (!hasActiveForeground)
				{
					lock (m_Jobs)
					{
						if (!StartNextDownload())
						{
							if (!isValid && s_Timer != null)
							{
								s_Timer.Dispose();
								s_Timer = null;
							}
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(s_UpdateLockObj);
			}
		}

		[SyraLin.Base.MergerCustomReset]
		internal static void Reset()
		{
			m_NeedMeteredAck = false;
		}
	}
}
