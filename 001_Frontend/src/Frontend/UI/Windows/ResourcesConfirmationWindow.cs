/*
 * Shows a modal confirmation on the Popup2 layer that lists resource costs, and passes the user's
 * choice to a stored callback. Open keeps only positive amounts and builds one list-box row per
 * supported resource type. Each row comes with a deferred action that fills its label and icon. A
 * single NUI update then sets the title, the message and the list rows, and runs those actions
 * afterwards. When checking is enabled, a row whose amount the own player lacks gets a warning
 * text color. OK reports true; the close button, the back button and ForceClose report false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using GameState;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Util;
using GameStaticData;


namespace Frontend.UI.Windows
{
    public class ResourcesConfirmationWindow : Window<Frontend.UI.UI>, IBtnBackBehaviour
    {
        Action<bool> m_Callback;

        public ResourcesConfirmationWindow(Frontend.UI.UI _UI)
            : base(
                _UI,
                "GUI/ResourcesConfirmationWindow.raw.nui",
                EWindowLayer.Popup2, "", true)
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/ResourcesConfirmationWindow.raw.nui", false);
        }

        /// <summary>
        /// Passing false for _bCheckMissingResources skips the player check, so no row gets a
        /// warning color.
        /// </summary>
        public void Open(string _title, string _message, MDCollection<EResourceType, MDResourceAmount> _resources, Action<bool> _callback, bool _bCheckMissingResources = true)
        {
            //register button back
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;

            var lstChildrenResources = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
            IPlayer ownPlayer = DataManager.OwnPlayer;
            // Only set inside the loop when checking is enabled, so with checking off it stays
            // false for every row.
            bool isMissing = false;

            //add ResourceEntries
            foreach (MDResourceAmount resourceAmount in _resources.Where(q => q.Amount > 0))
            {
                //is Missing check
                if (_bCheckMissingResources)
                {
                    // Evaluated separately for each amount, so each row's color depends on its own
                    // cost only.
                    isMissing = !ownPlayer.HasResources(resourceAmount);
                }

                // Only these four types produce a row, so any other type with a positive amount is
                // not listed. Each amount is formatted with the Ceiling rounding mode.
                switch (resourceAmount.Id)
                {
                    case EResourceType.GrindResource:
                        // The second argument becomes both the row's name and the prefix of its
                        // inner control names in UpdateListBoxButton. For this reason each
                        // resource type uses a distinct name.
                        lstChildrenResources.Add(CreateListBoxButton(Name + ".lstResources", "Grind", resourceAmount.Amount.Format(Numbers.ERoundingMode.Ceiling), EResourceType.GrindResource, isMissing));
                        break;
                    case EResourceType.SpeedupResource:
                        lstChildrenResources.Add(CreateListBoxButton(Name + ".lstResources", "SpeedUpName", resourceAmount.Amount.Format(Numbers.ERoundingMode.Ceiling), EResourceType.SpeedupResource, isMissing));
                        break;
                    case EResourceType.ProgressResource:
                        lstChildrenResources.Add(CreateListBoxButton(Name + ".lstResources", "Progression", resourceAmount.Amount.Format(Numbers.ERoundingMode.Ceiling), EResourceType.ProgressResource, isMissing));
                        break;
                    case EResourceType.Premium:
                        lstChildrenResources.Add(CreateListBoxButton(Name + ".lstResources", "Currency", resourceAmount.Amount.Format(Numbers.ERoundingMode.Ceiling), EResourceType.Premium, isMissing));
                        break;
                }

            }

            NuiManager.Instance.SendUpdate(factory =>
                {
                    LabelProxy lblTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
                    lblTitle.Text = _title;

                    LabelProxy lblMessage = factory.Create<LabelProxy>(Name + "@lblMessage");
                    lblMessage.Text = _message;

                    ListBoxProxy lstResources = factory.Create<ListBoxProxy>(Name + "@lstResources");
                    // The rows are assigned first. The per-row actions then run in the same update
                    // and create label and icon proxies inside those rows.
                    lstResources.Children = lstChildrenResources.Select(t => t.Item1).ToList();

                    foreach (Tuple<ListBoxChild, Action<ProxyFactory>> tuple in lstChildrenResources)
                    {
                        tuple.Item2(factory);
                    }
                }
            );

            // The callback is stored only after the update is queued, just before the modal opens.
            m_Callback = _callback;
            OpenModal(false);
        }

        public void Close()
        {
            EventHandlers[EventType.ControlClicked] = null;
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
        }
        /// <summary>
        /// Closes first and then reports false, the same result as the close button.
        /// </summary>
        public void ForceClose()
        {
            Close();
            m_Callback(false);
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
            m_Callback(false);
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnOk":
                {   
                    Close();
                    m_Callback(true);
                } break;

                case "btnClose":
                {       
                    Close();
                    m_Callback(false);
                } break;
            }
        }

        /// <summary>
        /// Pairs a row, created now from the IconLabelLightShadow template, with a closure that
        /// fills the row later inside the update. The icon lookup happens only when the closure
        /// runs.
        /// </summary>
        private Tuple<ListBoxChild, Action<ProxyFactory>> CreateListBoxButton(String _listBoxName, String _name, String _text,
                                                                      EResourceType _eResourceType, Boolean _isMissing = false)
        {
            ListBoxChild resourceListBoxCopy = new ListBoxChild("IconLabelLightShadow", _name);
            return new Tuple<ListBoxChild, Action<ProxyFactory>>(
                resourceListBoxCopy,
                factory => UpdateListBoxButton(factory, _listBoxName, _name, _text, MDResourceType.GetIcon(_eResourceType), _eResourceType, _isMissing)
                );
        }

        private void UpdateListBoxButton(ProxyFactory _factory, String _listBoxName, String _name, String _text, String _icon, EResourceType eResourceType, Boolean _isMissing = false)
        {
            // Control paths combine the list name, a dot, the row name and @control. For example,
            // the Grind row of Name.lstResources is addressed as Name.lstResources.Grind@lblText.
            LabelProxy lblText = _factory.Create<LabelProxy>(_listBoxName + "." + _name + "@lblText");
            lblText.Text = _text;

            if (_isMissing)
            {
                // A shortfall of Premium or ProgressResource is shown in CodeRed, and any other
                // missing type in CodeNoResWithDiamonds. When nothing is missing, the text color
                // is left unchanged.
                if (eResourceType == EResourceType.Premium || eResourceType == EResourceType.ProgressResource)
                {
                    lblText.TextColor = "CodeRed";
                }
                else
                {
                    lblText.TextColor = "CodeNoResWithDiamonds";
                }
               
            }
            BitmapProxy imgIcon = _factory.Create<BitmapProxy>(_listBoxName + "." + _name + "@imgIcon");
            imgIcon.Texture = _icon;
        }

        /// <summary>
        /// Holder of ResourcesConfirmationWindow's cached delegates for VersionManager; nothing is kept in source form.
        /// </summary>
        internal static class StaticState
        {
            /// <summary>
            /// No static state: nothing to clear on a version change.
            /// </summary>
            internal static void VersionChangeReset()
            {
            }
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
