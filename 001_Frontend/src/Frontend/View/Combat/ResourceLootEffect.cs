/*
 * Animates collected or wasted resources as billboard icons that fly along a curve from a world
 * point. AddLoot and AddWastedLoot each create one Item per unit of amount, and each Item has its
 * own node and animated billboard. Update is called per frame: it moves every item by elapsed
 * scene time, fades it, and removes it once its duration has passed. Collected items fly toward
 * the matching HUD resource icon, and a camera subscription keeps their end point at a fixed
 * offset from the camera. Wasted items drop to the ground beside the start point instead. Dispose
 * unsubscribes and removes the nodes still shown.
 */
using System;
using System.Collections.Generic;
using Frontend.View.Combat;
using GameStaticData;
using SyraLin.Draw.Components;
using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Combat
{
	public class ResourceLootEffect
	{
		/// <summary>
		/// One flying icon: its timing, the three control points fed to the curve, and the scene
		/// objects that draw it.
		/// </summary>
		public class Item
		{
			public EResourceType Type;
			public float StartTime;
			public float Duration;
			public Vector3 StartPosition;
			public Vector3 Middle;
			public Vector3 EndPosition;
			/// <summary>
			/// End point minus camera position at spawn time; it is reapplied whenever the camera
			/// moves, so the target keeps the same offset from the camera.
			/// </summary>
			public Vector3 CameraDelta;
			public bool IsWasted;
			public Node Node;
			public SyraLin.Draw.Components.Billboard Billboard;
		}
		
		/// <summary>
		/// Set by Update: true when the last Update left no item still moving, including when there
		/// were no items at all.
		/// </summary>
		public bool IsFinished { get; private set; }
		
		private CombatView m_View;
		private List<Item> m_Items = new List<Item>();
		/// <summary>
		/// Counts calls to AddLoot and AddWastedLoot that got past the zero check; it only feeds
		/// the billboard sort orders of later batches.
		/// </summary>
		private int m_iZOrderDiff;

		/// <summary>
		/// Subscribes to camera moves at once, so Dispose is needed to unsubscribe.
		/// </summary>
		public ResourceLootEffect(CombatView _view)
		{
			m_View = _view;
			m_View.Camera.PositionChanged += OnCameraPositionChanged;
		}
		
		public void Dispose()
		{
			m_View.Camera.PositionChanged -= OnCameraPositionChanged;	
			foreach (Item item in m_Items)
			{
				item.Node.RemoveFromScene();
			}
		}
		
		public void AddLoot(int _iAmount, EResourceType _eType, Vector3 _startPosition )
		{
			// A zero amount adds nothing and leaves the sort-order counter unchanged.
			if (_iAmount == 0) return;
			
			Application application = Application.Instance;
			
			string strIconSheet = "";
			switch ( _eType )
			{
			case EResourceType.GrindResource: 		strIconSheet = MDMain.Instance.Base.Icons.CollectGrindingResourceSheet; 	break;
			case EResourceType.ProgressResource: 	strIconSheet = MDMain.Instance.Base.Icons.CollectProgressionResourceSheet; 	break;
			case EResourceType.SpeedupResource: 	strIconSheet = MDMain.Instance.Base.Icons.CollectSpeedupResourcesSheet; 	break;
			case EResourceType.TWResource: 			strIconSheet = MDMain.Instance.Base.Icons.CollectTacticalWeaponSheet; 	break;
			case EResourceType.CommandPoints:		strIconSheet = MDMain.Instance.Base.Icons.CollectCommandPointSheet; 		break;
			}
			
			// Tactical weapon and command point icons sit in the combat UI; every other type is
			// looked up in the main UI.
			Vector2 screenTargetPos = ( _eType == EResourceType.TWResource || _eType == EResourceType.CommandPoints ) ?
				application.CombatView.UI.GetResourceIconScreenPosition(_eType) : application.MainUI.GetResourceIconScreenPosition(_eType);
			
			Vector3 startPos = _startPosition + new Vector3( 0, 1.0f, 0 ) * m_View.GridResolution;
			
			Ray ray = m_View.GetScreenToWorldRay( screenTargetPos, false );
			
			// The target is a world point 5 units along the ray through the HUD icon, so it lies
			// just in front of the camera.
			Vector3 endPos = ray.Origin + ray.Direction * 5;
			
			Vector3 middlePos = Vector3.Lerp( startPos, endPos, 0.25f );
			
			Vector2 screenMiddlePos = m_View.ConvertWorldToScreen(  middlePos, false );
			// The projected quarter-way point is shifted by half the viewport width and height
			// before it is cast back through GetScreenToWorldRay in the loop.
			screenMiddlePos.X += application.ViewportWidth/2f;
			screenMiddlePos.Y += application.ViewportHeight/2f;
			
			Random rand = new Random();
			
			for ( int i = 0; i < _iAmount; ++i )
			{
				Item item = new Item();
				item.Type = _eType;
				item.StartTime = m_View.Scene.Timer.Time;
				item.Duration = (0.5f + (float)rand.NextDouble() * 0.5f); // Between 0.5 and 1 sec
				
				// Each item gets its own middle point: the shared screen point is jittered by up
				// to 75 pixels horizontally and 100 vertically, then projected 5 units along its
				// ray, which spreads the icons of one batch apart.
				Ray randomizedRay = m_View.GetScreenToWorldRay( screenMiddlePos + new Vector2( ((float)rand.NextDouble()*2-1) * 75, ((float)rand.NextDouble()*2-1)  * 100 ), false );
				
				middlePos = randomizedRay.Origin + randomizedRay.Direction * 5;
				
				item.StartPosition = startPos;
				item.Middle = middlePos;
				item.EndPosition = endPos;
				
				item.CameraDelta = endPos - m_View.Camera.Position;
				
				item.Node = new SyraLin.Draw.Node( m_View.Scene );
				item.Node.SetWorldCoordinates( new CoordinateSystem( Matrix.FromTranslation( item.StartPosition ) ) );
				
				item.Billboard = new SyraLin.Draw.Components.Billboard( m_View.Scene, new DefaultNodeLink(item.Node));
				item.Billboard.BillboardAlignMode = SyraLin.Draw.Components.Billboard.AlignMode.Camera;
				// Only the first batch uses 99001 upward; every later batch uses 99101 upward. For
				// example, a third call with amount 3 gives 99101, 99102 and 99103.
				item.Billboard.SortOrder = ( m_iZOrderDiff == 0 ) ? ( 99000 + i + 1) : (99100 + i + 1);
				// Alpha starts at 0 so that Update can fade the icon in.
				item.Billboard.Color = new Vector4( 1, 1, 1, 0 );
				item.Billboard.Scale = new Vector2( 0.8f, 0.8f );
				item.Billboard.PlayAnimation = true;
				item.Billboard.AnimationFramesPerSecond = 30;
				item.Billboard.SpriteColumns = 8;
				item.Billboard.SpriteRows = 8;
				// The starting frame is 0 to 31 of the 64-frame 8×8 sheet, so icons of one batch
				// don't animate in step.
				item.Billboard.InitialFrame = rand.Next(32);
				item.Billboard.SetTexture("DATA:" + strIconSheet );
				
				m_Items.Add( item );
			}
			
			m_iZOrderDiff++;
		}
		
		public void AddWastedLoot(int _amount, EResourceType _type, Vector3 _startPosition )
		{
			if (_amount == 0) return;
			
			string strIconSheet = "";
			switch ( _type )
			{
			case EResourceType.GrindResource: 		strIconSheet = MDMain.Instance.Base.Icons.CollectGrindingResourceSheet; 	break;
			case EResourceType.ProgressResource: 	strIconSheet = MDMain.Instance.Base.Icons.CollectProgressionResourceSheet; 	break;
			case EResourceType.SpeedupResource: 	strIconSheet = MDMain.Instance.Base.Icons.CollectSpeedupResourcesSheet; 	break;
			}
			
			Random rand = new Random();
			
			for ( int i = 0; i < _amount; ++i )
			{
				Item item = new Item();
				item.Type = _type;
				item.IsWasted = true;
				item.StartTime = m_View.Scene.Timer.Time;
				item.Duration = (0.5f + (float)rand.NextDouble() * 0.5f); // Between 0.5 and 1 sec
				
				float fRadius = 1;
				// Theta in [π, 2π) keeps the sine at or below zero, so every end point lies on the
				// half circle of one grid unit on the negative-z side of the start.
				double fTheta = Math.PI + rand.NextDouble() * Math.PI;
				float x = fRadius * (float)Math.Cos(fTheta);
				float y = fRadius * (float)Math.Sin(fTheta);
				
				Vector3 endPos = _startPosition + new Vector3( x, 0, y ) * m_View.GridResolution;
				
				item.StartPosition = _startPosition + new Vector3( 0, 1.0f, 0 ) * m_View.GridResolution;
				// The middle point is raised 1.5 grid units above the quarter mark, which gives an
				// arc that comes down to the ground at the end point.
				item.Middle = Vector3.Lerp( _startPosition, endPos, 0.25f ) + new Vector3( 0.0f, 1.5f, 0.0f ) * m_View.GridResolution;
				item.EndPosition = endPos;
				item.CameraDelta = endPos - m_View.Camera.Position;
				
				item.Node = new SyraLin.Draw.Node( m_View.Scene );
				item.Node.SetWorldCoordinates( new CoordinateSystem( Matrix.FromTranslation( item.StartPosition ) ) );
				
				item.Billboard = new SyraLin.Draw.Components.Billboard( m_View.Scene, new DefaultNodeLink(item.Node));
				item.Billboard.BillboardAlignMode = SyraLin.Draw.Components.Billboard.AlignMode.Camera;
				// Sort order is 99000 plus the index plus the call count; for example, on the
				// third call i = 0 gives 99002.
				item.Billboard.SortOrder = 99000 + i + m_iZOrderDiff;
				item.Billboard.Color = new Vector4( 1, 1, 1, 0 );
				item.Billboard.Scale = new Vector2( 0.8f, 0.8f );
				item.Billboard.PlayAnimation = true;
				item.Billboard.AnimationFramesPerSecond = 30;
				item.Billboard.SpriteColumns = 8;
				item.Billboard.SpriteRows = 8;
				item.Billboard.SetTexture("DATA:" + strIconSheet );
				
				m_Items.Add( item );
			}
			
			m_iZOrderDiff++;
		}
		
		/// <summary>
		/// Keeps collected items heading for the HUD icon while the camera moves. Only the end
		/// point is rebuilt from the stored offset; the start and middle stay put.
		/// </summary>
		private void OnCameraPositionChanged()
		{
			for ( int i = 0; i < m_Items.Count; ++i )
			{
				//don't change wasted loot
				if( !m_Items[i].IsWasted )
					m_Items[i].EndPosition = m_View.Camera.Position + m_Items[i].CameraDelta;
			}
		}
		
		public void Update()
		{
			IsFinished = true;
			// Walks backwards so that RemoveAt does not shift items not yet visited.
			for ( int i = m_Items.Count - 1; i >= 0; --i )
			{
				Item item = m_Items[i];
				float fTimePass = m_View.Scene.Timer.Time - item.StartTime;
				
				// Progress is clamped to 1, so fRatio becomes exactly 1 once elapsed time reaches
				// the duration, and the equality check below depends on that.
				float fRatio = Math.Min( 1.0f, fTimePass/item.Duration );
				
				Vector3 pos = MathTools.CalculateCubicPoint(fRatio, item.StartPosition, item.Middle, item.EndPosition);
				item.Node.SetWorldCoordinates( new CoordinateSystem( Matrix.FromTranslation( pos ) ) );
				
				float fAlpha = 1;
				// Fades in over the first 15% of the flight. With a 0.8 s duration, at 0.06 s the
				// ratio is 0.075 and alpha is 0.5.
				if ( fRatio <= 0.15f )
				{
					fAlpha = fRatio / 0.15f;
				}
				//either fade in
				//or
				//fade out for wasted
				if( item.IsWasted && fRatio >= 0.65f )
					fAlpha = 1f - (fRatio - 0.65f) / 0.65f;
				
				// For wasted items alpha drops from 1 at ratio 0.65; for example, it is about 0.77
				// at ratio 0.8.
				item.Billboard.Color = new Vector4( 1, 1, 1, fAlpha );
					
				// On arrival a collected item triggers the main UI collect effect for its type,
				// while wasted ones just vanish. In both cases the node leaves the scene and the
				// item is removed from the list.
				if ( fRatio == 1 )
				{
					if( !item.IsWasted )
						Application.Instance.MainUI.PlayResourceCollectEffect(item.Type);
					
					item.Node.RemoveFromScene();
					m_Items.RemoveAt(i);
				}
				
				// A single unfinished item keeps IsFinished false for this frame.
				IsFinished &= fRatio == 1;
			}
		}
	}
}
