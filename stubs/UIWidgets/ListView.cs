// Stand-in for UIWidgets' list views (ListViewItem, ListViewCustom, TileView, ListView of strings): one item component per data entry (a copy of the DefaultItem prefab), filled through SetData.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIWidgets
{
    public class ListViewItem : MonoBehaviour
    {
        /// <summary>Position of the shown entry in the list view's DataSource.</summary>
        public int Index = -1;
        public Image Background;

        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public abstract class ListViewCustom<TComponent, TItem> : MonoBehaviour where TComponent : ListViewItem
    {
        public ScrollRect ScrollRect;
        public Color DefaultBackgroundColor = Color.white;
        public Color HighlightedBackgroundColor = new Color(0.8f, 0.8f, 0.8f, 1f);
        public Color SelectedBackgroundColor = new Color(0.6f, 0.8f, 1f, 1f);
        public int SelectedIndex = -1;
        /// <summary>The item prefab the scene gives the list: each new item is a copy of it (without one, a blank item). A property, so the engine's wiring leaves it to the scene.</summary>
        public TComponent DefaultItem { get; set; }

        protected readonly List<TComponent> components = new List<TComponent>();
        ObservableList<TItem> dataSource;
        Func<IEnumerable<TItem>, IEnumerable<TItem>> sortFunc;
        bool updating;

        /// <summary>The entries shown; any change to the list (or a new list) rebuilds the items.</summary>
        public ObservableList<TItem> DataSource
        {
            get { if (dataSource == null) DataSource = new ObservableList<TItem>(); return dataSource; }
            set
            {
                if (dataSource != null) dataSource.OnChange -= UpdateView;
                dataSource = value ?? new ObservableList<TItem>();
                dataSource.OnChange += UpdateView;
                UpdateView();
            }
        }

        /// <summary>Order of the entries; the DataSource itself is kept sorted by it, so Index matches the DataSource.</summary>
        public Func<IEnumerable<TItem>, IEnumerable<TItem>> SortFunc { get => sortFunc; set { sortFunc = value; UpdateView(); } }

        /// <summary>Makes one item component per entry (reusing earlier ones), sets Index, calls SetData and colours it; spare items are hidden.</summary>
        protected virtual void UpdateView()
        {
            if (updating || dataSource == null) return;
            updating = true;
            try
            {
                if (sortFunc != null) dataSource.Reorder(sortFunc(dataSource));
                while (components.Count < dataSource.Count)
                {
                    if (DefaultItem != null) { components.Add(Instantiate(DefaultItem, transform)); continue; }
                    var go = new GameObject(typeof(TComponent).Name);
                    go.transform.SetParent(transform, false);
                    components.Add(go.AddComponent<TComponent>());
                }
                for (int i = 0; i < components.Count; i++)
                {
                    var c = components[i];
                    bool shown = i < dataSource.Count;
                    c.gameObject.SetActive(shown);
                    if (!shown) continue;
                    c.Index = i;
                    SetData(c, dataSource[i]);
                    if (i == SelectedIndex) SelectColoring(c); else DefaultColoring(c);
                }
            }
            finally { updating = false; }
        }

        public void UpdateItems() { UpdateView(); }

        public void Clear() { DataSource.Clear(); }

        /// <summary>Removes the entry; returns its former index, or -1 if it was not listed.</summary>
        public int Remove(TItem item)
        {
            int i = DataSource.IndexOf(item);
            if (i >= 0) DataSource.RemoveAt(i);
            return i;
        }

        public virtual void Select(int index) { SelectedIndex = index; UpdateView(); }

        /// <summary>Every item is in view in the stand-in, so these are all shown items.</summary>
        public List<TComponent> GetVisibleComponents() => components.Where(c => c.gameObject.activeSelf).ToList();

        /// <summary>Scrolls so the entry at index is in view (first entry = top).</summary>
        public void ScrollTo(int index)
        {
            int n = DataSource.Count;
            if (ScrollRect != null) ScrollRect.verticalNormalizedPosition = n > 1 ? 1f - Mathf.Clamp01((float)index / (n - 1)) : 1f;
        }

        protected abstract void SetData(TComponent component, TItem item);
        protected virtual void DefaultColoring(TComponent component) { if (component.Background != null) component.Background.color = DefaultBackgroundColor; }
        protected virtual void SelectColoring(TComponent component) { if (component.Background != null) component.Background.color = SelectedBackgroundColor; }
        protected virtual void HighlightColoring(TComponent component) { if (component.Background != null) component.Background.color = HighlightedBackgroundColor; }
    }

    public abstract class TileView<TComponent, TItem> : ListViewCustom<TComponent, TItem> where TComponent : ListViewItem { }

    public class ListViewStringComponent : ListViewItem
    {
        public Text Text;
        public void SetData(string text) { Text.text = text; }
    }

    /// <summary>List of strings; selecting an entry raises OnSelectString(index, text).</summary>
    public class ListView : ListViewCustom<ListViewStringComponent, string>
    {
        public class ListViewEvent : UnityEvent<int, string> { }
        public ListViewEvent OnSelectString = new ListViewEvent();

        protected override void SetData(ListViewStringComponent component, string item) { component.SetData(item); }

        public override void Select(int index)
        {
            base.Select(index);
            OnSelectString.Invoke(index, DataSource[index]);
        }
    }
}
