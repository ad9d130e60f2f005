using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// A tab button of a view with categories: the build menu, the shop, and the tabs of the social,
    /// achievement and mission panels. It shows its category's name, whether it is selected,
    /// whether it is empty or locked, and a red badge with a count. Pressing it selects its
    /// category in the build menu or the shop it belongs to.
    /// </summary>
    public class CategoryButton : MonoBehaviour
    {
        // Set by the view that makes the button, never by its prefab.
        [System.NonSerialized] public BuildMenuFilter buildMenuCategory;
        [System.NonSerialized] public ParkEntitySelectionView selectionView;

        [System.NonSerialized] public ShopCategory shopCategory;
        [System.NonSerialized] public ShopView shopView;

        public Text redBadgeText;
        public GameObject redBadge;

        /// <summary>
        /// True when the category has nothing to show, or is locked.
        /// </summary>
        public bool isEmpty;

        [SerializeField] private Button button;
        [SerializeField] private Text label;
        [SerializeField] private GameObject selectedHighlight;
        [SerializeField] private GameObject emptyOverlay;

        private void Awake()
        {
            if (button == null)
            {
                button = GetComponentInChildren<Button>();
            }
            if (button != null)
            {
                button.onClick.AddListener(SelectCategory);
            }
        }

        public void Refresh(bool selected, bool isEmpty = false)
        {
            this.isEmpty = isEmpty;
            selectedHighlight.SetActive(selected);
            emptyOverlay.SetActive(isEmpty);

            string displayName = null;
            if (shopCategory != null)
            {
                displayName = shopCategory.displayName;
            }
            else if (buildMenuCategory != null)
            {
                displayName = buildMenuCategory.displayName;
            }
            if (!string.IsNullOrEmpty(displayName))
            {
                label.text = Localization.Instance.GetLocalizedString(displayName);
            }
        }

        public void SelectCategory()
        {
            if (shopView != null && shopCategory != null)
            {
                shopView.Filter(shopCategory.shopCategory);
            }
            else if (selectionView != null && buildMenuCategory != null && !isEmpty)
            {
                selectionView.SetSubFilter(buildMenuCategory.subFilter);
            }
        }
    }
}
