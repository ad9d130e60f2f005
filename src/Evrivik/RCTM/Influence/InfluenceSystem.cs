using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using UnityEngine;

namespace Evrivik.RCTM.Influence
{
	/// <summary>
	/// Keeps the links between influencers (decorations and booths) and the entities in their
	/// area: each attraction's decoration, each ride's maintenance booths. Editing an influencer
	/// shows its area and tints the entities it would act on where it is being placed.
	/// </summary>
	public class InfluenceSystem
	{
		private static readonly Color HIGHLIGHT_TINT = new Color(0.4f, 1f, 0.4f, 1f);

		private static InfluenceSystem instance;

		private readonly List<ParkEntity> highlightedEntities = new List<ParkEntity>();
		private ParkEntity editedInfluencer;

		public static InfluenceSystem Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new InfluenceSystem();
				}
				return instance;
			}
		}

		private InfluenceSystem()
		{
		}

		/// <summary>
		/// True while the influencer being placed acts on at least one entity where it stands.
		/// </summary>
		public bool IsInfluencer
		{
			get { return editedInfluencer != null && highlightedEntities.Count > 0; }
		}

		private static List<ParkEntity> GetParkEntities()
		{
			return ParkManager.currentPark != null ? ParkManager.currentPark.GetParkEntitiesAsList() : new List<ParkEntity>();
		}

		private static bool IsInfluencerEntity(ParkEntity parkEntity)
		{
			return parkEntity != null && parkEntity.construction.GetBrick<InfluenceBrick>() != null;
		}

		/// <summary>
		/// Links every entity with the influencers around it, once the park is loaded.
		/// </summary>
		public void InitializeInfluenceSubsystems()
		{
			RecalculateAll();
		}

		private void RecalculateAll()
		{
			List<ParkEntity> parkEntities = GetParkEntities();
			for (int i = 0; i < parkEntities.Count; i++)
			{
				InfluenceBrick influenceBrick = parkEntities[i].construction.GetBrick<InfluenceBrick>();
				if (influenceBrick != null)
				{
					influenceBrick.ClearListOfMechanicallyEnhancingEntities();
				}
			}
			for (int i = 0; i < parkEntities.Count; i++)
			{
				UpdateInfluencedEntity(parkEntities[i]);
			}
		}

		/// <summary>
		/// The decorations and maintenance booths acting on one entity, found again.
		/// </summary>
		private void UpdateInfluencedEntity(ParkEntity parkEntity)
		{
			if (ParkManager.currentPark == null)
			{
				return;
			}
			DecoratedBrick decoratedBrick = parkEntity.construction.GetBrick<DecoratedBrick>();
			if (decoratedBrick != null)
			{
				decoratedBrick.UpdateListOfDecorations(ParkManager.currentPark.GetAllDecorations());
			}
			BreakableBrick breakableBrick = parkEntity.construction.GetBrick<BreakableBrick>();
			if (breakableBrick != null)
			{
				breakableBrick.UpdateListOfDurabilityBonusSources();
			}
		}

		/// <summary>
		/// After an entity was placed or changed: an influencer updates every entity, any other
		/// entity its own influencers.
		/// </summary>
		public void UpdateInfluenceData(ParkEntity parkEntity)
		{
			if (parkEntity == null || parkEntity.IsDisposed || IsInfluencerEntity(parkEntity))
			{
				RecalculateAll();
			}
			else
			{
				UpdateInfluencedEntity(parkEntity);
			}
		}

		/// <summary>
		/// An entity is taken away: its links go with it.
		/// </summary>
		public void DeleteInfluentialData(ParkEntity parkEntity)
		{
			StopHighlighting();
			if (parkEntity == null)
			{
				return;
			}
			List<ParkEntity> parkEntities = GetParkEntities();
			for (int i = 0; i < parkEntities.Count; i++)
			{
				InfluenceBrick influenceBrick = parkEntities[i].construction.GetBrick<InfluenceBrick>();
				if (influenceBrick != null)
				{
					influenceBrick.RemoveFromListOfMechanicallyEnhancingEntities(parkEntity);
				}
			}
			if (IsInfluencerEntity(parkEntity))
			{
				List<ParkEntity> others = parkEntities.FindAll(delegate (ParkEntity pe) { return pe != parkEntity; });
				for (int i = 0; i < others.Count; i++)
				{
					if (InfluenceBrick.IsWithinInfluenceRange(others[i], parkEntity))
					{
						DecoratedBrick decoratedBrick = others[i].construction.GetBrick<DecoratedBrick>();
						if (decoratedBrick != null)
						{
							decoratedBrick.UpdateListOfDecorations(ParkManager.currentPark.GetAllDecorations().FindAll(delegate (ParkEntity pe) { return pe != parkEntity; }));
						}
					}
				}
			}
		}

		public void StartedEditingParkEntity(ParkEntity parkEntity)
		{
			StopHighlighting();
			InfluenceBrick influenceBrick = parkEntity != null ? parkEntity.construction.GetBrick<InfluenceBrick>() : null;
			if (influenceBrick != null)
			{
				editedInfluencer = parkEntity;
				influenceBrick.ShowAreaOfInfluence();
				UpdateHighlightedRides(parkEntity, parkEntity.PositionInGrid);
			}
		}

		/// <summary>
		/// Editing ended (placed, cancelled or deleted): highlights and the area go, and the links
		/// are found again.
		/// </summary>
		public void StoppedEditingParkEntity(ParkEntity parkEntity)
		{
			StopHighlighting();
			editedInfluencer = null;
			if (parkEntity != null && !parkEntity.IsDisposed)
			{
				InfluenceBrick influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
				if (influenceBrick != null)
				{
					influenceBrick.HideAreaOfInfluence();
				}
			}
			UpdateInfluenceData(parkEntity);
		}

		/// <summary>
		/// The selected entity is let go: its area and the highlights go.
		/// </summary>
		public void StoppedVisualizingParkEntity(ParkEntity parkEntity)
		{
			StopHighlighting();
			editedInfluencer = null;
			if (parkEntity != null && !parkEntity.IsDisposed)
			{
				InfluenceBrick influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
				if (influenceBrick != null)
				{
					influenceBrick.HideAreaOfInfluence();
				}
			}
		}

		/// <summary>
		/// Tints the entities an influencer would act on with its lowest corner at gridPosition.
		/// </summary>
		public void UpdateHighlightedRides(ParkEntity influencer, Point gridPosition)
		{
			StopHighlighting();
			if (!IsInfluencerEntity(influencer))
			{
				return;
			}
			bool isMaintenanceBooth = ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(influencer);
			bool isDecoration = ParkEntityIdentityHelper.IsParkEntityProp(influencer);
			List<ParkEntity> parkEntities = GetParkEntities();
			for (int i = 0; i < parkEntities.Count; i++)
			{
				ParkEntity target = parkEntities[i];
				if (target == influencer)
				{
					continue;
				}
				bool concerned = isMaintenanceBooth ? BreakableBrick.CanBeAffectedByMechanicalBooths(target)
					: isDecoration ? DecoratedBrick.CanBeAffectedByProps(target)
					: target.construction.GetBrick<BasicBrick>() != null && !IsInfluencerEntity(target);
				if (!concerned || !InfluenceBrick.IsWithinInfluenceRange(target, target.PositionInGrid, influencer, gridPosition))
				{
					continue;
				}
				BasicBrick basicBrick = target.construction.GetBrick<BasicBrick>();
				if (basicBrick != null)
				{
					basicBrick.Tint(HIGHLIGHT_TINT);
					highlightedEntities.Add(target);
				}
			}
		}

		private void StopHighlighting()
		{
			for (int i = 0; i < highlightedEntities.Count; i++)
			{
				ParkEntity parkEntity = highlightedEntities[i];
				if (!parkEntity.IsDisposed)
				{
					parkEntity.construction.GetBrick<BasicBrick>().RemoveTint();
				}
			}
			highlightedEntities.Clear();
		}

		/// <summary>
		/// Paths changed: which influencers are reached from the entrance may have changed too.
		/// </summary>
		public void UpdateInfluencesWithNewPathFindingBlocks(List<WorldBlock> addedPaths, List<WorldBlock> removedPaths)
		{
			if (addedPaths.Count > 0 || removedPaths.Count > 0)
			{
				World world = ParkManager.currentParkManager != null ? ParkManager.currentParkManager.GetWorld() : null;
				List<ParkEntity> parkEntities = GetParkEntities();
				for (int i = 0; i < parkEntities.Count; i++)
				{
					parkEntities[i].CheckConnectionToPath(world, true, false);
				}
			}
			RecalculateAll();
		}

		/// <summary>
		/// A card was upgraded: ranges and bonuses of its entities may have grown.
		/// </summary>
		public void UpdateWithUpgradedCard(Card card)
		{
			RecalculateAll();
		}

		/// <summary>
		/// The areas shown for an upgraded influencer's card are rebuilt at its new range.
		/// </summary>
		public void UpdateInfluenceableParkEntityVisualsOnCardUpgraded(ParkEntity selectedParkEntity)
		{
			List<ParkEntity> parkEntities = GetParkEntities();
			for (int i = 0; i < parkEntities.Count; i++)
			{
				if (!IsInfluencerEntity(parkEntities[i]) || parkEntities[i].gameObject == null)
				{
					continue;
				}
				ParkEntityComponent component = parkEntities[i].gameObject.GetComponent<ParkEntityComponent>();
				if (component != null)
				{
					component.UpdateAreaOfInfluenceVisuals();
					if (parkEntities[i] == selectedParkEntity)
					{
						component.ShowAreaOfInfluenceTiles();
					}
				}
			}
		}

		public void Dispose()
		{
			highlightedEntities.Clear();
			editedInfluencer = null;
		}
	}
}
