/*
 * Declares inspector-assigned references to the parts of one card display: the card and its back
 * side, a back-side pack and card counter, edge and rare particle effects, god rays, highlight,
 * confetti canvas, badge icon and text, mask, trail and reveal glow. The class declares no
 * methods.
 */
using Evrivik.RCTM;
using Evrivik.RCTM.L10N;

using DG.Tweening;

using System;

using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class CardParent : MonoBehaviour {
	
	public Transform Card;
	public Transform CardBackSide;
	public Transform CardBackCounter;
	public Transform EdgeParticlesParent;
	public ParticleSystem EdgeParticlesFlyOut;
	public ParticleSystem EdgeParticlesFlyOutRare;
	public ParticleSystem EdgeParticlesParentEdgeParticles;
	public ParticleSystem GodRays;
	public MeshRenderer CardHighlight;
	public GameObject CardConfettiCanvas;
	public Image CardBadgeBadgeIcon;
	public Text CardBadgeBadgeText;
	public Text CardBackCounterCardCounterPackCounter;
	public Text CardBackCounterCardCounterPackCounterLabel;
	public Text CardBackCounterCardCounterCardCounter;
	public Text CardBackCounterCardCounterCardCounterLabel;
	/// <summary>
	/// Container object for the four counter texts above, kept apart from them so the whole counter
	/// can be shown or hidden at once.
	/// </summary>
	public GameObject CardBackCounterCardCounter;
	public Image CardBackCounterCardCounterBackImage;
	public Image CardMask;
	public Transform Trail;
	public Transform CardGlowReveal;

}
