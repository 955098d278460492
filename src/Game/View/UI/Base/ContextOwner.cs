/*
 * Keeps a stack of UI screens on one canvas, creating each screen type from a Resources prefab on
 * first use and reusing it afterwards. Push variants add a screen on top; substitution variants
 * take other screens out and put them back when the new one is removed, and HideStackAndPush hides
 * all shown screens until its own screen goes. Stack changes only set a dirty flag, and LateUpdate
 * then updates MainRender pausing and raises ShownStackChangedEvent once. Pause and resume notify
 * shown screens top-down, while escape acts on the top shown one.
 */
using System;
using System.Collections.Generic;
using Rendering;
using UI.Context;
using UnityEngine;

public class ContextOwner : MonoBehaviour
{
	private class StackItem
	{
		public BaseContext context;
		public bool isBase;
		/// <summary>
		/// Number of HideStackAndPush entries currently hiding this one; the entry counts as shown
		/// only at zero.
		/// </summary>
		public int hiddenCount;
		/// <summary>
		/// Entries taken out when this one was pushed by substitution; they go back when it is
		/// removed with restore, and substitutedIndices holds their former positions in matching
		/// order.
		/// </summary>
		public List<StackItem> substituted;
		public List<int> substitutedIndices;
		/// <summary>
		/// Entries this push hid; removing this entry lowers their counters and reshows those that
		/// reach zero.
		/// </summary>
		public List<StackItem> hidden;

		public StackItem(BaseContext context, bool isBase)
		{
			this.context = context;
			this.isBase = isBase;
		}

		public bool isShown
		{
			get { return hiddenCount == 0; }
		}
	}

	public event Action ShownStackChangedEvent;

	private readonly List<StackItem> m_stack = new List<StackItem>();
	private readonly Dictionary<Type, BaseContext> m_contexts = new Dictionary<Type, BaseContext>();

	private Canvas m_canvas;
	private int m_baseFillFrame = -1;
	/// <summary>
	/// Several stack changes in one frame lead to a single render-pause check and a single event in
	/// LateUpdate.
	/// </summary>
	private bool m_shownStackDirty;
	/// <summary>
	/// True while this owner holds MainRender paused, so Pause and Continue are each sent once per
	/// transition.
	/// </summary>
	private bool m_mainRenderPaused;
	/// <summary>
	/// Set by HandlePause; OnResume is sent only when it is set, and Release clears it.
	/// </summary>
	private bool m_paused;

	public Canvas canvas
	{
		get
		{
			if (m_canvas == null)
			{
				m_canvas = GetComponent<Canvas>();
				if (m_canvas == null)
					m_canvas = gameObject.AddComponent<Canvas>();
			}
			return m_canvas;
		}
	}

	// Экраны, открытые при входе в состояние (или сразу после ClearAll), составляют его основу: назад их не закрывает
	private bool isFillingBase
	{
		get { return States.isChanging || m_baseFillFrame == Time.frameCount; }
	}

	private void Awake()
	{
		m_canvas = canvas;
	}

	private void LateUpdate()
	{
		if (m_shownStackDirty)
		{
			m_shownStackDirty = false;
			UpdateMainRenderPause();
			ShownStackChangedEvent.Call();
		}
	}

	private void OnApplicationPause(bool pauseState)
	{
		// Screens are notified only on a resume that follows HandlePause, top first, and only if
		// not hidden.
		if (!pauseState && m_paused)
		{
			m_paused = false;
			for (int i = m_stack.Count - 1; i >= 0; i--)
			{
				if (m_stack[i].isShown)
					m_stack[i].context.OnResume();
			}
		}
	}

	#region Push

	public T Push<T>() where T : BaseContext
	{
		return (T)PushItem(typeof(T), null);
	}

	public T HideStackAndPush<T>() where T : BaseContext
	{
		// The target screen is fetched first so its own entry is not hidden; PushItem moves that
		// entry to the top instead.
		var hidden = new List<StackItem>();
		var context = GetOrCreate(typeof(T));
		for (int i = 0; i < m_stack.Count; i++)
		{
			var item = m_stack[i];
			if (item.isShown && item.context != context)
			{
				item.hiddenCount++;
				HideItem(item);
				hidden.Add(item);
			}
		}

		var pushed = PushItem(typeof(T), hidden);
		return (T)pushed;
	}

	public TNew SubstitutePush<TOld, TNew>() where TOld : BaseContext where TNew : BaseContext
	{
		// The topmost entry of TOld or a subclass; if it already is a TNew, substituting would
		// remove the screen being pushed, so a plain push is done.
		var old = FindItem(typeof(TOld));
		if (old == null || old.context is TNew)
			return Push<TNew>();

		return SubstituteAndPush<TNew>(new List<StackItem> { old });
	}

	public T SubstituteTopAndPush<T>() where T : BaseContext
	{
		var top = GetTopItem(false);
		if (top == null || top.context is T)
			return Push<T>();

		return SubstituteAndPush<T>(new List<StackItem> { top });
	}

	public T SubstituteMultipleAndPush<T>(params Type[] types) where T : BaseContext
	{
		var items = new List<StackItem>();
		for (int i = 0; i < types.Length; i++)
		{
			var item = FindItem(types[i]);
			// Several types can match one entry, so duplicates are skipped; with no matches
			// SubstituteAndPush still pushes but records nothing.
			if (item != null && !(item.context is T) && !items.Contains(item))
				items.Add(item);
		}

		return SubstituteAndPush<T>(items);
	}

	public T PushOrActivatFromStack<T>() where T : BaseContext
	{
		return (T)PushOrActivatFromStack(typeof(T));
	}

	public BaseContext PushOrActivatFromStack(Type type)
	{
		var item = FindItem(type);
		if (item == null)
			return PushItem(type, null);

		// Entries above the found one are removed with restore, which may reinsert screens they
		// had replaced; popping continues until the found entry is last.
		while (m_stack.Count > 0 && m_stack[m_stack.Count - 1] != item)
		{
			RemoveItem(m_stack[m_stack.Count - 1], true);
		}

		if (item.isShown)
			ShowItem(item);

		SetShownStackDirty();
		return item.context;
	}

	public void Preload<T>() where T : BaseContext
	{
		// Creates and initializes the screen but leaves it inactive and off the stack.
		GetOrCreate(typeof(T));
	}

	#endregion

	#region Remove

	public void Pop()
	{
		if (m_stack.Count == 0)
			return;

		// Takes the last list entry even if it is hidden, unlike HandleEscape, which uses the top
		// shown one.
		RemoveItem(m_stack[m_stack.Count - 1], true);
		SetShownStackDirty();
	}

	public void UnsafeRemove<T>() where T : BaseContext
	{
		UnsafeRemove(typeof(T));
	}

	public void UnsafeRemove(Type type)
	{
		var item = FindItem(type);
		if (item == null)
			return;

		RemoveItem(item, true);
		SetShownStackDirty();
	}

	public void ClearAll()
	{
		Clear();
		// Marks this frame so screens pushed right after become base entries.
		m_baseFillFrame = Time.frameCount;
	}

	// Состояние уходит: экраны закрываются и уничтожаются, при следующем входе они создаются заново
	public void Release()
	{
		Clear();
		m_baseFillFrame = -1;

		foreach (var pair in m_contexts)
		{
			if (pair.Value != null)
				Destroy(pair.Value.gameObject);
		}
		m_contexts.Clear();

		if (m_mainRenderPaused)
		{
			m_mainRenderPaused = false;
			MainRender.Continue();
		}
		m_paused = false;
	}

	#endregion

	#region Queries

	public T Get<T>() where T : BaseContext
	{
		var item = FindItem(typeof(T));
		// Hidden entries are found too; a screen that was only preloaded gives null.
		return item != null ? (T)item.context : null;
	}

	public bool IsActive<T>() where T : BaseContext
	{
		var item = FindItem(typeof(T));
		return item != null && item.context.isActive;
	}

	public void UnsafeSetActive<T>(bool value) where T : BaseContext
	{
		var item = FindItem(typeof(T));
		if (item != null)
			item.context.gameObject.SetActive(value);
	}

	public BaseContext GetTopContextItem(bool skipNonUser = false)
	{
		var item = GetTopItem(skipNonUser);
		return item != null ? item.context : null;
	}

	public bool CanGoBack()
	{
		var top = GetTopItem(false);
		// IsBlockingGoingBack is not checked here, so true does not promise that HandleEscape
		// removes the screen.
		return top != null && !top.isBase;
	}

	#endregion

	#region Back and pause

	public bool HandleEscape(bool isPhysicalKey)
	{
		// True means the escape was consumed; false lets the caller act when nothing is shown or
		// the top is a base screen.
		var top = GetTopItem(false);
		if (top == null)
			return false;

		if (top.context.IsBlockingGoingBack(isPhysicalKey))
		{
			if (isPhysicalKey && top.context.isAnimatedBack)
				top.context.AnimatedBack();
			else if (isPhysicalKey)
				top.context.OnEscape();
			return true;
		}

		if (top.isBase)
			return false;

		// The screen is removed and deactivated before OnEscape runs, and only a physical key
		// triggers OnEscape.
		RemoveItem(top, true);
		SetShownStackDirty();
		if (isPhysicalKey)
			top.context.OnEscape();
		return true;
	}

	public void HandlePause()
	{
		m_paused = true;
		for (int i = m_stack.Count - 1; i >= 0; i--)
		{
			if (m_stack[i].isShown)
				m_stack[i].context.OnPause();
		}
	}

	#endregion

	#region Internals

	private T SubstituteAndPush<T>(List<StackItem> items) where T : BaseContext
	{
		// Positions are read before sorting, and sorting both lists ascending pairs each entry
		// with its own former index. Example: entries at 3 and 1 become [entry@1, entry@3] with
		// indices [1, 3], so restoring inserts at 1, then at 3, rebuilding the order.
		var indices = new List<int>(items.Count);
		for (int i = 0; i < items.Count; i++)
			indices.Add(m_stack.IndexOf(items[i]));

		items.Sort((a, b) => m_stack.IndexOf(a).CompareTo(m_stack.IndexOf(b)));
		indices.Sort();

		// Removed from the highest position down without restore, so each removed entry keeps its
		// own records for later.
		for (int i = items.Count - 1; i >= 0; i--)
			RemoveItem(items[i], false);

		var context = PushItem(typeof(T), null);
		var pushed = FindItem(context);
		if (pushed != null && items.Count > 0)
		{
			pushed.substituted = items;
			pushed.substitutedIndices = indices;
		}
		return (T)context;
	}

	private BaseContext PushItem(Type type, List<StackItem> hidden)
	{
		var context = GetOrCreate(type);
		var item = new StackItem(context, isFillingBase);
		item.hidden = hidden;

		// Pushing a screen already on the stack moves it to the top: its old entry is dropped and
		// hidden, and its base flag, substitution record and hidden list pass to the new entry, so
		// removing that entry still restores them.
		var existing = FindItem(context);
		if (existing != null)
		{
			m_stack.Remove(existing);
			HideItem(existing);
			item.isBase = existing.isBase;
			item.substituted = existing.substituted;
			item.substitutedIndices = existing.substitutedIndices;
			if (existing.hidden != null)
			{
				if (item.hidden == null)
					item.hidden = existing.hidden;
				else
					item.hidden.AddRange(existing.hidden);
			}
		}

		m_stack.Add(item);
		PlaceByDisplayOrder(context);
		ShowItem(item);
		SetShownStackDirty();
		return context;
	}

	private void RemoveItem(StackItem item, bool restore)
	{
		int index = m_stack.IndexOf(item);
		if (index < 0)
			return;

		m_stack.RemoveAt(index);
		HideItem(item);

		// Substitution passes false: the entry is only set aside, and its records are not
		// replayed.
		if (!restore)
			return;

		if (item.substituted != null)
		{
			for (int i = 0; i < item.substituted.Count; i++)
			{
				var restored = item.substituted[i];
				// A screen whose context is back on the stack is skipped, so this restore adds no
				// second entry for it; the old position is capped at the current count, so index 4
				// on a 2-entry stack inserts at 2.
				if (restored.context == null || FindItem(restored.context) != null)
					continue;

				int at = Mathf.Min(item.substitutedIndices[i], m_stack.Count);
				m_stack.Insert(at, restored);
				if (restored.isShown)
					ShowItem(restored);
			}
		}

		if (item.hidden != null)
		{
			for (int i = 0; i < item.hidden.Count; i++)
			{
				var hiddenItem = item.hidden[i];
				// The counter stops at zero; an entry is reshown only when nothing else hides it
				// and it is still on the stack.
				if (hiddenItem.hiddenCount > 0)
					hiddenItem.hiddenCount--;

				if (hiddenItem.isShown && m_stack.Contains(hiddenItem))
					ShowItem(hiddenItem);
			}
		}
	}

	private void Clear()
	{
		// Top-down removal hides every screen without replaying substitution or hidden records;
		// the cached screens stay in m_contexts.
		for (int i = m_stack.Count - 1; i >= 0; i--)
		{
			var item = m_stack[i];
			m_stack.RemoveAt(i);
			HideItem(item);
		}
		SetShownStackDirty();
	}

	private void ShowItem(StackItem item)
	{
		var context = item.context;
		if (context == null || context.isActive)
			return;

		context.gameObject.SetActive(true);
		context.Activate();
	}

	private void HideItem(StackItem item)
	{
		var context = item.context;
		if (context == null)
			return;

		if (context.isActive)
			context.Deactivate();
		else
			context.gameObject.SetActive(false);
	}

	private StackItem FindItem(Type type)
	{
		// Top-down with IsInstanceOfType, so the topmost entry of the type or of a subclass wins,
		// hidden entries included.
		for (int i = m_stack.Count - 1; i >= 0; i--)
		{
			var context = m_stack[i].context;
			if (context != null && type.IsInstanceOfType(context))
				return m_stack[i];
		}
		return null;
	}

	private StackItem FindItem(BaseContext context)
	{
		for (int i = m_stack.Count - 1; i >= 0; i--)
		{
			if (m_stack[i].context == context)
				return m_stack[i];
		}
		return null;
	}

	private StackItem GetTopItem(bool skipNonUser)
	{
		for (int i = m_stack.Count - 1; i >= 0; i--)
		{
			var item = m_stack[i];
			if (!item.isShown || item.context == null)
				continue;
			if (skipNonUser && item.isBase)
				continue;
			return item;
		}
		return null;
	}

	private BaseContext GetOrCreate(Type type)
	{
		BaseContext context;
		// Cached per requested type; Unity's null check makes a destroyed instance get recreated.
		if (m_contexts.TryGetValue(type, out context) && context != null)
			return context;

		// The prefab is looked up by type name in the GUI prefab folder; without one, an empty
		// RectTransform object with the component is built and an error logged.
		var prefab = Resources.Load(UIUtils.ResourcesPathToGuiPrefabs + type.Name, type) as BaseContext;
		if (prefab != null)
		{
			context = (BaseContext)Instantiate(prefab, canvas.transform, false);
		}
		else
		{
			Debug.LogError("ContextOwner: no prefab " + UIUtils.ResourcesPathToGuiPrefabs + type.Name);
			var go = new GameObject(type.Name, typeof(RectTransform));
			go.transform.SetParent(canvas.transform, false);
			context = (BaseContext)go.AddComponent(type);
		}

		context.gameObject.name = type.Name;
		context.gameObject.SetActive(false);
		context.Initialize(this);
		m_contexts[type] = context;

		context.Preload();
		return context;
	}

	// Экраны одного порядка идут в порядке открытия; модальные окна над обычными, AlwaysOnTop над всеми
	private void PlaceByDisplayOrder(BaseContext context)
	{
		var contextTransform = context.transform;
		var parent = contextTransform.parent;
		if (parent == null)
			return;

		// target becomes the index of the first other sibling with a higher order, or the child
		// count; if this screen sits before that point, taking it out shifts the rest down by one.
		// Example: [self 0, X 0, M 1] gives target 2, lowered to 1, so self lands between X and M.
		int order = (int)context.preferredDisplayOrder;
		int target = parent.childCount;
		for (int i = 0; i < parent.childCount; i++)
		{
			var child = parent.GetChild(i);
			if (child == contextTransform)
				continue;

			var other = child.GetComponent<BaseContext>();
			if (other != null && (int)other.preferredDisplayOrder > order)
			{
				target = i;
				break;
			}
		}

		if (contextTransform.GetSiblingIndex() < target)
			target--;

		contextTransform.SetSiblingIndex(target);
	}

	private void SetShownStackDirty()
	{
		m_shownStackDirty = true;
	}

	private void UpdateMainRenderPause()
	{
		bool pause = false;
		for (int i = 0; i < m_stack.Count; i++)
		{
			var context = m_stack[i].context;
			if (m_stack[i].isShown && context != null && context.isActive && context.shouldPauseMainRender)
			{
				pause = true;
				break;
			}
		}

		if (pause && !m_mainRenderPaused)
		{
			m_mainRenderPaused = true;
			MainRender.Pause();
		}
		else if (!pause && m_mainRenderPaused)
		{
			m_mainRenderPaused = false;
			MainRender.Continue();
		}
	}

	#endregion
}
