using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.L10N
{
    /// <summary>
    /// Shows the localized text of a key in the Text on the same object, again whenever the key
    /// changes.
    /// </summary>
    public class TranslatableText : MonoBehaviour
    {
        [SerializeField] private string localizedStringId;

        public string LocalizedStringId
        {
            get
            {
                return localizedStringId;
            }
            set
            {
                localizedStringId = value;
                Refresh();
            }
        }

        private void Start()
        {
            Refresh();
        }

        private void Refresh()
        {
            if (string.IsNullOrEmpty(localizedStringId))
            {
                return;
            }
            Text text = GetComponent<Text>();
            if (text != null)
            {
                text.text = Localization.Instance.GetLocalizedString(localizedStringId);
            }
        }
    }
}
