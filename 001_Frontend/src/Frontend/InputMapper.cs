/*
 * Translates raw input events into game actions through static lookup tables keyed first by view
 * type. Init rebuilds the keyboard, mouse and touch tables. FromInputEvent picks a table by the
 * event's source, then looks up the key or button and the event type. It returns InputAction.None
 * on any miss. ClearMappings and ResetMappings replace the tables, and the VersionChange methods
 * forward to them or raise a shared reset counter.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SyraLin.Input;
using Frontend.View;
using Frontend;

namespace Frontend
{
	/// <summary>
	/// 实现了键鼠操作直接与游戏操作的显示。
	/// </summary>
	public class InputMapper
	{
		public static void Init()
		{
			// Clearing first lets Init run again, since Dictionary.Add would throw on the view
			// type keys it adds anew each time.
			m_MappingKeys.Clear();
			m_MappingMouse.Clear();
			m_MappingTouch.Clear();
			m_MappingGamePad.Clear();

			// 按键行为对应
			Dictionary<Keys, Dictionary<KeyboardEvent, InputAction>> combatMappingKeys = new Dictionary<Keys, Dictionary<KeyboardEvent, InputAction>>();
			combatMappingKeys.Add(Keys.W, new Dictionary<KeyboardEvent, InputAction> {{ KeyboardEvent.Down, InputAction.CameraMoveForwardStart }, { KeyboardEvent.Up, InputAction.CameraMoveForwardEnd }});
			combatMappingKeys.Add(Keys.S, new Dictionary<KeyboardEvent, InputAction> {{ KeyboardEvent.Down, InputAction.CameraMoveBackwardStart }, { KeyboardEvent.Up, InputAction.CameraMoveBackwardEnd }});
			combatMappingKeys.Add(Keys.A, new Dictionary<KeyboardEvent, InputAction> {{ KeyboardEvent.Down, InputAction.CameraMoveLeftStart }, { KeyboardEvent.Up, InputAction.CameraMoveLeftEnd }});
			combatMappingKeys.Add(Keys.D, new Dictionary<KeyboardEvent, InputAction> {{ KeyboardEvent.Down, InputAction.CameraMoveRightStart }, { KeyboardEvent.Up, InputAction.CameraMoveRightEnd }});
			combatMappingKeys.Add(Keys.Q, new Dictionary<KeyboardEvent, InputAction> {{ KeyboardEvent.Down, InputAction.CameraMoveUpStart }, { KeyboardEvent.Up, InputAction.CameraMoveUpEnd }});
			combatMappingKeys.Add(Keys.E, new Dictionary<KeyboardEvent, InputAction> {{ KeyboardEvent.Down, InputAction.CameraMoveDownStart }, { KeyboardEvent.Up, InputAction.CameraMoveDownEnd }});
			// The same inner dictionary is registered for the Region, Base and Combat views. All
			// three share one table, so a change to one view's mapping changes the others.
			m_MappingKeys.Add(EViewType.Region, combatMappingKeys);
			m_MappingKeys.Add(EViewType.Base, combatMappingKeys);
			m_MappingKeys.Add(EViewType.Combat, combatMappingKeys);

            // 鼠标行为对应
            Dictionary<MouseEvent, InputAction> combatMappingMouse = new Dictionary<MouseEvent, InputAction>();
			// Wheel input maps to camera distance scaling, and double clicks map to the same
			// DoubleTap action that touch produces, so the receiver handles both devices alike.
			combatMappingMouse.Add(MouseEvent.Down, InputAction.RawDown);
			combatMappingMouse.Add(MouseEvent.Move, InputAction.RawMove);
			combatMappingMouse.Add(MouseEvent.Up, InputAction.RawUp);
            combatMappingMouse.Add(MouseEvent.Wheel, InputAction.CameraScaleDistance);
			combatMappingMouse.Add(MouseEvent.DoubleClick, InputAction.DoubleTap);
            m_MappingMouse.Add(EViewType.Region, combatMappingMouse);
            m_MappingMouse.Add(EViewType.Base, combatMappingMouse);
            m_MappingMouse.Add(EViewType.Combat, combatMappingMouse);

            // 触屏行为对应
            Dictionary<TouchEvent, InputAction> combatMappingTouch = new Dictionary<TouchEvent, InputAction>();
			combatMappingTouch.Add(TouchEvent.Down, InputAction.RawDown);
			// The first finger and extra pointers map to the same raw down and up actions, so
			// every pointer reaches the receiver through one pair of actions.
			combatMappingTouch.Add(TouchEvent.PointerDown, InputAction.RawDown);
			combatMappingTouch.Add(TouchEvent.Move, InputAction.RawMove);
			combatMappingTouch.Add(TouchEvent.Up, InputAction.RawUp);
			combatMappingTouch.Add(TouchEvent.PointerUp, InputAction.RawUp);
			combatMappingTouch.Add(TouchEvent.SingleTap, InputAction.SingleTap);
			combatMappingTouch.Add(TouchEvent.DoubleTap, InputAction.DoubleTap);
			combatMappingTouch.Add(TouchEvent.StartScale, InputAction.CameraBeginChangeDistance);
			combatMappingTouch.Add(TouchEvent.Scale, InputAction.CameraChangeDistance);
			combatMappingTouch.Add(TouchEvent.EndScale, InputAction.CameraEndChangeDistance);
			combatMappingTouch.Add(TouchEvent.Cancel, InputAction.Cancel);
            m_MappingTouch.Add(EViewType.Region, combatMappingTouch);
            m_MappingTouch.Add(EViewType.Base, combatMappingTouch);
            m_MappingTouch.Add(EViewType.Combat, combatMappingTouch);
        }

		/// <summary>
		/// Only the four listed sources are looked up. Any other source falls through to None.
		/// </summary>
		public static InputAction FromInputEvent(EViewType viewType, Event e)
		{
			switch(e.Source)
			{
                // 按键行为对应
            case InputType.Keyboard:
				{
					// Only the low 16 bits of Data are used as the key code: Data 0x12340041
					// yields 0x0041. The gamepad case below casts the whole Data value instead.
					int data = e.Data & 0xFFFF;
					InputAction action;
					Dictionary<Keys, Dictionary<KeyboardEvent, InputAction>> viewTypeMappingKeys;
					Dictionary<KeyboardEvent, InputAction> mappingKey;
					// The lookups short-circuit, so a missing view, key or event type falls
					// through to break, and the method returns None.
					if(m_MappingKeys.TryGetValue(viewType, out viewTypeMappingKeys) &&
						viewTypeMappingKeys.TryGetValue((Keys)data, out mappingKey) &&
						mappingKey.TryGetValue((KeyboardEvent)e.EventType, out action))
					{
						return action;
					}
					break;
				}

                // 鼠标行为对应
            case InputType.Mouse:
				{
					InputAction action;
					Dictionary<MouseEvent, InputAction> viewTypeMappingMouse;
					if(m_MappingMouse.TryGetValue(viewType, out viewTypeMappingMouse) &&
						viewTypeMappingMouse.TryGetValue((MouseEvent)e.EventType, out action))
					{
						return action;
					}
					break;
				}

                // 手柄行为映射
			case InputType.GamePad:
				{
					InputAction action;
					Dictionary<GamePadButton, Dictionary<GamePadEvent, InputAction>> viewTypeMappingGamePad;
					Dictionary<GamePadEvent, InputAction> mappingGamePad;
					// Init adds no gamepad entries, so with the tables Init builds this lookup
					// misses and gamepad events resolve to None.
					if(m_MappingGamePad.TryGetValue(viewType, out viewTypeMappingGamePad) &&
						viewTypeMappingGamePad.TryGetValue((GamePadButton)e.Data, out mappingGamePad) &&
						mappingGamePad.TryGetValue((GamePadEvent)e.EventType, out action))
					{
						return action;
					}
					break;
				}

                // 触屏行为映射
			case InputType.Touch:
				{
					InputAction action;
					Dictionary<TouchEvent, InputAction> viewTypeMappingTouch;
					if(m_MappingTouch.TryGetValue(viewType, out viewTypeMappingTouch) &&
						viewTypeMappingTouch.TryGetValue((TouchEvent)e.EventType, out action))
					{
						return action;
					}
					break;
				}
			}
			
			return InputAction.None;
		}

		/// <summary>
		/// 按键行为对应
		/// </summary>
		private static Dictionary<EViewType, Dictionary<Keys, Dictionary<KeyboardEvent, InputAction>>> m_MappingKeys = new Dictionary<EViewType, Dictionary<Keys, Dictionary<KeyboardEvent, InputAction>>>();
		
		/// <summary>
        /// 鼠标行为对应
        /// </summary>
        private static Dictionary<EViewType, Dictionary<MouseEvent, InputAction>> m_MappingMouse = new Dictionary<EViewType, Dictionary<MouseEvent, InputAction>>();
        
		/// <summary>
        /// 触摸屏行为对应
        /// </summary>
        private static Dictionary<EViewType, Dictionary<TouchEvent, InputAction>> m_MappingTouch = new Dictionary<EViewType, Dictionary<TouchEvent, InputAction>>();

		/// <summary>
		/// 手柄行为对应
		/// </summary>
		private static Dictionary<EViewType, Dictionary<GamePadButton, Dictionary<GamePadEvent, InputAction>>> m_MappingGamePad = new Dictionary<EViewType, Dictionary<GamePadButton, Dictionary<GamePadEvent, InputAction>>>();

		public static void ClearMappings()
		{
			// After this, ResetMappings must run before Init or FromInputEvent, as both use these
			// fields directly.
			m_MappingGamePad = null;
			m_MappingTouch = null;
			m_MappingMouse = null;
			m_MappingKeys = null;
		}

		public static void ResetMappings()
		{
			// Creates empty tables. Init is still needed to fill them.
			m_MappingKeys = new Dictionary<EViewType, Dictionary<Keys, Dictionary<KeyboardEvent, InputAction>>>();
			m_MappingMouse = new Dictionary<EViewType, Dictionary<MouseEvent, InputAction>>();
			m_MappingTouch = new Dictionary<EViewType, Dictionary<TouchEvent, InputAction>>();
			m_MappingGamePad = new Dictionary<EViewType, Dictionary<GamePadButton, Dictionary<GamePadEvent, InputAction>>>();
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			VersionManager.ResetCounter++;
		}

		internal static void VersionChangeReset()
		{
			ClearMappings();
		}

		internal static void VersionChangeRestart()
		{
			ResetMappings();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
		}
	}
}
