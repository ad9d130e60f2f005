/*
 * Limits the InputField on the same GameObject to integer, number-pad entry, and filters every
 * typed character down to the digits 0 to 9.
 */
using UnityEngine;
using UnityEngine.UI;

public class PositiveIntegersInputField : MonoBehaviour {

	private InputField inputField;

	// Use this for initialization
	void Start () {
		inputField = GetComponent<InputField>();
		inputField.contentType = InputField.ContentType.IntegerNumber;
		inputField.inputType = InputField.InputType.Standard;
		inputField.keyboardType = TouchScreenKeyboardType.NumberPad;
		inputField.onValidateInput += ValidateInput;
	}

	/// <summary>
	/// Returning '\0' makes the InputField drop the character, so the minus sign and every other
	/// non-digit are refused.
	/// </summary>
	public char ValidateInput(string text, int charIndex, char addedChar)
		{
		if(addedChar == '0' ||
			addedChar == '1' ||
			addedChar == '2' ||
			addedChar == '3' ||
			addedChar == '4' ||
			addedChar == '5' ||
			addedChar == '6' ||
			addedChar == '7' ||
			addedChar == '8' ||
			addedChar == '9') {
			return addedChar;
		}

		return '\0';
	}
}
