using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Classe permettant d'afficher un compteur de FPS qui se remet à jour chaque seconde
/// </summary>
[RequireComponent(typeof(Text))]
public class PrototypeStats : MonoBehaviour
{
	private const float UPDATE_TIMER = 1.0f;

	private float deltaTime;
	private float timer;
	private int graphicsMemorySize; // en mo
	private int systemMemorySize; // en mo
	private Text fpsText;

	private void Awake ( )
	{
		timer = UPDATE_TIMER;
		// Memory sizes are read once, since they do not change while running.
		graphicsMemorySize = SystemInfo.graphicsMemorySize;
		systemMemorySize = SystemInfo.systemMemorySize;

		fpsText = GetComponent<Text> ( );
	}

	// Impossible de mettre en update le temps du processus parce que on veut avoir un nombre qui sera affiché pendant une durée raisonnable, pas ce qu'on avait au dernier frame affiché
	/// <summary>
	/// Rafraichi le texte indiquant les fps, seulement toutes les secondes
	/// </summary>
	private void Update ( )
	{
		// Exponential moving average with weight 0.1. From 16 ms, a 26 ms frame moves the average
		// to 17 ms. This smooths the shown value.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

		// On attend que le timer expire pour mettre a jour notre texte des fps
		if (timer > 0.0f) {
			// The timer counts down in real frame time, so the text refreshes about once per
			// second whatever the frame rate.
			timer -= Time.deltaTime;
		} else {
			float msec = deltaTime * 1000.0f;
			// With deltaTime 0.02 s, this shows "20.0 ms (50 fps)". At the first frame deltaTime
			// starts at zero and only approaches the true value over several frames.
			float fps = 1.0f / deltaTime;
			fpsText.text = String.Format ("{0:0.0} ms ({1:0.} fps)", msec, fps) + " / VRAM: " + graphicsMemorySize + " Mb" + " / Sys mem: " + systemMemorySize + " Mb";
			timer = UPDATE_TIMER;
		}
	}
}
