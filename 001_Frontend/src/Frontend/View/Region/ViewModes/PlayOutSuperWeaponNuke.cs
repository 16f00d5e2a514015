/*
 * Lets the player aim the nuke super weapon at a grid cell of the region view and launch it after
 * two confirmations. Init picks the cell under the viewport centre, opens the confirmation window
 * with OnConfirmationClicked as its callback, zooms the camera through a zoom driver and
 * subscribes to own-player changes; Dispose undoes these steps. Down, Move and Up move the target:
 * a press on the current target cell starts a drag that follows the pointer, and a tap on another
 * cell jumps there. SetCurrentGridPosition is the only place where the target, the range flag and
 * the effect are updated. Cancel runs on rejection, on launch or when the weapon is gone, and it
 * restores the camera and pops the mode.
 */
namespace Frontend.View.Region.ViewModes
{
    using System;
    using System.Linq;
    using Frontend.Data;
    using Frontend.DataExtensions;
    using Frontend.UI;
    using Frontend.UI.Windows.Region;
    using Frontend.View.Camera;
    using Frontend.View.Region.Effects.SuperWeapons;
    using GameState;
    using SyraLin.Input;
    using SyraLin.Localization;
    using SyraLin.Math;    
    using SyraLin.Network;
    using Frontend.Sound;

    public class PlayOutSuperWeaponNuke : ViewMode<EModeType, RegionView>
    {                
        /// <summary>
        /// Set only by SetCurrentGridPosition and read by OnConfirmationClicked, so it always
        /// matches the current target cell.
        /// </summary>
        private bool                            m_bIsInRange;
        /// <summary>
        /// True between a Down on the current target cell and the next Up; while it is set, Move
        /// drags the target and UI input stays disabled.
        /// </summary>
        private bool                            m_DragMode;
        private GameStaticData.EPointOfInterestType m_SuperWeaponType;
        private SuperWeaponPlayOutNukeEffect    m_Effect;
        /// <summary>
        /// The targeted cell, which is also the cell sent to the server on launch.
        /// </summary>
        private IntVector2                      m_CurrentGridPosition;
        private VisCameraDriverZoom             m_VisCameraDriverZoom;
        /// <summary>
        /// Zoom factor saved before the first zoom-in, so MoveCameraBack can return to it when the
        /// driver has already been disposed.
        /// </summary>
        private float                           m_CameraInitialZoomFactor;

        public PlayOutSuperWeaponNuke()
            : base(EModeType.PlayOutSuperWeapon)
        {            
            m_SuperWeaponType = GameStaticData.EPointOfInterestType.Nuke;
        }

        public override void Init(RegionView _view)
        {
            base.Init(_view);

            // create effect
            this.m_Effect = new SuperWeaponPlayOutNukeEffect(this.View);

            // initial position
            Ray ray = this.View.GetScreenToWorldRay(Frontend.Application.Instance.ViewportWidth / 2f, Frontend.Application.Instance.ViewportHeight / 2f);
            // When the ray hits no cell, FirstOrDefault yields the default value of Vector3, which
            // is converted like any other position.
            Vector3 position = this.View.GetCellsFromRay(ray)
                                        .FirstOrDefault();

            // Runs the range check and places the effect before the confirmation window opens,
            // because the window is given this effect.
            SetCurrentGridPosition(this.View.ConvertToGridPosition(position));
            
            // weapon still available?
            this.OnOwnPlayerOnChange(ChangeReason.Syncronisation);

            // show confirmation context window
            this.View.UI.SuperWeaponConfirmationContextWindow.Open(this.m_Effect,
                                         new Vector3(0f,
                                                     this.View.GridResolution.Y / 2f,
                                                     -this.View.GridResolutionHalf2D.Z),
                                                     this.OnConfirmationClicked,
                                         null,
                                         null,
                                         null);

            // camera
            if (this.m_VisCameraDriverZoom != null && !this.m_VisCameraDriverZoom.IsDisposed)
            {
                // The driver field survives across Init calls on this instance, so a zoom that is
                // still running is reversed instead of a second driver being stacked on the
                // camera.
                this.m_VisCameraDriverZoom.Reverse();
            }
            else
            {
                this.m_CameraInitialZoomFactor = this.View.Camera.ZoomFactor;
                this.m_VisCameraDriverZoom     = new VisCameraDriverZoom(1f, 0.5f);

                this.View.Camera.AddDriver(this.m_VisCameraDriverZoom, float.MinValue);
            }

            // events
            DataManager.OwnPlayer.OnChange += this.OnOwnPlayerOnChange;

            // sound & music
            Frontend.Application.Instance.PlaySoundOnce(AudioEvents.ui_superweapon_select);
            if (Frontend.Application.Instance.MusicHandler != null)
            {
                Frontend.Application.Instance.MusicHandler.ViewType = Frontend.Sound.BackgroundMusicHandler.EViewType.SuperWeapon;
            }

            // The main window stays hidden while aiming; Dispose shows it again.
            Frontend.Application.Instance.MainUI.MainWindow.Hide();            
        }

        public override void Dispose()
        {            
            if (DataManager.OwnPlayer != null)
            {
                // Unsubscribing here keeps a disposed mode from reacting to later player changes
                // and calling Cancel again.
                DataManager.OwnPlayer.OnChange -= this.OnOwnPlayerOnChange;
            }

            // dispose effect
            if (this.m_Effect != null)
            {
                this.m_Effect.Dispose();
                this.m_Effect = null;
            }

            // close confirmation window
            this.View.UI.SuperWeaponConfirmationContextWindow.Close();

            // reset selection
            this.View.UI.SuperWeaponBarWindow.ResetSelection();            

            Frontend.Application.Instance.MainUI.MainWindow.Show();
 
            base.Dispose();
        }

        public override void Pause(EModeType _newType)
        {
        }

        public override void Resume()
        {            
        }

        public override void Cancel()
        {            
            // Cancel is the shared exit for rejection, launch and loss of the weapon, so the
            // camera is restored on every one of these paths.
            this.MoveCameraBack();            

            this.View.PopViewMode(this);
            Frontend.Application.Instance.MainUI.MainWindow.SetAllResourceBarsVisible(true);            
        }
        
        public override void Update(float _deltaTime)
        {
        }

        public override void UpdateTick()
        {
        }

        public override bool Down(Event _e)
        {
            // track position
            Ray ray = this.View.GetScreenToWorldRay(_e.X, _e.Y);
            Vector3 position = this.View.GetCellsFromRay(ray)
                                        .FirstOrDefault();

            IntVector2 gridPosition = this.View.ConvertToGridPosition(position);

            // still at the old position?
            if (gridPosition == this.m_CurrentGridPosition)
            {
                // Dragging only starts when the press lands on the cell that is already targeted;
                // a press elsewhere is handled in Up as a tap.
                this.m_DragMode = true;

                // disable UI input while dragging
                Frontend.Application.Instance.NUIInputEventsEnabled = false;
            }

            // Down never consumes the event, so other handlers still see the press.
            return false;
        }

        public override bool Up(Event _e)
        {
            if (!this.m_DragMode)
            {
                // track position
                Ray ray = this.View.GetScreenToWorldRay(_e.X, _e.Y);
                Vector3 position = this.View.GetCellsFromRay(ray).FirstOrDefault();

                IntVector2 gridPosition = this.View.ConvertToGridPosition(position);
                // A release on a new cell moves the target and consumes the event; a release on
                // the same cell falls through to reset drag state.
                if (gridPosition != this.m_CurrentGridPosition)
                {
                    this.SetCurrentGridPosition(gridPosition);
                    return true;
                }
            }

            this.m_DragMode = false;

            // UI input is re-enabled on every release that does not move the target, which also
            // ends a drag started in Down.
            Frontend.Application.Instance.NUIInputEventsEnabled = true;
            return false;
        }

        public override bool Move(Event _e)
        {            
            if (!this.m_DragMode)
            {
                return false;
            }

            // track position
            Ray ray = this.View.GetScreenToWorldRay(_e.X, _e.Y);
            Vector3 position = this.View.GetCellsFromRay(ray).FirstOrDefault();
         
            IntVector2 gridPosition = this.View.ConvertToGridPosition(position);
            if (gridPosition != this.m_CurrentGridPosition)
            {
                this.SetCurrentGridPosition(gridPosition);
            }
            
            // While dragging, every move is consumed, even when the pointer stays on the same
            // cell.
            return true;
        }
        
        private bool OnConfirmationClicked(bool _result)
        {
            if (_result)
            {
                // check range
                if (!this.m_bIsInRange)
                {
                    // show message
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SuperWeaponNuke_OutOfRange"), "CodeRed");
                    
                    // Out of range, the error text is shown and false is returned, and the launch
                    // window is not opened.
                    return false;
                }

                // show launch confirmation
                bool haveBaseProtection = false;

                if (DataManager.OwnPlayer != null)
                {
                    IBase bMain = DataManager.OwnPlayer.GetMainBase();

                    // The base counts as protected when it is flagged as protected or when its
                    // protection end step is still later than the current server step.
                    haveBaseProtection = bMain.IsProtected || bMain.ProtectionEndStep > DataManager.GetCurrentServerStep();
                }

                if (this.m_bIsInRange)
                {
                    this.View.UI.SuperWeaponLaunchConfirmationWindow.Open
                        (this.m_Effect.HasOwnAllianceTargets, this.m_Effect.HasAlliedAllianceTargets, haveBaseProtection, resultLaunch => {

                            if (resultLaunch)
                            {
                                Frontend.Application.Instance.PlaySoundOnce(AudioEvents.ui_superweapon_moab_launch);
                                // Sends the launch for this mode's weapon type at the target cell,
                                // then focuses the view on that cell and leaves the mode.
                                DataManager.OwnPlayer.SuperWeaponUse(this.m_SuperWeaponType, this.m_CurrentGridPosition, null);
                                this.View.FocusGridPosition(this.m_CurrentGridPosition);

                                this.Cancel();
                            }
                        });

                    // Returns false while the second window is open; the mode stays active until
                    // that window's callback launches.
                    return false;
                }
            }
            else
            {            
                // Rejecting the first confirmation leaves the mode, and true is returned.
                this.Cancel();
            }

            return true;
        }

        private void SetCurrentGridPosition(IntVector2 _gridPosition)
        {
            this.m_CurrentGridPosition = _gridPosition;

            // cell
            Vector3 position = this.View.ConvertGridPositionToWorldPosition(this.m_CurrentGridPosition);
          
            // check range            
            this.m_bIsInRange = false;

            if (DataManager.OwnPlayer != null)
            {
                IBase bMain = DataManager.OwnPlayer.GetMainBase();

                if (bMain != null)
                {                    
                    // Squared distance is compared to the squared range, so no square root is
                    // taken: with a range of 10 the squared distance must be at most 100. Without
                    // an own player or main base, the flag stays false.
                    this.m_bIsInRange = IntVector2.GetDistanceSquared(this.m_CurrentGridPosition, new IntVector2(bMain.Position)) <= (GameStaticData.MDMain.Instance.Nuke.NukeAttackRange * GameStaticData.MDMain.Instance.Nuke.NukeAttackRange);
                }
            }
            
            // update Effect
            this.m_Effect.PositionWorld = position;
            // The effect is moved to the new cell and told whether it is in range.
            this.m_Effect.SetValid(this.m_bIsInRange);
        }

        private void OnOwnPlayerOnChange(ChangeReason reason)
        {
            // is the own subscribed weapon still present?
            if (!DataManager.OwnPlayer.SuperWeaponTypes.Any(t => t == (Byte)this.m_SuperWeaponType))
                this.Cancel();
        }

        private void MoveCameraBack()
        {
            // move the camera view
            if (!this.m_VisCameraDriverZoom.IsDisposed)
            {
                // A driver that is still alive is reversed; once it is disposed, a new driver is
                // added toward the saved initial zoom factor.
                this.m_VisCameraDriverZoom.Reverse();
            } 
            else
            {
                this.m_VisCameraDriverZoom = new VisCameraDriverZoom(this.m_CameraInitialZoomFactor, 0.5f);
                this.View.Camera.AddDriver(this.m_VisCameraDriverZoom, float.MinValue);
            }
        }
    }
}
