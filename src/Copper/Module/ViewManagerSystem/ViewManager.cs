using System;
using System.Collections.Generic;
using Evrivik.RCTM.Views;
using UnityEngine;

namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// Opens, updates and closes the game's views. A view is an object under one of the layers of
    /// /ViewCanvas carrying the view's component; it is made when added (from ViewRegistry),
    /// transitioned in and out through IView, and destroyed when removed, except views kept alive,
    /// which are only hidden and come back as the same object. Ids are compared by value, so an
    /// enum member, a constant and a number that name one view all reach it. A view opened in a
    /// higher layer, or later in the same layer, covers the views under it, unless it is a bar that
    /// sits beside them: the view that was on top loses focus when another opens over it, and
    /// gains it again when that view closes.
    /// </summary>
    public class ViewManager
    {
        public const string CANVAS_NAME = "ViewCanvas";
        public const string LAYER_BACKGROUND = "Background";
        public const string LAYER_MAIN = "Main";
        public const string LAYER_DIALOG = "Dialog";
        public const string LAYER_DIALOG2 = "Dialog2";
        public const string LAYER_OVERLAY = "OverlayEverything";
        private const string GREYOUT_NAME = "Greyout";

        // Bottom to top: later layers draw over earlier ones. The greyout sits under the dialogs.
        private static readonly string[] layerOrder = { LAYER_BACKGROUND, LAYER_MAIN, GREYOUT_NAME, LAYER_DIALOG, LAYER_DIALOG2, LAYER_OVERLAY };

        private static ViewManager instance;

        public static ViewManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ViewManager();
                }
                return instance;
            }
        }

        private GameObject canvas;
        private readonly Dictionary<string, Transform> layers = new Dictionary<string, Transform>();

        /// <summary>
        /// Open views by id, in the order they were opened.
        /// </summary>
        private readonly Dictionary<int, BaseView> activeViews = new Dictionary<int, BaseView>();
        private readonly List<int> openOrder = new List<int>();

        /// <summary>
        /// Views kept alive, open or hidden.
        /// </summary>
        private readonly Dictionary<int, BaseView> keptViews = new Dictionary<int, BaseView>();

        private ViewManager()
        {
        }

        /// <summary>
        /// The value that identifies a view: the number behind an enum member, a constant or a
        /// literal.
        /// </summary>
        public static int ToViewKey(IComparable id)
        {
            return Convert.ToInt32(id);
        }

        #region Views

        public void AddView(IComparable viewId, object data = null)
        {
            int key = ToViewKey(viewId);
            BaseView view;
            if (activeViews.TryGetValue(key, out view) && view != null)
            {
                // An open view is not opened twice; new data goes to the open one.
                if (data != null)
                {
                    view.UpdateView(data);
                }
                return;
            }
            activeViews.Remove(key);
            openOrder.Remove(key);
            BaseView covered = GetTopView();

            view = GetOrCreateView(key);
            if (view == null)
            {
                Debug.LogWarning("ViewManager: no view class is registered for view id " + key);
                return;
            }

            view.SetViewID(key);
            view.transform.SetAsLastSibling();
            view.gameObject.SetActive(true);
            activeViews[key] = view;
            openOrder.Add(key);

            view.UpdateView(data);
            view.TransitionIn(delegate { });
            if (covered != null && GetTopView() == view)
            {
                covered.ViewLostFocus();
            }
        }

        /// <summary>
        /// Opens the view whose class is T.
        /// </summary>
        public void AddView<T>(object data = null) where T : BaseView
        {
            int key;
            if (!ViewRegistry.TryGetId(typeof(T), out key))
            {
                Debug.LogWarning("ViewManager: no view id is registered for " + typeof(T).Name);
                return;
            }
            AddView(key, data);
        }

        /// <summary>
        /// Closes a view: it transitions out, then it is destroyed, or hidden if it is kept alive,
        /// and onRemoved is called. Closing a view that is not open does nothing. withTransition
        /// asks for the animated way out; nothing is animated here, so both ways are the same.
        /// </summary>
        public void RemoveView(IComparable viewId, ViewTransitionComplete onRemoved = null, bool withTransition = true)
        {
            int key = ToViewKey(viewId);
            BaseView view;
            if (!activeViews.TryGetValue(key, out view))
            {
                return;
            }
            bool wasTop = view != null && GetTopView() == view;
            activeViews.Remove(key);
            openOrder.Remove(key);

            if (view == null)
            {
                keptViews.Remove(key);
                if (onRemoved != null)
                {
                    onRemoved();
                }
                return;
            }

            bool finished = false;
            ViewTransitionComplete finish = delegate
            {
                if (finished)
                {
                    return;
                }
                finished = true;
                FinishRemoval(key, view);
                if (onRemoved != null)
                {
                    onRemoved();
                }
            };
            try
            {
                view.TransitionOut(finish);
            }
            catch (Exception exception)
            {
                // A view that fails while leaving is still taken away, so it cannot stay stuck on
                // screen; the failure is reported as the engine reports a failing script.
                Debug.LogException(exception);
                finish();
            }
            BaseView uncovered = wasTop ? GetTopView() : null;
            if (uncovered != null)
            {
                uncovered.ViewGainedFocus();
            }
        }

        /// <summary>
        /// Closes every open view. With destroyKeptViews, views kept alive are destroyed too, so
        /// they are made afresh the next time they are asked for.
        /// </summary>
        public void RemoveAllViews(bool destroyKeptViews = false)
        {
            List<int> open = new List<int>(openOrder);
            for (int i = open.Count - 1; i >= 0; i--)
            {
                RemoveView(open[i], null, false);
            }

            if (destroyKeptViews)
            {
                foreach (KeyValuePair<int, BaseView> pair in new List<KeyValuePair<int, BaseView>>(keptViews))
                {
                    if (pair.Value != null && !activeViews.ContainsKey(pair.Key))
                    {
                        pair.Value.DestroyView();
                        UnityEngine.Object.Destroy(pair.Value.gameObject);
                    }
                }
                keptViews.Clear();
            }
        }

        /// <summary>
        /// Passes data to an open view. Nothing happens when the view is not open.
        /// </summary>
        public void UpdateView(IComparable viewId, object data)
        {
            BaseView view = GetOpenView(ToViewKey(viewId));
            if (view != null)
            {
                view.UpdateView(data);
            }
        }

        /// <summary>
        /// Passes two values to an open view; the view receives them as one object[].
        /// </summary>
        public void UpdateView(IComparable viewId, object data1, object data2)
        {
            UpdateView(viewId, new object[] { data1, data2 });
        }

        public bool IsActiveView(IComparable viewId)
        {
            return GetOpenView(ToViewKey(viewId)) != null;
        }

        /// <summary>
        /// The open view of that id, or null.
        /// </summary>
        public T GetActiveView<T>(IComparable viewId) where T : class
        {
            return GetOpenView(ToViewKey(viewId)) as T;
        }

        /// <summary>
        /// The kept-alive view of that id. The kept-alive views are made together, hidden, the first
        /// time one of them is asked for, so that they all listen to the game's events from then on
        /// (the HUD, for one, is shown again by ParkEntered). For a view that is not kept alive, the
        /// open one, or null.
        /// </summary>
        public T GetStayAliveView<T>(IComparable viewId) where T : class
        {
            int key = ToViewKey(viewId);
            BaseView view = GetOpenView(key);
            ViewRegistry.Entry entry = ViewRegistry.Get(key);
            if (view == null && entry != null && entry.stayAlive)
            {
                foreach (int keptKey in ViewRegistry.StayAliveIds())
                {
                    GetOrCreateView(keptKey);
                }
                view = GetOrCreateView(key);
            }
            return view as T;
        }

        /// <summary>
        /// True while a dialog or popup is open above the main views.
        /// </summary>
        public bool IsOverlayOpen()
        {
            foreach (int key in openOrder)
            {
                BaseView view = GetOpenView(key);
                if (view == null)
                {
                    continue;
                }
                Transform parent = view.transform.parent;
                if (parent != null && (parent.name == LAYER_DIALOG || parent.name == LAYER_DIALOG2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows or hides the grey veil between the main views and the dialogs.
        /// </summary>
        public void SetGreyoutState(bool enabled, bool animated)
        {
            EnsureCanvas();
            layers[GREYOUT_NAME].gameObject.SetActive(enabled);
        }

        #endregion

        #region Internals

        private BaseView GetOpenView(int key)
        {
            BaseView view;
            if (activeViews.TryGetValue(key, out view))
            {
                if (view != null)
                {
                    return view;
                }
                // Destroyed from outside (a scene change): forget it.
                activeViews.Remove(key);
                openOrder.Remove(key);
            }
            return null;
        }

        /// <summary>
        /// The open view on top of the others: the last opened in the highest layer, among the
        /// views that cover; null when none is open.
        /// </summary>
        private BaseView GetTopView()
        {
            BaseView top = null;
            int topLayer = -1;
            foreach (int key in openOrder)
            {
                BaseView view;
                ViewRegistry.Entry entry = ViewRegistry.Get(key);
                int layer = Array.IndexOf(layerOrder, entry.layer);
                if (activeViews.TryGetValue(key, out view) && view != null && entry.covers && layer >= topLayer)
                {
                    top = view;
                    topLayer = layer;
                }
            }
            return top;
        }

        private BaseView GetOrCreateView(int key)
        {
            BaseView view;
            if (keptViews.TryGetValue(key, out view))
            {
                if (view != null)
                {
                    return view;
                }
                keptViews.Remove(key);
            }

            ViewRegistry.Entry entry = ViewRegistry.Get(key);
            if (entry == null)
            {
                return null;
            }

            Transform layer = GetLayer(entry.layer);
            GameObject go = new GameObject(entry.objectName, typeof(RectTransform));
            go.transform.SetParent(layer, false);
            // The prefab is whole before the view wakes.
            go.SetActive(false);
            view = (BaseView)go.AddComponent(entry.viewType);
            if (entry.buildPrefab != null)
            {
                entry.buildPrefab(view);
            }
            go.SetActive(true);
            view.SetViewID(key);

            if (entry.stayAlive)
            {
                keptViews[key] = view;
                go.SetActive(false);
            }
            return view;
        }

        private void FinishRemoval(int key, BaseView view)
        {
            if (view == null)
            {
                return;
            }
            BaseView kept;
            if (keptViews.TryGetValue(key, out kept) && kept == view)
            {
                view.gameObject.SetActive(false);
            }
            else
            {
                view.DestroyView();
                UnityEngine.Object.Destroy(view.gameObject);
            }
        }

        private Transform GetLayer(string layerName)
        {
            EnsureCanvas();
            Transform layer;
            if (!layers.TryGetValue(layerName, out layer))
            {
                layer = layers[LAYER_MAIN];
            }
            return layer;
        }

        /// <summary>
        /// Makes /ViewCanvas and its layers, again if a scene change has destroyed them.
        /// </summary>
        private void EnsureCanvas()
        {
            if (canvas != null)
            {
                return;
            }
            canvas = new GameObject(CANVAS_NAME, typeof(RectTransform), typeof(Canvas));
            // Centred on the screen, as the engine places a screen-space canvas, so that a view's
            // position is its screen point.
            canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            UnityEngine.Object.DontDestroyOnLoad(canvas);
            layers.Clear();
            foreach (string layerName in layerOrder)
            {
                GameObject layer = new GameObject(layerName, typeof(RectTransform));
                layer.transform.SetParent(canvas.transform, false);
                layers[layerName] = layer.transform;
            }
            layers[GREYOUT_NAME].gameObject.SetActive(false);
            activeViews.Clear();
            openOrder.Clear();
            keptViews.Clear();
        }

        #endregion
    }
}
