/*
 * Shows one news clip in its own scene with a news-room backdrop and the news UI. The constructor
 * builds the scene with lighting and fog data, a camera, a timer and the UI once; each Activate
 * hides the main UI, marks the clip read, creates a NewsRoom, and gets the clip's localized texts
 * either from a cache on the clip or from an asynchronous fetch before opening the news window.
 * OnNextFrame pumps the view's own resource manager and, once the texts are in and resources are
 * ready, initializes the news room and raises ViewLoaded a single time per activation. The back
 * key returns to the view stored in the parameter, and Deactivate disposes the news room.
 */
using System;
using System.Collections.Generic;

using SyraLin.Base;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Math.Base;


using Frontend.UI;
using Frontend.View.News;


namespace Frontend.View
{
    public class NewsView : View
    {
        public override event Changed       ViewLoaded;
        private Changed                     Deactivated;        

        private NewsUI                      m_UI;
        private NewsViewParameter           m_NewsViewParameter;
        private ResourceManager             m_ResourceManager;
        private bool                        m_bClipTextLoaded;
        private bool                        m_bViewLoaded;
        private NewsRoom                    m_NewsRoom;

        public NewsView(SyraLin.Display.IDevice _device, ResourceManager _resManager)
        {
            // A separate manager on the same device; this is the one pumped in OnNextFrame, and
            // its ResourceReady gates the load, while the scene and the fog texture use the
            // manager passed in.
            m_ResourceManager = new ResourceManager(_resManager.Device);

            Scene = new Scene(_device, new BoundingBox(new Vector3(-500f, 0f, -500f), new Vector3(500f, 0f, 500f)), 6, _resManager);
            Scene.RegisterRenderPass(0, "COLOR", true);
            Scene.RegisterRenderPass(1, "SHADOW", false);

            // SetSceneData below fills these entries by position, 0 to 5, and the types line up:
            // index 3 gets the Vector2 fog parameter and index 5 the fog map texture.
            InstanceDataLayout layout = new InstanceDataLayout(new InstanceDataLayout.Entry(Crc32.FromString("AmbientLightColor"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                                                               new InstanceDataLayout.Entry(Crc32.FromString("DiffuseLightColor"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                                                               new InstanceDataLayout.Entry(Crc32.FromString("DiffuseLightDirection"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                                                               new InstanceDataLayout.Entry(Crc32.FromString("FogParameter"), false, new Vector2(1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector2)),
                                                               new InstanceDataLayout.Entry(Crc32.FromString("FogColor"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                                                               new InstanceDataLayout.Entry(Crc32.FromString("FogMap"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)));
            Scene.SetDataLayout(layout);

            // Dividing by 255 per component turns byte colors into 0..1, here about (0.373, 0.373,
            // 0.392).
            Scene.SetSceneData(0, new Vector3(95, 95, 100) / new Vector3(255 ,255, 255));
            Scene.SetSceneData(1, new Vector3(255, 255, 255) / new Vector3(255, 255, 255));
            // Normalizing gives a unit direction; the length is about 1.845, so roughly (0.759,
            // 0.461, 0.461).
            Scene.SetSceneData(2, Vector3.Normalize(new Vector3(1.4f, 0.85f, 0.85f)));
            Scene.SetSceneData(3, new Vector2(0f, 0f));
            Scene.SetSceneData(4, new Vector3(1.4f, 0.85f, 0.85f));
            // The fog map slot is filled only when this callback runs, which can be after the
            // constructor returns.
            _resManager.LoadTexture("@System:color/255,0,0,0", delegate(ITexture texture, object context)
            {
                Scene.SetSceneData(5, texture);
            });

            Camera = new SyraLin.Camera.BaseCamera();

            m_UI = new NewsUI(this);

            Scene.Timer = new Timer();
            Scene.SyncTimer = true;
        }

        public override void Activate(ViewParameter _parameter)
        {
            base.Activate(_parameter);

            // Resetting both flags makes the load gate in OnNextFrame run again on every
            // activation.
            m_bViewLoaded = false;
            m_bClipTextLoaded = false;
            // All later members read the clip and the previous-view fields from this parameter.
            m_NewsViewParameter = _parameter as NewsViewParameter;

            Application.Instance.MainUI.Deactivate();

            m_UI.Activate();

            
            Application.Instance.StoryEventManager.SetStoryEventNewsClipRead(m_NewsViewParameter.Clip, null);
            // A new NewsRoom is built on every activation, and it always uses the KBL newsroom
            // record.
            GameStaticData.MDNewsRoom newsRoom = GameStaticData.MDMain.Instance.NewsRooms.GetByKey(GameStaticData.ENewsroom.KBL);
            m_NewsRoom = new NewsRoom(this, newsRoom);


            // Localized texts are cached on the clip itself, so only the first activation for a
            // clip fetches them.
            if (m_NewsViewParameter.Clip.LocalizedClipTexts == null)
            {
                int story_event_mdb_id = m_NewsViewParameter.Clip.EventMDBId;
                int streamingClip_mdb_id = m_NewsViewParameter.Clip.ClipMDBId;

                Frontend.Data.Story.StoryManager.GetNewsClipTextLocas(
                    story_event_mdb_id,
                    streamingClip_mdb_id,
                    delegate(Dictionary<string, string> _loca)
                    {
                        // Only keys found in the returned dictionary add a text, each passed
                        // through ParseMessage with the clip's event, so the list keeps key order
                        // but can be shorter than ClipTextKeys.
                        m_NewsViewParameter.Clip.LocalizedClipTexts = new List<string>();

                        string loca;
                        foreach (string key in m_NewsViewParameter.Clip.ClipTextKeys)
                        {
                            if (_loca.TryGetValue(key, out loca))
                                m_NewsViewParameter.Clip.LocalizedClipTexts.Add(Frontend.Data.Story.StoryManager.ParseMessage(loca, m_NewsViewParameter.Clip.Event));
                        }

                        // Opening the window from the callback means the window appears whenever
                        // the fetch completes, and m_bClipTextLoaded stays false until then.
                        OnGetClipTexts();
                    }
                 );
            }
            else
            {
                OnGetClipTexts();
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();

            m_UI.Deactivate();
            // Nulling the room lets SetNewsImage's current path skip its calls after deactivation.
            if (m_NewsRoom != null)
            {
                m_NewsRoom.Dispose();
                m_NewsRoom = null;
            }
            
            if (Deactivated != null)
                Deactivated();
        }

        private void OnGetClipTexts()
        {            
            m_UI.OpenNewsWindow(m_NewsViewParameter.Clip, m_NewsViewParameter.Clip.LocalizedClipTexts, m_NewsViewParameter.PreviousViewType, m_NewsViewParameter.PreviousViewActivationParameter);
            // The flag is set after the window opens; OnNextFrame waits for it before initializing
            // the news room.
            m_bClipTextLoaded = true;
        }

        /// <summary>
        /// Longer idle time gives a larger interval, and energy saving lowers the threshold:
        /// lastAction 300 returns 2 with energy saving and 1 without.
        /// </summary>
        public override int GetFrameTargetInterval(bool allowEnergySave, int lastAction)
        {
            if (allowEnergySave)
            {
                if (lastAction < 100)
                    return 1;
                else
                    return 2;
            }
            else
            {
                if (lastAction < 5000)
                    return 1;
                else
                    return 2;
            }
        }

        public override void OnUIUpdateTick()
        {
            // Both branches tick the base view, but only the current path also ticks the news UI.
            if (Version.UseOldVersion)
            {
                base.OnUIUpdateTick();
            }
            else
            {
                base.OnUIUpdateTick();

                m_UI.OnUIUpdateTick();
            }
        }

        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);

            m_UI.OnNextFrame(_deltaTime);

            // Pumping this manager every frame is what lets ResourceReady become true.
            m_ResourceManager.ExecuteUpdates(50);

            // m_bViewLoaded makes this block run once per activation, and only after both the clip
            // texts and the resources are ready.
            if (!m_bViewLoaded && m_bClipTextLoaded && m_ResourceManager.ResourceReady)
            {
                m_NewsRoom.Init();

                if (ViewLoaded != null)
                    ViewLoaded();

                m_bViewLoaded = true;
            }
        }

        public override void DispatchInputEvent(SyraLin.Input.Event e)
        {
            if (e.Source == SyraLin.Input.InputType.Keyboard)
            {
                if (e.EventType == 2 && e.Data == 8) // BACK
                {
                    // Back goes to the stored previous view: for your own base it goes to combat
                    // spectating if an attack is incoming, otherwise back to the base; scout and
                    // visit modes reuse the stored parameter; a previous Region view returns to
                    // the region; any other previous view leaves the key with no effect.
                    if (m_NewsViewParameter.PreviousViewType == EViewType.Base)
                    {
                        // This is a direct cast, so a stored parameter of another type throws
                        // InvalidCastException here.
                        BaseViewParameter parameter = (BaseViewParameter)m_NewsViewParameter.PreviousViewActivationParameter;
                        if (parameter.Mode == EBaseViewMode.OwnBase)
                        {
                            GameState.IBase base_ = Frontend.Data.DataManager.OwnPrimaryBase;
                            // A positive IncomingAttackId sends the player to spectate that combat
                            // at their base instead of returning to the base view.
                            if (base_ != null && base_.IncomingAttackId > 0)
                            {
                                Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, base_.Id, SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase), null);
                            }
                            else
                            {
                                // A fresh parameter for the player's main base replaces the stored
                                // one.
                                Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, Frontend.Data.DataManager.OwnPlayer.MainBase, SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase, false));
                            }
                        }
                        else if (parameter.Mode == EBaseViewMode.Scout || parameter.Mode == EBaseViewMode.VisitBase)
                        {
                            Application.Instance.SwitchToView(EViewType.Base, parameter);
                        }
                    }
                    else if (m_NewsViewParameter.PreviousViewType == EViewType.Region)
                    {
                        Application.Instance.SwitchToView(EViewType.Region);
                    }
                }
            }
        }

        public void SetNewsImage(string _sTexture, IntVector2? _gridPos)
        {
            if (Version.UseOldVersion)
            {
                SetNewsImageOld(_sTexture, _gridPos);
            }
            else
            {
                // The null check keeps calls made after Deactivate from reaching a disposed room.
                if (m_NewsRoom != null)
                {
                    m_NewsRoom.SetNewsImage(_sTexture);
                    m_NewsRoom.MarkGridPosOnMap(_gridPos);
                }
            }
        }

        public void SetNewsImageOld(string _sTexture, IntVector2? _gridPos)
        {
            // Same two calls as the current path, without the null check on m_NewsRoom.
            m_NewsRoom.SetNewsImage(_sTexture);
            m_NewsRoom.MarkGridPosOnMap(_gridPos);            
        }
    }
}
