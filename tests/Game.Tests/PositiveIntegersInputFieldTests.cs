/*
 * Drives a real InputField through EngineHost and checks that PositiveIntegersInputField drops a
 * typed letter but keeps a digit. Being in the xUnit "Engine" collection, it never runs in
 * parallel with the other tests of that collection.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class PositiveIntegersInputFieldTests
    {
        [Fact]
        public void DigitsOnlyFieldRefusesALetterAndKeepsADigit()
        {
            EngineHost.Reset();
            GameObject field = new GameObject("GridSizeInputField");
            InputField inputField = field.AddComponent<InputField>();
            field.AddComponent<PositiveIntegersInputField>();
            EngineHost.RunFrame(0.02f);

            inputField.HostType("a");
            inputField.HostType("7");

            Assert.Equal("7", inputField.text);
        }
    }
}
