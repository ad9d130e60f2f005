using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// The special inserts of one coaster track, kept on the track object. It adds and removes
/// pieces, keeps their point ranges right when the track's points are renumbered, and in the
/// editor gives them their selectors and control nodes.
/// </summary>
public class SpecialtyPiecesContainer : MonoBehaviour
{
	private readonly List<SpecialtyPiece> pieces = new List<SpecialtyPiece>();
	private SplineComputer computer;
	private bool selectionNodesCreated;

	public List<SpecialtyPiece> Pieces
	{
		get
		{
			return pieces;
		}
	}

	/// <summary>
	/// A new piece for the insert card, not yet laid on the track (the editor sets its start);
	/// null when the card has no track file.
	/// </summary>
	public SpecialtyPiece AddPiece(CoasterSpecialInsertData specialInsertData)
	{
		SpecialtyPiece piece = SpecialtyPiece.Create(specialInsertData, transform);
		if (piece == null)
		{
			return null;
		}
		pieces.Add(piece);
		if (selectionNodesCreated)
		{
			piece.CreateSelectionNodes(computer);
		}
		return piece;
	}

	public void RemovePiece(SpecialtyPiece piece)
	{
		if (piece == null)
		{
			return;
		}
		piece.DeleteSelectionNodes();
		pieces.Remove(piece);
	}

	/// <summary>
	/// Gives every piece its selector and control nodes for the editor.
	/// </summary>
	public void CreateSelectionNodes(SplineComputer computer)
	{
		if (computer != null)
		{
			this.computer = computer;
		}
		selectionNodesCreated = true;
		for (int i = 0; i < pieces.Count; i++)
		{
			pieces[i].CreateSelectionNodes(this.computer);
		}
	}

	public void DeleteSelectionNodes()
	{
		selectionNodesCreated = false;
		for (int i = 0; i < pieces.Count; i++)
		{
			pieces[i].DeleteSelectionNodes();
		}
	}

	public void DisconnectControlNodes()
	{
		for (int i = 0; i < pieces.Count; i++)
		{
			pieces[i].DisconnectControlNodes();
		}
	}

	/// <summary>
	/// Binds the pieces' control nodes to their points again after a renumbering. The points are
	/// where the track has them, also while a piece is being moved (movingSpecial).
	/// </summary>
	public void ReconnectControlNodes(SplineComputer computer, bool movingSpecial = false)
	{
		if (computer != null)
		{
			this.computer = computer;
		}
		for (int i = 0; i < pieces.Count; i++)
		{
			pieces[i].ConnectControlNodes(this.computer);
		}
	}

	/// <summary>
	/// The track's points after point index from moved by delta: every piece starting after from
	/// moves with them.
	/// </summary>
	public void UpdateIndexes(int from, int delta)
	{
		for (int i = 0; i < pieces.Count; i++)
		{
			pieces[i].ShiftIndexes(from, delta);
		}
	}

	/// <summary>
	/// Rebuilds the pieces of a saved coaster. A saved name that is no insert card is taken as the
	/// track file older saves kept, and the card of that file for this coaster type is used;
	/// pieces with no card or no place on the track are dropped.
	/// </summary>
	public void InitializeWithPiecesArray(SpecialtyPieceSaveData[] savedPieces, CoasterTypeEnum coasterType)
	{
		DeleteSelectionNodes();
		pieces.Clear();
		if (savedPieces == null)
		{
			return;
		}
		for (int i = 0; i < savedPieces.Length; i++)
		{
			SpecialtyPieceSaveData saved = savedPieces[i];
			if (saved == null || string.IsNullOrEmpty(saved.identificationName))
			{
				continue;
			}
			CoasterSpecialInsertData data = CardDatabase.GetSpecialtyPieceData(saved.identificationName);
			if (data == null)
			{
				string guessedId = CardDatabase.BestGuessSpecialtyPieceId(saved.identificationName, coasterType);
				if (guessedId != null)
				{
					data = CardDatabase.GetSpecialtyPieceData(guessedId);
				}
			}
			SpecialtyPiece piece = SpecialtyPiece.CreateFromSave(data, saved.startIndex, saved.endIndex, transform);
			if (piece == null)
			{
				Debug.LogError("Special insert " + saved.identificationName + " of a saved coaster could not be rebuilt");
				continue;
			}
			pieces.Add(piece);
		}
	}
}
