/*
 * Coordinates a tree of UI nodes under a RootWindow laid out by a Canvas. It resolves dotted node
 * paths with a name cache, keeps top-level windows ordered by layer, and routes mouse, touch and
 * key input to nodes. Input enters through the public FireEvent, which hit-tests from the top
 * modal window, updates focus, active control, capture and drag state, then passes one
 * EventProperties record through the tree and plays at most one sound per propagation path. Nodes
 * report invalidated measure, layout and bounding-box state through the On...Invalidated and
 * On...Updated callbacks, and Update later revalidates them under a single lock after running
 * deferred actions. Deferred window changes and pending invalidations take effect only when Update
 * runs, and Draw renders the current state through DrawContext, which has to be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Base;
using SyraLin.Math;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using System.Threading;

namespace Magma.NUI
{
    /// <summary>
    /// Instance state holds the tree, input and layout bookkeeping, while the static mode, version
    /// and singleton slots are shared and are restored by Reset and ResetStaticFields.
    /// </summary>
    public class NuiManager
    {
        /// <summary>
        /// Selects how Instance and the constructor fill the singleton slots: Game keeps one
        /// manager, and Tool allows a primary and a secondary one.
        /// </summary>
        public enum EMode
        {
            Game = 0,
            Tool = 1
        }

        /// <summary>
        /// ResetStaticFields sets this back to 18, while Reset sets it to 0.
        /// </summary>
        public static int s_iVersion = 18;

        /// <summary>
        /// Both the constructor and Instance branch on this, so it has to be set before the first
        /// Instance read to change which slots get filled.
        /// </summary>
        public static EMode s_eMode = EMode.Game;
        public static bool s_bForceHitTest = false;

        #region Events

        public delegate void SoundEventDelegate(string _sSoundId);

        /// <summary>
        /// HandleSound raises this with the sound id a node chose during event dispatch; with no
        /// subscriber the sound is skipped and dispatch carries on.
        /// </summary>
        public event SoundEventDelegate OnPlaySound;

        public delegate void SoundLoadEventDelegate(string _sSoundId, Action<bool> _callback);

        /// <summary>
        /// RequestSoundLoad forwards the id and the caller's completion callback here; the
        /// subscriber owns invoking that callback.
        /// </summary>
        public event SoundLoadEventDelegate OnSoundLoadRequest;

        public event SoundEventDelegate OnSoundUnloadRequest;

        public delegate void IsLoadedDelegate(string _sSoundId, out int _isLoaded);

        public event IsLoadedDelegate IsSoundLoadedRequest;

        #endregion

        #region Singleton
        /// <summary>
        /// In Game mode every construction overwrites this slot; in Tool mode it holds the first
        /// manager created.
        /// </summary>
        internal static NuiManager s_Instance = null;
        internal static NuiManager s_SecondaryInstance = null;
        /// <summary>
        /// Thread that made the first Tool-mode read; Instance compares the current thread against
        /// it to choose between the two slots.
        /// </summary>
        internal static Thread s_PrimaryThread = null;

        /// <summary>
        /// The constructor registers itself in the static slots, so the results of new NuiManager()
        /// are reached through s_Instance or s_SecondaryInstance and not through the expression.
        /// </summary>
        public static NuiManager Instance
        {
            get
            {
                if (s_eMode == EMode.Game)
                {
                    if (s_Instance == null)
                    {
                        new NuiManager();
                    }
                    return s_Instance;
                }
                else //toolMode
                {
                    // In Tool mode the first read creates the primary and records the calling
                    // thread; the next read, from any thread, creates the secondary. After that
                    // the primary thread gets s_Instance and every other thread gets
                    // s_SecondaryInstance.
                    if (s_Instance == null)
                    {
                        new NuiManager();
                        s_PrimaryThread = Thread.CurrentThread;
                    }
                    else if (s_SecondaryInstance == null)
                    {
                        new NuiManager();
                    }

                    if (Thread.CurrentThread == s_PrimaryThread)
                    {
                        return s_Instance;
                    }
                    else
                    {
                        return s_SecondaryInstance;
                    }
                }
            }
        }

        #endregion

        #region Fields
        /// <summary>
        /// EnqueueAction fills this from any thread under a lock on the queue itself, and Update
        /// drains it once per call.
        /// </summary>
        private Queue<Action> m_ActionQueue = new Queue<Action>();
        /// <summary>
        /// Advanced only by Update while the manager is enabled, and read through the internal
        /// Timer property.
        /// </summary>
        private SyraLin.Base.Timer m_Timer = new SyraLin.Base.Timer();
        /// <summary>
        /// Both axes start at 96 DPI. Only the horizontal value feeds the point scale factor, and
        /// the vertical one is used for the drag threshold.
        /// </summary>
        private float m_fHorizontalDPI = 96;
        private float m_fVerticalDPI = 96;
        /// <summary>
        /// When this has a value, PointScaleFactor returns it in place of the computed factor.
        /// </summary>
        private float? m_fPointScaleFactorOverride = null;

        private ControlGroup m_FocusedControlGroup;
        private Control m_ActiveControl;
        /// <summary>
        /// Nodes waiting for measure, layout or bounding-box revalidation. All three sets are
        /// guarded by locking m_InvalidatedMeasureNodes, and a node appears at most once in each.
        /// </summary>
        private HashSet<Node> m_InvalidatedMeasureNodes;
        private HashSet<Node> m_InvalidatedLayoutNodes;
        private HashSet<Node> m_InvalidatedBoundingBoxNodes;
        /// <summary>
        /// Groups whose children changed since the last path lookup; ValidateNameCache hands them
        /// to the name cache before each lookup reads it.
        /// </summary>
        private HashSet<Node> m_ChangedGroupNodes;
        /// <summary>
        /// Update copies set contents into this buffer because a HashSet can't change while it is
        /// enumerated. It has 16000 slots, so larger sets are worked through over several rounds.
        /// </summary>
        private Node[] m_TempNodes;
        /// <summary>
        /// LayoutForceFullUpdate sets this; the next Update rebuilds measure, layout and bounding
        /// boxes for the whole tree and then clears it.
        /// </summary>
        private bool m_bRelayoutAll;
        /// <summary>
        /// Drag state: m_DraggedNode set with m_bIsDragging false means a press is waiting to cross
        /// the move threshold, both set means a drag is running, and a null node means idle.
        /// </summary>
        private Node m_DraggedNode;
        /// <summary>
        /// Position of the press that started the pending drag; FireEvent compares m_LastEvent with
        /// it to measure the move.
        /// </summary>
        private MouseEventData m_DragStartPointEvent;
        private MouseEventData m_LastEvent;
        private bool m_bIsDragging;
        private ControlGroup m_MouseCaptureControlGroup;
        /// <summary>
        /// Between Updates these counters grow only for additions that were new to a set; Update
        /// resets them to the current set sizes.
        /// </summary>
        private int m_TouchedNodesMeasure;
        private int m_TouchedNodesLayout;
        private int m_TouchedNodesBoundingBox;
        /// <summary>
        /// Guards Update against re-entry from queued actions, layout callbacks or frame-tick
        /// handlers.
        /// </summary>
        private bool m_bUpdateRunning;
        private float m_fDeviceWidth;
        private float m_fDeviceHeight;
        private float m_fPointScaleFactor;
        /// <summary>
        /// Nesting depth of SendUpdate calls; ProxyFactory.Send runs only when the depth is back at
        /// zero.
        /// </summary>
        private int m_iProxyFactoryUsages;
        private ShowFrameType m_eShowFrameType;
        private List<Node> m_ShowFrameElementsInternal;
        private bool m_bSuppressLayoutInvalidationTracking;
        #endregion
        #region Constructors
        /// <summary>
        /// In Tool mode the new manager takes the first empty static slot, and a third construction
        /// fills neither slot. In Game mode it replaces s_Instance. It then creates empty tracking
        /// sets and window lists and a RootWindow that is shown and initialised.
        /// </summary>
        private NuiManager()
        {
            if (s_eMode == EMode.Tool)
            {
                if (s_Instance == null)
                {
                    s_Instance = this;
                }
                else if (s_SecondaryInstance == null)
                {
                    s_SecondaryInstance = this;
                }
            }
            else
            {
                s_Instance = this;
            }

            m_InvalidatedMeasureNodes = new HashSet<Node>();
            m_InvalidatedLayoutNodes = new HashSet<Node>();
            m_InvalidatedBoundingBoxNodes = new HashSet<Node>();
            m_ChangedGroupNodes = new HashSet<Node>();

            ShowFrameElements = new List<Node>();
            WindowsStack = new Stack<Window>();
            WindowLayers = new List<int>();
            LayerColors = new Dictionary<int, Vector4>();
            LayerColorsAdditive = new Dictionary<int, Vector4>();

            MouseCaptureControlGroup = null;
            m_FocusedControlGroup = null;
            m_ActiveControl = null;

            ShowFrameType = Magma.NUI.ShowFrameType.SelectedElementAndSubelements;
            m_bRelayoutAll = false;

            m_TempNodes = new Node[16000];

            IsEnabled = true;

            RootWindow = new Window();
            RootWindow.Layouter = new Layout.Canvas();
            RootWindow.DesiredHeight = default(Measure);
            RootWindow.DesiredWidth = default(Measure);
            RootWindow.Show();
            RootWindow.Initialize();
            // HandleEvent marks any bubbling event as consumed at a window with this flag set, so
            // with it true on the root every event bubbling up to the root would count as
            // consumed.
            RootWindow.ConsumeBubbleEvents = false;
            // All three storage prefixes start as the same "DATA:" string and can be replaced
            // through their setters.
            TextureStorageManagerPrefix = "DATA:";
            FontStorageManagerPrefix = "DATA:";
            MeshStorageManagerPrefix = "DATA:";
            ProxyFactory = new ProxyFactory();
            NameCache = new NodeNameCache();
        }

        /// <summary>
        /// Only writes a line to the console when the garbage collector finalizes the manager.
        /// </summary>
        ~NuiManager()
        {
            Console.WriteLine("->> NuiManager Destructor called <<-");
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Setting this recomputes the cached point scale factor, as DeviceWidth and DeviceHeight
        /// also do.
        /// </summary>
        public float HorizontalDPI
        {
            get
            {
                return m_fHorizontalDPI;
            }
            set
            {
                m_fHorizontalDPI = value;
                UpdatePointScaleFactor();
            }
        }

        /// <summary>
        /// Stored only, with no recomputation, because the scale formula uses the horizontal DPI
        /// alone. FireEvent reads it to convert vertical drag movement.
        /// </summary>
        public float VerticalDPI
        {
            get
            {
                return m_fVerticalDPI;
            }
            set
            {
                m_fVerticalDPI = value;
            }
        }

        public float DeviceWidth
        {
            get
            {
                return m_fDeviceWidth;
            }
            set
            {
                m_fDeviceWidth = value;
                UpdatePointScaleFactor();
            }
        }

        public float DeviceHeight
        {
            get
            {
                return m_fDeviceHeight;
            }
            set
            {
                m_fDeviceHeight = value;
                UpdatePointScaleFactor();
            }
        }

        private void UpdatePointScaleFactor()
        {
            m_fPointScaleFactor = GetPointScaleFactor(HorizontalDPI, DeviceWidth, DeviceHeight);
        }

        /// <summary>
        /// Dividing the pixel diagonal by DPI gives the screen size in inches, which maps linearly
        /// as inches × 0.12 + 0.15 with a floor of 0.1. For 1920×1080 at 96 DPI the diagonal is
        /// about 2202.9 pixels, or 22.95 inches, so the factor is about 2.90. A zero-sized device
        /// gives 0.15.
        /// </summary>
        public static float GetPointScaleFactor(float _fHorizontalDPI, float _fDeviceWidth, float _fDeviceHeight)
        {
            double fDeviceDiagonalSize = System.Math.Sqrt(_fDeviceWidth * _fDeviceWidth + _fDeviceHeight * _fDeviceHeight);
            double fDeviceInches = fDeviceDiagonalSize / _fHorizontalDPI;
            return (float)(System.Math.Max(0.1, fDeviceInches * 0.12f + 0.15f));
        }
        
        /// <summary>
        /// Without an override this returns the value last cached by UpdatePointScaleFactor. That
        /// value stays 0 until HorizontalDPI, DeviceWidth or DeviceHeight is assigned, since the
        /// constructor doesn't compute it.
        /// </summary>
        public float PointScaleFactor
        {
            get
            {
                if (m_fPointScaleFactorOverride.HasValue)
                {
                    return m_fPointScaleFactorOverride.Value;
                }
                
                return m_fPointScaleFactor;
            }
        }

        /// <summary>
        /// Update and Draw return at once while this is false; FireEvent does not check it, so
        /// input is still dispatched.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Has to be set before Draw, which calls SetClipRect on it directly.
        /// </summary>
        public IDrawContext DrawContext { get; set; }

        public ITextInput TextInput { get; set; }

        public ShowFrameType ShowFrameType
        {
            set
            {
                m_eShowFrameType = value;
            }
        }

        private List<Node> ShowFrameElements
        {
            set
            {
                m_ShowFrameElementsInternal = value;
            }
        }

        public Window RootWindow { get; set; }

        /// <summary>
        /// Parallel to RootWindow.Children: entry i is the layer of child i. AddWindow and the two
        /// reorder methods keep the list in ascending order and in step with the children.
        /// </summary>
        public List<int> WindowLayers { get; set; }

        /// <summary>
        /// Per-layer multiplicative colours handed to DrawWithLayerColor; SetLayerColor writes this
        /// and the additive map together.
        /// </summary>
        public Dictionary<int, Vector4> LayerColors { get; set; }

        public Dictionary<int, Vector4> LayerColorsAdditive { get; set; }

        /// <summary>
        /// The root's desired size and translation in Count units, used as the top-level rectangle
        /// for a full layout pass.
        /// </summary>
        SyraLin.Math.BoundingRect RootWindowBoundingRect
        {
            get
            {
                return new SyraLin.Math.BoundingRect(RootWindow.DesiredWidth.Value.Count, RootWindow.DesiredHeight.Value.Count);
            }
        }

        SyraLin.Math.Vector2 RootWindowTranslation
        {
            get
            {
                return new SyraLin.Math.Vector2(RootWindow.TranslationX.Count, RootWindow.TranslationY.Count);
            }
        }

        public string MeshStorageManagerPrefix { get; set; }

        public string TextureStorageManagerPrefix { get; set; }

        public string FontStorageManagerPrefix { get; set; }

        public ControlGroup MouseCaptureControlGroup
        {
            get
            {
                return m_MouseCaptureControlGroup;
            }

            // Changing the capture calls OnLostCapture on the old holder and makes the new holder
            // the active control. A ControlGroup that is not a Control, or null, clears the active
            // control instead. Assigning the current value does nothing.
            set
            {
                if (m_MouseCaptureControlGroup != value)
                {
                    if (m_MouseCaptureControlGroup != null)
                    {
                        m_MouseCaptureControlGroup.OnLostCapture();
                    }

                    m_MouseCaptureControlGroup = value;
                    ActiveControl = value as Control;
                }
            }
        }

        public ControlGroup FocusedControlGroup
        {
            get
            {
                return m_FocusedControlGroup;
            }

            // Blur runs on the old group before the field changes and Focus on the new one after,
            // so the property still returns the old group during Blur. Reassigning the same group
            // triggers neither.
            set
            {
                if (m_FocusedControlGroup != value)
                {
                    if (m_FocusedControlGroup != null)
                    {
                        m_FocusedControlGroup.Blur();
                    }

                    m_FocusedControlGroup = value;

                    if (m_FocusedControlGroup != null)
                    {
                        m_FocusedControlGroup.Focus();
                    }
                }
            }
        }

        public Control ActiveControl
        {
            get
            {
                return m_ActiveControl;
            }

            // Deactivate runs on the old control before the swap and Activate on the new one
            // after; reassigning the same control triggers neither.
            set
            {
                if (m_ActiveControl != value)
                {
                    if (m_ActiveControl != null)
                    {
                        m_ActiveControl.Deactivate();
                    }

                    m_ActiveControl = value;

                    if (m_ActiveControl != null)
                    {
                        m_ActiveControl.Activate();
                    }
                }
            }
        }
        
        /// <summary>
        /// Modal windows in the order they were shown; HitTest starts from the one on top.
        /// </summary>
        private Stack<Window> WindowsStack { get; set; }

        /// <summary>
        /// Time of the internal timer, which advances only when Update runs while the manager is
        /// enabled.
        /// </summary>
        internal float Timer
        {
            get
            {
                return m_Timer.Time;
            }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Stale cache entries are handled first, so the lookups below never read names under
        /// groups that changed since the last call.
        /// </summary>
        public List<Node> GetNodes(string path)
        {
            ValidateNameCache();

            // use hierarchy from path
            var charAt = path.LastIndexOf('@');

            Node startNode = null;
            // Without '@' the first '.' splits off the start node. With no '.' either, the whole
            // path names one unique node, and the result holds that node or is empty.
            if (charAt < 0)
            {
                charAt = path.IndexOf('.');
                if (charAt < 0)
                {
                    var nodes = new List<Node>();

                    startNode = GetUniqueNode(path);
                    if (startNode != null)
                    {
                        nodes.Add(startNode);
                    }

                    return nodes;
                }
            }

            string nodeName = path.Substring(0, charAt);
            path = path.Substring(charAt + 1);
            startNode = GetUniqueNode(nodeName);

            // An empty or whitespace remainder after the separator, as in "Main@", returns just
            // the start node, and an unresolved start gives an empty list.
            if (startNode == null || string.IsNullOrWhiteSpace(path))
            {
                var nodes = new List<Node>();
                if (startNode != null)
                {
                    nodes.Add(startNode);
                }
                return nodes;
            }

            return GetNodes(startNode, path);
        }

        /// <summary>
        /// Locks on the manager so cache lookup and cache filling from different threads are not
        /// interleaved. Each path component replaces the current list with every match its nodes
        /// add through Node.GetNodes, so "Panel.Button" yields all Button matches under all Panel
        /// matches. Once the list is empty it stays empty. The result, empty or not, goes to
        /// NameCache under (start, path).
        /// </summary>
        public List<Node> GetNodes(Node start, string path)
        {
            lock (this)
            {
                ValidateNameCache();

                var cachedNodes = NameCache.GetNodes(start, path);
                if (cachedNodes != null)
                {
                    return cachedNodes;
                }

                List<Node> nodes = new List<Node>();
                string[] path_components = path.Split('.');
                nodes.Add(start);

                foreach (string component in path_components)
                {
                    var newNodes = new List<Node>();
                    foreach (var n in nodes)
                    {
                        n.GetNodes(component, newNodes);
                    }
                    nodes = newNodes;
                }

                NameCache.AddNodes(start, path, nodes);

                return nodes;
            }
        }

        /// <summary>
        /// Same component-by-component expansion as GetNodes(Node, string), but it neither reads
        /// nor fills NameCache and takes no lock.
        /// </summary>
        public static List<Node> GetNodesNoCache(Node start, string path)
        {
            List<Node> nodes = new List<Node>();
            string[] path_components = path.Split('.');
            nodes.Add(start);

            foreach (string component in path_components)
            {
                var newNodes = new List<Node>();
                foreach (var n in nodes)
                {
                    n.GetNodes(component, newNodes);
                }
                nodes = newNodes;
            }

            return nodes;
        }
        /// <summary>
        /// Walks up from the parent of _start, never _start itself, and returns the nearest
        /// ancestor that is a T named _sName, or null once it passes the top of the tree.
        /// </summary>
        public static T GetParent<T>(Node _start, string _sName) where T : Node
        {
            Node node = _start;

            do
            {
                node = node.Parent;
            }
            while (node != null && !(node is T && node.Name == _sName));

            return node as T;
        }

        /// <summary>
        /// Nearest strict ancestor of type T, or null if none exists.
        /// </summary>
        public static T GetParent<T>(Node _start) where T : Node
        {
            Node node = _start;

            do
            {
                node = node.Parent;
            }
            while (node != null && !(node is T));

            return node as T;
        }

        /// <summary>
        /// Checks the cache for the whole path first; on a miss it resolves the path element by
        /// element from RootWindow, which caches each resolved prefix.
        /// </summary>
        private Node GetUniqueNode(string path)
        {
            Node uniqueNode;
            if (NameCache.GetUniqueNode(path, out uniqueNode))
            {
                return uniqueNode;
            }
            return GetUniqueNode(RootWindow, path, null);
        }

        /// <summary>
        /// Resolves one dotted element per recursion by searching the descendants of start level by
        /// level, expanding only Group nodes. It takes the first node in child order, on the
        /// shallowest level, whose name matches. start itself is never a candidate. pathToStart
        /// holds the resolved prefix and forms the cache key, so "Main.OK" caches "Main" and then
        /// "Main.OK".
        /// </summary>
        private Node GetUniqueNode(Node start, string pathFromStart, string pathToStart)
        {
            var nodes = new List<Node> { start };
            var newNodes = new List<Node>();

            string firstPathElement = pathFromStart;
            string remainingPath = null;
            int charAt = pathFromStart.IndexOf('.');

            if (charAt >= 0)
            {
                firstPathElement = pathFromStart.Substring(0, charAt);
                remainingPath = pathFromStart.Substring(charAt + 1);
            }

            string inclElement = firstPathElement;
            if (pathToStart != null)
            {
                inclElement = pathToStart + "." + firstPathElement;
            }

            Node foundNode = null;
            // A cache hit for this prefix skips the search and continues with the rest of the path
            // from the cached node.
            if (NameCache.GetUniqueNode(inclElement, out foundNode))
            {
                if (remainingPath != null)
                {
                    return GetUniqueNode(foundNode, remainingPath, inclElement);
                }
                else
                {
                    return foundNode;
                }
            }

            // Version for/while loop
            foundNode = null;
            // nodes holds the level being searched and newNodes collects the next one; the swap at
            // the end reuses both lists instead of allocating new ones.
            while (nodes.Count > 0)
            {
                foreach (Node child in nodes)
                {
                    var childGroup = child as Group;
                    if (childGroup != null)
                    {
                        foreach (Node groupChild in childGroup.Children)
                        {
                            if (groupChild.Name == firstPathElement)
                            {
                                foundNode = groupChild;
                                break;
                            }

                            // Non-matching children become candidates for the next level. The
                            // break after a match leaves the group's later children unqueued, and
                            // the return that follows ends the search anyway.
                            newNodes.Add(groupChild);
                        }
                    }
                    if (foundNode != null)
                    {
                        NameCache.AddUniqueNode(inclElement, foundNode);
                        if (remainingPath != null)
                        {
                            return GetUniqueNode(foundNode, remainingPath, inclElement);
                        }
                        else
                        {
                            return foundNode;
                        }
                    }
                }

                var tmp = nodes;
                nodes = newNodes;
                newNodes = tmp;
                newNodes.Clear();
            }
            
            // A miss is recorded as a null entry for this prefix before returning null.
            NameCache.AddUniqueNode(inclElement, null);
            return null;
        }

        /// <summary>
        /// Only records the group. The cache is cleaned lazily by ValidateNameCache on the next
        /// path lookup, so changes between lookups cost nothing here.
        /// </summary>
        internal void OnChildrenChanged(Group nodeGroup)
        {
            m_ChangedGroupNodes.Add(nodeGroup);
        }

        /// <summary>
        /// Runs at the start of each path lookup, so entries under groups whose children changed
        /// are handed to RemoveUniqueNodes before anything reads the cache.
        /// </summary>
        private void ValidateNameCache()
        {
            if (m_ChangedGroupNodes.Count <= 0)
            {
                return;
            }

            NameCache.RemoveUniqueNodes(m_ChangedGroupNodes);
            m_ChangedGroupNodes.Clear();
        }

        public List<T> GetNodes<T>() where T : Node
        {
            // Returns every T in the tree under RootWindow, including RootWindow itself if it is a
            // T.
            return GetNodes<T>(RootWindow );
        }

        /// <summary>
        /// Depth-first and pre-order: the node itself, then the content children of a Reference,
        /// then the children of a Group. With deep false a matching node ends its branch, but
        /// non-matching nodes are still searched, so the result is the outermost T on each branch.
        /// </summary>
        public List<T> GetNodes<T>(Node _node, bool deep = true) where T : Node
        {
            var ret = new List<T>();

            if (_node is T)
            {
                ret.Add(_node as T);
                if (!deep)
                {
                    return ret;
                }
            }

            if (_node is Reference)
            {
                var reference = (Reference)_node;
                foreach (var child in reference.ContentChildren)
                {
                    ret.AddRange(GetNodes<T>(child, deep));
                }
            }

            if (_node is Group)
            {
                foreach (Node child in (_node as Group).Children)
                {
                    ret.AddRange(GetNodes<T>(child, deep));
                }
            }

            return ret;
        }

        /// <summary>
        /// The node a proxy path names (the first one found), or null.
        /// </summary>
        public Node GetProxy(string path)
        {
            // Takes only the first of possibly several matches, so with several matches the first
            // in GetNodes order wins.
            var nodes = GetNodes(path);
            return nodes.Count > 0 ? nodes[0] : null;
        }

        /// <summary>
        /// Joins names from the top down with '.', skipping unnamed nodes. An unnamed root over
        /// Main over an unnamed group over OK gives "Main.OK".
        /// </summary>
        public string GetNodePath(Node node)
        {
            var pathComponents = new List<string>(2);
            while (node != null)
            {
                if (!string.IsNullOrEmpty(node.Name))
                {
                    pathComponents.Insert(0, node.Name);
                }
                node = node.Parent;
            }
            return String.Join(".", pathComponents);
        }

        /// <summary>
        /// Applies the same data to every node the path matches; an unmatched path does nothing.
        /// </summary>
        public void SetNodeData(string path, NodeData data)
        {
            var nodes = GetNodes(path);
            foreach (Node node in nodes)
            {
                node.SetData(data);
            }
        }

        /// <summary>
        /// A modal show first clears capture, focus and the active control, then pushes the window
        /// onto WindowsStack once, so hit testing starts from it. A non-modal show leaves the stack
        /// alone, even if the window is already on it, but still sets IsModal to false.
        /// </summary>
        public void ShowWindow(Window windowNode, bool isModal)
        {
            if (windowNode == null)
            {
                return;
            }

            if (isModal)
            {
                ClearEventControls();

                if (!WindowsStack.Contains(windowNode))
                {
                    WindowsStack.Push(windowNode);
                }
            }

            windowNode.IsModal = isModal;

            windowNode.Show();
        }

        /// <summary>
        /// Moves the first root child named _path to the start of the run of children in its layer,
        /// keeping WindowLayers in step. Example: with layers [0,1,1,1,2] and the window at index
        /// 3, removal leaves [0,1,1,2]. The backward walk stops at index 0 (layer 0), so the window
        /// goes back in at index 1. An unknown name does nothing.
        /// </summary>
        public void SendToBackWindow(string _path)
        {
            int i = 0;
            for (; i < RootWindow.Children.Length; i++)
            {
                if (RootWindow.Children[i].Name == _path)
                {
                    break;
                }
            }

            if (i >= RootWindow.Children.Length)
            {
                return;
            }

            int layer = WindowLayers[i];
            var element = RootWindow.Children[i];

            WindowLayers.RemoveAt(i);
            RootWindow.ChildRemoveAt(i);

            // The walk starts at the slot before the removed one and moves back while the layer
            // matches; the i++ after it lands on the first slot of the run, or on 0.
            i--;
            for (; i >= 0; i--)
            {
                if (layer != WindowLayers[i])
                {
                    break;
                }
            }
            i++;

            RootWindow.ChildInsert(i, element);
            WindowLayers.Insert(i, layer);
        }

        /// <summary>
        /// Moves the named window to the end of its layer's run. With layers [0,1,1,1,2] and the
        /// window at index 1, removal leaves [0,1,1,2]. The walk passes the two remaining layer-1
        /// entries and stops at index 3, where the window is reinserted.
        /// </summary>
        public void BringToFrontWindow(string _path)
        {
            int i = 0;
            for (; i < RootWindow.Children.Length; i++)
            {
                if (RootWindow.Children[i].Name == _path)
                {
                    break;
                }
            }

            if (i >= RootWindow.Children.Length)
            {
                return;
            }

            int layer = WindowLayers[i];
            var element = RootWindow.Children[i];

            WindowLayers.RemoveAt(i);
            RootWindow.ChildRemoveAt(i);

            // After removal, i already points at the element that followed the window, so the
            // forward walk starts there.
            for (; i < RootWindow.Children.Length; i++)
            {
                if (layer != WindowLayers[i])
                {
                    break;
                }
            }

            RootWindow.ChildInsert(i, element);
            WindowLayers.Insert(i, layer);
        }

        /// <summary>
        /// Only the enqueue happens now, under the queue lock, so this can be called from other
        /// threads. The show runs during the next Update on the thread that calls Update.
        /// </summary>
        public void ShowWindowDeferred(Window windowNode, bool isModal)
        {
            EnqueueAction(() => ShowWindow(windowNode, isModal));
        }

        /// <summary>
        /// Hiding a window that is on WindowsStack also pops every entry above it. With A, B, C and
        /// C on top, hiding B pops C and B and leaves A, but only B is hidden. That case clears all
        /// capture, focus and active state; hiding an unstacked window clears only those inside it.
        /// </summary>
        public void HideWindow(Window windowNode)
        {
            if (windowNode == null)
            {
                return;
            }

            if (WindowsStack.Contains(windowNode))
            {
                ClearEventControls();

                while (WindowsStack.Contains(windowNode))
                {
                    WindowsStack.Pop();
                }
            }
            else
            {
                ClearEventControlChildrenOfWindow(windowNode);
            }

            windowNode.Hide();
        }

        /// <summary>
        /// Queued like ShowWindowDeferred and run by the next Update.
        /// </summary>
        public void HideWindowDeferred(Window windowNode)
        {
            EnqueueAction(() => HideWindow(windowNode));
        }

        /// <summary>
        /// Inserts before the first child whose layer is greater, so the window lands after every
        /// existing window of equal or lower layer. Example: layers [0,0,1,2] with _iLayer 1 give i
        /// = 3 and [0,0,1,1,2]. A layer higher than all others appends.
        /// </summary>
        public void AddWindow(Window _window, int _iLayer)
        {
            if (RootWindow.Children.Length <= 0)
            {
                RootWindow.ChildAdd(_window);
                WindowLayers.Add(_iLayer);
            }
            else
            {
                int i = 0;
                for (; i < RootWindow.Children.Length; i++)
                {
                    if (WindowLayers[i] > _iLayer)
                    {
                        break;
                    }
                }

                RootWindow.ChildInsert(i, _window);
                WindowLayers.Insert(i, _iLayer);
            }
        }

        /// <summary>
        /// Removes the window from the root children and WindowLayers if it is there, then disposes
        /// it either way. WindowsStack is not touched, so a modal window stays on it unless
        /// HideWindow ran first.
        /// </summary>
        public void DestroyWindow(Window windowNode)
        {
            int index;
            if ((index = Array.IndexOf(RootWindow.Children, windowNode)) >= 0)
            {
                WindowLayers.RemoveAt(index);
                RootWindow.ChildRemoveAt(index);
            }

            windowNode.Dispose();
        }

        /// <summary>
        /// Overwrites or adds both colour entries for the layer in one call.
        /// </summary>
        public void SetLayerColor(int _iLayer, Vector4 _Color, Vector4 _CollorAdditive)
        {
            LayerColors[_iLayer] = _Color;
            LayerColorsAdditive[_iLayer] = _CollorAdditive;
        }

        /// <summary>
        /// Locks the queue so other threads can enqueue while Update takes its snapshot.
        /// </summary>
        internal void EnqueueAction(Action _action)
        {
            lock (m_ActionQueue)
            {
                m_ActionQueue.Enqueue(_action);
            }
        }

        /// <summary>
        /// Clears only the capture, focus and active control that sit strictly below the window;
        /// the window itself never matches because IsNodeParentOf skips the child node itself.
        /// </summary>
        private void ClearEventControlChildrenOfWindow(Window window)
        {
            if (MouseCaptureControlGroup != null && IsNodeParentOf(window, MouseCaptureControlGroup))
            {
                MouseCaptureControlGroup = null;
            }

            if (FocusedControlGroup != null && IsNodeParentOf(window, FocusedControlGroup))
            {
                FocusedControlGroup = null;
            }

            if (ActiveControl != null && IsNodeParentOf(window, ActiveControl))
            {
                ActiveControl = null;
            }
        }

        /// <summary>
        /// Setting the capture to null already resets ActiveControl through the capture setter when
        /// a capture existed. The checks after it cover the case where there was none.
        /// </summary>
        private void ClearEventControls()
        {
            MouseCaptureControlGroup = null;
            if (FocusedControlGroup != null)
            {
                FocusedControlGroup = null;
            }
            if (ActiveControl != null)
            {
                ActiveControl = null;
            }
        }

        /// <summary>
        /// Pass events to "User interface"
        /// </summary>
        /// <param name="eventType">Event type.</param>
        /// <param name="data">Event data.</param>
        public bool FireEvent(EventType eventType, object data)
        {
            bool eventConsumed = false;

            // Only mouse and touch events carry a position, and for them data has to be a
            // MouseEventData.
            if (EventTypeHelper.IsMouseEvent(eventType) || EventTypeHelper.IsTouchEvent(eventType))
            {
                m_LastEvent = (MouseEventData)data;

                // Hit test with all controls
                Node hitNode = HitTest(new Vector2(m_LastEvent.X, m_LastEvent.Y));

                // Nearest ControlGroup at or above the hit node, stopping at its window; null when
                // nothing was hit.
                var hitNodeControlGroup = GetFirstParentControlGroupFromNode(hitNode);
                var nodeWindow = hitNode == null ? null : hitNode.GetParentWindow();
                if ( nodeWindow != null )
                {
                    // Input over a closing or closed window is dropped. A running drag gets
                    // EndDrag, the drag state resets, and false is returned without dispatching
                    // the event.
                    if (nodeWindow.IsClosing() || nodeWindow.IsClosed())
                    {
                        if (EventTypeHelper.IsInputEvent(eventType))
                        {
                            if (m_bIsDragging && m_DraggedNode != null)
                            {
                                FireEvent(m_DraggedNode, EventType.EndDrag, EventPropagation.Bubble, data, hitNode);
                            }

                            m_DraggedNode = null;
                            m_bIsDragging = false;

                            return eventConsumed;
                        }
                    }
                }

                // Focus events
                if (EventTypeHelper.IsFocusStateEvent(eventType))
                {
                    // Focus-state events move focus to the hit control group, or clear it when the
                    // hit lies outside any group.
                    FocusedControlGroup = hitNodeControlGroup;
                }

                // Active events
                if (MouseCaptureControlGroup == null)
                {
                    // With no capture, the active control follows the hit only for active-state
                    // events, and every other mouse or touch event clears it. With a capture, the
                    // active control stays as the capture setter left it.
                    if (hitNodeControlGroup is Control && EventTypeHelper.IsActiveStateEvent(eventType) && hitNodeControlGroup != null)
                    {
                        ActiveControl = hitNodeControlGroup as Control;
                    }
                    else
                    {
                        ActiveControl = null;
                    }
                }

                // Pass event to control which has captured mouse.
                if (MouseCaptureControlGroup != null)
                {
                    // A capture receives every mouse and touch event even when the pointer is over
                    // another node; the hit node still goes in as the target.
                    eventConsumed |= FireEvent(MouseCaptureControlGroup, eventType, EventPropagation.Bubble, data, hitNode);
                }
                else if (hitNode != null)
                {
                    eventConsumed |= FireEvent(hitNode, eventType, EventPropagation.Bubble, data, hitNode);
                }

                // Drag 'n' Drop
                if (m_bIsDragging && m_DraggedNode != null)
                {
                    // Release, touch end and cancel close the drag with EndDrag. Moves send
                    // Dragged to the dragged node, or to the capture that replaced it when the
                    // drag began.
                    switch (eventType)
                    {
                        case EventType.MouseButtonUp:
                        case EventType.TouchEnd:
                        case EventType.TouchCancel:
                            FireEvent(m_DraggedNode, EventType.EndDrag, EventPropagation.Bubble, data, hitNode);
                            m_DraggedNode = null;
                            m_bIsDragging = false;
                            break;
                        default:
                            if (eventType == EventType.MouseMove || eventType == EventType.TouchMove)
                            {
                                FireEvent(m_DraggedNode, EventType.Dragged, EventPropagation.Bubble, data, hitNode);
                            }
                            break;
                    }
                }
                else if (m_DraggedNode != null)
                {
                    // A release before the threshold is crossed just drops the pending drag.
                    switch (eventType)
                    {
                        case EventType.MouseButtonUp:
                        case EventType.TouchEnd:
                        case EventType.TouchCancel:
                            m_DraggedNode = null;
                            break;
                        default:
                            if (eventType == EventType.MouseMove || eventType == EventType.TouchMove)
                            {
                                // Movement is divided by the point-to-pixel factor of each axis'
                                // DPI, and the squared distance must exceed 30. Moves of 4 and 4
                                // give 32 and start a drag; 3 and 4 give 25 and don't.
                                float fDiffX = (m_LastEvent.X - m_DragStartPointEvent.X) / Layout.Layouter.GetPointToPixelFactor(HorizontalDPI);
                                float fDiffY = (m_LastEvent.Y - m_DragStartPointEvent.Y) / Layout.Layouter.GetPointToPixelFactor(VerticalDPI);

                                if (fDiffX * fDiffX + fDiffY * fDiffY > 30.0f)
                                {
                                    m_bIsDragging = true;

                                    // Use capture target of drag only if the node is a child of the captured node
                                    if (MouseCaptureControlGroup != null && IsNodeParentOf(MouseCaptureControlGroup, m_DraggedNode))
                                    {
                                        // BeginDrag and every later drag event then go to the
                                        // capture instead of the child that was pressed.
                                        m_DraggedNode = MouseCaptureControlGroup;
                                    }

                                    // Dragged follows BeginDrag at once, so the move that crossed
                                    // the threshold is also delivered as movement.
                                    FireEvent(m_DraggedNode, EventType.BeginDrag, EventPropagation.Bubble, data, hitNode);
                                    FireEvent(m_DraggedNode, EventType.Dragged, EventPropagation.Bubble, data, hitNode);
                                }
                            }
                            break;
                    }
                }
                else if (eventType == EventType.MouseButtonDown || eventType == EventType.TouchStart)
                {
                    // The candidate is recorded after the press itself was dispatched. A press
                    // that hits nothing stores null and so leaves the state idle.
                    m_DraggedNode = hitNode;
                    m_DragStartPointEvent = m_LastEvent;
                }
            }
            else if (eventType == EventType.KeyDown || eventType == EventType.KeyUp)
            {
                // Key events go only to the focused group and bubble from there; without focus
                // they are dropped and false is returned.
                if (FocusedControlGroup != null)
                {
                    eventConsumed |= FireEvent(FocusedControlGroup, eventType, EventPropagation.Bubble, data);
                }
            }

            return eventConsumed;
        }

        /// <summary>
        /// Builds the EventProperties record once, with source details and optional target details,
        /// and every node on the propagation path receives that same record. Sound handling starts
        /// enabled.
        /// </summary>
        internal bool FireEvent(Node source, EventType eventType, EventPropagation propagation, object data = null, Node target = null)
        {
            var eventProperties = new EventProperties
            {
                EventType = eventType,
                SourceName = source.Name,
                SourcePath = GetNodePath(source),
                SourceTemplateName = source.TemplateName,
                SourceType = source.Type,
                SourceTag = source.Tag,
                Data = data
            };

            if (target != null)
            {
                eventProperties.TargetName = target.Name;
                eventProperties.TargetPath = GetNodePath(target);
                eventProperties.TargetTemplateName = target.TemplateName;
                eventProperties.TargetType = target.Type;
                eventProperties.TargetTag = target.Tag;
            }

            return FireEvent(source, propagation, eventProperties, true);
        }

        /// <summary>
        /// Takes the target name, path, template name and type from an existing record; the source
        /// and target tags are not set in this variant.
        /// </summary>
        internal bool FireEvent(Node source, EventType eventType, EventPropagation propagation, object data, EventProperties targetProperties)   
        {
            var eventProperties = new EventProperties
            {
                EventType = eventType,
                SourceName = source.Name,
                SourcePath = GetNodePath(source),
                SourceTemplateName = source.TemplateName,
                SourceType = source.Type,
                Data = data,
                TargetName = targetProperties.TargetName,
                TargetPath = targetProperties.TargetPath,
                TargetTemplateName = targetProperties.TargetTemplateName,
                TargetType = targetProperties.TargetType
            };

            return FireEvent(source, propagation, eventProperties, true);
        }

        /// <summary>
        /// A null node ends the recursion, which is how bubbling stops above the top node. Once a
        /// node claims the sound, _bHandleSound is false for every later node on that path. A
        /// consumed event stops here. Otherwise Bubble goes to the parent, Tunnel visits every
        /// child even after one consumes, and Both bubbles from the parent and tunnels into the
        /// children without revisiting this node.
        /// </summary>
        private bool FireEvent(Node node, EventPropagation propagation, EventProperties eventProperties, bool _bHandleSound)
        {
            bool eventConsumed = false;
            if (node != null)
            {
                if (_bHandleSound)
                {
                    _bHandleSound = !HandleSound(node, eventProperties);
                }

                eventConsumed |= HandleEvent(node, eventProperties, propagation);

                if (!eventConsumed)
                {
                    switch (propagation)
                    {
                        case EventPropagation.Bubble:
                            eventConsumed |= FireEvent(node.Parent, propagation, eventProperties, _bHandleSound);
                            break;
                        case EventPropagation.Tunnel:
                            {
                                if (node is Group)
                                {
                                    foreach (Node child in (node as Group).Children)
                                    {
                                        eventConsumed |= FireEvent(child, propagation, eventProperties, _bHandleSound);
                                    }
                                }
                                break;
                            }
                        case EventPropagation.Both:
                            eventConsumed |= FireEvent(node.Parent, EventPropagation.Bubble, eventProperties, _bHandleSound);
                            if (node is Group)
                            {
                                foreach (Node child in (node as Group).Children)
                                {
                                    eventConsumed |= FireEvent(child, EventPropagation.Tunnel, eventProperties, _bHandleSound);
                                }
                            }
                            break;
                    }
                }
            }
            return eventConsumed;
        }

        /// <summary>
        /// A Window first runs its own handler for the event type, and that counts as consumed; a
        /// null entry is removed so later lookups miss. A window with ConsumeBubbleEvents consumes
        /// every bubbling event, handled or not. The node's own HandleEvent runs in all cases and
        /// can consume as well.
        /// </summary>
        private bool HandleEvent(Node node, EventProperties eventProperties, EventPropagation propagation)
        {
            bool eventConsumed = false;

            var window = node as Window;
            if (window != null)
            {
                NuiEventHandler eventHandler;
                if (window.EventHandlers.TryGetValue(eventProperties.EventType, out eventHandler))
                {
                    if (eventHandler != null)
                    {
                        eventHandler(eventProperties);
                        eventConsumed = true;
                    }
                    else
                    {
                        window.EventHandlers.Remove(eventProperties.EventType);
                    }
                }

                if (window.ConsumeBubbleEvents && propagation == EventPropagation.Bubble)
                {
                    eventConsumed = true;
                }
            }

            eventConsumed |= node.HandleEvent(eventProperties);

            return eventConsumed;
        }

        /// <summary>
        /// Returns true whenever the node claims the event's sound, even with no id or no
        /// OnPlaySound subscriber. That true is what stops later nodes on the path from playing a
        /// sound.
        /// </summary>
        private bool HandleSound(Node _node, EventProperties _eventProperties)
        {
            string sSound = null;
            if (_node.HandleSound(_eventProperties, out sSound))
            {
                if (sSound != null && OnPlaySound != null)
                {
                    OnPlaySound(sSound);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Without a subscriber the callback is never invoked, so callers waiting on it get no
        /// answer.
        /// </summary>
        public void RequestSoundLoad(string _sSound, Action<bool> _callback)
        {
            if (OnSoundLoadRequest != null)
            {
                OnSoundLoadRequest(_sSound, _callback);
            }
        }

        /// <summary>
        /// Defaults to the top modal window, so nothing outside it can be hit, and otherwise to
        /// RootWindow. The start node's parent supplies its animated screen-to-node matrix,
        /// identity for a parentless start, and the matrix is passed by ref into Node.HitTest.
        /// </summary>
        public Node HitTest(SyraLin.Math.Vector2 mouse, Node startNode = null)
        {
            if (startNode == null)
            {
                startNode = RootWindow;
                if (WindowsStack.Count > 0)
                {
                    startNode = WindowsStack.Peek();
                }
            }

            if (startNode != null)
            {
                Matrix3x2 startToScreenMatrix = startNode.Parent == null ? Matrix3x2.Identity : startNode.Parent.GetScreenToNodeMatrixAnimated();
                Node hitNode = startNode.HitTest(mouse, ref startToScreenMatrix);
                return hitNode;
            }

            return null;
        }

        /// <summary>
        /// Returns the node itself if it is a ControlGroup and otherwise recurses to the parent.
        /// Reaching a Window or null gives null, so no group above a window is ever returned.
        /// </summary>
        public ControlGroup GetFirstParentControlGroupFromNode(Node node)
        {
            ControlGroup control = null;
            if (node != null && !(node is Window))
            {
                if (node is ControlGroup)
                {
                    control = node as ControlGroup;
                }
                else
                {
                    control = GetFirstParentControlGroupFromNode(node.Parent);
                }
            }
            return control;
        }

        /// <summary>
        /// Strict ancestry: the walk starts at the child's parent, so a node is never its own
        /// parent, and null on either side gives false.
        /// </summary>
        internal bool IsNodeParentOf(Node potentialParent, Node potentialChild)
        {
            if (potentialParent == null || potentialChild == null)
            {
                return false;
            }

            potentialChild = potentialChild.Parent;
            while (potentialChild != null)
            {
                if (potentialParent == potentialChild)
                {
                    return true;
                }

                potentialChild = potentialChild.Parent;
            }

            return false;
        }

        /// <summary>
        /// True if any strict ancestor is in the set, or if the topmost ancestor reached is not
        /// RootWindow, meaning the node is not attached under the root. RootWindow itself gives
        /// false, and any other parentless node gives true.
        /// </summary>
        internal bool IsAnyNodeParentOfOrDetachedFromRootWindow(HashSet<Node> potentialParents, Node potentialChild)
        {
            if (potentialParents == null || potentialChild == null)
            {
                return false;
            }

            while (potentialChild.Parent != null)
            {
                potentialChild = potentialChild.Parent;

                if (potentialParents.Contains(potentialChild))
                {
                    return true;
                }
            }

            return potentialChild != RootWindow;
        }

        /// <summary>
        /// Post-order over the whole subtree, so children are measured before their parents. Each
        /// node gets LayoutValidateMeasure(true), where the partial pass passes false.
        /// </summary>
        private void LayoutMeasureUpdateAll(Node _node)
        {
            Group group = _node as Group;
            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    LayoutMeasureUpdateAll(child);
                }
            }

            _node.LayoutValidateMeasure(true);
        }

        /// <summary>
        /// Partial post-order pass: it descends only into children still in the measure set, then
        /// validates the node. Update's loop ends only once validation has removed the nodes from
        /// the set.
        /// </summary>
        private void LayoutMeasureUpdate(Node _node)
        {
            Group group = _node as Group;

            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    if (m_InvalidatedMeasureNodes.Contains(child))
                    {
                        LayoutMeasureUpdate(child);
                    }
                }
            }

            _node.LayoutValidateMeasure(false);
        }

        private void LayoutUpdateAll()
        {
            // Lays out the entire tree from the root's desired size and translation.
            RootWindow.LayoutUpdate(RootWindowBoundingRect, RootWindowTranslation, true);
        }

        /// <summary>
        /// Post-order over the whole subtree with LayoutValidateBoundingBox(true), so child boxes
        /// are validated before their parent's.
        /// </summary>
        private void LayoutBoundingBoxUpdateAll(Node _node)
        {
            Group group = _node as Group;
            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    LayoutBoundingBoxUpdateAll(child);
                }
            }

            _node.LayoutValidateBoundingBox(true);
        }

        /// <summary>
        /// Like LayoutMeasureUpdate, but for bounding boxes: it descends only into children still
        /// in the bounding-box set, then validates the node.
        /// </summary>
        private void LayoutBoundingBoxUpdate(Node _node)
        {
            Group group = _node as Group;
            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    if (m_InvalidatedBoundingBoxNodes.Contains(child))
                    {
                        LayoutBoundingBoxUpdate(child);
                    }
                }
            }

            _node.LayoutValidateBoundingBox(false);
        }

        public void LayoutForceFullUpdate()
        {
            // Only flags the request; the work happens during the next Update that gets past its
            // guards.
            m_bRelayoutAll = true;
        }

        /// <summary>
        /// While this is true, the three On...Invalidated callbacks ignore invalidations, but the
        /// On...Updated removals still run.
        /// </summary>
        public bool SuppressLayoutInvalidationTracking
        {
            get
            {
                return m_bSuppressLayoutInvalidationTracking;
            }
        }

        public void OnEventFocusLost()
        {
            // Sends a TouchCancel with the last pointer event, which ends a running drag or drops
            // a pending one through FireEvent's drag handling.
            FireEvent(EventType.TouchCancel, m_LastEvent);
        }

        public void Draw()
        {
            if (!IsEnabled)
            {
                return;
            }
            
            // The clip rectangle reaches one unit past the root on every side: for a 1920×1080
            // root it spans (-1,-1) to (1921,1081).
            var renderBoundingRect = new SyraLin.Math.BoundingRect(new Vector2(-1, -1), new Vector2(RootWindow.DesiredWidth.Value.Count + 1, RootWindow.DesiredHeight.Value.Count + 1));
            DrawContext.SetClipRect(Matrix3x2.Identity, renderBoundingRect);

            // Drawing starts from identity transforms, a multiplicative colour of one and an
            // additive colour of zero, and per-layer colours are applied through WindowLayers.
            RootWindow.DrawWithLayerColor(Matrix3x2.Identity, Vector4.One, Vector4.Zero, WindowLayers, LayerColors, LayerColorsAdditive, Matrix3x2.Identity, Matrix3x2.Identity, renderBoundingRect, DrawContext);
        }

        /// <summary>
        /// Raised with a null sender at the end of each Update that gets past the re-entry guard,
        /// and whenever FireFrameTick is called directly.
        /// </summary>
        internal event EventHandler OnFrameTick;

        public void FireFrameTick()
        {
            if (OnFrameTick != null)
            {
                OnFrameTick(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds the node once, and the counter counts only additions that were new. In Tool mode,
        /// calls made while the current thread's instance is the secondary are ignored.
        /// </summary>
        public void OnMeasureInvalidated(Node node)
        {
            if (SuppressLayoutInvalidationTracking || (s_eMode == EMode.Tool && Instance == s_SecondaryInstance))
            {
                return;
            }

            lock (m_InvalidatedMeasureNodes)
            {
                if (m_InvalidatedMeasureNodes.Add(node))
                {
                    m_TouchedNodesMeasure++;
                }
            }
        }

        /// <summary>
        /// The removal runs even while SuppressLayoutInvalidationTracking is set, so validation can
        /// always shrink the set.
        /// </summary>
        public void OnMeasureUpdated(Node node)
        {
            if (s_eMode == EMode.Tool && Instance == s_SecondaryInstance)
            {
                return;
            }

            lock (m_InvalidatedMeasureNodes)
            {
                m_InvalidatedMeasureNodes.Remove(node);
            }
        }

        public void OnLayoutInvalidated(Node node)
        {
            if (SuppressLayoutInvalidationTracking || (s_eMode == EMode.Tool && Instance == s_SecondaryInstance))
            {
                return;
            }

            // The layout and bounding-box sets share the measure set's lock, so the one lock
            // Update takes covers all three.
            lock (m_InvalidatedMeasureNodes)
            {
                if (m_InvalidatedLayoutNodes.Add(node))
                {
                    m_TouchedNodesLayout++;
                }
            }
        }

        public void OnLayoutUpdated(Node node)
        {
            if (s_eMode == EMode.Tool && Instance == s_SecondaryInstance)
            {
                return;
            }

            lock (m_InvalidatedMeasureNodes)
            {
                m_InvalidatedLayoutNodes.Remove(node);
            }
        }

        public void OnBoundingBoxInvalidated(Node node)
        {
            if (SuppressLayoutInvalidationTracking || (s_eMode == EMode.Tool && Instance == s_SecondaryInstance))
            {
                return;
            }

            lock (m_InvalidatedMeasureNodes)
            {
                if (m_InvalidatedBoundingBoxNodes.Add(node))
                {
                    m_TouchedNodesBoundingBox++;
                }
            }
        }

        public void OnBoundingBoxUpdated(Node node)
        {
            if (s_eMode == EMode.Tool && Instance == s_SecondaryInstance)
            {
                return;
            }

            lock (m_InvalidatedMeasureNodes)
            {
                m_InvalidatedBoundingBoxNodes.Remove(node);
            }
        }

        /// <summary>
        /// The timer steps even when a re-entrant call is then rejected. After the guard, Update
        /// runs queued actions, revalidates invalidated nodes under the shared lock and raises the
        /// frame tick. The running flag is cleared only at the very end.
        /// </summary>
        public void Update()
        {
            if (!IsEnabled)
            {
                return;
            }
            
            m_Timer.Step();

            if (m_bUpdateRunning)
            {
                return;
            }

            m_bUpdateRunning = true;

            if (m_ActionQueue.Count > 0)
            {
                List<Action> queuedActions;

                // The queue is copied and cleared under the lock and then run outside it, so
                // actions that enqueue more only add to the next Update's batch.
                lock (m_ActionQueue)
                {
                    queuedActions = m_ActionQueue.ToList();
                    m_ActionQueue.Clear();
                }

                foreach (var action in queuedActions)
                {
                    action();
                }
            }

            lock (m_InvalidatedMeasureNodes)
            {
                // The full pass clears each set right before rebuilding that stage for the whole
                // tree, so invalidations raised by later stages remain for the partial loops
                // below.
                if (m_bRelayoutAll)
                {
                    m_InvalidatedMeasureNodes.Clear();
                    LayoutMeasureUpdateAll(RootWindow);
                    m_InvalidatedLayoutNodes.Clear();
                    LayoutUpdateAll();
                    m_InvalidatedBoundingBoxNodes.Clear();
                    LayoutBoundingBoxUpdateAll(RootWindow);
                    m_bRelayoutAll = false;

                    // Shrink HashSets after full layout update because it probably contains a lot of previous but unneeded (empty) buckets
                    m_InvalidatedMeasureNodes.TrimExcess();
                    // The measure set is trimmed in place, which keeps the object every
                    // invalidation callback locks on the same. The layout and bounding-box sets
                    // are rebuilt by copying.
                    m_InvalidatedLayoutNodes = new HashSet<Node>(m_InvalidatedLayoutNodes);
                    m_InvalidatedBoundingBoxNodes = new HashSet<Node>(m_InvalidatedBoundingBoxNodes);

                    // Discard nodes which are children of a node which will be updated anyway
                    foreach (var node in m_InvalidatedLayoutNodes)
                    {
                        node.InvalidateLayout(false, true);
                    }
                }

                // Counters restart from the current set sizes, so between Updates they count the
                // backlog plus new additions.
                m_TouchedNodesMeasure = m_InvalidatedMeasureNodes.Count;
                m_TouchedNodesLayout = m_InvalidatedLayoutNodes.Count;
                m_TouchedNodesBoundingBox = m_InvalidatedBoundingBoxNodes.Count;

                // More than 1000 entries, seen here or in either round, marks a set for shrinking
                // after this Update.
                bool hasLargeMeasureNodes = m_InvalidatedMeasureNodes.Count > 1000;
                bool hasLargeLayoutNodes = m_InvalidatedLayoutNodes.Count > 1000;
                // Two measure-then-layout rounds process measure invalidations raised by the first
                // layout round before bounding boxes. Measure invalidations raised by the second
                // layout round wait for the next Update.
                for (int layoutLoopCount = 0; layoutLoopCount < 2; layoutLoopCount++)
                {
                    hasLargeMeasureNodes = hasLargeMeasureNodes || m_InvalidatedMeasureNodes.Count > 1000;
                    while (m_InvalidatedMeasureNodes.Count > 0)
                    {
                        // copy to buffer
                        int count = System.Math.Min(m_InvalidatedMeasureNodes.Count, m_TempNodes.Length);
                        // CopyTo with a count copies the first count elements in set order. The
                        // while loop repeats until validation has emptied the set, which also
                        // covers sets larger than the 16000-slot buffer.
                        m_InvalidatedMeasureNodes.CopyTo(m_TempNodes, 0, count);
                        for (int i = 0; i < count; i++)
                        {
                            var node = m_TempNodes[i];
                            // A node copied into the buffer may already have been validated as a
                            // side effect of an earlier one in the same batch, since a parent's
                            // pass descends into invalidated children, hence the check.
                            if (m_InvalidatedMeasureNodes.Contains(node))
                            {
                                LayoutMeasureUpdate(node);
                            }
                        }
                    }

                    hasLargeLayoutNodes = hasLargeLayoutNodes || m_InvalidatedLayoutNodes.Count > 1000;
                    while (m_InvalidatedLayoutNodes.Count > 0)
                    {
                        // copy to buffer
                        int count = System.Math.Min(m_InvalidatedLayoutNodes.Count, m_TempNodes.Length);
                        m_InvalidatedLayoutNodes.CopyTo(m_TempNodes, 0, count);
                        for (int i = 0; i < count; i++)
                        {
                            var node = m_TempNodes[i];
                            if (m_InvalidatedLayoutNodes.Contains(node))
                            {
                                // climb up
                                while (m_InvalidatedLayoutNodes.Contains(node.Parent))
                                {
                                    node = node.Parent;
                                }

                                // The node is laid out within its existing LayoutedRect and
                                // Translation, not with new values from its parent.
                                node.LayoutUpdate(node.LayoutedRect, node.Translation, false);
                            }
                        }
                    }
                }

                // Bounding boxes run once, after both layout rounds, with the same
                // copy-and-recheck pattern.
                bool hasLargeBoundingBoxNodes = m_InvalidatedBoundingBoxNodes.Count > 1000;
                while (m_InvalidatedBoundingBoxNodes.Count > 0)
                {
                    // copy to buffer
                    int count = System.Math.Min(m_InvalidatedBoundingBoxNodes.Count, m_TempNodes.Length);
                    m_InvalidatedBoundingBoxNodes.CopyTo(m_TempNodes, 0, count);
                    for (int i = 0; i < count; i++)
                    {
                        var node = m_TempNodes[i];
                        if (m_InvalidatedBoundingBoxNodes.Contains(node))
                        {
                            LayoutBoundingBoxUpdate(node);
                        }
                    }
                }

                // Shrink HashSets if partially large because it probably contains a lot of empty buckets
                if (hasLargeMeasureNodes)
                {
                    m_InvalidatedMeasureNodes.TrimExcess();
                }
                if (hasLargeLayoutNodes)
                {
                    m_InvalidatedLayoutNodes = new HashSet<Node>(m_InvalidatedLayoutNodes);
                }
                if (hasLargeBoundingBoxNodes)
                {
                    m_InvalidatedBoundingBoxNodes = new HashSet<Node>(m_InvalidatedBoundingBoxNodes);
                }
            }

            // Raised outside the lock and after layout, but while m_bUpdateRunning is still true,
            // so a handler that calls Update only steps the timer.
            FireFrameTick();

            m_bUpdateRunning = false;
        }

        /// <summary>
        /// Only the outermost call sends. When a callback calls SendUpdate again, the depth goes 1,
        /// 2, back to 1 with no send, and then to 0, where ProxyFactory.Send runs once for both.
        /// </summary>
        public void SendUpdate(Action<ProxyFactory> _callback)
        {
            ++m_iProxyFactoryUsages;
            _callback(ProxyFactory);
            --m_iProxyFactoryUsages;
            
            if (m_iProxyFactoryUsages <= 0)
            {
                ProxyFactory.Send();
            }
        }

        public void InvalidateLabels()
        {
            // Walks every Label under RootWindow, including labels inside Reference content, and
            // asks each to rebuild its text.
            foreach (var label in GetNodes<Label>())
            {
                label.RefreshText();
            }
        }

        internal void OnLocaTagChanged(Label _label)
        {
            // Leaves the text unchanged when no translation function is set or the tag is empty.
            if (TranslateStringFunc != null && !string.IsNullOrEmpty(_label.LocaTag))
            {
                _label.Text = TranslateStringFunc(_label.LocaTag);
            }
        }

        #endregion
        #region Internal properties
        internal ProxyFactory ProxyFactory { get; set; }

        private NodeNameCache NameCache { get; set; }
        #endregion

        #region Localization

        /// <summary>
        /// Maps a label's LocaTag to display text for OnLocaTagChanged.
        /// </summary>
        public Func<string, string> TranslateStringFunc { get; set; }

        #endregion

        /// <summary>
        /// Clears all singleton slots and restores Game mode like ResetStaticFields, but sets
        /// s_iVersion to 0 instead of 18. Managers already handed out keep running, and only the
        /// next Instance read builds a new one.
        /// </summary>
        public static void Reset()
        {
            Magma.NUI.NuiManager.s_bForceHitTest = false;
            Magma.NUI.NuiManager.s_eMode = Magma.NUI.NuiManager.EMode.Game;
            Magma.NUI.NuiManager.s_iVersion = 0;
            Magma.NUI.NuiManager.s_PrimaryThread = null;
            Magma.NUI.NuiManager.s_SecondaryInstance = null;
            Magma.NUI.NuiManager.s_Instance = null;
        }

        /// <summary>
        /// Puts every static field back to its declared initial value, s_iVersion included.
        /// </summary>
        public static void ResetStaticFields()
        {
            Magma.NUI.NuiManager.s_Instance = null;
            Magma.NUI.NuiManager.s_SecondaryInstance = null;
            Magma.NUI.NuiManager.s_PrimaryThread = null;
            Magma.NUI.NuiManager.s_iVersion = 18;
            Magma.NUI.NuiManager.s_eMode = Magma.NUI.NuiManager.EMode.Game;
            Magma.NUI.NuiManager.s_bForceHitTest = false;
        }

        /// <summary>
        /// Called by Frontend.VersionManager on a build switch: the static fields get their
        /// initial values, so the next Instance read builds a new manager.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetStaticFields();
        }

        /// <summary>
        /// Nothing to rebuild: there is no static constructor and the instance is created on the
        /// first Instance read.
        /// </summary>
        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }

        /// <summary>
        /// NoInlining and NoOptimization keep the JIT from inlining the increment into callers or
        /// optimizing the method body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }
    }
}
