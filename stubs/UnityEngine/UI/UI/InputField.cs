// Stand-in for UnityEngine.UI.InputField: a text field whose typed characters pass its validation.
using System.Text;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard = 0,
            IntegerNumber = 2
        }

        public enum InputType
        {
            Standard = 0
        }

        public enum CharacterValidation
        {
            None = 0,
            Integer = 1
        }

        /// <summary>
        /// Returns the character to insert, or '\0' to drop it.
        /// </summary>
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        private OnValidateInput m_OnValidateInput;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        /// <summary>
        /// Setting a content type also sets the character validation it implies.
        /// </summary>
        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                switch (value)
                {
                    case ContentType.IntegerNumber:
                        m_CharacterValidation = CharacterValidation.Integer;
                        break;
                    default:
                        m_CharacterValidation = CharacterValidation.None;
                        break;
                }
            }
        }

        public InputType inputType
        {
            get { return m_InputType; }
            set { m_InputType = value; }
        }

        public TouchScreenKeyboardType keyboardType
        {
            get { return m_KeyboardType; }
            set { m_KeyboardType = value; }
        }

        public CharacterValidation characterValidation
        {
            get { return m_CharacterValidation; }
            set { m_CharacterValidation = value; }
        }

        public OnValidateInput onValidateInput
        {
            get { return m_OnValidateInput; }
            set { m_OnValidateInput = value; }
        }

        /// <summary>
        /// Host-facing, not engine API: the player types these characters on the device keyboard.
        /// Each one is appended unless onValidateInput (or, without it, the character validation)
        /// turns it into '\0'. Nothing is typed into a field that is not interactable.
        /// </summary>
        public void HostType(string typed)
        {
            if (!interactable || !isActiveAndEnabled || string.IsNullOrEmpty(typed))
            {
                return;
            }
            StringBuilder sb = new StringBuilder(m_Text);
            foreach (char c in typed)
            {
                string current = sb.ToString();
                char accepted;
                if (m_OnValidateInput != null)
                {
                    accepted = m_OnValidateInput(current, current.Length, c);
                }
                else
                {
                    accepted = Validate(current, current.Length, c);
                }
                if (accepted != '\0')
                {
                    sb.Append(accepted);
                }
            }
            m_Text = sb.ToString();
        }

        private char Validate(string current, int pos, char ch)
        {
            if (m_CharacterValidation == CharacterValidation.Integer)
            {
                if (ch >= '0' && ch <= '9')
                {
                    return ch;
                }
                // A minus sign only at the start, and only once.
                if (ch == '-' && pos == 0 && !current.StartsWith("-"))
                {
                    return ch;
                }
                return '\0';
            }
            return ch;
        }
    }
}
