/*
 * Builds a connector with two fences by hand, runs an engine frame through EngineHost, and checks
 * that the connector's GameObject is active while a fence is present and inactive once none is.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class ParkFenceConnectorTests
    {
        [Fact]
        public void ConnectorIsShownWhileOneFenceIsOnAndHiddenWhenNone()
        {
            EngineHost.Reset();
            ParkFenceConnector connector = new GameObject("Connector").AddComponent<ParkFenceConnector>();
            ParkFence first = new GameObject("Fence1").AddComponent<ParkFence>();
            ParkFence second = new GameObject("Fence2").AddComponent<ParkFence>();
            connector.AddParkFence(first);
            connector.AddParkFence(second);
            connector.AddParkFence(first);
            EngineHost.RunFrame();

            second.SetPresence(true);
            connector.UpdatePresence();
            Assert.True(connector.gameObject.activeSelf);

            // Toggling the only present fence off leaves none present.
            second.TogglePresence();
            connector.UpdatePresence();
            Assert.False(connector.gameObject.activeSelf);
        }
    }
}
