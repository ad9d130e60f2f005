/*
 * Checks that the PrototypeStats overlay leaves its Text empty through the first frames and later
 * fills it with frame time, frame rate and memory figures.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, so runs of the shared engine host
    /// never overlap.
    /// </summary>
    [Collection("Engine")]
    public class PrototypeStatsTests
    {
        [Fact]
        public void StatsTextShowsFrameTimeAfterASecondOfFrames()
        {
            EngineHost.Reset();
            GameObject overlay = new GameObject("Stats");
            Text text = overlay.AddComponent<Text>();
            overlay.AddComponent<PrototypeStats>();

            // Twenty frames of 0.02 s are 0.4 s of game time, too little for a reading to appear
            // yet.
            for (int i = 0; i < 20; i++)
            {
                EngineHost.RunFrame(0.02f);
            }
            Assert.True(string.IsNullOrEmpty(text.text));

            for (int i = 0; i < 60; i++)
            {
                EngineHost.RunFrame(0.02f);
            }
            // After 60 more frames, 1.6 s of game time have passed in all.
            Assert.Matches(@"^\d+\.\d ms \(\d+ fps\) / VRAM: \d+ Mb / Sys mem: \d+ Mb$", text.text);
        }
    }
}
