using System;
using SyraLin.Math;
using Magma.NUI.Proxy;
using System.IO;
using System.Collections.Generic;
using Magma.Shared;
using Magma.Shared.Attributes;


namespace Magma.NUI
{
	/// <summary>
	/// A node that supports animations.
	/// </summary>
	[Toolbox(@"pack://application:,,,/Magma.NUI;component/Images/Animation.png", "Animation", "NUI")]
	public class AnimationNode : Group
	{
		/// <summary>
		/// This is the last state sent to the animation tracks; it becomes fromState on the next
		/// change.
		/// </summary>
		private Animation.AnimationState m_eCurrentState = Animation.AnimationState.None;


		/// <summary>
		/// Initializes a new instance of the AnimationNode class.
		/// </summary>
		public AnimationNode() : base()
		{
			Type = NodeType.AnimationNode;
			AnimationNames = new string[0];
		}

		#region serialization

		/// <summary>
		/// Deserializes the node.
		/// </summary>
		/// <param name="reader">The stream.</param>
		protected override void Deserialize(BinaryReader reader)
		{
			base.Deserialize(reader);

			// The version is read to keep the stream in step, but it does not change the layout
			// here.
			int version = reader.ReadInt32();
			int numAnimations = reader.ReadInt32();
			AnimationNames = new string[numAnimations];
			for (int i = 0; i < numAnimations; i++)
			{
				AnimationNames[i] = reader.ReadString();
			}
		}

		/// <summary>
		/// Copies the fields.
		/// </summary>
		/// <param name="target">The target.</param>
		protected void CopyFields(AnimationNode target)
		{
			base.CopyFields(target);
			// A fresh array is made so the copy and the original don't share the names.
			target.AnimationNames = new string[AnimationNames.Length];
			Array.Copy(AnimationNames, target.AnimationNames, AnimationNames.Length);
		}
		#endregion

		#region Proxy related
		/// <summary>
		/// Set all data represented by the string to that node. This is an implementation of the DataReceiver interface.
		/// This is necessary if you want to set more than one data through a network. An enlarged version
		/// of SetAttributes, with the string being any structure.
		/// </summary>
		/// <param name="nodeData"></param>
		public override void SetData(NodeData nodeData)
		{
			base.SetData(nodeData);
			// Only the "CurrentState" entry is handled here; other keys are left to the base.
			foreach (KeyValuePair<string, KeyValuePair<Type, object>> sample in nodeData.Data)
			{
				switch (sample.Key)
				{
					case "CurrentState":
						SetAnimationState(GetNodeData<AnimationProxy.State>(sample.Value));
						break;
				}
			}
		}

		private void SetAnimationState(AnimationProxy.State _animationState)
		{
			// By default the transition starts from the last state this node set.
			Animation.AnimationState fromState = m_eCurrentState;

			// 1. update current state
			if ((EAnimationTrack)_animationState.NextTrack == EAnimationTrack.None)
				m_eCurrentState = Animation.AnimationState.CustomNone;
			else
				m_eCurrentState = Animation.AnimationState.Custom0Begin + ((int)_animationState.NextTrack - 1);

			// 2. check whether the fromState has been modified. If yes use it.
			if (_animationState.StartTrack.HasValue)
			{
				// An explicit start track in the data overrides the remembered state.
				if ((EAnimationTrack)_animationState.StartTrack.Value == EAnimationTrack.None)
					fromState = Animation.AnimationState.CustomNone;
				else
					fromState = Animation.AnimationState.Custom0Begin + ((int)_animationState.StartTrack.Value - 1);
			}

			// 3. play track
			NuiManager.Instance.FireEvent(this, Events.EventType.PlayTrack, Events.EventPropagation.Tunnel,
					new Events.AnimationEventData() { FromState = fromState, ToState = m_eCurrentState });
		}
		#endregion
		public override Node ShallowCopy()
		{
			AnimationNode copy = new AnimationNode();
			CopyFields(copy);
			return copy;
		}

		#region Properties

		/// <summary>
		/// Access the names of the animations to play. Used to be able to reference those names for event-based
		/// animation playing.
		/// </summary>
		[System.ComponentModel.BrowsableAttribute(false)]
		public string[] AnimationNames { get; set; }
		#endregion
	}
}
